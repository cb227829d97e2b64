/*
 * Runs a health check of the winmadmin schema over Npgsql and writes each finding as a row in the
 * three-column dataGridViewProcese grid. The file also has helpers that create a fixed set of
 * TPC-C style tables in the tpcc_test schema. The analysis opens one connection to the postgres
 * database, checks that the schema exists, then runs seven catalog and statistics SELECT queries
 * in order. Each query sits in its own try block that adds an error row and rethrows, so the outer
 * handler shows a message box and the remaining sections are skipped. CreareTabeleTPC sends every
 * DDL statement through ExecuteNonQuery, which sets a five-minute command timeout.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// All work runs on the UI thread. The Application.DoEvents calls between sections let the
        /// grid repaint its progress rows while the blocking queries run.
        /// </summary>
        private void btnAnalizaWinmadmin_Click(object sender, EventArgs e)
        {
            // Curățare rezultate anterioare
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            // These resets run before the try block, so a failed connection leaves an empty grid
            // instead of the previous result.
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;

            // The cursor is set before any network call. The finally block restores it on every
            // exit path, including the early return for a missing schema.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                string host = ExtrageHost(comboBoxHost.Text);
                // When ExtrageHost yields null or an empty string, the connection goes to
                // localhost.
                if (string.IsNullOrEmpty(host)) host = "localhost";
                // DbConnectionStringBuilder quotes values that contain ';' or '=', so such a
                // password stays one value. The database is always postgres, and the port text is
                // passed as typed; Npgsql parses it when the connection object is built, inside
                // this try. Timeout 120 and CommandTimeout 300 are in seconds: up to two minutes
                // to connect and five minutes per query.
                string connectionString = new System.Data.Common.DbConnectionStringBuilder { ["Host"] = host, ["Port"] = tBPort.Text, ["Database"] = "postgres", ["User ID"] = tBUtilizator.Text, ["Password"] = tBParola.Text, ["Timeout"] = 120, ["CommandTimeout"] = 300 }.ConnectionString;

                // Configurăm DataGridView
                dataGridViewProcese.Rows.Clear();
                dataGridViewProcese.Columns.Clear();
                // The three columns hold the category label, the table or index name or message,
                // and the details. Only the middle column stretches to fill the remaining width.
                dataGridViewProcese.ColumnCount = 3;
                dataGridViewProcese.Columns[0].Name = "Categorie";
                dataGridViewProcese.Columns[1].Name = "Problema/Recomandare";
                dataGridViewProcese.Columns[2].Name = "Detalii";
                dataGridViewProcese.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridViewProcese.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                // The report grid is read-only and cannot gain or lose rows through user input.
                dataGridViewProcese.ReadOnly = true;

                dataGridViewProcese.Rows.Add("Status", "Analizare schema winmadmin...", "");
                // DoEvents processes the pending paint so this placeholder row is visible while
                // connection.Open blocks.
                Application.DoEvents();

                using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                {
                    // One connection serves every query below. Each reader is disposed by its
                    // using block before the next command runs, because an Npgsql connection
                    // allows only one open reader at a time.
                    connection.Open();

                    // Verificare existență schemă winmadmin
                    string checkSchemaQuery = @"SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = 'winmadmin';";

                    using (NpgsqlCommand checkCommand = new NpgsqlCommand(checkSchemaQuery, connection))
                    {
                        // COUNT(*) comes back as a 64-bit integer, and Convert.ToInt32 narrows it.
                        // Schema names are unique within a database, so the value is 0 or 1.
                        int schemaExists = Convert.ToInt32(checkCommand.ExecuteScalar());

                        // The status row is replaced by a single error row. The return leaves the
                        // using blocks, which closes the connection, and the finally block still
                        // runs.
                        if (schemaExists == 0)
                        {
                            dataGridViewProcese.Rows.Clear();
                            dataGridViewProcese.Rows.Add("EROARE", "Schema 'winmadmin' nu există în baza de date!", "");
                            MessageBox.Show("Schema 'winmadmin' nu a fost găsită în baza de date.", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Cursor.Current = Cursors.Default;
                            return;
                        }
                    }

                    // Analiză schemă specifică
                    dataGridViewProcese.Rows.Clear();
                    // The status row is cleared first, so this header block is the first content
                    // of the report.
                    dataGridViewProcese.Rows.Add("------------------------", "--------------------------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("ANALIZA OPTIMIZARE", "SCHEMA WINMADMIN", "");
                    dataGridViewProcese.Rows.Add("------------------------", "--------------------------------------------", "------------------------");

                    // 1. Verificare Primary Keys
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("1. Primary Keys", "Verificare tabele fara primary key...", "");
                        Application.DoEvents();

                        // This is an anti-join. The LEFT JOIN keeps every base table, and only
                        // tables without a PRIMARY KEY constraint have a NULL constraint_name.
                        // table_type excludes views. Because of ORDER BY with LIMIT 20, the first
                        // 20 names alphabetically are shown.
                        string pkQuery = @"
                            SELECT t.table_name
                            FROM information_schema.tables t
                            LEFT JOIN information_schema.table_constraints tc
                                ON t.table_schema = tc.table_schema
                                AND t.table_name = tc.table_name
                                AND tc.constraint_type = 'PRIMARY KEY'
                            WHERE t.table_schema = 'winmadmin'
                                AND t.table_type = 'BASE TABLE'
                                AND tc.constraint_name IS NULL
                            ORDER BY t.table_name
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(pkQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    dataGridViewProcese.Rows.Add(
                                        "  PK Lipsa",
                                        reader.GetString(0),
                                        "Adauga PRIMARY KEY");
                                }

                                // The LIMIT makes 20 the maximum row count, so exactly 20 is read
                                // as "maybe more" and adds the '...' row. A schema with exactly 20
                                // PK-less tables therefore also shows it. Zero rows gives an OK
                                // row, and 1 to 19 rows add nothing more.
                                if (issuesFound == 0)
                                {
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Toate tabelele au primary key", "");
                                }
                                else if (issuesFound == 20)
                                {
                                    dataGridViewProcese.Rows.Add("  ...", "Mai multe tabele fara PK (afisate primele 20)", "");
                                }
                            }
                        }
                    }
                    catch (Exception exPk)
                    {
                        // The error row is added for context, and the exception is rethrown to the
                        // outer catch, which shows a message box. Sections 2 to 7 then do not run.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 1", exPk.Message, "");
                        throw;
                    }

                    // 2. Verificare Indexes
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("2. Indexuri", "Verificare tabele fara indexuri suplimentare...", "");
                        Application.DoEvents();

                        // relkind 'r' limits the query to ordinary tables. NOT EXISTS drops a
                        // table as soon as it has any index that is not its primary key index, so
                        // a table whose only index is its PK is still reported. Sorting by total
                        // size fills the 20 slots with the largest such tables.
                        string indexQuery = @"
                            SELECT c.relname as tablename,
                                   pg_size_pretty(pg_total_relation_size(c.oid)) as size
                            FROM pg_class c
                            JOIN pg_namespace n ON n.oid = c.relnamespace
                            WHERE n.nspname = 'winmadmin'
                                AND c.relkind = 'r'
                                AND NOT EXISTS (
                                    SELECT 1 FROM pg_index idx
                                    JOIN pg_class ic ON ic.oid = idx.indexrelid
                                    WHERE idx.indrelid = c.oid
                                        AND NOT idx.indisprimary
                                )
                            ORDER BY pg_total_relation_size(c.oid) DESC
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(indexQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    dataGridViewProcese.Rows.Add(
                                        "  Index Lipsa",
                                        reader.GetString(0),
                                        $"Marime: {reader.GetString(1)}");
                                }

                                if (issuesFound == 0)
                                {
                                    // An OK row here means every ordinary table has at least one
                                    // non-primary index, or the schema has no tables.
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Toate tabelele au indexuri", "");
                                }
                                else if (issuesFound == 20)
                                {
                                    dataGridViewProcese.Rows.Add("  ...", "Mai multe tabele fara indexuri (afisate primele 20)", "");
                                }
                            }
                        }
                    }
                    catch (Exception exIdx)
                    {
                        // Same pattern as section 1: the error is shown as a row, then rethrown,
                        // and sections 3 to 7 are skipped.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 2", exIdx.Message, "");
                        throw;
                    }

                    // 3. Verificare Bloat (Table bloat)
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("3. Bloat", "Verificare tabele cu umflare (waste space)...", "");
                        Application.DoEvents();

                        // n_dead_tup comes from the cumulative statistics views, so the counts
                        // reflect activity since the last statistics reset. A table with 1000 or
                        // fewer dead rows is never listed. pg_total_relation_size includes indexes
                        // and TOAST data.
                        string bloatQuery = @"
                            SELECT relname as tablename,
                                   pg_size_pretty(pg_total_relation_size(relid)) as total_size,
                                   n_dead_tup as dead_tuples
                            FROM pg_stat_user_tables
                            WHERE schemaname = 'winmadmin'
                                AND n_dead_tup > 1000
                            ORDER BY n_dead_tup DESC
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(bloatQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    // n_dead_tup is bigint, hence GetInt64. :N0 adds group
                                    // separators for the current culture, so 15000 shows as 15,000
                                    // under en-US.
                                    dataGridViewProcese.Rows.Add(
                                        "  Bloat Detectat",
                                        reader.GetString(0),
                                        $"Dead tuples: {reader.GetInt64(2):N0}, Size: {reader.GetString(1)}");
                                }

                                if (issuesFound == 0)
                                {
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Nu există bloat semnificativ", "");
                                }
                                else
                                {
                                    // The recommendation row follows the list whenever at least
                                    // one table was found, and comes before any '...' row.
                                    dataGridViewProcese.Rows.Add("  Recomandare", "Ruleaza VACUUM ANALYZE pe aceste tabele", "");
                                    if (issuesFound == 20)
                                    {
                                        dataGridViewProcese.Rows.Add("  ...", "Mai multe tabele cu bloat (afisate primele 20)", "");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exBloat)
                    {
                        // After this row, the outer catch shows the message box and sections 4 to
                        // 7 are skipped.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 3", exBloat.Message, "");
                        throw;
                    }

                    // 4. Verificare VACUUM status
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("4. VACUUM Status", "Verificare tabele care necesita VACUUM...", "");
                        Application.DoEvents();

                        // 10485760 bytes is 10 MiB (10 × 1024 × 1024). A table is listed only when
                        // it is larger than that and neither a manual nor an automatic vacuum is
                        // recorded in the last 7 days; a NULL timestamp counts as never vacuumed.
                        // For example, a 50 MiB table autovacuumed 3 days ago is excluded even if
                        // it was never vacuumed manually.
                        string vacuumQuery = @"
                            SELECT relname as tablename,
                                   pg_size_pretty(pg_total_relation_size(relid)) as size,
                                   last_vacuum,
                                   last_autovacuum
                            FROM pg_stat_user_tables
                            WHERE schemaname = 'winmadmin'
                                AND pg_total_relation_size(relid) > 10485760
                                AND (last_vacuum IS NULL OR last_vacuum < NOW() - INTERVAL '7 days')
                                AND (last_autovacuum IS NULL OR last_autovacuum < NOW() - INTERVAL '7 days')
                            ORDER BY pg_total_relation_size(relid) DESC
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(vacuumQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    // The Last value comes from last_vacuum alone. 'Niciodata'
                                    // therefore means no manual VACUUM is recorded, even when an
                                    // autovacuum older than 7 days exists.
                                    string lastVacuum = reader.IsDBNull(2) ? "Niciodata" : reader.GetDateTime(2).ToString("yyyy-MM-dd HH:mm");
                                    dataGridViewProcese.Rows.Add(
                                        "  VACUUM Necesar",
                                        reader.GetString(0),
                                        $"Size: {reader.GetString(1)}, Last: {lastVacuum}");
                                }

                                if (issuesFound == 0)
                                {
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Toate tabelele sunt actualizate cu VACUUM", "");
                                }
                                else if (issuesFound == 20)
                                {
                                    dataGridViewProcese.Rows.Add("  ...", "Mai multe tabele necesita VACUUM (afisate primele 20)", "");
                                }
                            }
                        }
                    }
                    catch (Exception exVac)
                    {
                        // After this row, the outer catch shows the message box and sections 5 to
                        // 7 are skipped.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 4", exVac.Message, "");
                        throw;
                    }

                    // 5. Verificare Seq Scans (tabele cu multe scanări secvențiale)
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("5. Sequential Scans", "Verificare seq scans pe tabele mari...", "");
                        Application.DoEvents();

                        // A table qualifies only when it is above 10 MiB, has more than 100
                        // sequential scans, and has more sequential than index scans. If idx_scan
                        // is NULL, seq_scan > idx_scan is NULL and the row is dropped, so every
                        // returned row has a denominator above 100. Example: seq_scan 300 and
                        // idx_scan 100 give 100.0 × 300 / 400 = 75.00.
                        string seqScanQuery = @"
                            SELECT relname as tablename,
                                   seq_scan,
                                   idx_scan,
                                   pg_size_pretty(pg_total_relation_size(relid)) as size,
                                   ROUND(100.0 * seq_scan / NULLIF(seq_scan + idx_scan, 0), 2) as seq_scan_pct
                            FROM pg_stat_user_tables
                            WHERE schemaname = 'winmadmin'
                                AND pg_total_relation_size(relid) > 10485760
                                AND seq_scan > 100
                                AND seq_scan > idx_scan
                            ORDER BY seq_scan DESC
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(seqScanQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    // ROUND on numeric returns numeric, which is read with
                                    // GetDecimal. :F1 keeps one decimal, so 75.00 shows as 75.0%.
                                    // The seq_scan count is bigint and is formatted with group
                                    // separators.
                                    dataGridViewProcese.Rows.Add(
                                        "  Seq Scan Frecvent",
                                        reader.GetString(0),
                                        $"Seq: {reader.GetInt64(1):N0} ({reader.GetDecimal(4):F1}%), Size: {reader.GetString(3)}");
                                }

                                if (issuesFound == 0)
                                {
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Indexurile sunt folosite eficient", "");
                                }
                                else
                                {
                                    dataGridViewProcese.Rows.Add("  Recomandare", "Adauga indexuri pe coloanele folosite in WHERE/JOIN", "");
                                    if (issuesFound == 20)
                                    {
                                        dataGridViewProcese.Rows.Add("  ...", "Mai multe tabele cu seq scans (afisate primele 20)", "");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exSeq)
                    {
                        // After this row, the outer catch shows the message box and sections 6 and
                        // 7 are skipped.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 5", exSeq.Message, "");
                        throw;
                    }

                    // 6. Verificare Unused Indexes
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("6. Indexuri Nefolosite", "Verificare indexuri redundante...", "");
                        Application.DoEvents();

                        // idx_scan = 0 means the index has not been scanned since the last
                        // statistics reset. Unique and primary key indexes are excluded because
                        // they enforce constraints even when never scanned. Indexes of 1048576
                        // bytes (1 MiB) or less are ignored, and the largest come first.
                        string unusedIdxQuery = @"
                            SELECT s.schemaname || '.' || s.relname as table,
                                   s.indexrelname as index,
                                   pg_size_pretty(pg_relation_size(s.indexrelid)) as size
                            FROM pg_stat_user_indexes s
                            JOIN pg_index i ON s.indexrelid = i.indexrelid
                            WHERE s.schemaname = 'winmadmin'
                                AND s.idx_scan = 0
                                AND NOT i.indisunique
                                AND NOT i.indisprimary
                                AND pg_relation_size(s.indexrelid) > 1048576
                            ORDER BY pg_relation_size(s.indexrelid) DESC
                            LIMIT 20;";

                        using (NpgsqlCommand command = new NpgsqlCommand(unusedIdxQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                int issuesFound = 0;
                                while (reader.Read())
                                {
                                    issuesFound++;
                                    // The columns are reordered for display. The index name goes
                                    // in the middle column, and the schema-qualified table name
                                    // from column 0 goes in the details.
                                    dataGridViewProcese.Rows.Add(
                                        "  Index Nefolosit",
                                        reader.GetString(1),
                                        $"Table: {reader.GetString(0)}, Size: {reader.GetString(2)}");
                                }

                                if (issuesFound == 0)
                                {
                                    dataGridViewProcese.Rows.Add("  ✓ OK", "Toate indexurile sunt utilizate", "");
                                }
                                else
                                {
                                    // This recommendation follows the list only when at least one
                                    // unused index was found.
                                    dataGridViewProcese.Rows.Add("  Recomandare", "Considera stergerea acestor indexuri", "");
                                    if (issuesFound == 20)
                                    {
                                        dataGridViewProcese.Rows.Add("  ...", "Mai multe indexuri nefolosite (afisate primele 20)", "");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exUnused)
                    {
                        // After this row, the outer catch shows the message box and section 7 is
                        // skipped.
                        dataGridViewProcese.Rows.Add("  EROARE Sectiunea 6", exUnused.Message, "");
                        throw;
                    }

                    // 7. Statistici generale schema
                    try
                    {
                        dataGridViewProcese.Rows.Add("", "", "");
                        dataGridViewProcese.Rows.Add("7. Statistici Generale", "Schema winmadmin...", "");
                        Application.DoEvents();

                        // An aggregate with no GROUP BY returns one row, even for an empty schema.
                        // For zero tables SUM is NULL, and COALESCE turns it into 0, so
                        // pg_size_pretty prints a size rather than NULL, which GetString would
                        // reject. COUNT(*) is bigint, so it is read with GetInt64.
                        string statsQuery = @"
                            SELECT
                                COUNT(*) as total_tables,
                                pg_size_pretty(COALESCE(SUM(pg_total_relation_size(c.oid)), 0)) as total_size,
                                pg_size_pretty(COALESCE(SUM(pg_indexes_size(c.oid)), 0)) as indexes_size
                            FROM pg_class c
                            JOIN pg_namespace n ON n.oid = c.relnamespace
                            WHERE n.nspname = 'winmadmin'
                                AND c.relkind = 'r';";

                        using (NpgsqlCommand command = new NpgsqlCommand(statsQuery, connection))
                        {
                            using (NpgsqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    dataGridViewProcese.Rows.Add(
                                        "  Total Tabele",
                                        reader.GetInt64(0).ToString("N0"),
                                        "");
                                    // The total uses pg_total_relation_size, so it already
                                    // includes the index size shown on the next row; the two are
                                    // not meant to be added.
                                    dataGridViewProcese.Rows.Add(
                                        "  Marime Totala",
                                        reader.GetString(1),
                                        "Inclusiv indexuri");
                                    dataGridViewProcese.Rows.Add(
                                        "  Marime Indexuri",
                                        reader.GetString(2),
                                        "");
                                }
                            }
                        }
                    }
                    catch (Exception exStats)
                    {
                        // After this row, the outer catch shows the message box and the completion
                        // rows are not added.
                        dataGridViewProcese.Rows.Add("  EROARE Secțiunea 7", exStats.Message, "");
                        throw;
                    }

                    // Finalizare
                    dataGridViewProcese.Rows.Add("------------------------", "--------------------------------------------", "------------------------");
                    // These rows and the success box appear only when all seven sections finish
                    // without an exception.
                    dataGridViewProcese.Rows.Add("Status", "Analiza completa!", "");
                    MessageBox.Show("Analiza schemei winmadmin a fost finalizata cu succes!", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // This catches connection and Open failures plus any section error rethrown above.
                // The failing section's error row stays in the grid next to this message.
                MessageBox.Show("Eroare la analiza schemei: " + ex.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // This runs after success, after the early return for a missing schema, and after
                // any error.
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnAnalizaWinmadmin_Leave(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs one statement with no result set and disposes the command afterwards. Server errors
        /// propagate unchanged to the caller.
        /// </summary>
        private void ExecuteNonQuery(NpgsqlConnection connection, string commandText)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection))
            {
                // The explicit 300 seconds applies to this command whatever command timeout the
                // connection string carries.
                command.CommandTimeout = 300; // 5 minute timeout
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates nine tables and two secondary indexes in tpcc_test, in an order dictated by the
        /// foreign keys. Warehouse comes before district, district before customer, customer before
        /// orders, and orders before new_order. Warehouse and item come before stock, orders and
        /// stock before order_line, and customer and district before history. The schema must
        /// already exist and none of the tables may. A plain CREATE TABLE fails on an existing
        /// table, and tables created earlier stay unless a surrounding transaction is rolled back.
        /// History is the only table without a primary key.
        /// </summary>
        private void CreareTabeleTPC(NpgsqlConnection connection)
        {
            // Warehouse table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.warehouse (
                    w_id INTEGER PRIMARY KEY,
                    w_name VARCHAR(10),
                    w_street_1 VARCHAR(20),
                    w_street_2 VARCHAR(20),
                    w_city VARCHAR(20),
                    w_state CHAR(2),
                    w_zip CHAR(9),
                    w_tax DECIMAL(4,4),
                    w_ytd DECIMAL(12,2)
                );
            ");

            // District table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.district (
                    d_id INTEGER,
                    d_w_id INTEGER,
                    d_name VARCHAR(10),
                    d_street_1 VARCHAR(20),
                    d_street_2 VARCHAR(20),
                    d_city VARCHAR(20),
                    d_state CHAR(2),
                    d_zip CHAR(9),
                    d_tax DECIMAL(4,4),
                    d_ytd DECIMAL(12,2),
                    d_next_o_id INTEGER,
                    PRIMARY KEY (d_w_id, d_id),
                    FOREIGN KEY (d_w_id) REFERENCES tpcc_test.warehouse(w_id)
                );
            ");

            // Customer table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.customer (
                    c_id INTEGER,
                    c_d_id INTEGER,
                    c_w_id INTEGER,
                    c_first VARCHAR(16),
                    c_middle CHAR(2),
                    c_last VARCHAR(16),
                    c_street_1 VARCHAR(20),
                    c_street_2 VARCHAR(20),
                    c_city VARCHAR(20),
                    c_state CHAR(2),
                    c_zip CHAR(9),
                    c_phone CHAR(16),
                    c_since TIMESTAMP,
                    c_credit CHAR(2),
                    c_credit_lim DECIMAL(12,2),
                    c_discount DECIMAL(4,4),
                    c_balance DECIMAL(12,2),
                    c_ytd_payment DECIMAL(12,2),
                    c_payment_cnt INTEGER,
                    c_delivery_cnt INTEGER,
                    c_data TEXT,
                    PRIMARY KEY (c_w_id, c_d_id, c_id),
                    FOREIGN KEY (c_w_id, c_d_id) REFERENCES tpcc_test.district(d_w_id, d_id)
                );
            ");

            // Orders table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.orders (
                    o_id INTEGER,
                    o_d_id INTEGER,
                    o_w_id INTEGER,
                    o_c_id INTEGER,
                    o_entry_d TIMESTAMP,
                    o_carrier_id INTEGER,
                    o_ol_cnt INTEGER,
                    o_all_local INTEGER,
                    PRIMARY KEY (o_w_id, o_d_id, o_id),
                    FOREIGN KEY (o_w_id, o_d_id, o_c_id) REFERENCES tpcc_test.customer(c_w_id, c_d_id, c_id)
                );
            ");

            // New order table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.new_order (
                    no_o_id INTEGER,
                    no_d_id INTEGER,
                    no_w_id INTEGER,
                    PRIMARY KEY (no_w_id, no_d_id, no_o_id),
                    FOREIGN KEY (no_w_id, no_d_id, no_o_id) REFERENCES tpcc_test.orders(o_w_id, o_d_id, o_id)
                );
            ");

            // Item table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.item (
                    i_id INTEGER PRIMARY KEY,
                    i_im_id INTEGER,
                    i_name VARCHAR(24),
                    i_price DECIMAL(5,2),
                    i_data VARCHAR(50)
                );
            ");

            // Stock table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.stock (
                    s_i_id INTEGER,
                    s_w_id INTEGER,
                    s_quantity INTEGER,
                    s_dist_01 CHAR(24),
                    s_dist_02 CHAR(24),
                    s_dist_03 CHAR(24),
                    s_dist_04 CHAR(24),
                    s_dist_05 CHAR(24),
                    s_dist_06 CHAR(24),
                    s_dist_07 CHAR(24),
                    s_dist_08 CHAR(24),
                    s_dist_09 CHAR(24),
                    s_dist_10 CHAR(24),
                    s_ytd INTEGER,
                    s_order_cnt INTEGER,
                    s_remote_cnt INTEGER,
                    s_data VARCHAR(50),
                    PRIMARY KEY (s_w_id, s_i_id),
                    FOREIGN KEY (s_w_id) REFERENCES tpcc_test.warehouse(w_id),
                    FOREIGN KEY (s_i_id) REFERENCES tpcc_test.item(i_id)
                );
            ");

            // Order line table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.order_line (
                    ol_o_id INTEGER,
                    ol_d_id INTEGER,
                    ol_w_id INTEGER,
                    ol_number INTEGER,
                    ol_i_id INTEGER,
                    ol_supply_w_id INTEGER,
                    ol_delivery_d TIMESTAMP,
                    ol_quantity INTEGER,
                    ol_amount DECIMAL(6,2),
                    ol_dist_info CHAR(24),
                    PRIMARY KEY (ol_w_id, ol_d_id, ol_o_id, ol_number),
                    FOREIGN KEY (ol_w_id, ol_d_id, ol_o_id) REFERENCES tpcc_test.orders(o_w_id, o_d_id, o_id),
                    FOREIGN KEY (ol_supply_w_id, ol_i_id) REFERENCES tpcc_test.stock(s_w_id, s_i_id)
                );
            ");

            // History table
            ExecuteNonQuery(connection,
            @"
                CREATE TABLE tpcc_test.history (
                    h_c_id INTEGER,
                    h_c_d_id INTEGER,
                    h_c_w_id INTEGER,
                    h_d_id INTEGER,
                    h_w_id INTEGER,
                    h_date TIMESTAMP,
                    h_amount DECIMAL(6,2),
                    h_data VARCHAR(24),
                    FOREIGN KEY (h_c_w_id, h_c_d_id, h_c_id) REFERENCES tpcc_test.customer(c_w_id, c_d_id, c_id),
                    FOREIGN KEY (h_w_id, h_d_id) REFERENCES tpcc_test.district(d_w_id, d_id)
                );
            ");

            // Create indexes
            ExecuteNonQuery(connection,
            @"CREATE INDEX idx_customer_name ON tpcc_test.customer(c_w_id, c_d_id, c_last, c_first);");

            // Both indexes need customer and orders to exist, so they run last. idx_customer_name
            // serves lookups by last name within a warehouse and district, ordered by first name.
            // idx_orders_customer keeps each customer's orders in descending o_id, so an index
            // scan reaches that customer's highest order id first.
            ExecuteNonQuery(connection,
            @"CREATE INDEX idx_orders_customer ON tpcc_test.orders(o_w_id, o_d_id, o_c_id, o_id DESC);");
        }
    }
}
