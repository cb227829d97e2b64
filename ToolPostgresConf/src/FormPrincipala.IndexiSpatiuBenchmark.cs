/*
 * Fills the shared dataGridViewProcese with one of three PostgreSQL reports, each built by its own
 * button handler. The reports are the b-tree indexes whose leaf fragmentation or free space passes
 * 20% in the schema chosen in comboBoxFirme, the total on-disk size of each schema, and a TPC-C
 * style run whose metrics can be saved to CSV. Each handler clears the grid's rows and columns and
 * errorDetailsByRow, and resets showingSpaceUtilization, before building its own columns, so each
 * view starts from an empty grid. The index report keeps a ready REINDEX INDEX CONCURRENTLY
 * statement in the Tag of each row's button cell. All database work runs on the UI thread, under a
 * wait cursor.
 */
namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        // procedura : btnIndexiFragmentati_Click
        // procedura care:
        //  - populează DataGrid cu indexii fragmentați
        //  - coloane: Schema, Tabel, Index, Dimensiune, Fragmentare, Bloat
        //  - buton inline pentru REINDEX CONCURRENTLY individual
        // ---------------------------------------------------------------------
        private void btnIndexiFragmentati_Click(object sender, EventArgs e)
        {
            // Curăță datele anterioare
            dataGridViewProcese!.Rows.Clear();
            // Columns are removed as well as rows because each report defines its own column set.
            // The ! on the line above only silences the compiler's null warning and performs no
            // check at run time.
            dataGridViewProcese.Columns.Clear();
            // The per-row error details and both view flags are reset before the schema check can
            // return early, so even a cancelled check leaves no state from the previous view.
            errorDetailsByRow.Clear();
            showingSQLAnalysis = false;
            showingSpaceUtilization = false; // Reset flag - nu mai afișăm spațiu ocupat
            // The wait cursor is put back by hand before the warning, no-result and error boxes,
            // so a normal pointer shows while those dialogs wait; the finally block restores it
            // again on every path.
            Cursor.Current = Cursors.WaitCursor;
            // Preia schema selectată
            string schema = comboBoxFirme.SelectedItem?.ToString();
            // SelectedItem?.ToString() yields null when nothing is selected. Both null and an
            // empty string stop here, before any connection is opened.
            if (string.IsNullOrEmpty(schema))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
                    "Vă rugăm să selectați o schemă din lista de firme.",
                    "Schema neselectată",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }
            try
            {
                // Everything from opening the connection to the journal line sits in one try. A
                // failed open, a missing permission or a pgstatindex error therefore all end in
                // the same error box.
                using (var connection = new Npgsql.NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();

                    // Verifică dacă extensia pgstattuple este instalată
                    using (var checkExtensionCmd = new Npgsql.NpgsqlCommand(
                        "SELECT COUNT(*) FROM pg_extension WHERE extname = 'pgstattuple';",
                        connection
                    ))
                    {
                        // COUNT(*) returns bigint, which Npgsql hands back as a boxed long, so the
                        // direct unboxing cast matches. A count of 0 means pgstatindex is not
                        // available in this database, and the report query would fail without it.
                        long extensionCount = (long)checkExtensionCmd.ExecuteScalar();

                        if (extensionCount == 0)
                        {
                            Cursor.Current = Cursors.Default;
                            MessageBox.Show(
                                "Extensia 'pgstattuple' nu este instalată.\n\n" +
                                "Pentru a verifica fragmentarea indexilor, rulați:\n" +
                                "CREATE EXTENSION pgstattuple;",
                                "Extensie lipsă",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning
                            );
                            // Returning here, inside the try, still runs the finally but skips the
                            // journal entry at the end, so only a check that finished is logged.
                            return;
                        }
                    }

                    // SQL pentru a detecta indexii fragmentați folosind pgstatindex
                    using (var fragmentedIndexCommand = new Npgsql.NpgsqlCommand(
                        @"
                        SELECT
                            i.schemaname,
                            i.relname AS tablename,
                            i.indexrelname,
                            pg_size_pretty(pg_relation_size(i.indexrelid)) as index_size,
                            pg_relation_size(i.indexrelid) as index_size_bytes,
                            s.leaf_fragmentation,
                            s.avg_leaf_density,
                            100 - s.avg_leaf_density as bloat_percent
                        FROM pg_stat_user_indexes i
                        JOIN pg_class ic ON ic.oid = i.indexrelid
                        JOIN pg_am am ON am.oid = ic.relam
                        -- pgstatindex reads only b-tree indexes: any other gets NULL, and its row drops out below
                        CROSS JOIN LATERAL pgstatindex(CASE WHEN am.amname = 'btree' THEN i.indexrelid END) s
                        WHERE i.schemaname = @schema
                        AND (s.leaf_fragmentation > 20 OR (100 - s.avg_leaf_density) > 20)
                        ORDER BY s.leaf_fragmentation DESC, (100 - s.avg_leaf_density) DESC;",
                        connection
                    ))
                    {
                        // The schema travels as a bound parameter, so the name taken from the
                        // combo box is never spliced into the SQL text.
                        fragmentedIndexCommand.Parameters.AddWithValue("schema", schema);
                        // pgstatindex reads every page of each index it inspects, so a schema with
                        // large indexes can take minutes; 600 seconds raises the command limit for
                        // this one query.
                        fragmentedIndexCommand.CommandTimeout = 600;

                        // The columns are built only after ExecuteReader succeeds, so a query that
                        // fails leaves the grid with no headers at all.
                        using (var reader = fragmentedIndexCommand.ExecuteReader())
                        {
                            // Adaugă coloanele
                            dataGridViewProcese.Columns.Add("Schema", "Schema");
                            dataGridViewProcese.Columns.Add("Tabel", "Tabel");
                            dataGridViewProcese.Columns.Add("Index", "Index");
                            dataGridViewProcese.Columns.Add("Dimensiune", "Dimensiune");
                            dataGridViewProcese.Columns.Add("Fragmentare", "Fragmentare Leaf (%)");
                            dataGridViewProcese.Columns.Add("Bloat", "Bloat (%)");
                            dataGridViewProcese.Columns.Add("RecomandareReindex", "Recomandare");

                            // Coloana cu buton inline pentru REINDEX CONCURRENTLY
                            var btnReindexColumn = new DataGridViewButtonColumn();
                            btnReindexColumn.Name = "BtnReindex";
                            btnReindexColumn.HeaderText = "Actiune REINDEX";
                            btnReindexColumn.Text = ">> REINDEX";
                            btnReindexColumn.UseColumnTextForButtonValue = false; // Butonul afișează valoarea din celula fiecărui rând
                            btnReindexColumn.Width = 150;
                            dataGridViewProcese.Columns.Add(btnReindexColumn);

                            // Configurare DataGridView
                            dataGridViewProcese.RowHeadersVisible = false;
                            dataGridViewProcese.AllowUserToAddRows = false;
                            dataGridViewProcese.AllowUserToDeleteRows = false;

                            // Setează lățimea coloanelor
                            dataGridViewProcese.Columns[0].Width = 100;  // Schema
                            dataGridViewProcese.Columns[1].Width = 150; // Tabel
                            dataGridViewProcese.Columns[2].Width = 200;  // Index
                            dataGridViewProcese.Columns[3].Width = 100; // Dimensiune
                            dataGridViewProcese.Columns[4].Width = 120;  // Fragmentare
                            dataGridViewProcese.Columns[5].Width = 100;  // Bloat
                            // Recomandare takes whatever width the fixed columns leave. The button
                            // column at index 7 keeps the 150 set when it was created.
                            dataGridViewProcese.Columns[6].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                            // Toate coloanele read-only, mai puțin butoanele
                            for (int i = 0; i < 7; i++)
                            {
                                dataGridViewProcese.Columns[i].ReadOnly = true;
                            }

                            // Counts the rows added; the count decides which summary box follows
                            // the loop.
                            int rowCount = 0;
                            while (reader.Read())
                            {
                                string schemaName = reader.GetString(0);
                                string tableName = reader.GetString(1);
                                string indexName = reader.GetString(2);
                                string indexSize = reader.GetString(3);
                                // Ordinal 5 is leaf_fragmentation and ordinal 7 is bloat_percent,
                                // which SQL computes as 100 - avg_leaf_density. Both are rounded
                                // to two decimals before the thresholds are tested, so a raw
                                // 30.004 becomes 30.00 and lands in the moderate band, not the one
                                // above 30.
                                double fragmentation = Math.Round(reader.GetDouble(5), 2);
                                double bloat = Math.Round(reader.GetDouble(7), 2);

                                // Determină recomandarea
                                string recomandare = "";
                                // Either metric on its own decides the band. With fragmentation 45
                                // and bloat 25, neither is over 50 but 45 is over 30, so the row
                                // gets the middle text. With 10 and 22, the row reached the grid
                                // only because bloat passed the SQL filter of 20, and it gets the
                                // moderate text.
                                if (fragmentation > 50 || bloat > 50)
                                {
                                    recomandare = "[!] URGENT - Reindexare necesara!";
                                }
                                else if (fragmentation > 30 || bloat > 30)
                                {
                                    recomandare = "[*] Recomandata reindexare";
                                }
                                else
                                {
                                    recomandare = "[+] Atenție - fragmentare moderată";
                                }

                                // Adaugă rândul cu valoarea butonului
                                int rowIndex = dataGridViewProcese.Rows.Add(
                                    schemaName,
                                    tableName,
                                    indexName,
                                    indexSize,
                                    fragmentation.ToString("N2"),
                                    bloat.ToString("N2"),
                                    recomandare,
                                    ">> REINDEX" // Textul afișat pe butonul inline
                                );

                                // Memorează comanda REINDEX în Tag-ul butonului
                                string reindexCommand = $"REINDEX INDEX CONCURRENTLY \"{schemaName.Replace("\"", "\"\"")}\".\"{indexName.Replace("\"", "\"\"")}\";";
                                // The statement is kept in the Tag of cell 7, the button column,
                                // rather than in a visible cell. Doubling each embedded double
                                // quote keeps the quoted identifiers whole: an index named a"b
                                // becomes "a""b". PostgreSQL only runs REINDEX ... CONCURRENTLY
                                // outside a transaction block.
                                dataGridViewProcese.Rows[rowIndex].Cells[7].Tag = reindexCommand;

                                // Colorează rândul în funcție de severitate
                                if (fragmentation > 50 || bloat > 50)
                                {
                                    // The colour tests repeat the recommendation thresholds, so
                                    // red rows carry the URGENT text and yellow rows the middle
                                    // text. Moderate rows keep the default background.
                                    dataGridViewProcese.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightCoral;
                                }
                                else if (fragmentation > 30 || bloat > 30)
                                {
                                    dataGridViewProcese.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightYellow;
                                }

                                rowCount++;
                            }

                            // Zero rows also covers a schema whose indexes are all non-b-tree,
                            // because the query drops those rows. In that case only the column
                            // headers stay in the grid.
                            if (rowCount == 0)
                            {
                                Cursor.Current = Cursors.Default;
                                MessageBox.Show(
                                    $"FELICITARI!\n\n" +
                                    $"Nu exista indexi cu fragmentare semnificativa in schema '{schema}'.\n\n" +
                                    $"Criteriile de verificare:\n" +
                                    $"- Fragmentare leaf > 20%\n" +
                                    $"- Bloat > 20%\n\n" +
                                    $"Toti indexii sunt in stare buna!",
                                    "Nu este nevoie de reindexare",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information
                                );
                            }
                            else
                            {
                                MessageBox.Show(
                                    $"Au fost gasiti {rowCount} indexi cu fragmentare semnificativa.\n\n" +
                                    $"[ROSU] = Fragmentare > 50% (URGENT)\n" +
                                    $"[GALBEN] = Fragmentare > 30% (Recomandata)\n" +
                                    $"[ALB] = Fragmentare 20-30% (Moderata)\n\n" +
                                    $"Apasati butonul '>> REINDEX' pentru reindexare individuala.",
                                    "Indexi fragmentati gasiti",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information
                                );
                            }
                        }
                    }
                    connection.Close();
                }

                // Reached only after the reader and the connection have closed without an
                // exception.
                AdaugaInJurnal("Verificare indexi fragmentati in schema '" + schema + "'");
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
                    $"Eroare la verificarea indexilor:\n\n{ex.Message}\n\n" +
                    $"Verificați:\n" +
                    $"• Conexiunea la baza de date\n" +
                    $"• Extensia pgstattuple este instalată\n" +
                    $"• Permisiunile pentru schema selectată",
                    "Eroare",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                // The error is both shown and written to the journal, using ex.Message only.
                AdaugaInJurnal($"EROARE verificare indexi fragmentati: {ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        // procedura : btnSpatiuScheme_Click
        // ---------------------------------------------------------------------
        private void btnSpatiuScheme_Click(object sender, EventArgs e)
        {
            // Curăță datele anterioare
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Conexiune la server
                using var connection = new Npgsql.NpgsqlConnection(GetConnectionString());

                // The using declaration disposes the connection when the method leaves, whether
                // through the return below or through the catch.
                connection.Open();

                // SQL pentru obținerea sizei pe schemă
                var schemaSizeQuery = new Npgsql.NpgsqlCommand
                {
                    Connection = connection,
                    CommandText = @"SELECT
                                  n.nspname AS schema_name,
                                  pg_size_pretty(SUM(pg_total_relation_size(c.oid))) AS total_size
                                  FROM pg_class c
                                  JOIN pg_namespace n ON n.oid = c.relnamespace
                                  WHERE n.nspname NOT IN ('pg_catalog', 'information_schema') --and c.relname = 'npart'
                                  AND c.relkind IN ('r','m','t','p') -- doar tabele: normale, materializate, TOAST, partitioned
                                  GROUP BY n.nspname
                                  ORDER BY SUM(pg_total_relation_size(c.oid)) DESC;"
                };

                dataGridViewProcese.Rows.Clear();
                Cursor.Current = Cursors.WaitCursor;

                // The query sums sizes over every matching relation in every user schema, which
                // can be slow on large catalogs; the limit is raised to 600 seconds.
                schemaSizeQuery.CommandTimeout = 600;

                // For each schema the query sums pg_total_relation_size, which includes each
                // table's indexes and TOAST data. TOAST tables live in the pg_toast namespace, so
                // they form a row of their own. A partitioned parent has no storage, so its size
                // comes from its partitions, which are counted as ordinary tables. Rows are sorted
                // by the byte sum, not by the pretty text, so 10 GB ranks above 900 MB even though
                // '9' sorts after '1' as text.
                var schemaReader = schemaSizeQuery.ExecuteReader();
                // Adaugă coloanele pentru schema size

                dataGridViewProcese.ColumnCount = 2;
                dataGridViewProcese.Columns[0].Name = "Nume schema";
                dataGridViewProcese.Columns[1].Name = "Total ocupat";

                // Setează stil diferit pentru coloana Total ocupat
                dataGridViewProcese.Columns[1].DefaultCellStyle.BackColor = Color.LightBlue;
                dataGridViewProcese.Columns[1].DefaultCellStyle.ForeColor = Color.DarkRed;

                // Configurare DataGridView - lățime coloane identică
                dataGridViewProcese.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                dataGridViewProcese.ReadOnly = true;

                // Adaugă rândurile pentru schema size
                while (schemaReader.Read())
                {
                    // Each row takes the reader's two values as they come: the schema name and the
                    // pretty size text.
                    dataGridViewProcese.Rows.Add(
                        schemaReader[0],
                        schemaReader[1]
                    );
                }

                connection.Close();
                return;
            }
            catch (Exception ex)
            {
                // Every exception here is reported as a connection or login problem on the
                // port entered, followed by the server's own message.
                string mesaj = $"Nu m-am putut conectat la baza locala pe portul {tBPort.Text}. User si parola posibil sa nu fie corecte!\n{ex.Message}";
                MessageBox.Show(mesaj);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        private void btnSpatiuScheme_Leave(object sender, EventArgs e)
        {

        }

        // procedura : btnTPCC_Click
        // Implementează TPC-C Benchmark standard pentru testare System Throughput si Response Time
        // ---------------------------------------------------------------------
        private void btnTPCC_Click(object sender, EventArgs e)
        {
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Ia host-ul din comboBoxHost
                string host = ExtrageHost(comboBoxHost.Text);
                // ExtrageHost receives the combo box text. An empty or null result falls back to
                // localhost.
                if (string.IsNullOrEmpty(host))
                {
                    host = "localhost";
                }

                // Creează conexiunea
                string connString = new System.Data.Common.DbConnectionStringBuilder { ["Host"] = host, ["Port"] = tBPort.Text, ["Database"] = "postgres", ["User ID"] = tBUtilizator.Text, ["Password"] = tBParola.Text, ["Timeout"] = 120, ["CommandTimeout"] = 300 }.ConnectionString;
                // The builder above quotes any value containing ; or =, so a password cannot split
                // the string. It always targets the postgres database, waits up to 120 seconds to
                // connect (Timeout) and gives each command 300 seconds (CommandTimeout).
                dataGridViewProcese.Rows.Clear();
                dataGridViewProcese.Columns.Clear();

                // Configurare DataGridView pentru TPC-C Benchmark
                dataGridViewProcese.ColumnCount = 2;
                dataGridViewProcese.Columns[0].Name = "Metric";
                dataGridViewProcese.Columns[1].Name = "Valoare";
                dataGridViewProcese.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                dataGridViewProcese.ReadOnly = true;

                // Afiseaza status initial
                dataGridViewProcese.Rows.Add("Status", "Inițializare TPC-C Benchmark...");
                // DoEvents lets the form paint the new status row before the blocking work that
                // follows on the UI thread. It also lets other queued input, such as further
                // clicks, be handled in the meantime.
                Application.DoEvents();

                using (var conn = new Npgsql.NpgsqlConnection(connString))
                {
                    // Every step below, from creating the schema to the final drop, runs on this
                    // one connection.
                    conn.Open();
                    
                    // Pas 1: Creare schemă test
                    dataGridViewProcese.Rows.Add("Pas 1", "Crearea schemei tpcc_test...");
                    Application.DoEvents();                    
                    // Dropping with CASCADE first removes any existing tpcc_test together with its
                    // contents, so each run starts from an empty schema. The IF NOT EXISTS on the
                    // next line then never finds one.
                    ExecuteNonQuery(conn, "DROP SCHEMA IF EXISTS tpcc_test CASCADE;");
                    ExecuteNonQuery(conn, "CREATE SCHEMA IF NOT EXISTS tpcc_test;");

                    // Pas 2: Crearea tabelelor TPC-C
                    dataGridViewProcese.Rows.Add("Pas 2", "Crearea tabelelor...");
                    Application.DoEvents();
                    CreareTabeleTPC(conn);

                    // Pas 3: Populare datelor initiale
                    dataGridViewProcese.Rows.Add("Pas 3", "Populare date inițiale...");
                    Application.DoEvents();
                    int numWarehouses = 2;
                    // The same numWarehouses goes to PopulareDateTPC, to the results grid and to
                    // the CSV, so the reported value matches the one used.
                    PopulareDateTPC(conn, numWarehouses);

                    // Pas 4: Rularea benchmark-ului
                    dataGridViewProcese.Rows.Add("Pas 4", "Rulare tranzacții TPC-C...");
                    Application.DoEvents();
                    int numTransactions = 100;
                    // The dictionary is read below by fixed keys. A missing key throws
                    // KeyNotFoundException, which the catch reports as a benchmark error, and the
                    // cleanup drop is then skipped.
                    Dictionary<string, string> results = RulareBenchmarkTPC(conn, numTransactions);

                    // Afiseaza rezultate
                    dataGridViewProcese.Rows.Clear();

                    dataGridViewProcese.Rows.Add("------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("TPC-C BENCHMARK RESULTS", "");
                    dataGridViewProcese.Rows.Add("------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("Warehouses", numWarehouses.ToString());
                    dataGridViewProcese.Rows.Add("Tranzacții totale", results["total_transactions"]);
                    dataGridViewProcese.Rows.Add("Tranzacții reușite", results["successful_transactions"]);
                    dataGridViewProcese.Rows.Add("Tranzacții eșuate", results["failed_transactions"]);
                    dataGridViewProcese.Rows.Add("------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("Timp total (secunde)", results["total_time"]);
                    dataGridViewProcese.Rows.Add("TPS (tranzacții/sec)", results["tps"]);
                    dataGridViewProcese.Rows.Add("Timp mediu/tranzacție (ms)", results["avg_latency"]);
                    dataGridViewProcese.Rows.Add("------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("New-Order TPS", results["neworder_tps"]);
                    dataGridViewProcese.Rows.Add("Payment TPS", results["payment_tps"]);
                    dataGridViewProcese.Rows.Add("Order-Status TPS", results["orderstatus_tps"]);
                    dataGridViewProcese.Rows.Add("Delivery TPS", results["delivery_tps"]);
                    dataGridViewProcese.Rows.Add("Stock-Level TPS", results["stocklevel_tps"]);
                    dataGridViewProcese.Rows.Add("------------------------", "------------------------");
                    dataGridViewProcese.Rows.Add("Cleanup", "Ștergere schema de test...");
                    Application.DoEvents();
                    // If any earlier step throws, control jumps to the catch and tpcc_test is not
                    // dropped here; the DROP at the start of the next run removes it.
                    ExecuteNonQuery(conn, "DROP SCHEMA IF EXISTS tpcc_test CASCADE;");

                    MessageBox.Show("TPC-C Benchmark finalizat cu succes!", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Optiune de salvare CSV
                    if (MessageBox.Show("Doriți să salvați rezultatele testului de benchmark în format CSV?",
                        "Salvare rezultate benchmark", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // The CSV option is offered only after a run and cleanup that both
                        // succeeded. It receives the same dictionary and counts shown in the grid.
                        SalvareRezultateBenchmarkCSV(results, numWarehouses, numTransactions);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any step are shown here but not written to the journal.
                MessageBox.Show($"Eroare la rularea TPC-C Benchmark: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // procedura pentru salvarea rezultatelor benchmark in format CSV
        private void SalvareRezultateBenchmarkCSV(Dictionary<string, string> rezultate, int numWarehouses, int numTransactions)
        {
            // The whole save sits in a try, so a refused path or a missing dictionary key ends in
            // an error box instead of reaching the caller.
            try
            {
                // Configurare dialog pentru salvare
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                // The suggested name carries the local time as yyyyMMdd_HHmmss, so repeated saves
                // get distinct default names down to the second.
                saveFileDialog.FileName = $"TPC-C_Benchmark_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                saveFileDialog.Title = "Salvați rezultatele benchmark-ului TPC-C";

                // Cancelling the dialog writes nothing and shows no message.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Construire CSV
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.UTF8))
                    {
                        // Header
                        writer.WriteLine("TPC-C BENCHMARK RESULTS");
                        // The writer opened with append set to false, so a chosen existing file is
                        // overwritten. Encoding.UTF8 makes it write a byte order mark before the
                        // text, so the diacritics in the labels can be recognised as UTF-8.
                        writer.WriteLine($"Data/Ora,{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                        // The server line shows the host from the combo box with the port field.
                        writer.WriteLine($"Server,{ExtrageHost(comboBoxHost.Text)}:{tBPort.Text}");
                        // The database is written as the fixed postgres because btnTPCC_Click
                        // always connects to that database.
                        writer.WriteLine($"Database,postgres");
                        writer.WriteLine($"User,{tBUtilizator.Text}");
                        // Blank lines separate the header block from each section.
                        writer.WriteLine();

                        // Configurare test
                        writer.WriteLine("Metrica,Valoare");
                        // Section titles end in a comma, which gives them an empty second field,
                        // so every data line keeps the two columns Metrica,Valoare.
                        writer.WriteLine("=== CONFIGURARE TEST ===,");
                        writer.WriteLine($"Warehouses,{numWarehouses}");
                        writer.WriteLine($"Tranzacții totale,{rezultate["total_transactions"]}");
                        writer.WriteLine();

                        // Rezultate generale
                        writer.WriteLine("=== REZULTATE GENERALE ===,");
                        writer.WriteLine($"Tranzacții reușite,{rezultate["successful_transactions"]}");
                        writer.WriteLine($"Tranzacții eșuate,{rezultate["failed_transactions"]}");
                        writer.WriteLine($"Timp total (secunde),{rezultate["total_time"]}");
                        writer.WriteLine($"TPS (tranzacții/sec),{rezultate["tps"]}");
                        writer.WriteLine($"Timp mediu/tranzacție (ms),{rezultate["avg_latency"]}");
                        writer.WriteLine();

                        // Performanta per tip tranzactie
                        writer.WriteLine("=== PERFORMANȚA PER TIP TRANZACȚIE ===,");
                        writer.WriteLine($"New-Order TPS,{rezultate["neworder_tps"]}");
                        writer.WriteLine($"Payment TPS,{rezultate["payment_tps"]}");
                        writer.WriteLine($"Order-Status TPS,{rezultate["orderstatus_tps"]}");
                        writer.WriteLine($"Delivery TPS,{rezultate["delivery_tps"]}");
                        writer.WriteLine($"Stock-Level TPS,{rezultate["stocklevel_tps"]}");
                        writer.WriteLine();

                        // Informații hardware
                        writer.WriteLine("=== INFORMA?II SISTEM ===,");
                        // The system figures are copied from the text boxes as they read at save
                        // time; nothing is measured here.
                        writer.WriteLine($"RAM totala (MB),{textBoxMemorieRAMTotala.Text}");
                        writer.WriteLine($"RAM disponibila (MB),{textBoxMemorieRAMDisponibila.Text}");
                        writer.WriteLine($"Disc,{textBoxNumeDisc.Text}");
                        writer.WriteLine($"Tip disc,{textBoxTipDisc.Text}");
                        writer.WriteLine($"Viteza scriere disc,{textBoxVitezaScriereDisc.Text}");
                        writer.WriteLine($"Viteza citire disc,{textBoxVitezaCitireDisc.Text}");
                        writer.WriteLine();

                        // Footer
                        writer.WriteLine($"Generat cu PGConf Tool,{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    }

                    // The message is shown after the using block has closed the writer, and it
                    // names the path chosen in the dialog.
                    MessageBox.Show($"Rezultatele au fost salvate cu succes în:\n{saveFileDialog.FileName}",
                        "Salvare reușită", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la salvarea fișierului CSV: {ex.Message}",
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // procedura : btnTPCC_Leave

        private void btnTPCC_Leave(object sender, EventArgs e)
        {
        }
    }
}
