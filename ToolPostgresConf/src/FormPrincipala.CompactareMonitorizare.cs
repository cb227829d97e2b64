/*
 * Supports the compaction and monitoring window with display formatting, dashboard gauges,
 * detection of leftover `_compact_temp_` objects, a list of active sessions and a statistics grid
 * that can run ANALYZE. Controls and the NpgsqlConnection are passed in as parameters. Each loader
 * returns early when the connection is null or not open. Lists supplied by the caller
 * (tempElements, criticalTables) are cleared and refilled by the loaders, so their contents always
 * match the most recent load. RuleazaAnalyze calls the autovacuum loader back after its ANALYZE
 * pass, which rebuilds the grid, the critical list, the warning text and the state of the
 * critical-tables button before the result message appears.
 */
using Npgsql;
using PgCompactTable;
using System.Data;
using System.Text;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// IANA time zone identifiers, all in the Europe/ area; the array is static, so one copy is
        /// shared by every form instance.
        /// </summary>
        private static readonly string[] TimezoneEuropene =
        [
            "Europe/Bucharest", "Europe/Berlin", "Europe/Paris", "Europe/London", "Europe/Madrid", "Europe/Rome",
            "Europe/Amsterdam", "Europe/Athens", "Europe/Helsinki", "Europe/Warsaw", "Europe/Prague", "Europe/Budapest",
            "Europe/Vienna", "Europe/Brussels", "Europe/Sofia", "Europe/Lisbon", "Europe/Dublin", "Europe/Copenhagen",
            "Europe/Stockholm", "Europe/Oslo", "Europe/Zurich", "Europe/Istanbul", "Europe/Moscow", "Europe/Kyiv",
            "Europe/Belgrade", "Europe/Zagreb", "Europe/Bratislava", "Europe/Ljubljana", "Europe/Tallinn", "Europe/Riga",
            "Europe/Vilnius", "Europe/Chisinau"
        ];

        /// <summary>
        /// Picks the largest unit that reaches 1. For example, 36 hours gives TotalDays 1.5, shown
        /// as "1.5 zile", and 90 seconds gives TotalMinutes 1.5, which F0 rounds to "2 min".
        /// Formatting uses the current culture, so the decimal separator can be a comma. A negative
        /// span passes none of the checks and is shown in seconds.
        /// </summary>
        internal static string FormatDurata(TimeSpan ts)
        {
            if (ts.TotalDays >= 1)
                return $"{ts.TotalDays:F1} zile";
            if (ts.TotalHours >= 1)
                return $"{ts.TotalHours:F1} ore";
            if (ts.TotalMinutes >= 1)
                return $"{ts.TotalMinutes:F0} min";
            return $"{ts.TotalSeconds:F0} sec";
        }

        /// <summary>
        /// Sizes in the compaction window read as the library shows them: 1536 gives "1.5 KB".
        /// </summary>
        internal static string FormatBytesCompact(long bytes) => Bytes.Format(bytes);

        /// <summary>
        /// One named connection target as shown in a list; Port is kept as text and starts at the
        /// PostgreSQL default "5432".
        /// </summary>
        private class ConexiuneInfo
        {
            public string Nume { get; set; } = "";
            public string Host { get; set; } = "";
            public string Port { get; set; } = "5432";

            /// <summary>
            /// Omits the port only when it is the exact string "5432". For example, "prod" on "db1"
            /// prints "prod: db1", while port "6543" prints "prod: db1:6543".
            /// </summary>
            public override string ToString()
            {
                return $"{Nume}: {Host}" + (Port != "5432" ? $":{Port}" : "");
            }
        }

        // ── Actualizare dashboard graficar ──

        private async Task UpdateDashboardGraficar(NpgsqlConnection? directConn, int totalTablesInSchema, List<TableBloatInfo> bloatedTables, Label lblTableBloatText, Action<PictureBox, double> updateGauge, PictureBox pbTableBloat, int totalIndexesInSchema, List<IndexBloatInfo> bloatedIndexes, Label lblIndexBloatText, PictureBox pbIndexBloat, Label lblLongTransText, PictureBox pbLongTrans, Label lblConnText, PictureBox pbConnections)
        {
            // Fills four label and gauge pairs, two from the bloat lists passed in and two from
            // live queries on directConn. Because the catch is empty, a failing query leaves every
            // label and gauge not yet reached showing its previous value.
            try
            {
                if (directConn == null || directConn.State != ConnectionState.Open)
                    return;

                // Procentele sunt raportate la totalul obiectelor din schema selectată.

                // Table Bloat: tabelele bloated vs tabelele din schema selectată
                if (totalTablesInSchema > 0)
                {
                    // The gauge shows the share of objects that are bloated. For example, 3
                    // bloated tables out of 40 in the schema gives 7.5 percent.
                    double percent = (double)bloatedTables.Count / totalTablesInSchema * 100;
                    lblTableBloatText.Text = $"Table Bloat\n{bloatedTables.Count}/{totalTablesInSchema}";
                    updateGauge(pbTableBloat, percent);
                }
                else if (bloatedTables.Count > 0)
                {
                    // Fallback: dacă totalul din schemă e necunoscut, se folosește
                    // media bloat% a tabelelor bloated
                    double percent = bloatedTables.Average(t => t.BloatPercent);
                    // No schema total is known here, so the label shows only the count. When the
                    // total is 0 and the list is empty, neither branch runs and the table label
                    // and gauge are left unchanged.
                    lblTableBloatText.Text = $"Table Bloat\n{bloatedTables.Count} tab.";
                    updateGauge(pbTableBloat, percent);
                }

                // Index Bloat: similar
                if (totalIndexesInSchema > 0)
                {
                    double percent = (double)bloatedIndexes.Count / totalIndexesInSchema * 100;
                    lblIndexBloatText.Text = $"Index Bloat\n{bloatedIndexes.Count}/{totalIndexesInSchema}";
                    updateGauge(pbIndexBloat, percent);
                }
                else if (bloatedIndexes.Count > 0)
                {
                    // The branch condition guarantees the list is non-empty, so Average has values
                    // to work on.
                    double percent = bloatedIndexes.Average(i => i.BloatPercent);
                    lblIndexBloatText.Text = $"Index Bloat\n{bloatedIndexes.Count} idx.";
                    updateGauge(pbIndexBloat, percent);
                }

                // Query longer than 5 minutes
                using (var cmdLong = new NpgsqlCommand(@"
                            SELECT COUNT(*) FROM pg_stat_activity
                            WHERE state != 'idle'
                            AND xact_start < now() - interval '5 minutes'", directConn))
                {
                    // Counts non-idle sessions whose transaction started over five minutes ago. A
                    // session with a null xact_start fails the comparison and is not counted.
                    // Convert.ToInt32 turns the bigint COUNT result into an int.
                    int longCount = Convert.ToInt32(await cmdLong.ExecuteScalarAsync());
                    // Each long transaction adds 10 points to the gauge. For example, 3 gives 30,
                    // and 10 or more caps at 100.
                    double longPercent = Math.Min(100, longCount * 10);
                    lblLongTransText.Text = $"Tranzactii\nLungi: {longCount}";
                    updateGauge(pbLongTrans, longPercent);

                    // Connections
                    using (var cmdConn = new NpgsqlCommand(@"
                            SELECT count(*), (SELECT setting::int FROM pg_settings WHERE name = 'max_connections')
                            FROM pg_stat_activity", directConn))
                    await using (var reader = await cmdConn.ExecuteReaderAsync())
                    {
                        // The single result row pairs the count of every pg_stat_activity row,
                        // with no state filter so idle sessions count too, against the server's
                        // max_connections setting.
                        if (await reader.ReadAsync())
                        {
                            int active = reader.GetInt32(0);
                            int max = reader.GetInt32(1);
                            // For example, 25 sessions with max_connections 100 gives 25 percent.
                            double percent = (double)active / max * 100;
                            lblConnText.Text = $"Conexiuni\n{active}/{max}";
                            updateGauge(pbConnections, percent);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Draws a 44×44 ring gauge into a new bitmap and swaps it into the PictureBox. The
        /// background arc starts at 135° and sweeps 270°, which in GDI+'s clockwise angles leaves a
        /// 90° gap at the bottom. The coloured arc covers the same start over a share of those
        /// 270°.
        /// </summary>
        private void UpdateGaugeImage(PictureBox pb, double percent, Func<double, Color> getGradientColor)
        {
            // Clamps the value first, so both the arc and the printed number stay within 0–100.
            // For example, 130 becomes 100 and -5 becomes 0.
            percent = Math.Max(0, Math.Min(100, percent));

            var size = 44;
            var bmp = new Bitmap(size, size);

            using (var g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);

                // Background arc (gray)
                using (var pen = new Pen(Color.FromArgb(230, 230, 230), 6))
                {
                    // The bounding square is 35 pixels wide, starting at 4. A 6-pixel pen extends
                    // 3 pixels on each side of the path, so the stroke spans pixels 1 to 42 and
                    // fits inside the 44-pixel bitmap.
                    g.DrawArc(pen, 4, 4, size - 9, size - 9, 135, 270);
                }

                // Value arc (colored)
                if (percent > 0)
                {
                    // The caller's delegate picks the colour from the already clamped percent.
                    var color = getGradientColor(percent);
                    // For example, 50 percent gives a sweep of 135°, half of the 270° track.
                    float sweepAngle = (float)(270 * (percent / 100));
                    using (var pen = new Pen(color, 6) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round })
                    {
                        g.DrawArc(pen, 4f, 4f, size - 9, size - 9, 135f, sweepAngle);
                    }
                }

                // Compact text percent
                string text = $"{percent:F0}%";
                using (var font = new Font("Arial", 8, FontStyle.Bold))
                using (var brush = new SolidBrush(Color.FromArgb(60, 60, 60)))
                {
                    // The text is centred using its measured size, then shifted 2 pixels down.
                    var textSize = g.MeasureString(text, font);
                    g.DrawString(text, font, brush, (size - textSize.Width) / 2, (size - textSize.Height) / 2 + 2);
                }
            }

            // The previous bitmap is disposed before the new one is assigned, so repeated
            // refreshes do not pile up undisposed images.
            pb.Image?.Dispose();
            pb.Image = bmp;
        }
        /// <summary>
        /// Draws a one-pixel light-gray border. Width-1 and Height-1 are used because DrawRectangle
        /// covers one pixel more than its size, and without them the right and bottom edges would
        /// fall outside the panel. The other three Paint handlers do the same for their panels.
        /// </summary>
        private void PnlTableBloat_Paint(object? s, PaintEventArgs ev, Panel pnlTableBloat)
        {
            ev.Graphics.DrawRectangle(Pens.LightGray, 0, 0, pnlTableBloat.Width - 1, pnlTableBloat.Height - 1);
        }
        private void PnlIndexBloat_Paint(object? s, PaintEventArgs ev, Panel pnlIndexBloat)
        {
            ev.Graphics.DrawRectangle(Pens.LightGray, 0, 0, pnlIndexBloat.Width - 1, pnlIndexBloat.Height - 1);
        }
        private void PnlLongTrans_Paint(object? s, PaintEventArgs ev, Panel pnlLongTrans)
        {
            ev.Graphics.DrawRectangle(Pens.LightGray, 0, 0, pnlLongTrans.Width - 1, pnlLongTrans.Height - 1);
        }
        private void PnlConnections_Paint(object? s, PaintEventArgs ev, Panel pnlConnections)
        {
            ev.Graphics.DrawRectangle(Pens.LightGray, 0, 0, pnlConnections.Width - 1, pnlConnections.Height - 1);
        }
        // ── Detectare elemente temp ──

        private async Task DetectTempElements(List<(string Schema, string Name, bool IsIndex, string? TableName)> tempElements, Button btnCleanupTemp, Label lblTempWarning, NpgsqlConnection? directConn)
        {
            // The catch is empty, so any failure leaves the button and warning label as they were.
            try
            {
                if (directConn == null || directConn.State != ConnectionState.Open)
                    return;

                // The list is cleared before querying. If the first query then fails, the caller
                // is left with an empty list.
                tempElements.Clear();

                // Tabelele TEMP
                using (var cmdTables = new NpgsqlCommand(@"
                            SELECT n.nspname, c.relname
                            FROM pg_class c
                            JOIN pg_namespace n ON n.oid = c.relnamespace
                            WHERE c.relkind = 'r'
                            AND c.relname LIKE '\_compact\_temp\_%'", directConn))
                await using (var reader = await cmdTables.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        // Tables are stored with IsIndex false and no table name. Indexes below
                        // carry the name of the table they belong to, which may not itself have
                        // the prefix.
                        tempElements.Add((reader.GetString(0), reader.GetString(1), false, null));
                    }
                }

                // Indexurile TEMP
                using (var cmdIndexes = new NpgsqlCommand(@"
                            SELECT n.nspname, i.relname as index_name, t.relname as table_name
                            FROM pg_class i
                            JOIN pg_namespace n ON n.oid = i.relnamespace
                            JOIN pg_index ix ON ix.indexrelid = i.oid
                            JOIN pg_class t ON t.oid = ix.indrelid
                            WHERE i.relkind = 'i'
                            AND i.relname LIKE '\_compact\_temp\_%'", directConn))
                await using (var reader = await cmdIndexes.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        tempElements.Add((reader.GetString(0), reader.GetString(1), true, reader.GetString(2)));
                    }
                }

                // The count covers tables and indexes together. The cleanup button is enabled only
                // when at least one was found.
                if (tempElements.Count > 0)
                {
                    btnCleanupTemp!.Enabled = true;
                    lblTempWarning!.Text = $"⚠️ {tempElements.Count} elem. temp!";
                    lblTempWarning.Visible = true;
                }
                else
                {
                    btnCleanupTemp!.Enabled = false;
                    lblTempWarning!.Visible = false;
                }
            }
            catch { }
        }

        private async Task LoadTransactions(DataGridView dgvTransactions, Button btnKillTrans, Button btnDetailsTrans, Label lblStatus, NpgsqlConnection? directConn)
        {
            try
            {
                // Unlike the dashboard, a failure here is reported in lblStatus rather than
                // ignored.
                if (directConn == null || directConn.State != ConnectionState.Open)
                    return;

                // The grid is emptied before the query runs, so an error leaves it empty.
                dgvTransactions.Rows.Clear();

                // The query lists up to 100 sessions whose state is not 'idle', which includes
                // 'idle in transaction', and skips this connection's own backend. Rows are ordered
                // oldest first by transaction start, falling back to query start. The duration
                // uses the same fallback and becomes zero when both are null. The wait column
                // shows '-' unless both wait parts are present.
                using var cmd = new NpgsqlCommand(@"
                            SELECT pid, usename, datname,
                                   COALESCE(application_name, '') as app_name,
                                   COALESCE(client_addr::text, 'local') as client_addr,
                                   state,
                                   COALESCE(wait_event_type || ':' || wait_event, '-') as wait_event,
                                   COALESCE(now() - xact_start, now() - query_start, interval '0') as duration,
                                   COALESCE(LEFT(query, 150), '') as query
                            FROM pg_stat_activity
                            WHERE state != 'idle'
                            AND pid != pg_backend_pid()
                            ORDER BY
                                CASE WHEN xact_start IS NOT NULL THEN xact_start ELSE query_start END NULLS LAST
                            LIMIT 100", directConn);

                await using var reader = await cmd.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // This formatting tops out at hours, unlike FormatDurata. For example, 30
                    // hours shows as "30.0 ore".
                    var durata = reader.GetTimeSpan(7);
                    string durataBine;
                    if (durata.TotalHours >= 1)
                        durataBine = $"{durata.TotalHours:F1} ore";
                    else if (durata.TotalMinutes >= 1)
                        durataBine = $"{durata.TotalMinutes:F0} min";
                    else
                        durataBine = $"{durata.TotalSeconds:F0} sec";

                    // Values are added by position, so their order must match the grid's column
                    // order. Columns 3, 4 and 6 are wrapped in COALESCE in the query, so they are
                    // read without null checks.
                    dgvTransactions.Rows.Add(
                        reader.GetInt32(0),                                    // PID
                        reader.IsDBNull(1) ? "-" : reader.GetString(1),         // User
                        reader.IsDBNull(2) ? "-" : reader.GetString(2),         // Database
                        reader.GetString(3),                                    // Application
                        reader.GetString(4),                                    // Client
                        reader.IsDBNull(5) ? "-" : reader.GetString(5),         // State
                        reader.GetString(6),                                    // Wait
                        durataBine,                                             // Duration
                        reader.IsDBNull(8) ? "-" : reader.GetString(8)          // Query
                    );
                }

                // The kill and details buttons are usable only when at least one session row is
                // listed.
                btnKillTrans.Enabled = dgvTransactions.Rows.Count > 0;
                btnDetailsTrans.Enabled = dgvTransactions.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Eroare la încărcare tranzacții: " + ex.Message;
            }
        }

        // ── Autovacuum / Statistici ──

        private async Task LoadAutovacuumSettings(DataGridView dgvAutovacuum, List<(string Schema, string TableName)> criticalTables, Label lblStatsWarning, Button btnAnalyzeCritical, NpgsqlConnection? directConn, Label lblStatus)
        {
            // Errors are shown in lblStatus. Since the grid and critical list are cleared first, a
            // failed load leaves both empty.
            try
            {
                if (directConn == null || directConn.State != ConnectionState.Open)
                    return;

                dgvAutovacuum.Rows.Clear();
                criticalTables.Clear();

                // Tabelele critice = au date (n_live_tup > 0) dar n-au fost niciodată analizate
                // (last_analyze NULL și last_autoanalyze NULL).
                // Tabelele goale (n_live_tup = 0) nu sunt critice.
                using var cmd = new NpgsqlCommand(@"
                            SELECT
                                n.nspname as schema,
                                c.relname as table_name,
                                COALESCE((SELECT option_value FROM pg_options_to_table(c.reloptions) WHERE option_name = 'autovacuum_vacuum_threshold'), 'default') as threshold,
                                COALESCE((SELECT option_value FROM pg_options_to_table(c.reloptions) WHERE option_name = 'autovacuum_vacuum_scale_factor'), 'default') as scale_factor,
                                COALESCE(TO_CHAR(s.last_vacuum, 'YYYY-MM-DD HH24:MI'), '-') as last_vacuum,
                                COALESCE(TO_CHAR(GREATEST(s.last_analyze, s.last_autoanalyze), 'YYYY-MM-DD HH24:MI'), '-') as last_analyze,
                                (s.last_analyze IS NULL AND s.last_autoanalyze IS NULL) as never_analyzed,
                                COALESCE(s.n_live_tup, 0) as n_live_tup
                            FROM pg_class c
                            JOIN pg_namespace n ON n.oid = c.relnamespace
                            LEFT JOIN pg_stat_user_tables s ON s.relid = c.oid
                            WHERE c.relkind = 'r'
                            AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')
                            ORDER BY
                                (s.last_analyze IS NULL AND s.last_autoanalyze IS NULL AND COALESCE(s.n_live_tup, 0) > 0) DESC,  -- critice primele
                                pg_total_relation_size(c.oid) DESC
                            LIMIT 200", directConn);

                // After the loop this equals the number of entries added to criticalTables during
                // this load.
                int criticCount = 0;

                await using var reader = await cmd.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    string schema = reader.GetString(0);
                    string tableName = reader.GetString(1);
                    // Columns 6 and 7 are read without null checks.
                    bool neverAnalyzed = reader.GetBoolean(6);
                    long nLiveTup = reader.GetInt64(7);

                    // Marcare critice: date reale dar niciodată analizate
                    string statusText;
                    Color rowColor = Color.White;
                    // There are three cases. Rows and no analyze gives a critical row that joins
                    // the list, no analyze and no rows gives a gray "empty" row, and anything else
                    // is OK. For example, a never-analyzed table with 5,000 rows is critical, and
                    // the same table with 0 rows is only marked empty.
                    if (neverAnalyzed && nLiveTup > 0)
                    {
                        statusText = "⛔ NICIODATĂ analizat";
                        rowColor = Color.MistyRose;
                        criticCount++;
                        criticalTables.Add((schema, tableName));
                    }
                    else if (neverAnalyzed)
                    {
                        statusText = "○ goală (fără date)";
                        rowColor = Color.WhiteSmoke;
                    }
                    else
                    {
                        statusText = "✓ OK";
                    }

                    // Rows.Add returns the new row's index, which is used to colour that row.
                    int rowIdx = dgvAutovacuum.Rows.Add(
                        schema,
                        tableName,
                        statusText,
                        nLiveTup.ToString("N0"),
                        reader.GetString(2),  // threshold
                        reader.GetString(3),  // scale factor
                        reader.GetString(4),  // last vacuum
                        reader.GetString(5)   // last analyze
                    );
                    dgvAutovacuum.Rows[rowIdx].DefaultCellStyle.BackColor = rowColor;
                }

                // The warning text and the state of the critical-tables button are set on every
                // load. This is how they are restored after an ANALYZE pass triggers a reload.
                if (criticCount > 0)
                {
                    lblStatsWarning!.ForeColor = Color.DarkRed;
                    lblStatsWarning.Text = $"⛔ {criticCount} tabele cu date NICIODATĂ analizate — statistici lipsă (rulează ANALYZE)";
                    btnAnalyzeCritical!.Enabled = true;
                }
                else
                {
                    lblStatsWarning!.ForeColor = Color.DarkGreen;
                    lblStatsWarning.Text = "✓ Toate tabelele cu date au statistici";
                    btnAnalyzeCritical!.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                lblStatus!.Text = "Eroare la încărcare autovacuum: " + ex.Message;
            }
        }

        /// <summary>
        /// Runs ANALYZE on each target in its own command, so one failure does not stop the rest.
        /// Each command has a 600-second timeout. When the connection is not open it returns at
        /// once, without reloading the grid or showing a message.
        /// </summary>
        private async Task RuleazaAnalyze(List<(string Schema, string TableName)> tinte, NpgsqlConnection? directConn, Func<Task> loadAutovacuumSettings)
        {
            if (directConn == null || directConn.State != ConnectionState.Open) return;

            int ok = 0, fail = 0;
            var erori = new StringBuilder();
            foreach (var (schema, table) in tinte)
            {
                // Embedded double quotes are doubled so each name stays a single quoted
                // identifier. For example, a table named my"t becomes "my""t".
                var s = schema.Replace("\"", "\"\"");
                var t = table.Replace("\"", "\"\"");
                try
                {
                    using var cmd = new NpgsqlCommand($"ANALYZE \"{s}\".\"{t}\";", directConn) { CommandTimeout = 600 };
                    await cmd.ExecuteNonQueryAsync();
                    ok++;
                }
                catch (Exception ex)
                {
                    fail++;
                    // The length is checked before appending, so error text stops growing once it
                    // passes 1000 characters. The last line added may push it somewhat beyond
                    // that.
                    if (erori.Length < 1000) erori.AppendLine($"{schema}.{table}: {ex.Message}");
                }
            }

            // The grid is reloaded before the message box, so the refreshed statuses are already
            // visible when the user reads the result.
            await loadAutovacuumSettings();

            // For example, 3 successes and 1 failure show "3 reușite, 1 eșuate:" followed by the
            // error lines, with a warning icon.
            MessageBox.Show($"ANALYZE finalizat: {ok} reușite" + (fail > 0 ? $", {fail} eșuate:\n{erori}" : "."),
                "ANALYZE", MessageBoxButtons.OK, fail > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        private void DgvAutovacuum_SelectionChanged(object? s, EventArgs ev, Button btnAnalyzeSelected, DataGridView dgvAutovacuum, NpgsqlConnection? directConn)
        {
            // Analyzing a single row is allowed only when a row is selected and the connection is
            // open.
            btnAnalyzeSelected!.Enabled = dgvAutovacuum.CurrentRow != null && directConn != null && directConn.State == ConnectionState.Open;
        }

        /// <summary>
        /// Cells 0 and 1 hold the schema and table name, in the order LoadAutovacuumSettings added
        /// them. Both analyze buttons are disabled for the run. The reload inside ruleazaAnalyze
        /// sets the critical-tables button again, and this button is re-enabled on a later
        /// selection change.
        /// </summary>
        private async void BtnAnalyzeSelected_Click(object? s, EventArgs ev, DataGridView dgvAutovacuum, Button btnAnalyzeSelected, Button btnAnalyzeCritical, Form formCompactare, Func<List<(string Schema, string TableName)>, Task> ruleazaAnalyze)
        {
            var row = dgvAutovacuum.CurrentRow;
            if (row == null || row.Cells[0].Value == null) return;
            var schema = row.Cells[0].Value.ToString() ?? "";
            var table = row.Cells[1].Value?.ToString() ?? "";
            if (string.IsNullOrEmpty(table)) return;

            if (MessageBox.Show($"Rulez ANALYZE pe \"{schema}\".\"{table}\"?", "Confirmare ANALYZE",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            btnAnalyzeSelected!.Enabled = false; btnAnalyzeCritical!.Enabled = false;
            formCompactare!.Cursor = Cursors.WaitCursor;
            // The finally block restores the cursor even if the analyze call throws.
            try { await ruleazaAnalyze(new List<(string, string)> { (schema, table) }); }
            finally { formCompactare.Cursor = Cursors.Default; }
        }

        private async void BtnAnalyzeCritical_Click(object? s, EventArgs ev, List<(string Schema, string TableName)> criticalTables, Button btnAnalyzeSelected, Button btnAnalyzeCritical, Form formCompactare, Func<List<(string Schema, string TableName)>, Task> ruleazaAnalyze)
        {
            if (criticalTables.Count == 0) return;
            // The targets are snapshotted because ruleazaAnalyze reloads the grid at its end,
            // which clears and refills criticalTables. The copy keeps exactly the set whose count
            // the user confirmed.
            var tinte = new List<(string, string)>(criticalTables);
            if (MessageBox.Show($"Rulez ANALYZE pe {tinte.Count} tabele critice (cu date, niciodată analizate)?", "Confirmare ANALYZE critice",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            btnAnalyzeSelected!.Enabled = false; btnAnalyzeCritical!.Enabled = false;
            formCompactare!.Cursor = Cursors.WaitCursor;
            // As with the single-table handler, the wait cursor is always reset, and the
            // critical-tables button regains its state from the reload.
            try { await ruleazaAnalyze(tinte); }
            finally { formCompactare.Cursor = Cursors.Default; }
        }
    }
}
