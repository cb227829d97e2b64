/*
 * Builds a slow-query report from pg_stat_statements in the shared process grid. The click handler
 * clears the grid and its per-row error map, then rebuilds eight columns. It writes light-blue
 * info rows about the database and its statistics window, then appends up to 20 statements whose
 * mean execution time is over 1000 ms. The info rows come from a separate query inside a nested
 * try, so a failure there becomes a yellow warning row and the slow-query listing still runs. When
 * the handler finishes it sets showingSQLAnalysis, logs the count through AdaugaInJurnal, and
 * shows a dedicated setup message when the statistics view does not exist.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {

        /// <summary>
        /// Runs synchronously on the UI thread. Both queries share one connection, and the grid is
        /// filled row by row as each reader advances.
        /// </summary>
        private void btnAnalizaSQL_Click(object sender, EventArgs e)
        {
            // Clear existing rows (columns will be set below for SQL Analysis)
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            // errorDetailsByRow is keyed to the previous grid contents, so it is emptied together
            // with the rows to keep stale entries from matching the new row positions.
            errorDetailsByRow.Clear();
            // The grid is about to hold query rows, so the space-utilization flag is dropped
            // before any early return can leave the grid empty.
            showingSpaceUtilization = false;

            // Every exit path below puts the default cursor back itself, because there is no
            // finally block.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                string connString = GetConnectionString();
                // A null or empty string means there is no active connection. The handler returns
                // before any columns exist, which leaves the grid blank.
                if (string.IsNullOrEmpty(connString))
                {
                    MessageBox.Show("Nu există conexiune activă la baza de date. Conectați-vă mai întâi.",
                        "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Cursor.Current = Cursors.Default;
                    return;
                }

                // Query pentru a încărca cele mai lente 20 SQL-uri din pg_stat_statements
                string sqlAnalysis = @"
                    SELECT
                        queryid,
                        SUBSTRING(query, 1, 200) as query_preview,
                        calls,
                        ROUND(total_exec_time::numeric / 1000, 2) as total_time_sec,
                        ROUND(mean_exec_time::numeric, 2) as avg_time_ms,
                        ROUND(min_exec_time::numeric, 2) as min_time_ms,
                        ROUND(max_exec_time::numeric, 2) as max_time_ms,
                        rows
                    FROM pg_stat_statements
                    WHERE mean_exec_time > 1000  -- Mai mult de 1 secunda (1000 ms)
                    ORDER BY mean_exec_time DESC
                    LIMIT 20;";

                // The analysis query divides total_exec_time (milliseconds) by 1000 to get seconds
                // and keeps the other times in ms. For example, 12345.678 ms total becomes 12.35
                // sec. The mean > 1000 filter, the ordering by descending mean and LIMIT 20
                // together select at most 20 rows.
                using (NpgsqlConnection conn = new NpgsqlConnection(connString))
                {
                    // The info reader is disposed by its using block before the analysis command
                    // runs, so only one reader is open on this connection at any time.
                    conn.Open();

                    // Setup DataGridView pentru query analysis
                    dataGridViewProcese.Columns.Clear();
                    dataGridViewProcese.Columns.Add("queryid", "Query ID");
                    dataGridViewProcese.Columns.Add("query", "Query SQL");
                    dataGridViewProcese.Columns.Add("calls", "Apeluri");
                    dataGridViewProcese.Columns.Add("total_time", "Timp Total (sec)");
                    dataGridViewProcese.Columns.Add("avg_time", "Timp Mediu (ms)");
                    dataGridViewProcese.Columns.Add("min_time", "Timp Min (ms)");
                    dataGridViewProcese.Columns.Add("max_time", "Timp Max (ms)");
                    dataGridViewProcese.Columns.Add("rows", "Rânduri");

                    // Widths are set by index, so they rely on the Add order above: index 1 is the
                    // query text and index 7 is the row count.
                    dataGridViewProcese.Columns[0].Width = 120;
                    dataGridViewProcese.Columns[1].Width = 500;
                    dataGridViewProcese.Columns[2].Width = 80;
                    dataGridViewProcese.Columns[3].Width = 120;
                    dataGridViewProcese.Columns[4].Width = 120;
                    dataGridViewProcese.Columns[5].Width = 100;
                    dataGridViewProcese.Columns[6].Width = 100;
                    dataGridViewProcese.Columns[7].Width = 80;

                    // AllowUserToAddRows is false, which means there is no placeholder row at the
                    // end, so Rows.Count-1 below always refers to the row just added.
                    dataGridViewProcese.RowHeadersVisible = false;
                    dataGridViewProcese.AllowUserToAddRows = false;
                    dataGridViewProcese.AllowUserToDeleteRows = false;
                    dataGridViewProcese.ReadOnly = true;
                    // Wrapping plus AllCells row autosizing lets the 200-character previews show
                    // across several lines instead of being cut off.
                    dataGridViewProcese.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    dataGridViewProcese.Columns[1].DefaultCellStyle.Font = new Font("Consolas", 9F);
                    dataGridViewProcese.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

                    // INFO: Afișează statistici despre cât timp rulează query-urile
                    try
                    {
                        // Returns one row from pg_stat_database for the current database. Its two
                        // subqueries count all tracked statements and those above the same 1000 ms
                        // mean threshold used by the main query.
                        string sqlInfo = @"
                            SELECT
                                current_database() as db_name,
                                pg_postmaster_start_time() as server_start,
                                stats_reset,
                                (SELECT COUNT(*) FROM pg_stat_statements) as total_queries,
                                (SELECT COUNT(*) FROM pg_stat_statements WHERE mean_exec_time > 1000) as slow_queries
                            FROM pg_stat_database
                            WHERE datname = current_database();";

                        using (NpgsqlCommand cmdInfo = new NpgsqlCommand(sqlInfo, conn))
                        using (NpgsqlDataReader readerInfo = cmdInfo.ExecuteReader())
                        {
                            // If the database row is missing, no info rows and no separator are
                            // added, and execution moves on to the main query.
                            if (readerInfo.Read())
                            {
                                string dbName = readerInfo.GetString(0);
                                // The timestamps are converted to local time so they match the
                                // local DateTime.Now used in the elapsed-time calculation below.
                                DateTime serverStart = readerInfo.GetDateTime(1).ToLocalTime();
                                // stats_reset is NULL when the statistics have never been reset;
                                // that case produces the "never" row instead of an elapsed time.
                                DateTime? statsReset = readerInfo.IsDBNull(2) ? null : readerInfo.GetDateTime(2).ToLocalTime();
                                // COUNT(*) returns bigint, so the values are read as Int64.
                                long totalQueries = readerInfo.GetInt64(3);
                                long slowQueries = readerInfo.GetInt64(4);

                                // Afișează info ca rând special în DataGridView
                                dataGridViewProcese.Rows.Add(
                                    "📊 INFO",
                                    $"Baza de date: {dbName}",
                                    "", "", "", "", "", ""
                                );
                                dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightBlue;

                                dataGridViewProcese.Rows.Add(
                                    "📊 INFO",
                                    $"Server pornit la: {serverStart:yyyy-MM-dd HH:mm:ss}",
                                    "", "", "", "", "", ""
                                );
                                dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightBlue;

                                if (statsReset != null)
                                {
                                    TimeSpan timeSinceReset = DateTime.Now - statsReset.Value;
                                    // Under one day, days are left out. For example, 1 day 5 h 30
                                    // min gives TotalDays 1.23 and the text "1 zile, 5 ore", while
                                    // 3 h 20 min gives "3 ore, 20 minute".
                                    string timeDesc = timeSinceReset.TotalDays >= 1
                                        ? $"{(int)timeSinceReset.TotalDays} zile, {timeSinceReset.Hours} ore"
                                        : $"{timeSinceReset.Hours} ore, {timeSinceReset.Minutes} minute";

                                    dataGridViewProcese.Rows.Add(
                                        "📊 INFO",
                                        $"Statistici resetate la: {statsReset:yyyy-MM-dd HH:mm:ss} (acum {timeDesc})",
                                        "", "", "", "", "", ""
                                    );
                                }
                                else
                                {
                                    dataGridViewProcese.Rows.Add(
                                        "📊 INFO",
                                        $"Statistici resetate: Niciodată (de la pornirea serverului)",
                                        "", "", "", "", "", ""
                                    );
                                }
                                // Colors whichever reset row was added in the branch above.
                                dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightBlue;

                                dataGridViewProcese.Rows.Add(
                                    "📊 INFO",
                                    $"Total query-uri în pg_stat_statements: {totalQueries:N0}",
                                    "", "", "", "", "", ""
                                );
                                dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightBlue;

                                dataGridViewProcese.Rows.Add(
                                    "📊 INFO",
                                    $"Query-uri lente (>1 sec): {slowQueries:N0}",
                                    "", "", "", "", "", ""
                                );
                                dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightBlue;

                                // Adaugă row gol separator
                                dataGridViewProcese.Rows.Add("", "", "", "", "", "", "", "");
                            }
                        }
                    }
                    catch (Exception infoEx)
                    {
                        // Dacă nu se poate obține info, doar afișează un avertisment - nu opri execuția
                        dataGridViewProcese.Rows.Add(
                            "⚠️ AVERTISMENT",
                            $"Nu s-au putut obține info statistici: {infoEx.Message}",
                            "", "", "", "", "", ""
                        );
                        // The warning row and separator replace the info block, and the slow-query
                        // query still runs. If the failure is a missing pg_stat_statements, the
                        // main query fails the same way and reaches the 42P01 catch.
                        dataGridViewProcese.Rows[dataGridViewProcese.Rows.Count-1].DefaultCellStyle.BackColor = Color.LightYellow;

                        // Row gol separator
                        dataGridViewProcese.Rows.Add("", "", "", "", "", "", "", "");
                    }

                    using (NpgsqlCommand cmd = new NpgsqlCommand(sqlAnalysis, conn))
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        // rowIndex counts only slow-statement rows, while rowIdx is each row's
                        // grid position after the info rows. The count shown and logged therefore
                        // excludes the info and separator rows.
                        int rowIndex = 0;
                        while (reader.Read())
                        {
                            string query = reader.GetString(1);
                            // Values are passed in reader ordinal order to match the column order.
                            // total_time_sec and the three ms times are numeric after ROUND, so
                            // they are read as decimal.
                            int rowIdx = dataGridViewProcese.Rows.Add(
                                reader.GetInt64(0),  // queryid
                                query,               // query preview
                                reader.GetInt64(2),  // calls
                                reader.GetDecimal(3), // total_time_sec
                                reader.GetDecimal(4), // avg_time_ms
                                reader.GetDecimal(5), // min_time_ms
                                reader.GetDecimal(6), // max_time_ms
                                reader.GetInt64(7)   // rows
                            );

                            // Check if this is actually a query or just an SQL command
                            string queryUpper = query.TrimStart().ToUpper();
                            // Classification looks only at the first keyword of the trimmed,
                            // uppercased 200-character preview. For example, "  with t as ..."
                            // counts as a query, while "VACUUM ..." or "CREATE INDEX ..." is
                            // shaded gray.
                            bool isRealQuery = queryUpper.StartsWith("SELECT") ||
                                              queryUpper.StartsWith("UPDATE") ||
                                              queryUpper.StartsWith("DELETE") ||
                                              queryUpper.StartsWith("INSERT") ||
                                              queryUpper.StartsWith("WITH") ||
                                              queryUpper.StartsWith("EXPLAIN");

                            // Highlight with light gray only if NOT a real query
                            if (!isRealQuery)
                            {
                                dataGridViewProcese.Rows[rowIdx].DefaultCellStyle.BackColor = Color.LightGray;
                                dataGridViewProcese.Rows[rowIdx].DefaultCellStyle.ForeColor = Color.Black;
                            }

                            rowIndex++;
                        }

                        // The cursor is reset before the dialogs so the wait cursor does not stay
                        // up while the user reads the message.
                        Cursor.Current = Cursors.Default;

                        if (rowIndex == 0)
                        {
                            // The flag stays false when no statement passes the threshold, even if
                            // info rows are present in the grid.
                            showingSQLAnalysis = false;
                            MessageBox.Show("Nu s-au găsit query-uri care durează mai mult de 1 secundă.\n\n" +
                                "Notă: Asigurați-vă că extensia pg_stat_statements este activată în PostgreSQL.",
                                "Analiza SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // The flag is true only when at least one slow-statement row was
                            // added.
                            showingSQLAnalysis = true;
                            MessageBox.Show($"S-au găsit {rowIndex} query-uri care durează mai mult de 1 secundă (media).\n\nClick pe un rând pentru a vedea query-ul complet și EXPLAIN ANALYZE.",
                                "Analiza SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // The count is logged in both the zero and nonzero cases.
                        AdaugaInJurnal($"Analiza SQL query-uri lente: {rowIndex} gasite");
                    }
                }
            }
            catch (PostgresException pgEx) when (pgEx.SqlState == "42P01") // table does not exist
            {
                // SQLSTATE 42P01 (undefined table) is raised here when pg_stat_statements does not
                // exist. By this point the columns, and possibly a warning row, are already in the
                // grid.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Extensia pg_stat_statements nu este activată în PostgreSQL.\n\n" +
                    "Pentru a activa:\n" +
                    "1. Adăugați în postgresql.conf: shared_preload_libraries = 'pg_stat_statements'\n" +
                    "2. Restartați PostgreSQL\n" +
                    "3. Rulați: CREATE EXTENSION pg_stat_statements;",
                    "Extensie Lipsă", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // Covers every other failure, including a failed conn.Open or a read error. Rows
                // added before the failure stay in the grid, and showingSQLAnalysis is left
                // unchanged.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Eroare la analiza SQL:\n" + ex.Message,
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
