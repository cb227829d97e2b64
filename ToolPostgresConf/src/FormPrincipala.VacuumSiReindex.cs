/*
 * Runs PostgreSQL maintenance commands chosen from the process grid and builds a text health
 * report for a server. The bulk vacuum routine reads SQL text from the Tag of one column's cells.
 * It asks for confirmation, runs each command on its own connection and colours each row green or
 * red as it finishes. The reindex routine runs one caller-supplied command for one row; on servers
 * older than 12 it removes CONCURRENTLY and asks a second time. The diagnostic routine runs a
 * fixed series of catalog queries on a connection the caller has already opened and returns the
 * report as a string.
 */
using Npgsql;
using System.Diagnostics;
using System.Text;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        #region Execute Vacuum Command

        /// <summary>
        /// Column 5 only changes the wording and icons to the VACUUM FULL variant; any other index
        /// gets the ANALYZE wording. The SQL that runs always comes from the cells' Tag values,
        /// never from the column choice.
        /// </summary>
        private void ExecuteAllVacuumCommands(int columnIndex)
        {
            try
            {
                // Mesaj diferentiat in functie de tipul VACUUM
                string vacuumType = (columnIndex == 5) ? "VACUUM FULL (blocare exclusiva)" : "VACUUM ANALYZE (fara blocare exclusiva)";
                // An out-of-range columnIndex throws here, before any prompt, and the outer catch
                // reports it.
                string columnName = dataGridViewProcese.Columns[columnIndex].Name;

                // Numara comenzile VACUUM disponibile in coloana selectata
                int vacuumCount = 0;
                // This first pass only counts rows whose Tag holds non-empty text, so the prompt
                // and summary can show a total before anything runs. The execution loop below
                // skips exactly the same rows.
                foreach (DataGridViewRow row in dataGridViewProcese.Rows)
                {
                    if (!row.IsNewRow && row.Cells[columnIndex].Tag != null)
                    {
                        // The ?? covers a Tag whose ToString returns null, so such a row counts as
                        // empty rather than throwing.
                        string cmd = row.Cells[columnIndex].Tag.ToString() ?? "";
                        if (!string.IsNullOrEmpty(cmd))
                        {
                            vacuumCount++;
                        }
                    }
                }

                // Returns before the wait cursor is set, so nothing needs resetting on this path.
                if (vacuumCount == 0)
                {
                    MessageBox.Show(
                        "Nu exista comenzi VACUUM în aceasta coloana.",
                        "Informare",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // Avertizare inainte de executie
                if (MessageBox.Show(
                    $"Doriti să executati TOATE comenzile din coloana '{columnName}'?\n\n" +
                    $"Numar comenzi: {vacuumCount}\n" +
                    $"Tip: {vacuumType}\n\n" +
                    (columnIndex == 5 ? "ATENTIE MAXIMA\n\n" +
                     "VACUUM FULL va bloca COMPLET TOATE tabelele pe toată durata executiei!\n" +
                     "Acest proces poate dura ore intregi!\n\n" +
                     "Nu vor fi posibile operatiuni de citire sau scriere pe tabelele procesate.\n\n" +
                     "RECOMANDARE PUTERNICA:\n" +
                     "- Executati doar in afara orelor de program\n" +
                     "- Asigurati-va ca aveti backup complet\n" +
                     "- Anuntati utilizatorii despre mentenanta\n\n" +
                     "Continuati?" :
                     "VACUUM ANALYZE nu blocheaza tabelele - poate fi rulat oricand.\nTotusi, procesul poate dura mult pentru tabele mari.\n\nContinuati?"),
                    "Confirmare Executie VACUUM in Masa",
                    MessageBoxButtons.YesNo,
                    columnIndex == 5 ? MessageBoxIcon.Warning : MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    // Answering No or closing the dialog leaves without opening any connection.
                    return;
                }

                // Executa comenzile VACUUM
                Cursor.Current = Cursors.WaitCursor;
                // The timer covers the whole loop, including connection opens and grid repaints,
                // not just server time.
                Stopwatch totalStopwatch = Stopwatch.StartNew();

                int successCount = 0;
                int errorCount = 0;
                // Holds one "table: error message" entry per failed row, printed in the summary.
                var failedTables = new System.Collections.Generic.List<string>();

                // Read once; each command below opens a fresh connection from this same string.
                string connectionString = GetConnectionString();

                foreach (DataGridViewRow row in dataGridViewProcese.Rows)
                {
                    if (row.IsNewRow) continue;

                    // The table name from column 0 is used only to label failures.
                    string tableName = row.Cells[0].Value?.ToString() ?? "";
                    string vacuumCommand = row.Cells[columnIndex].Tag?.ToString() ?? "";

                    // Rows skipped here match the rows the counting pass ignored, so successCount
                    // + errorCount equals vacuumCount.
                    if (string.IsNullOrEmpty(vacuumCommand)) continue;

                    try
                    {
                        // A new connection per command means a failed command cannot leave a
                        // broken session for the next one. No transaction is opened, which matters
                        // because PostgreSQL refuses VACUUM inside a transaction block.
                        using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                        {
                            connection.Open();

                            using (NpgsqlCommand command = new NpgsqlCommand(vacuumCommand, connection))
                            {
                                // 3600 seconds is one hour per command; a longer run raises a
                                // timeout, and that row is marked as failed.
                                command.CommandTimeout = 3600;
                                command.ExecuteNonQuery();
                            }
                        }

                        // Marcheaza acest rand ca executat (verde)
                        row.DefaultCellStyle.BackColor = Color.LightGreen;
                        successCount++;

                        // Refresh UI
                        dataGridViewProcese.Refresh();
                        // DoEvents lets the recoloured row repaint while the loop still runs on
                        // the UI thread; it also processes pending input, so other form handlers
                        // can run between commands.
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        // Marcheaza randul cu eroare (rosu)
                        row.DefaultCellStyle.BackColor = Color.LightCoral;
                        errorCount++;
                        // Catching per row keeps the loop going; only errors outside a single
                        // command reach the outer catch.
                        failedTables.Add($"{tableName}: {ex.Message}");

                        // Refresh UI chiar si la eroare
                        dataGridViewProcese.Refresh();
                        Application.DoEvents();
                    }
                }

                // Stopped before the summary dialog so the time the user spends reading it is not
                // counted.
                totalStopwatch.Stop();
                Cursor.Current = Cursors.Default;

                // Afiseaza sumar
                StringBuilder summary = new StringBuilder();
                // The embedded "\n" plus AppendLine leaves an empty line under the title.
                summary.AppendLine("Executie completa!\n");
                summary.AppendLine($"Total comenzi: {vacuumCount}");
                summary.AppendLine($"Executate cu succes: {successCount}");
                summary.AppendLine($"Esuate: {errorCount}");
                // TotalMinutes with N2 shows, for example, 90 seconds as 1.50 minutes (separator
                // per current culture).
                summary.AppendLine($"Timp total: {totalStopwatch.Elapsed.TotalMinutes:N2} minute");

                // The per-table error list is added only when at least one command failed.
                if (errorCount > 0)
                {
                    summary.AppendLine("\nTabele esuate:");
                    foreach (string failed in failedTables)
                    {
                        summary.AppendLine($"  - {failed}");
                    }
                }

                summary.AppendLine("\nRecomandare: Reimprospata lista pentru a vedea spatiul recuperat.");

                MessageBox.Show(
                    summary.ToString(),
                    errorCount > 0 ? "Executie Completa cu Erori" : "Succes",
                    MessageBoxButtons.OK,
                    errorCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

                // Logged as successes over total, e.g. "3/4" when one of four commands failed.
                AdaugaInJurnal($"VACUUM in masa executat: {successCount}/{vacuumCount} comenzi - Timp: {totalStopwatch.Elapsed.TotalMinutes:N2} min");
            }
            catch (Exception ex)
            {
                // The exception may come after the wait cursor was set, so it is reset here too.
                Cursor.Current = Cursors.Default;

                MessageBox.Show(
                    $"Eroare la executia comenzilor VACUUM in masa:\n\n{ex.Message}",
                    "Eroare",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                AdaugaInJurnal($"EROARE VACUUM in masa: {ex.Message}");
            }
        }

        #endregion

        #region Execute REINDEX Command

        /// <summary>
        /// rowIndex picks the grid row used for the confirmation text and final colouring; the SQL
        /// and index name come from the caller. Columns 1, 4 and 5 supply the table, fragmentation
        /// and bloat figures, which are only displayed.
        /// </summary>
        private void ExecuteReindexCommand(int rowIndex, string reindexCommand, string indexName)
        {
            try
            {
                // An index at or past the row count returns silently with no message.
                if (rowIndex >= dataGridViewProcese.Rows.Count)
                {
                    return;
                }

                DataGridViewRow row = dataGridViewProcese.Rows[rowIndex];
                string tableName = row.Cells[1].Value?.ToString() ?? "";
                string fragmentation = row.Cells[4].Value?.ToString() ?? "";
                string bloat = row.Cells[5].Value?.ToString() ?? "";

                // Avertizare inainte de executie
                if (MessageBox.Show(
                    $"Doriti sa executati REINDEX pentru acest index?\n\n" +
                    $"Index: {indexName}\n" +
                    $"Tabel: {tableName}\n" +
                    $"Fragmentare: {fragmentation}%\n" +
                    $"Bloat: {bloat}%\n\n" +
                    $"Comanda: {reindexCommand}\n\n" +
                    $"[OK] REINDEX CONCURRENTLY nu blocheaza tabelul\n" +
                    $"[INFO] Procesul poate dura mult pentru indexi mari\n\n" +
                    $"Continuati?",
                    "Confirmare REINDEX",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // Set only after the user confirms, so an early No needs no cursor reset.
                Cursor.Current = Cursors.WaitCursor;
                Stopwatch stopwatch = Stopwatch.StartNew();

                using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();

                    // Verifica versiunea PostgreSQL daca suporta CONCURRENTLY
                    using (NpgsqlCommand versionCmd = new NpgsqlCommand("SHOW server_version_num;", connection))
                    {
                        // server_version_num is an integer string such as 120000 for 12.0. A null
                        // or unparsable value becomes 0, which sends it into the pre-12 branch.
                        int versionNum = int.TryParse(versionCmd.ExecuteScalar()?.ToString() ?? "0", out int val) ? val : 0;

                        // PostgreSQL < 12.0 nu suporta REINDEX CONCURRENTLY
                        if (versionNum < 120000)
                        {
                            // Only the exact uppercase text "CONCURRENTLY " with its trailing
                            // space is removed, so "REINDEX INDEX CONCURRENTLY x" becomes "REINDEX
                            // INDEX x".
                            reindexCommand = reindexCommand.Replace("CONCURRENTLY ", "");

                            if (MessageBox.Show(
                                $"[!] ATENTIE!\n\n" +
                                $"PostgreSQL versiunea dvs. nu suporta REINDEX CONCURRENTLY.\n" +
                                $"Va fi folosit REINDEX normal care va BLOCA COMPLET indexul!\n\n" +
                                $"Comanda: {reindexCommand}\n\n" +
                                $"Nu vor fi posibile operatiuni pe acest index in timpul reindexarii.\n\n" +
                                $"Continuati?",
                                "Atentie - REINDEX cu blocare",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning) != DialogResult.Yes)
                            {
                                // The cursor must be reset by hand on this return; the using
                                // blocks still close the command and connection.
                                Cursor.Current = Cursors.Default;
                                return;
                            }
                        }
                    }

                    // Runs on the same connection used for the version check.
                    using (NpgsqlCommand command = new NpgsqlCommand(reindexCommand, connection))
                    {
                        // One hour allowed, as in the bulk vacuum routine.
                        command.CommandTimeout = 3600;
                        command.ExecuteNonQuery();
                    }
                }

                // The timer started before the version check, so the reported time also includes
                // any time spent on the second confirmation dialog.
                stopwatch.Stop();
                Cursor.Current = Cursors.Default;

                MessageBox.Show(
                    $"[OK] REINDEX executat cu succes!\n\n" +
                    $"Index: {indexName}\n" +
                    $"Tabel: {tableName}\n" +
                    $"Timp de executie: {stopwatch.Elapsed.TotalSeconds:N2} secunde\n\n" +
                    $"[INFO] Recomandare: Rulati din nou 'Indexi Fragmentati' pentru a verifica rezultatul.",
                    "Succes",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // The log line uses the same seconds figure shown to the user.
                AdaugaInJurnal($"REINDEX executat: {indexName} - Timp: {stopwatch.Elapsed.TotalSeconds:N2}s");

                // Marcheaza randul ca executat (verde)
                row.DefaultCellStyle.BackColor = Color.LightGreen;
            }
            catch (Exception ex)
            {
                // Reached for connection, version-check or reindex failures; the row keeps its
                // previous colour.
                Cursor.Current = Cursors.Default;

                MessageBox.Show(
                    $"[X] Eroare la executia REINDEX:\n\n{ex.Message}\n\n" +
                    $"Verificati:\n" +
                    $"- Conexiunea la baza de date este activa\n" +
                    $"- Aveti permisiuni pentru operatiuni REINDEX\n" +
                    $"- Indexul exista in schema specificata\n" +
                    $"- Nu exista blocaje pe index",
                    "Eroare",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                AdaugaInJurnal($"EROARE REINDEX: {ex.Message}");
            }
        }

        #endregion

        #region Automatic Diagnostic

        /// <summary>
        /// Works on the open connection passed in and never closes it. The six sections run in
        /// order and append to one builder. An exception in sections 1 to 5 skips the remaining
        /// sections, but the text gathered so far is kept and the error is appended. Section 6 has
        /// its own catch.
        /// </summary>
        private string DiagnosticAutomat(NpgsqlConnection connection)
        {
            StringBuilder diagnostic = new StringBuilder();
            diagnostic.AppendLine("\r\n\r\n?? DIAGNOSTIC AUTOMAT - ANALIZA DETALIATA:");
            diagnostic.AppendLine("-----------------------------------------------------------------------\r\n");

            try
            {
                // 1. Network Latency - Ping rapid la server
                Stopwatch latencyTimer = Stopwatch.StartNew();
                // A one-row query timed on the client approximates a network round trip plus
                // server overhead.
                using (NpgsqlCommand pingCmd = new NpgsqlCommand("SELECT 1;", connection))
                {
                    pingCmd.ExecuteScalar();
                }
                latencyTimer.Stop();

                // ElapsedMilliseconds is a whole number, so N2 always prints ".00". The bands are
                // below 5, below 50, below 200 and anything higher; for example, 37 ms falls in
                // the second band.
                decimal latencyMs = latencyTimer.ElapsedMilliseconds;
                diagnostic.AppendLine("?? LATENCY NETWORK:");
                if (latencyMs < 5)
                {
                    diagnostic.AppendLine($"   ? Latency: {latencyMs:N2}ms (excelent - conexiune locala)");
                }
                else if (latencyMs < 50)
                {
                    diagnostic.AppendLine($"   ? Latency: {latencyMs:N2}ms (bun - conexiune LAN)");
                }
                else if (latencyMs < 200)
                {
                    diagnostic.AppendLine($"   ??  Latency: {latencyMs:N2}ms (moderat - verifica?i re?eaua)");
                }
                else
                {
                    diagnostic.AppendLine($"   ?? Latency: {latencyMs:N2}ms (PROBLEMA - conexiune lenta/WAN)");
                }

                // 2. Verifica?i Locks & Blocaje
                diagnostic.AppendLine("\r\n?? LOCKS & BLOCAJE:");
                // Self-joins pg_locks so each lock that is not granted pairs with a lock on the
                // same object held by a different pid. Every identifying column is compared with
                // IS NOT DISTINCT FROM so NULL matches NULL. At most five pairs are returned.
                string blockingQuery = @"
                    SELECT
                        blocked_locks.pid AS blocked_pid,
                        blocked_activity.usename AS blocked_user,
                        blocking_locks.pid AS blocking_pid,
                        blocking_activity.usename AS blocking_user,
                        blocked_activity.query AS blocked_query,
                        blocking_activity.query AS blocking_query,
                        blocked_activity.application_name AS blocked_app
                    FROM pg_catalog.pg_locks blocked_locks
                    JOIN pg_catalog.pg_stat_activity blocked_activity ON blocked_activity.pid = blocked_locks.pid
                    JOIN pg_catalog.pg_locks blocking_locks
                        ON blocking_locks.locktype = blocked_locks.locktype
                        AND blocking_locks.database IS NOT DISTINCT FROM blocked_locks.database
                        AND blocking_locks.relation IS NOT DISTINCT FROM blocked_locks.relation
                        AND blocking_locks.page IS NOT DISTINCT FROM blocked_locks.page
                        AND blocking_locks.tuple IS NOT DISTINCT FROM blocked_locks.tuple
                        AND blocking_locks.virtualxid IS NOT DISTINCT FROM blocked_locks.virtualxid
                        AND blocking_locks.transactionid IS NOT DISTINCT FROM blocked_locks.transactionid
                        AND blocking_locks.classid IS NOT DISTINCT FROM blocked_locks.classid
                        AND blocking_locks.objid IS NOT DISTINCT FROM blocked_locks.objid
                        AND blocking_locks.objsubid IS NOT DISTINCT FROM blocked_locks.objsubid
                        AND blocking_locks.pid != blocked_locks.pid
                    JOIN pg_catalog.pg_stat_activity blocking_activity ON blocking_activity.pid = blocking_locks.pid
                    WHERE NOT blocked_locks.granted
                    LIMIT 5;";

                int lockCount = 0;
                using (NpgsqlCommand lockCmd = new NpgsqlCommand(blockingQuery, connection))
                {
                    // Each catalog query gets 10 seconds; a timeout ends the report through the
                    // outer catch.
                    lockCmd.CommandTimeout = 10;
                    using (NpgsqlDataReader reader = lockCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            lockCount++;
                            // The header is written once, on the first row only.
                            if (lockCount == 1)
                            {
                                diagnostic.AppendLine("   ?? BLOCAJE DETECTATE:");
                            }
                            // Ordinals follow the SELECT list: 0 is the blocked pid and 2 is the
                            // blocking pid.
                            diagnostic.AppendLine($"   ? PID blocat: {reader.GetInt32(0)} | PID blocant: {reader.GetInt32(2)}");
                            string blockedQuery = reader.GetString(4);
                            // Math.Min avoids an out-of-range Substring on query text shorter than
                            // 80 characters; the dots are appended either way.
                            diagnostic.AppendLine($"     Query blocat: {blockedQuery.Substring(0, Math.Min(80, blockedQuery.Length))}...");
                        }
                    }
                }

                if (lockCount == 0)
                {
                    diagnostic.AppendLine("   ? Nu exista blocaje active");
                }
                else
                {
                    // The hint text is written only when at least one blocked lock was found.
                    diagnostic.AppendLine("\r\n   ?? SOLU?IE: Rula?i: SELECT pg_terminate_backend(PID_BLOCANT);");
                }

                // 3. Verifica?i conexiuni active ?i query-uri pending
                diagnostic.AppendLine("\r\n?? CONEXIUNI & QUERY-URI ACTIVE:");
                // FILTER counts each state in one pass; pg_backend_pid() excludes this tool's own
                // session from every count.
                string activityQuery = @"
                    SELECT
                        COUNT(*) as total_connections,
                        COUNT(*) FILTER (WHERE state = 'active') as active_queries,
                        COUNT(*) FILTER (WHERE state = 'idle in transaction') as idle_in_transaction,
                        COUNT(*) FILTER (WHERE wait_event_type IS NOT NULL) as waiting_queries
                    FROM pg_stat_activity
                    WHERE pid != pg_backend_pid();";

                using (NpgsqlCommand activityCmd = new NpgsqlCommand(activityQuery, connection))
                {
                    activityCmd.CommandTimeout = 10;
                    using (NpgsqlDataReader reader = activityCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Ordinals match the SELECT order: total, active, idle in transaction,
                            // waiting.
                            int total = reader.GetInt32(0);
                            int active = reader.GetInt32(1);
                            int idleInTxn = reader.GetInt32(2);
                            int waiting = reader.GetInt32(3);

                            diagnostic.AppendLine($"   Conexiuni totale: {total}");
                            diagnostic.AppendLine($"   Query-uri active: {active}");

                            // More than 5 idle-in-transaction sessions gets a warning, 1 to 5 a
                            // plain line, and 0 no line at all.
                            if (idleInTxn > 5)
                            {
                                diagnostic.AppendLine($"   ⚠️  Idle in transaction: {idleInTxn} (posibile memory leaks)");
                            }
                            else if (idleInTxn > 0)
                            {
                                diagnostic.AppendLine($"   Idle in transaction: {idleInTxn}");
                            }

                            // More than 3 waiting sessions is flagged as high contention, 1 to 3
                            // gets a warning, and 0 prints nothing.
                            if (waiting > 3)
                            {
                                diagnostic.AppendLine($"   🔴 Query-uri în așteptare: {waiting} (contention ridicat!)");
                            }
                            else if (waiting > 0)
                            {
                                diagnostic.AppendLine($"   ⚠️  Query-uri în așteptare: {waiting}");
                            }
                        }
                    }
                }

                // 4. Verifica?i slow queries active (pg_stat_activity)
                diagnostic.AppendLine("\r\n??  QUERY-URI LENTE ACTIVE (>1s):");
                // Lists up to five active sessions other than this one that started over a second
                // ago, oldest first, with the query cut to 100 characters.
                string slowQueriesQuery = @"
                    SELECT
                        pid,
                        usename,
                        application_name,
                        EXTRACT(EPOCH FROM (now() - query_start))::int as duration_sec,
                        state,
                        wait_event_type,
                        wait_event,
                        LEFT(query, 100) as query_preview
                    FROM pg_stat_activity
                    WHERE state = 'active'
                      AND pid != pg_backend_pid()
                      AND query_start < now() - interval '1 second'
                    ORDER BY query_start
                    LIMIT 5;";

                int slowCount = 0;
                using (NpgsqlCommand slowCmd = new NpgsqlCommand(slowQueriesQuery, connection))
                {
                    slowCmd.CommandTimeout = 10;
                    using (NpgsqlDataReader reader = slowCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            slowCount++;
                            // Bands are more than 30 seconds, more than 10, and the rest; for
                            // example, 12 seconds gets the middle marker.
                            int duration = reader.GetInt32(3);
                            // Ordinal 6 is wait_event, not wait_event_type; a NULL becomes "N/A".
                            string waitType = reader.IsDBNull(6) ? "N/A" : reader.GetString(6);
                            // This already holds the preview of at most 100 characters built by
                            // LEFT in the query.
                            string query = reader.GetString(7);

                            if (duration > 30)
                            {
                                diagnostic.AppendLine($"   ?? PID {reader.GetInt32(0)}: {duration}s | Wait: {waitType}");
                            }
                            else if (duration > 10)
                            {
                                diagnostic.AppendLine($"   ??  PID {reader.GetInt32(0)}: {duration}s | Wait: {waitType}");
                            }
                            else
                            {
                                diagnostic.AppendLine($"   ? PID {reader.GetInt32(0)}: {duration}s | Wait: {waitType}");
                            }
                            diagnostic.AppendLine($"     Query: {query}...");
                        }
                    }
                }

                // With no matching rows, only this single line appears under the section header.
                if (slowCount == 0)
                {
                    diagnostic.AppendLine($"   ? Nu exista alte query-uri lente active");
                }

                // 5. Verifica?i cache hit ratio si temp usage
                diagnostic.AppendLine("\r\n?? CACHE & I/O PERFORMANCE:");
                // Computes 100 × hits / (hits + reads), e.g. 950 hits and 50 reads give 95.00.
                // NULLIF turns a zero denominator into NULL instead of a division error.
                string cacheQuery = @"
                    SELECT
                        ROUND(100.0 * sum(blks_hit) / NULLIF(sum(blks_hit + blks_read), 0), 2) as cache_hit_ratio,
                        pg_size_pretty(sum(temp_bytes)) as temp_files_size
                    FROM pg_stat_database
                    WHERE datname = current_database();";

                using (NpgsqlCommand cacheCmd = new NpgsqlCommand(cacheQuery, connection))
                {
                    cacheCmd.CommandTimeout = 10;
                    using (NpgsqlDataReader reader = cacheCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A NULL ratio, meaning no blocks counted yet, skips the whole ratio
                            // block.
                            if (!reader.IsDBNull(0))
                            {
                                decimal cacheHitRatio = reader.GetDecimal(0);
                                diagnostic.AppendLine($"   Cache Hit Ratio: {cacheHitRatio:N2}%");
                                // Below 90 is low, 90 up to but not including 95 is acceptable,
                                // and 95 or more is excellent; exactly 95.00 counts as excellent.
                                if (cacheHitRatio < 90)
                                {
                                    diagnostic.AppendLine($"   ?? Cache hit ratio scazut! Mari?i shared_buffers (recomandat: >95%)");
                                }
                                else if (cacheHitRatio < 95)
                                {
                                    diagnostic.AppendLine($"   ??  Cache hit ratio acceptabil, dar poate fi îmbunata?it");
                                }
                                else
                                {
                                    diagnostic.AppendLine($"   ? Cache hit ratio excelent");
                                }
                            }

                            if (!reader.IsDBNull(1))
                            {
                                string tempSize = reader.GetString(1);
                                // Compares against the exact text pg_size_pretty gives for zero,
                                // so the work_mem hint appears only when temporary files were
                                // written.
                                if (tempSize != "0 bytes")
                                {
                                    diagnostic.AppendLine($"   ⚠️  Fișiere temporare: {tempSize} (măriți work_mem)");
                                }
                            }
                        }
                    }
                }

                // 6. I/O Blocking - Page read/write wait
                try
                {
                    // Counts are multiplied by 8192, PostgreSQL's default block size, before
                    // pg_size_pretty formats them.
                    string ioWaitQuery = @"
                        SELECT
                            SUM(reads) as total_reads,
                            SUM(writes) as total_writes,
                            pg_size_pretty(SUM(reads * 8192)) as data_read,
                            pg_size_pretty(SUM(writes * 8192)) as data_written
                        FROM pg_statio_user_tables;";

                    using (NpgsqlCommand ioCmd = new NpgsqlCommand(ioWaitQuery, connection))
                    {
                        ioCmd.CommandTimeout = 10;
                        using (NpgsqlDataReader reader = ioCmd.ExecuteReader())
                        {
                            // The disk section header is written only when a row with a non-NULL
                            // total comes back.
                            if (reader.Read() && !reader.IsDBNull(0))
                            {
                                diagnostic.AppendLine($"\r\n?? DISK I/O:");
                                diagnostic.AppendLine($"   Total reads: {reader.GetInt64(0):N0}");
                                diagnostic.AppendLine($"   Total writes: {reader.GetInt64(1):N0}");
                                diagnostic.AppendLine($"   Data citita: {reader.GetString(2)}");
                                diagnostic.AppendLine($"   Data scrisa: {reader.GetString(3)}");
                            }
                        }
                    }
                }
                catch
                {
                    // Ignorand - pg_statio_user_tables poate nu fi disponibil pe toate versiunile
                }

                // The closing rule appears only when every section runs without an exception
                // escaping to the outer catch.
                diagnostic.AppendLine("\r\n-----------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // Appended after whatever the earlier sections wrote, so the caller still gets a
                // partial report.
                diagnostic.AppendLine($"\r\n? Eroare la diagnostic: {ex.Message}");
            }

            return diagnostic.ToString();
        }

        #endregion
    }
}
