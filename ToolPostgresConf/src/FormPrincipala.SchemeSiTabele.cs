/*
 * Lists company schemas, then reads and changes the PostgreSQL planner setting enable_seqscan and
 * reports table sizes and maintenance results in the shared grid dataGridViewProcese. Schema
 * discovery runs on the shared connection from DbConnectionManager and fills comboBoxFirme, whose
 * selected item then scopes the size queries; the other handlers each open their own connection
 * from GetConnectionString. Handlers that rebuild the grid first clear its rows, columns and
 * errorDetailsByRow and reset showingSpaceUtilization, which the header-click handler reads to
 * choose between vacuum commands and copying a column. enable_seqscan is changed through ALTER
 * SYSTEM followed by a configuration reload, and one reused 20-minute form timer keeps reminding
 * while it stays off.
 */
using Npgsql;
using PGConf.Properties;
using System.Data;
using System.Text;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// Fills comboBoxFirme, selects the first schema and enables Interogari, then checks
        /// enable_seqscan in pg_settings and, if it is not on, removes its ALTER SYSTEM entry and
        /// reloads the configuration. Any exception from either part ends the method with one
        /// message box; schemas added before the failure stay in the list.
        /// </summary>
        private void ArataSchemele()
        {
            // Curățare combobox înainte de populare
            comboBoxFirme.Items.Clear();

            // A schema is listed only if it owns a relation named npart. Results are sorted by
            // name, so the entry selected first is the alphabetically first such schema.
            string query = @"
                SELECT n.nspname AS schema_name
                FROM pg_class c
                JOIN pg_namespace n ON n.oid = c.relnamespace
                WHERE c.relname = 'npart'
                AND c.relkind IN ('r', 'p') -- 'r' = table, 'p' = partitioned table
                AND n.nspname NOT LIKE '%$%'  -- Exclude scheme temporare/speciale cu $
                ORDER BY schema_name;";

            try
            {

                // The nested using blocks dispose the reader and then the command before the
                // settings query below runs on the same shared connection.
                using (var cmd = new NpgsqlCommand(query, DbConnectionManager.GetConnection()))
                using (var reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        comboBoxFirme.Items.Add(reader.GetString(0)); // primul element: schema_name
                    }
                }
                // Selectează primul element dacă există schemele
                if (comboBoxFirme.Items.Count > 0)
                {
                    // The list was just cleared, so the index moves from -1 to 0 and raises
                    // SelectedIndexChanged; any handler wired to it runs here, before the settings
                    // check.
                    comboBoxFirme.SelectedIndex = 0;
                    // Interogari is enabled only when at least one schema was found; with an empty
                    // list it keeps whatever state it already had.
                    Interogari.Enabled = true;
                }
                else
                {
                    // Even with no schema found, the method goes on to the enable_seqscan check
                    // below.
                    MessageBox.Show("Nicio schemă găsită în baza de date!");
                }
                // For a boolean parameter such as enable_seqscan, pg_settings.setting holds the
                // text on or off. Only the first two columns are read.
                using var cmd1 = new NpgsqlCommand("SELECT name, setting, unit, context, vartype, source FROM pg_settings WHERE name = 'enable_seqscan';", DbConnectionManager.GetConnection());
                // reader1 is closed as soon as its single row is read: with Npgsql a second
                // command on a connection that has an open reader throws, and the reset, the
                // reload and every later use of the shared connection need it free.
                using var reader1 = cmd1.ExecuteReader(CommandBehavior.Default); // single row
                // With no row returned, none of the check below runs and reader1 is disposed when
                // the method's using scope ends.
                if (reader1.Read())
                {
                    var name = reader1.GetString(0);
                    var settingValue = reader1.GetString(1);
                    reader1.Close();

                    // The comparison ignores case and surrounding spaces. Any other value, such as
                    // off, takes the reset branch.
                    if (settingValue?.Trim().Equals("on", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // Setarea era deja ON - OK
                        pictureBoxPlanificator.Image = Resources.planificator;
                        // The caption names the action the button will perform next, so while
                        // seqscan is on it offers to force index use.
                        btnSeqScan.Text = "Forțează Index";
                        // Oprește timer-ul dacă rulează
                        if (timerSeqScanCheck != null)
                        {
                            // Calling Stop on a timer that is not running does nothing.
                            timerSeqScanCheck.Stop();
                        }
                    }
                    else
                    {
                        // CORECȚIE AUTOMATĂ: enable_seqscan = OFF găsit - DESTRUCTIV!
                        // Resetează imediat pentru protecția performanței DB.
                        using (var cmdReset = new NpgsqlCommand("ALTER SYSTEM RESET enable_seqscan;", DbConnectionManager.GetConnection()))
                        {
                            // RESET removes the enable_seqscan line from postgresql.auto.conf
                            // instead of writing on. Running sessions see the change only after
                            // the reload below, so the two commands must run in this order. If the
                            // role may not run ALTER SYSTEM, the catch shows the server's error
                            // and the UI is left as it was.
                            cmdReset.ExecuteNonQuery();
                        }
                        using (var cmdReload = new NpgsqlCommand("SELECT pg_reload_conf();", DbConnectionManager.GetConnection()))
                        {
                            // pg_reload_conf returns one boolean row, which ExecuteNonQuery
                            // discards; only its effect of making the server reread its
                            // configuration is needed.
                            cmdReload.ExecuteNonQuery();
                        }

                        // UI: revenire la default
                        pictureBoxPlanificator.Image = Resources.planificator;
                        btnSeqScan.Text = "Forțează Index";

                        // Avertizare pentru admin
                        MessageBox.Show(
                            "CORECȚIE AUTOMATĂ: enable_seqscan era OFF!\n\n" +
                            "Această setare era salvată în postgresql.auto.conf și\n" +
                            "FORȚA PostgreSQL să folosească doar indexuri.\n\n" +
                            "A fost ȘTEARSĂ automat din postgresql.auto.conf.\n" +
                            "enable_seqscan = ON (implicit, din postgresql.conf).",
                            "Anomalie corectată",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from the schema query and from the settings check both land here, so a
                // failed reset can be reported after the combobox was filled successfully.
                MessageBox.Show("Eroare la execuție: " + ex.Message);
            }
            finally
            {
                // The cursor is reset whether or not the queries succeeded.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// A header click has two meanings. While showingSpaceUtilization is set, the headers of
        /// columns 5 and 6 hand that column index to ExecuteAllVacuumCommands and nothing is
        /// copied. Every other header click copies that column's values.
        /// </summary>
        private void dataGridViewProcese_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (showingSpaceUtilization)
            {
                // Check if the clicked column is one of the action columns
                if (e.ColumnIndex == 5 || e.ColumnIndex == 6)
                {
                    // Execute all vacuum commands in the selected column
                    ExecuteAllVacuumCommands(e.ColumnIndex);

                    return; // Don't perform normal copying
                }
            }

            // Handle normal copying for other cases
            string columnName = dataGridViewProcese.Columns[e.ColumnIndex].Name;
            // Cells are looked up by the column's Name, not its header text, so every grid layout
            // built in these handlers names its columns.
            CopyColumnToClipboard(columnName);
        }

        /// <summary>
        /// Joins the column's values in grid order, one per line, and skips the placeholder new
        /// row. A null cell becomes an empty line, so three rows holding a, null and b give a, an
        /// empty line and b, each followed by Environment.NewLine.
        /// </summary>
        private void CopyColumnToClipboard(string columnName)
        {
            var sb = new StringBuilder();
            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
            {
                if (!row.IsNewRow)
                {
                    var value = row.Cells[columnName].Value?.ToString() ?? "";
                    sb.AppendLine(value);
                }
            }
            // Clipboard.SetText throws on an empty string, so a grid with no rows copies nothing.
            if (sb.Length == 0) return;
            Clipboard.SetText(sb.ToString());
            MessageBox.Show("Coloana '" + columnName + "' a fost copiată în clipboard.");
        }

        /// <summary>
        /// Lists the tables in the selected schema whose total size exceeds 1 GiB, largest first,
        /// in a two-column read-only grid. pg_total_relation_size counts the table together with
        /// its indexes and TOAST data. Only relkind r qualifies, so partitioned parents are not
        /// listed, while their partitions, being ordinary tables, are.
        /// </summary>
        private void btn1GB_Click(object sender, EventArgs e)
        {
            // Clear all data sources and columns before starting new query
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear(); // Clear error details
            // With showingSpaceUtilization cleared, later header clicks copy columns instead of
            // running vacuum commands.
            showingSpaceUtilization = false;

            Cursor.Current = Cursors.WaitCursor;
            var searchPath = comboBoxFirme.SelectedItem?.ToString();
            try
            {

                // This handler opens a private connection instead of the shared one. The using
                // declaration disposes it even if the query throws.
                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();
                // The server evaluates 1024 * 1024 * 1024 as 1,073,741,824 bytes. Because the test
                // is strict, a table of exactly that size is left out. CommandTimeout is in
                // seconds, so the query may run for up to ten minutes.
                using var cmdTablesNames = new NpgsqlCommand
                {
                    Connection = connection,
                    CommandText = @"SELECT nspname || '.' || relname AS table,
                                  pg_size_pretty(pg_total_relation_size(c.oid)) AS total_size
                                  FROM pg_class c
                                  JOIN pg_namespace n ON n.oid = c.relnamespace
                                  WHERE c.relkind = 'r' 
                                  AND pg_total_relation_size(c.oid) > 1024 * 1024 * 1024 AND nspname = @schema ORDER BY pg_total_relation_size(c.oid) DESC;",
                    CommandTimeout = 600
                };
                // A null SelectedItem, which happens when the combobox is empty, is bound as an
                // empty string rather than as null.
                cmdTablesNames.Parameters.AddWithValue("schema", searchPath ?? "");

                // The reader stays open while the grid is built and is read to the end before the
                // connection closes.
                var oReader = cmdTablesNames.ExecuteReader(CommandBehavior.Default);

                // Clear existing rows and setup columns for more tables display
                dataGridViewProcese.Rows.Clear();
                // Setting ColumnCount on the just-cleared grid creates two text columns. They are
                // then named so that CopyColumnToClipboard can find cells by name.
                dataGridViewProcese.ColumnCount = 2;
                dataGridViewProcese.Columns[0].Name = "Tabel";
                dataGridViewProcese.Columns[1].Name = "Dimensiune totala";
                dataGridViewProcese.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.RowHeadersVisible = false;
                // With AllowUserToAddRows off there is no placeholder new row, so the row count
                // equals the number of result rows.
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                dataGridViewProcese.ReadOnly = true;

                while (oReader.Read())
                {
                    // Sizes arrive as text already formatted by pg_size_pretty, so the rows keep
                    // the server's largest-first order.
                    dataGridViewProcese.Rows.Add(new object[]
                    {
                    oReader[0],
                    oReader[1],
                    });
                }

                connection.Close();
            }
            catch (Exception exp)
            {

                // Every exception, including SQL or timeout errors, is reported as a connection or
                // credentials failure on the port in tBPort, followed by the server's own message.
                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + exp.Message);

            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Shows the 20 largest ordinary tables of the selected schema, with total, heap-only and
        /// index sizes and each table's share of the whole database.
        /// </summary>
        private void btnTabeleMari_Click(object sender, EventArgs e)
        {
            // Clear all data sources and columns before starting new query
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear(); // Clear error details
            showingSpaceUtilization = false;

            Cursor.Current = Cursors.WaitCursor;
            var searchPath = comboBoxFirme.SelectedItem?.ToString();
            try
            {

                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();
                // The CTE computes pg_database_size once, and the ON TRUE join attaches that
                // single value to every row. For a 512 MB table in a 2048 MB database,
                // percent_of_db is 512 / 2048 * 100 = 25.00. The ::NUMERIC cast prevents bigint
                // integer division, which would truncate most shares to 0.
                using var cmdTablesNames = new NpgsqlCommand
                {
                    Connection = connection,
                    CommandText = @"WITH dbsize AS (
                                  SELECT pg_database_size(current_database()) AS total_db_size)
                                  SELECT
                                  n.nspname || '.' || c.relname AS table_name,
                                  pg_size_pretty(pg_total_relation_size(c.oid)) AS total_size,
                                  pg_size_pretty(pg_relation_size(c.oid)) AS data_size,
                                  pg_size_pretty(pg_indexes_size(c.oid)) AS index_size,
                                  ROUND(
                                  (pg_total_relation_size(c.oid)::NUMERIC / d.total_db_size) * 100,
                                  2
                                  ) AS percent_of_db
                                  FROM pg_class c
                                  JOIN pg_namespace n ON n.oid = c.relnamespace
                                  JOIN dbsize d ON TRUE
                                  WHERE c.relkind = 'r' AND n.nspname = @schema ORDER BY pg_total_relation_size(c.oid)DESC LIMIT 20;",
                    CommandTimeout = 600
                };
                cmdTablesNames.Parameters.AddWithValue("schema", searchPath ?? "");

                var oReader = cmdTablesNames.ExecuteReader(CommandBehavior.Default);

                // Clear existing rows and setup columns for more tables display
                dataGridViewProcese.Rows.Clear();
                // The five named columns match the five selected fields in order; only the last
                // one stretches to fill the width.
                dataGridViewProcese.ColumnCount = 5;
                dataGridViewProcese.Columns[0].Name = "Tabel";
                dataGridViewProcese.Columns[1].Name = "Dim. totala";
                dataGridViewProcese.Columns[2].Name = "Dim. data";
                dataGridViewProcese.Columns[3].Name = "Dim. index";
                dataGridViewProcese.Columns[4].Name = "% DB";
                dataGridViewProcese.Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                dataGridViewProcese.ReadOnly = true;

                while (oReader.Read())
                {
                    dataGridViewProcese.Rows.Add(new object[]
                    {
                    oReader[0],
                    oReader[1],
                    oReader[2],
                    oReader[3],
                    oReader[4],
                    });
                }

                connection.Close();

            }

            catch (Exception exp)
            {

                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + exp.Message);

            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Toggles enable_seqscan for the whole server. It reads the current value, asks for
        /// confirmation before turning the setting off, writes the change through ALTER SYSTEM,
        /// updates the button, the picture and the reminder timer, and then reloads the
        /// configuration. Turning the setting on uses RESET, which deletes the entry instead of
        /// writing on.
        /// </summary>
        private void btnSeqScan_Click(object sender, EventArgs e)
        {
            // Clear all data sources and columns before starting new query
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear(); // Clear error details
            showingSpaceUtilization = false;

            Cursor.Current = Cursors.WaitCursor;
            try
            {

                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();

                // Verifică valoarea curentă a enable_seqscan
                using var checkCmd = new NpgsqlCommand("SHOW enable_seqscan;", connection);
                // SHOW returns the value in effect for this freshly opened session as a single
                // text value, so the string cast holds.
                string currentValue = (string)checkCmd.ExecuteScalar();

                // Determină noua valoare
                string newValue = currentValue.Equals("on", StringComparison.OrdinalIgnoreCase) ? "off" : "on";

                // Confirmare dacă se setează OFF (CRITIC PENTRU PERFORMANȚA DB)
                if (newValue == "off")
                {
                    // Only the switch to off asks for confirmation. Answering No closes the
                    // connection and leaves the server, the UI and the timer unchanged.
                    var result = MessageBox.Show(
                        "ATENȚIE: Sunteți pe cale să dezactivați enable_seqscan!\n\n" +
                        "Acest lucru FORȚEAZĂ PostgreSQL să folosească indexuri.\n" +
                        "Query-urile pe tabele fără index potrivit vor fi FOARTE LENTE!\n\n" +
                        "Această setare ar trebui folosită DOAR temporar pentru debugging.\n" +
                        "Veți fi avertizat la fiecare 20 de minute să reveniți la ON.\n\n" +
                        "Sigur doriți să continuați?",
                        "Confirmare dezactivare SeqScan",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (result == DialogResult.No)
                    {
                        connection.Close();
                        return;
                    }
                }

                // Setează noua valoare
                using var updateCmd = new NpgsqlCommand(
                    newValue == "on"
                        ? "ALTER SYSTEM RESET enable_seqscan;"
                        : "ALTER SYSTEM SET enable_seqscan = off;", connection);
                // ALTER SYSTEM only rewrites postgresql.auto.conf. Running sessions see the new
                // value after pg_reload_conf at the end of the method.
                updateCmd.ExecuteNonQuery();

                // DUAL-MODE UI + TIMER
                if (newValue == "on")
                {
                    // Linia ștearsă - revenire la default
                    pictureBoxPlanificator.Image = Resources.planificator;
                    btnSeqScan.Text = "Forțează Index";

                    MessageBox.Show("Planificator revenit la DEFAULT.\n\n" +
                                  "enable_seqscan = ON\n" +
                                  "Linia a fost ȘTEARSĂ din postgresql.auto.conf.\n" +
                                  "PostgreSQL decide singur cum scanează.");

                    // Oprește timer-ul dacă rulează
                    if (timerSeqScanCheck != null)
                    {
                        // The timer may still be running from an earlier switch to off, so it is
                        // stopped here.
                        timerSeqScanCheck.Stop();
                    }
                }
                else
                {
                    // Forțat index
                    pictureBoxPlanificator.Image = Resources.noplanificator;
                    btnSeqScan.Text = "Default";

                    MessageBox.Show("Index FORȚAT!\n\n" +
                                  "enable_seqscan = OFF\n" +
                                  "Veți fi avertizat la fiecare 20 de minute.");

                    // Pornește timer-ul de avertizare (20 minute) - SINGLE INSTANCE
                    if (timerSeqScanCheck == null)
                    {
                        // The timer is created once and then reused, so repeated switches to off
                        // never attach a second Tick handler.
                        timerSeqScanCheck = new System.Windows.Forms.Timer();
                        // Interval is in milliseconds: 20 × 60 × 1000 = 1,200,000.
                        timerSeqScanCheck.Interval = 1200000; // 20 minute = 1.200.000 ms
                        timerSeqScanCheck.Tick += TimerSeqScanCheck_Tick;
                    }
                    // A Windows Forms timer ticks on the UI thread, so TimerSeqScanCheck_Tick can
                    // show dialogs and change controls directly.
                    timerSeqScanCheck.Start();
                }

                using var reload = new NpgsqlCommand("SELECT pg_reload_conf();", connection);
                // Without this reload, the ALTER SYSTEM change would wait for the next reload or
                // restart of the server.
                reload.ExecuteNonQuery();
                connection.Close();

            }
            catch (Exception exp)
            {

                // Any failure here, including a rejected ALTER SYSTEM for lack of privileges,
                // shows the connection message with the server's own. The UI may then already
                // show the new state if the failure came from the reload.
                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + exp.Message);

            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // Event handler pentru timer-ul de reamintire enable_seqscan
        private void TimerSeqScanCheck_Tick(object sender, EventArgs e)
        {
            // On each tick, a fresh connection reads the live value. If it is already on, the
            // timer stops and the UI returns to its default look without asking. Otherwise the
            // user is asked: Yes resets the setting and reloads, while No leaves the timer
            // running, so the question returns one interval later. Any exception, including a
            // refused connection, is swallowed and the timer keeps ticking.
            try
            {
                // Verifică dacă enable_seqscan = off
                using (var connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    using (var checkCmd = new NpgsqlCommand("SHOW enable_seqscan;", connection))
                    {
                        // The value is read in a new session, so a reset that was made elsewhere
                        // and reloaded is seen here.
                        string currentValue = (string)checkCmd.ExecuteScalar();

                        if (currentValue.Equals("on", StringComparison.OrdinalIgnoreCase))
                        {
                            // Setarea a fost revenită manual sau automat - nu mai avertizăm
                            timerSeqScanCheck.Stop();
                            pictureBoxPlanificator.Image = Resources.planificator;
                            btnSeqScan.Text = "Forțează Index";
                            return;
                        }

                        // Este încă OFF - avertizează utilizatorul
                        var result = MessageBox.Show(
                            "enable_seqscan este încă OFF de cel puțin 20 de minute!\n\n" +
                            "Această setare ar trebui folosită DOAR temporar.\n" +
                            "PostgreSQL nu poate alege scanări secvențiale, ceea ce poate\n" +
                            "încetini semnificativ query-urile fără index potrivit.\n\n" +
                            "Doriți să reveniți la ON acum?",
                            "Reamintire: enable_seqscan = OFF",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning);

                        if (result == DialogResult.Yes)
                        {
                            // Șterge linia - nu se setează ON explicit, e implicit
                            using (var resetCmd = new NpgsqlCommand("ALTER SYSTEM RESET enable_seqscan;", connection))
                            {
                                // The order matches the other handlers: RESET first, then the
                                // reload, so running sessions pick up the default.
                                resetCmd.ExecuteNonQuery();

                                using (var reload = new NpgsqlCommand("SELECT pg_reload_conf();", connection))
                                {
                                    reload.ExecuteNonQuery();
                                }

                                pictureBoxPlanificator.Image = Resources.planificator;
                                btnSeqScan.Text = "Forțează Index";
                                // The timer is stopped only after both commands succeed. If either
                                // throws, the silent catch leaves it running and the reminder
                                // repeats.
                                timerSeqScanCheck.Stop();

                                MessageBox.Show(
                                    "enable_seqscan = ON\n\n" +
                                    "Linia a fost ȘTEARSĂ din postgresql.auto.conf.\n" +
                                    "Planificatorul a revenit la comportamentul implicit.",
                                    "SeqScan Resetat",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                        }
                        // Dacă răspuns este No, timer-ul continuă să ruleze
                    }
                }
            }
            catch
            {
                // Silent fail - nu întrerupem aplicația dacă eșuează verificarea
            }
        }

        /// <summary>
        /// Runs four maintenance steps on one connection and reports each in its own grid row: the
        /// server version check, ANALYZE, pg_stat_reset and DISCARD PLANS. The rows are created
        /// first with a waiting status, and each step then marks its row as running, OK, skipped or
        /// failed through UpdateRowStatus. Each step has its own try, so a failing step does not
        /// stop the ones after it. Failures outside the steps, such as opening the connection,
        /// reach the outer catch.
        /// </summary>
        private void btnResetarePlanuri_Click(object sender, EventArgs e)
        {
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;

            dataGridViewProcese.ColumnCount = 4;
            dataGridViewProcese.Columns[0].Name = "Operațiune";
            dataGridViewProcese.Columns[1].Name = "Comandă SQL";
            dataGridViewProcese.Columns[2].Name = "Status";
            dataGridViewProcese.Columns[3].Name = "Detalii";

            dataGridViewProcese.Columns[0].Width = 200;
            dataGridViewProcese.Columns[1].Width = 200;
            dataGridViewProcese.Columns[2].Width = 100;
            dataGridViewProcese.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewProcese.RowHeadersVisible = false;
            dataGridViewProcese.AllowUserToAddRows = false;
            dataGridViewProcese.ReadOnly = true;

            // Rows.Add returns the new row's index. The indexes are kept so each step can update
            // its own row later.
            int idxHeader = dataGridViewProcese.Rows.Add(new[] { "═══ RESETARE PLANURI ═══", "", "", "" });
            dataGridViewProcese.Rows[idxHeader].DefaultCellStyle.BackColor = Color.LightSteelBlue;
            dataGridViewProcese.Rows[idxHeader].DefaultCellStyle.Font = new Font(dataGridViewProcese.Font, FontStyle.Bold);

            int idxVersion = dataGridViewProcese.Rows.Add(new[] { "Detectare versiune", "SHOW server_version", "⏳ Așteptare...", "" });
            int idxAnalyze = dataGridViewProcese.Rows.Add(new[] { "Actualizare statistici", "ANALYZE", "⏳ Așteptare...", "" });
            int idxStatReset = dataGridViewProcese.Rows.Add(new[] { "Resetare statistici", "SELECT pg_stat_reset()", "⏳ Așteptare...", "" });
            int idxDiscard = dataGridViewProcese.Rows.Add(new[] { "Invalidare planuri", "DISCARD PLANS", "⏳ Așteptare...", "" });

            dataGridViewProcese.Refresh();
            // The handler runs on the UI thread, so Refresh and DoEvents paint the waiting rows
            // before the blocking database calls start.
            Application.DoEvents();

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string connString = GetConnectionString();
                // majorVersion stays 0 when the version cannot be read or parsed, and that sends
                // the summary to the pre-17 advice.
                int majorVersion = 0;

                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();

                    // ═══ 1. Detectare versiune PostgreSQL ═══
                    UpdateRowStatus(idxVersion, "⏳ Se execută...", Color.LightYellow, "");
                    try
                    {
                        using (var verCmd = new NpgsqlCommand("SHOW server_version;", connection))
                        {
                            string versionStr = (string)verCmd.ExecuteScalar();
                            if (!string.IsNullOrEmpty(versionStr))
                            {
                                // Only the text before the first dot is parsed. For 16.2 followed
                                // by build text, Split('.')[0] gives 16. A value with no dot, such
                                // as 17devel, fails TryParse and yields 0.
                                majorVersion = int.TryParse(versionStr.Split('.')[0], out int v) ? v : 0;
                            }
                        }
                        UpdateRowStatus(idxVersion, "✓ OK", Color.LightGreen, $"PostgreSQL {majorVersion}");
                    }
                    catch (Exception ex)
                    {
                        UpdateRowStatus(idxVersion, "✗ Eroare", Color.LightCoral, ex.Message);
                    }

                    // ═══ 2. ANALYZE - actualizare statistici pg_statistics ═══
                    UpdateRowStatus(idxAnalyze, "⏳ Se execută...", Color.LightYellow, "Poate dura câteva minute...");
                    try
                    {
                        // Folosim timeout extins pentru ANALYZE (poate fi lung)
                        using (var analyzeCmd = new NpgsqlCommand("ANALYZE;", connection))
                        {
                            // CommandTimeout is in seconds, so ANALYZE on the whole database may
                            // run for up to five minutes.
                            analyzeCmd.CommandTimeout = 300;
                            analyzeCmd.ExecuteNonQuery();
                        }
                        UpdateRowStatus(idxAnalyze, "✓ OK", Color.LightGreen, "Statistici tabele actualizate");
                    }
                    catch (Exception ex)
                    {
                        UpdateRowStatus(idxAnalyze, "✗ Eroare", Color.LightCoral, ex.Message);
                    }

                    // ═══ 3. Resetare statistici pg_stat ═══
                    UpdateRowStatus(idxStatReset, "⏳ Se execută...", Color.LightYellow, "");
                    try
                    {
                        using (var statResetCmd = new NpgsqlCommand("SELECT pg_stat_reset();", connection))
                        {
                            statResetCmd.ExecuteNonQuery();
                        }
                        UpdateRowStatus(idxStatReset, "✓ OK", Color.LightGreen, "Statistici pg_stat resetate");
                    }
                    catch (Exception ex)
                    {
                        // pg_stat_reset poate necesita drepturi SUPERUSER
                        string detaliu = ex.Message.Contains("permission") ? "Necesită drepturi SUPERUSER" : ex.Message;
                        // A permission error is shown as a skip rather than an error. Any message
                        // containing permission is replaced by a note that superuser rights are
                        // needed; other messages are shown as they are.
                        UpdateRowStatus(idxStatReset, "⚠ Skip", Color.LightYellow, detaliu);
                    }

                    // ═══ 4. DISCARD PLANS - invalidare planuri cached ═══
                    UpdateRowStatus(idxDiscard, "⏳ Se execută...", Color.LightYellow, "");
                    try
                    {
                        using (var discardCmd = new NpgsqlCommand("DISCARD PLANS;", connection))
                        {
                            discardCmd.ExecuteNonQuery();
                        }

                        UpdateRowStatus(idxDiscard, "✓ OK", Color.LightGreen, "Cache planuri invalidat");
                    }
                    catch (Exception ex)
                    {
                        UpdateRowStatus(idxDiscard, "✗ Eroare", Color.LightCoral, ex.Message);
                    }
                }

                // ═══ SUMAR ═══
                dataGridViewProcese.Rows.Add(new[] { "", "", "", "" });

                // A blank row separates the step rows from the summary, which is styled like the
                // opening header.
                int idxSummary = dataGridViewProcese.Rows.Add(new[] { "═══ SUMAR ═══", "", "", "" });
                dataGridViewProcese.Rows[idxSummary].DefaultCellStyle.BackColor = Color.LightSteelBlue;
                dataGridViewProcese.Rows[idxSummary].DefaultCellStyle.Font = new Font(dataGridViewProcese.Font, FontStyle.Bold);

                // Informații despre comportament per versiune PostgreSQL
                if (majorVersion >= 17)
                {
                    // Version 17 or newer gets a completion note. Lower versions, including the 0
                    // left by a failed version check, get the advice to restart the server or
                    // reconnect the application.
                    dataGridViewProcese.Rows.Add(new[] { "Recomandare", "", "✓ Complet", "PostgreSQL 17+ - DISCARD PLANS funcționează optim" });
                }
                else
                {
                    int idxInfo = dataGridViewProcese.Rows.Add(new[] { "Recomandare", "", "ℹ Info", "Pentru invalidare completă: restart PostgreSQL sau reconectare aplicație" });
                    // UpdateRowStatus is not used for summary rows, so only this status cell is
                    // tinted here.
                    dataGridViewProcese.Rows[idxInfo].Cells[2].Style.BackColor = Color.LightBlue;
                }

            }
            catch (Exception exp)
            {
                // Reached when opening the connection or building the summary throws. Step rows
                // that never ran keep their waiting status.
                dataGridViewProcese.Rows.Add(new[] { "EROARE GENERALĂ", "", "✗ Eroare", exp.Message });
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // Helper method pentru update status rând
        private void UpdateRowStatus(int rowIndex, string status, Color backColor, string detalii = "")
        {
            // Writes the status into column 2 and the details into column 3 of the given row. Only
            // the three background colours the steps use map to a text colour; any other colour
            // keeps the cell's previous fore colour. An empty detalii keeps the existing details,
            // so a step's earlier text stays until a non-empty value replaces it.
            dataGridViewProcese.Rows[rowIndex].Cells[2].Value = status;
            dataGridViewProcese.Rows[rowIndex].Cells[2].Style.BackColor = backColor;

            // Colorare specială pentru status
            if (backColor == Color.LightGreen)
            {
                dataGridViewProcese.Rows[rowIndex].Cells[2].Style.ForeColor = Color.DarkGreen;
            }
            else if (backColor == Color.LightCoral)
            {
                dataGridViewProcese.Rows[rowIndex].Cells[2].Style.ForeColor = Color.DarkRed;
            }
            else if (backColor == Color.LightYellow)
            {
                dataGridViewProcese.Rows[rowIndex].Cells[2].Style.ForeColor = Color.DarkGoldenrod;
            }

            if (!string.IsNullOrEmpty(detalii))
            {
                dataGridViewProcese.Rows[rowIndex].Cells[3].Value = detalii;
            }

            // Refresh plus DoEvents repaints the grid at once, so each status change is visible
            // while the next blocking call runs.
            dataGridViewProcese.Refresh();
            Application.DoEvents();
        }
    }
}
