/*
 * Handles a PostgreSQL admin form's menu actions, memory and OS tuning controls, session and
 * table-space listings, and login. The listing buttons all reuse dataGridViewProcese: each one
 * clears its columns, errorDetailsByRow and the showingSpaceUtilization and showingSQLAnalysis
 * flags, then builds its own columns from a fresh NpgsqlConnection made with GetConnectionString.
 * dataGridViewProcese_CellClick acts only on the process view, which it recognises by its PID
 * column, and re-runs that listing after a cancel or terminate. btnLogare_Click builds the
 * connection string, hands it to DbConnectionManager and sets Flags.EsteConectat, which
 * proprietatiToolStripMenuItem_Click reads to decide what to report.
 */
using System.Text;
using System.Net.NetworkInformation;
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        //Meniu de meniuToolStripMenuItem_Click

        private void configurareToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The timeouts, limits and options listed here are literal text. Only the startup path
            // and GetAppVersion are read at run time.
            MessageBox.Show(
                "Configurare PostgreSQL Configuration Tool\r\n\r\n" +
                "SETARI CONEXIUNE:\r\n" +
                "  - Timeout conexiune: 30 secunde (standard)\r\n" +
                "  - Timeout comenzi: 60 secunde (standard)\r\n" +
                "  - Timeout analize complexe: 120/300 secunde\r\n\r\n" +
                "SETARI AFISARE:\r\n" +
                "  - Refresh automat: Dezactivat (manual prin butoane)\r\n" +
                "  - Numar maxim randuri grid: Nelimitat\r\n" +
                "  - Format data/ora: yyyy-MM-dd HH:mm:ss\r\n\r\n" +
                "DIRECTOARE:\r\n" +
                "  - Export rezultate: Selectare manuala la fiecare export\r\n" +
                "  - Configuratii salvate: " + Application.StartupPath + "\r\n" +
                "  - Fisiere log: " + Application.StartupPath + "\r\n\r\n" +
                "SECURITATE:\r\n" +
                "  - Jurnalizare activitate: Activata\r\n" +
                "  - Istoric conexiuni: Activat (ultimele 10)\r\n\r\n" +
                "NOTA: Pentru modificari avansate, contactati departamentul IT.\r\n\r\n" +
                "Versiune: " + GetAppVersion() + "\r\n" +
                "Dezvoltator: Exemplu Soft SRL - SelreVel",
                "Configurare Aplicatie",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
            // MessageBox.Show is modal, so this entry is written only after the user closes the
            // dialog.
            AdaugaInJurnal("Vizualizare setari configurare");
        }

        /// <summary>
        /// Builds the whole report in one StringBuilder and shows it at once. Any exception outside
        /// the inner version lookup (the domain query, file checks, the controls) lands in the
        /// outer catch, which shows an error instead of a partial report and writes no
        /// AdaugaInJurnal entry.
        /// </summary>
        private void proprietatiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The outer try keeps a failure in any section from escaping the click handler.
            try
            {
                StringBuilder proprietati = new StringBuilder();
                proprietati.AppendLine("PROPRIETATI APLICATIE");
                proprietati.AppendLine("---------------------------------------");
                proprietati.AppendLine();

                // INFORMATII APLICATIE
                proprietati.AppendLine(">> APLICATIE:");
                proprietati.AppendLine("   Nume: PostgreSQL Configuration Tool");
                proprietati.AppendLine("   Versiune: " + GetAppVersion());
                proprietati.AppendLine("   Framework: .NET 8.0");
                proprietati.AppendLine("   Dezvoltator: Exemplu Soft SRL - SelreVel");
                proprietati.AppendLine();

                // INFORMATII CONEXIUNE
                proprietati.AppendLine(">> CONEXIUNE CURENTA:");
                // Host, port, user and schema are read from the form controls as they are now. If
                // the user edits them after logging in, the report shows the edited text and not
                // what the live connection used.
                if (Flags.EsteConectat)
                {
                    proprietati.AppendLine("   Status: [CONECTAT]");
                    proprietati.AppendLine($"   Host: {comboBoxHost.Text}");
                    proprietati.AppendLine($"   Port: {tBPort.Text}");
                    proprietati.AppendLine($"   Utilizator: {tBUtilizator.Text}");
                    proprietati.AppendLine($"   Schema: {comboBoxFirme.Text}");

                    // Incearca sa obtina versiunea PostgreSQL
                    try
                    {
                        using NpgsqlCommand versionCmd = new NpgsqlCommand(
                            "SHOW server_version;",
                            DbConnectionManager.GetConnection());
                        // The command uses the connection owned by DbConnectionManager. The using
                        // disposes only the command, not that shared connection. A null scalar
                        // becomes null through ?. and prints as an empty version.
                        string version = versionCmd.ExecuteScalar()?.ToString();
                        proprietati.AppendLine($"   Versiune PostgreSQL: {version}");
                    }
                    catch
                    {
                        // Any failure of the version query, such as an unusable shared connection,
                        // is swallowed here. The report still shows, with N/A in this line.
                        proprietati.AppendLine("   Versiune PostgreSQL: N/A");
                    }
                }
                else
                {
                    // Without a connection only the target host and port from the controls are
                    // reported.
                    proprietati.AppendLine("   Status: [NECONECTAT]");
                    proprietati.AppendLine($"   Host: {comboBoxHost.Text}");
                    proprietati.AppendLine($"   Port: {tBPort.Text}");
                }
                proprietati.AppendLine();

                // INFORMATII SISTEM
                proprietati.AppendLine(">> SISTEM:");
                proprietati.AppendLine($"   OS: {Environment.OSVersion.VersionString}");
                proprietati.AppendLine($"   Arhitectura: {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}");
                proprietati.AppendLine($"   Nume PC: {Environment.MachineName}");
                proprietati.AppendLine($"   Utilizator: {Environment.UserName}");
                proprietati.AppendLine($"   Domeniu: {IPGlobalProperties.GetIPGlobalProperties().DomainName}");
                proprietati.AppendLine();

                // INFORMATII FISIERE
                proprietati.AppendLine(">> DIRECTOARE:");
                proprietati.AppendLine($"   Instalare: {Application.StartupPath}");
                proprietati.AppendLine($"   Temp: {Path.GetTempPath()}");
                proprietati.AppendLine();

                // INFORMATII LOG-URI
                proprietati.AppendLine(">> FISIERE GENERATE:");
                // The two log files are looked up in the startup directory. Only their existence
                // is checked; nothing is read from them.
                string istoricPath = Path.Combine(Application.StartupPath, "istoric_conexiuni.log");
                string jurnalPath = Path.Combine(Application.StartupPath, "jurnal_activitate.log");
                proprietati.AppendLine($"   Istoric: {(File.Exists(istoricPath) ? "[OK] Exista" : "[X] Nu exista")}");
                proprietati.AppendLine($"   Jurnal: {(File.Exists(jurnalPath) ? "[OK] Exista" : "[X] Nu exista")}");

                // A single dialog carries the whole report, so it can grow tall when paths or the
                // domain name are long.
                MessageBox.Show(
                    proprietati.ToString(),
                    "Proprietati Aplicatie",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
                AdaugaInJurnal("Vizualizare proprietati aplicatie");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Eroare la afisare proprietati:\n" + ex.Message,
                    "Eroare",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        private void iesireToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Confirmare inchidere
            DialogResult result = MessageBox.Show(
                "Sigur doriți să închideți aplicația?",
                "Confirmare Ieșire",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // Choosing No leaves the form open and writes no journal entry.
            if (result == DialogResult.Yes)
            {
                AdaugaInJurnal("Inchidere aplicatie");
                // The journal entry is written before Application.Exit, because the exit begins
                // closing the forms.
                Application.Exit();
            }
        }
        
        /// <summary>
        /// Recomputes the shared-buffers bounds from availableMemory. Assigning Minimum and Maximum
        /// makes the NumericUpDown clamp its current Value into the new range.
        /// </summary>
        private void rBDisponibilRAM_CheckedChanged(object sender, EventArgs e)
        {
            // Calculate new range based on available memory
            var (minBuffers, recommendedMax, maxBuffers) = ComputeSharedBuffersRange(availableMemory);
            sharedBuffersNumericUpDown.Minimum = minBuffers;
            sharedBuffersNumericUpDown.Maximum = maxBuffers;

            // Update effective_cache_size bounds
            effectiveCacheSizeNumericUpDown.Minimum = (int)(availableMemory * 0.5);
            // effective_cache_size is bounded to 50%–75% of the memory figure, truncated by the
            // int cast. For example, 16001 gives a minimum of 8000 (8000.5 truncated) and a
            // maximum of 12000 (12000.75 truncated).
            effectiveCacheSizeNumericUpDown.Maximum = (int)(availableMemory * 0.75);
            // Resets the value to the lower bound, replacing any value the user set before
            // switching the memory source.
            effectiveCacheSizeNumericUpDown.Value = effectiveCacheSizeNumericUpDown.Minimum;
            // Update label
            lbSharedBuffers.Text = $"Shared Buffers (min {minBuffers}, max {maxBuffers})";
        }

        /// <summary>
        /// Same steps as the available-memory handler, but based on totalMemory. The label is
        /// updated before the effective_cache_size bounds; the order has no effect here.
        /// </summary>
        private void rBTotalRAM_CheckedChanged(object sender, EventArgs e)
        {
            var (minBuffers, recommendedMax, maxBuffers) = ComputeSharedBuffersRange(totalMemory);
            sharedBuffersNumericUpDown.Minimum = minBuffers;
            sharedBuffersNumericUpDown.Maximum = maxBuffers;

            lbSharedBuffers.Text = $"Shared Buffers (min {minBuffers}, max {maxBuffers})";
            effectiveCacheSizeNumericUpDown.Minimum = (int)(totalMemory * 0.5);
            effectiveCacheSizeNumericUpDown.Maximum = (int)(totalMemory * 0.75);
            effectiveCacheSizeNumericUpDown.Value = effectiveCacheSizeNumericUpDown.Minimum;
        }

        /// <summary>
        /// CheckedChanged also fires on the radio button being unchecked, so the work runs only
        /// when Windows becomes the selected option.
        /// </summary>
        private void rBWindows_CheckedChanged(object sender, EventArgs e)
        {
            if (rBWindows.Checked)
            {
                // pentru windows huge page off sau on
                comboBoxHugePages.SelectedIndex = 1;
                comboBoxHugePages.Enabled = true;

                // The slider is forced to 1 and disabled, so the user cannot move it while Windows
                // is selected.
                SliderEffectiveIOConcurrency.Value = 1; // effective_io_concurrency not supported on Windows
                SliderEffectiveIOConcurrency.Enabled = false; // Not applicable on Windows
                labelEffectiveIOConcurrency.Text = "Effective IO Concurrency (Windows: 0 - de testat)";

                // Update Shared Buffers ranges based on system RAM
                var (minBuffers, recommendedMax, maxBuffers) = ComputeSharedBuffersRange(rBDisponibilRAM.Checked ? availableMemory : totalMemory);
                // Only Maximum is changed here. Minimum stays as set by the last RAM-source
                // handler. The memory figure follows whichever RAM radio button is checked now.
                sharedBuffersNumericUpDown.Maximum = maxBuffers;
                lbSharedBuffers.Text = $"Shared Buffers (min {minBuffers}, max {maxBuffers})";
            }
        }

        /// <summary>
        /// Runs only when Linux becomes selected, for the same reason as the Windows handler.
        /// </summary>
        private void rBLinux_CheckedChanged(object sender, EventArgs e)
        {
            if (rBLinux.Checked)
            {
                // pentru linux huge page off sau on
                comboBoxHugePages.SelectedIndex = 1;
                comboBoxHugePages.Enabled = true;

                // Re-enables the slider that the Windows handler disabled and resets it to 200,
                // replacing any value the user chose earlier.
                SliderEffectiveIOConcurrency.Value = 200; // Default value for SSD
                SliderEffectiveIOConcurrency.Enabled = true;
                labelEffectiveIOConcurrency.Text = "Effective IO Concurrency (SSD: 200, HDD: 2-4)";

                // Update Shared Buffers ranges based on system RAM
                var (minBuffers, recommendedMax, maxBuffers) = ComputeSharedBuffersRange(rBDisponibilRAM.Checked ? availableMemory : totalMemory);
                // As in the Windows branch, only the upper shared-buffers bound is refreshed.
                sharedBuffersNumericUpDown.Maximum = maxBuffers;
                lbSharedBuffers.Text = $"Shared Buffers (min {minBuffers}, max {maxBuffers})";
            }
        }

        /// <summary>
        /// Lists up to 10 non-idle sessions by elapsed time and adds per-row cancel and terminate
        /// buttons. dataGridViewProcese_CellClick handles those buttons.
        /// </summary>
        private void btnListaProcese_Click(object sender, EventArgs e)
        {
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            // The grid is replaced, so entries in errorDetailsByRow and the view flags from a
            // previous listing are cleared along with it.
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;
            showingSQLAnalysis = false; // Reset tracking - not SQL View

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Opens a dedicated connection from GetConnectionString rather than the shared
                // one. The using declaration disposes it when the method returns, including on an
                // exception.
                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();

                NpgsqlCommand select = new NpgsqlCommand();
                select.Connection = connection;
                // duration is milliseconds since query_start, rounded; a query started 2.5 s ago
                // gives 2500. `state != 'idle'` also drops rows whose state is NULL, because the
                // comparison yields NULL. This session's own listing query is active and can
                // appear in the result.
                select.CommandText = @"SELECT pid, datname, usename, state, query, backend_start,
                                    query_start,
                                    ROUND(ABS(EXTRACT(EPOCH FROM now() - query_start)) * 1000) AS  duration
                                    FROM pg_stat_activity
                                    WHERE state != 'idle' and  query_start IS NOT NULL
                                    ORDER BY duration DESC LIMIT 10;";
                // CommandTimeout is in seconds, so the listing may run up to 10 minutes before
                // Npgsql gives up.
                select.CommandTimeout = 600;
                var reader = select.ExecuteReader();

                dataGridViewProcese.Rows.Clear();
                dataGridViewProcese.Columns.Clear();

                // The grid shows pid, user, state, duration and query in that order, which differs
                // from the column order of the SELECT. The five data columns come first, and this
                // is what lets the ReadOnly loop use indexes 0–4.
                dataGridViewProcese.Columns.Add("PID", "PID");
                dataGridViewProcese.Columns.Add("Utilizator", "Utilizator");
                dataGridViewProcese.Columns.Add("Stare", "Stare");
                dataGridViewProcese.Columns.Add("Durata", "Durata (ms)");
                dataGridViewProcese.Columns.Add("Interogare", "Interogare");

                // Setari pentru coloana interogare
                dataGridViewProcese.Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                // Buton anulare interogare
                DataGridViewButtonColumn btnCancel = new DataGridViewButtonColumn
                {
                    Name = "btnAnulare",
                    HeaderText = "Anulare",
                    Text = "Anulare Query",
                    UseColumnTextForButtonValue = true,
                    Width = 100
                };
                // With UseColumnTextForButtonValue set, every row's button shows the column Text
                // without a value per row.
                dataGridViewProcese.Columns.Add(btnCancel);

                // Buton terminare sesiune
                DataGridViewButtonColumn btnTerminare = new DataGridViewButtonColumn
                {
                    Name = "btnTerminare",
                    HeaderText = "Terminare",
                    Text = "Terminare Sesiune",
                    UseColumnTextForButtonValue = true,
                    Width = 120
                };
                dataGridViewProcese.Columns.Add(btnTerminare);

                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;

                // Only the five data columns are made read-only. Columns 5 and 6 are the buttons
                // and stay clickable.
                for (int i = 0; i < 5; i++)
                {
                    dataGridViewProcese.Columns[i].ReadOnly = true;
                }

                while (reader.Read())
                {
                    // Values are picked by reader ordinal: 0 pid, 2 usename, 3 state, 7 duration,
                    // 4 query. datname, backend_start and query_start are fetched but not shown.
                    // Changing the SELECT list shifts these ordinals.
                    dataGridViewProcese.Rows.Add(
                        reader[0], // pid
                        reader[2], // usename
                        reader[3], // state
                        reader[7], // duration
                        reader[4] // query
                    );
                }

                connection.Close();

            }

            catch (Exception er)
            {
                // Every failure shows this connection and credentials message, SQL errors
                // included. The server's own text is appended after it.
                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + er.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return;
        }

        /// <summary>
        /// Handles the cancel and terminate buttons of the process listing. It reads the row's PID
        /// and runs pg_cancel_backend or pg_terminate_backend on a new connection after a Yes/No
        /// confirmation.
        /// </summary>
        private void dataGridViewProcese_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Verificam ca am dat click pe un rand valid si nu pe header
            if (e.RowIndex < 0)
                return;

            // Verificam ca avem coloane valide
            if (e.ColumnIndex < 0 || e.ColumnIndex >= dataGridViewProcese.Columns.Count)
                return;

            // Verificam ca row index e valid
            if (e.RowIndex >= dataGridViewProcese.Rows.Count)
                return;

            // Verificam ca coloana PID exista
            if (!dataGridViewProcese.Columns.Contains("PID"))
                return;

            // Obtinem PID-ul procesului
            object pidValue = dataGridViewProcese.Rows[e.RowIndex].Cells["PID"].Value;
            if (pidValue == null)
                return;

            // pid is an int, so the text put into the SQL below is a plain number.
            int pid = Convert.ToInt32(pidValue);
            // The clicked column's Name picks the action. Clicks on data cells match neither
            // button name and do nothing.
            string columnName = dataGridViewProcese.Columns[e.ColumnIndex].Name;

            try
            {
                // Each action uses its own short-lived connection, apart from the one that filled
                // the grid.
                var connectionString = GetConnectionString();

                if (columnName == "btnAnulare")
                {
                    // Confirmare inainte de anulare
                    DialogResult result = MessageBox.Show(
                        $"Doriți să anulați interogarea pentru procesul cu PID {pid}?",
                        "Confirmare anulare interogare",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        using (var connection = new NpgsqlConnection(connectionString))
                        {
                            connection.Open();
                            // pg_cancel_backend stops the session's current query and leaves the
                            // session connected.
                            var cancelCmd = new NpgsqlCommand($"SELECT pg_cancel_backend({pid});", connection);
                            cancelCmd.CommandTimeout = 30; // 30 secunde timeout
                            // The server's boolean result picks the success or warning message.
                            // Errors raised by the server land in the catch below.
                            var success = Convert.ToBoolean(cancelCmd.ExecuteScalar());

                            if (success)
                            {
                                MessageBox.Show(
                                    $"Interogarea pentru PID {pid} a fost anulată cu succes!",
                                    "Succes",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                                // Refresh lista procese
                                btnListaProcese_Click(sender, e);
                            }
                            else
                            {
                                MessageBox.Show(
                                    $"Nu s-a putut anula interogarea pentru PID {pid}. Este posibil ca procesul să nu mai existe sau să nu aveți permisiunile necesare.",
                                    "Eroare",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
                else if (columnName == "btnTerminare")
                {
                    // Confirmare inainte de terminare
                    DialogResult result = MessageBox.Show(
                        $"ATENȚIE: Doriți să terminați sesiunea pentru procesul cu PID {pid}?\nAceasta va închide complet conexiunea!",
                        "Confirmare terminare sesiune",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (result == DialogResult.Yes)
                    {
                        using (var connection = new NpgsqlConnection(connectionString))
                        {
                            connection.Open();
                            // pg_terminate_backend ends the whole backend process, closing that
                            // client's connection, not just its query.
                            var terminateCmd = new NpgsqlCommand($"SELECT pg_terminate_backend({pid});", connection);
                            terminateCmd.CommandTimeout = 30; // 30 secunde timeout
                            var success = Convert.ToBoolean(terminateCmd.ExecuteScalar());

                            if (success)
                            {
                                MessageBox.Show(
                                    $"Sesiunea pentru PID {pid} a fost terminată cu succes!",
                                    "Succes",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                                // Refresh lista procese
                                btnListaProcese_Click(sender, e);
                            }
                            else
                            {
                                MessageBox.Show(
                                    $"Nu s-a putut termina sesiunea pentru PID {pid}. Este posibil ca procesul să nu mai existe sau să nu aveți permisiunile necesare.",
                                    "Eroare",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures in both branches: opening the connection, the function call, and
                // converting its result.
                MessageBox.Show("Eroare la executarea comenzii: " + ex.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnViteza_Click(object sender, EventArgs e)
        {
            // Clears the previous image before VitezaScriereDisk runs.
            pictureBoxDisk.Image = null;
            VitezaScriereDisk();
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lists up to 10 active sessions in a three-column view and writes one statement per
        /// listed row into vacuum_fix.sql.
        /// </summary>
        private void btnListaActive_Click(object sender, EventArgs e)
        {
            // A relative path resolves against the process's current directory, which is not
            // necessarily Application.StartupPath.
            var path = "vacuum_fix.sql";
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSpaceUtilization = false;
            showingSQLAnalysis = false; // Reset tracking - not SQL View

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();

                var select = new NpgsqlCommand
                {
                    Connection = connection,
                    CommandText = @"
                     SELECT
                        pid,
                        usename AS user_name,
                        datname AS database_name,
                        state,
                        wait_event_type,
                        wait_event,
                        backend_start,
                        query_start,
                        now() - query_start AS duration,
                        left(query, 1000) AS query -- limitam la 1000 caractere
                    FROM
                        pg_stat_activity
                    WHERE  
                        state IN('active') --doar procese care ruleaza
                        AND
                        query NOT ILIKE '%pg_stat_activity%' -- excludem interogarea noastra
                    ORDER BY
                        duration DESC
                    LIMIT 10;",
                    CommandTimeout = 600 // 600 - 10 minute
                };
                var reader = select.ExecuteReader();

                dataGridViewProcese.Rows.Clear();
                // Setting ColumnCount on the emptied grid creates three plain text columns. There
                // is no PID column, so dataGridViewProcese_CellClick ignores clicks in this view.
                dataGridViewProcese.ColumnCount = 3;
                dataGridViewProcese.Columns[0].Name = "Utilizator";
                dataGridViewProcese.Columns[1].Name = "Stare";
                dataGridViewProcese.Columns[2].Name = "Durata";
                dataGridViewProcese.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                // Makes the whole grid read-only. The other listings set ReadOnly only per column
                // and never reset this grid-level flag.
                dataGridViewProcese.ReadOnly = true; // Citeste toate coloanele nu se mai poate edita nimic

                // The file is opened in overwrite mode before any row is read, so a click that
                // finds no active sessions leaves an empty file.
                using (var sw = new StreamWriter(path, false)) // false = overwrite, true = append
                {
                    while (reader.Read())
                    {
                        // The grid takes user_name, state and duration by ordinals 1, 3 and 8. The
                        // pid at ordinal 0 goes only to the file.
                        dataGridViewProcese.Rows.Add(
                            reader[1], // user_name
                            reader[3], // state
                            reader[8] // durata
                        );

                        // Each row with a non-null pid adds one line to the file, built from that
                        // pid's number.
                        if (!reader.IsDBNull(0)) // Pid-ul
                        {
                            string tableName = reader.GetInt32(0).ToString();
                            sw.WriteLine($"VACUUM FULL ANALYZE \"{tableName}\";");
                        }
                    }
                }

                connection.Close();
            }
            catch (Exception er)
            {
                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + er.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return;
        }

        /// <summary>
        /// Measures each ordinary table in the selected schema with pgstattuple and adds two
        /// maintenance buttons per row. Each button cell's Tag carries the VACUUM statement with
        /// quoted identifiers.
        /// </summary>
        private void btnSpatiuUtilizat_Click(object sender, EventArgs e)
        {
            showingSQLAnalysis = false; // Reset tracking - not SQL View
            // Both flags start false, so a grid that is only partly built, or that fails, is never
            // marked as the space view.
            showingSpaceUtilization = false; // Reset tracking flag
            errorDetailsByRow.Clear();
           
            // Clear grid
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                using var connection = new NpgsqlConnection(GetConnectionString());
                connection.Open();

                var command = new NpgsqlCommand();
                command.Connection = connection;
                // Without a selected schema this is null. The parameter below then sends an empty
                // string.
                string selectedSchema = comboBoxFirme.SelectedItem?.ToString();

                // 1. Creezi extensia daca nu exista
                command.CommandText = "CREATE EXTENSION IF NOT EXISTS pgstattuple;";
                // pgstattuple() in the next query only exists once this extension is installed. If
                // the account may not create extensions, the exception lands in the catch below
                // and shows the connection message with the server's own.
                command.ExecuteNonQuery();

                // 2. Interogarea principala
                command.CommandText = @"
                SELECT
                    c.relname AS table_name,
                    s.table_len,
                    ROUND(s.tuple_percent::numeric, 2) AS tuple_percent,
                    ROUND(s.dead_tuple_percent::numeric, 2) AS dead_tuple_percent,
                    ROUND(s.free_percent::numeric, 2) AS free_percent
                FROM pg_class c
                JOIN pg_namespace n ON n.oid = c.relnamespace
                CROSS JOIN LATERAL pgstattuple(c.oid) AS s
                WHERE c.relkind = 'r'  -- doar tabele
                AND n.nspname = @schema ORDER BY dead_tuple_percent DESC;";
                // The schema is bound as a parameter, not spliced into the SQL text. The same
                // command object is reused, so the parameter is added only after the CREATE
                // EXTENSION statement has already run without it.
                command.Parameters.AddWithValue("schema", selectedSchema ?? string.Empty);

                // pgstattuple reads every page of each table, so the time grows with the total
                // size of the schema's tables.
                command.CommandTimeout = 600; // 600 - 10 minute

                // Rows come sorted by dead_tuple_percent, highest first. relkind 'r' leaves out
                // indexes, views and other relation kinds.
                var reader = command.ExecuteReader();
                dataGridViewProcese.Columns.Clear();
                dataGridViewProcese.Columns.Add("Table_name", "Tabel");
                dataGridViewProcese.Columns.Add("Table_len", "Dimensiune");
                dataGridViewProcese.Columns.Add("TupleValid", "%Tuple valide");
                dataGridViewProcese.Columns.Add("TupleMoarte", "%Tuple moarte");
                dataGridViewProcese.Columns.Add("SpatiuLiber", "%Spațiu liber");

                // UseColumnTextForButtonValue is false, so each button cell shows its own Value.
                // That Value is set per row below.
                var btnMaintenanceFull = new DataGridViewButtonColumn
                {
                    Name = "BtnVacuumFull",
                    HeaderText = "Recuperare spațiu (VACUUM FULL)",
                    Text = "Executa VACUUM FULL",
                    UseColumnTextForButtonValue = false,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill                   
                };
                dataGridViewProcese.Columns.Add(btnMaintenanceFull);

                var btnMaintenanceClean = new DataGridViewButtonColumn
                {
                    Name = "BtnVacuumAnalyze",
                    HeaderText = "Fără blocare (VACUUM ANALYZE)",
                    Text = "Executa VACUUM ANALYZE",
                    UseColumnTextForButtonValue = false,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
                };
                dataGridViewProcese.Columns.Add(btnMaintenanceClean);

                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                // Citse toate coloanele
                for (int i = 0; i < 5; i++)
                {
                    dataGridViewProcese.Columns[i].ReadOnly = true;
                }

                while (reader.Read())
                {
                    string tableName = reader[0].ToString();
                    // The two VACUUM strings given to Rows.Add are overwritten right away by the
                    // button captions below. Only the Tag keeps the statement.
                    int newRowIndex = dataGridViewProcese.Rows.Add(
                        tableName,
                        reader[1], // Table_len
                        reader[2], // tuple_percent
                        reader[3], // dead_tuple_percent
                        reader[4], // free_percent
                        "VACUUM FULL "+ selectedSchema + "."+tableName+";",    // full maintenance text
                        "VACUUM (ANALYZE, VERBOSE) " + selectedSchema + "." + tableName + ";"  // clean maintenance text
                    );

                    // Cells 5 and 6 are the two button columns, in the order they were added.
                    dataGridViewProcese.Rows[newRowIndex].Cells[5].Value = ">> VACUUM FULL";
                    dataGridViewProcese.Rows[newRowIndex].Cells[6].Value = ">> VACUUM ANALYZE";
                    // Tag holds the statement, with schema and table name quoted so upper case and
                    // special characters reach the server as they are.
                    dataGridViewProcese.Rows[newRowIndex].Cells[5].Tag = "VACUUM FULL " + FereastraCompactare.QuoteSqlIdentifier(selectedSchema) + "." + FereastraCompactare.QuoteSqlIdentifier(tableName) + ";";
                    dataGridViewProcese.Rows[newRowIndex].Cells[6].Tag = "VACUUM (ANALYZE, VERBOSE) " + FereastraCompactare.QuoteSqlIdentifier(selectedSchema) + "." + FereastraCompactare.QuoteSqlIdentifier(tableName) + ";";
                }

                // Set only after every row is loaded, so the flag means the grid holds a complete
                // space listing.
                showingSpaceUtilization = true; // Set tracking flag

                connection.Close();
            }
            catch (Exception er)
            {
                // A failure part-way leaves any rows already added in the grid, but the flag marks
                // it as not the space view.
                showingSpaceUtilization = false; // Reset on error
                MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + er.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Builds the connection string from the login controls and passes it to
        /// DbConnectionManager.Initialize. On success it sets the connected state, saves history
        /// and loads the schemas.
        /// </summary>
        private void btnLogare_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            string connectionString = null;
            // Whatever ExtrageHost returns from the combo text is used. If it is empty, localhost
            // is used.
            string host = ExtrageHost(comboBoxHost.Text);
            if (string.IsNullOrEmpty(host))
            {
                host = "localhost"; // fallback dacă nu ai introdus nimic
            }
            string port = tBPort.Text.Trim();
            string user = tBUtilizator.Text.Trim();
            // The password is kept as typed, spaces included.
            string pass = tBParola.Text;
            // The login always targets the postgres database; the schema is chosen afterwards.
            string database = "postgres";
            // DbConnectionStringBuilder quotes values that contain separators such as ';' or '='.
            // A password with those characters therefore cannot break the connection string.
            connectionString = new System.Data.Common.DbConnectionStringBuilder { ["Host"] = host, ["Port"] = port, ["Username"] = user, ["Password"] = pass, ["Database"] = database }.ConnectionString;

            try
            {
                // An exception from Initialize skips everything below and goes to the catch, which
                // clears the connected state.
                DbConnectionManager.Initialize(connectionString);

                //Conexiune noua
                if (!Flags.EsteConectat)
                {
                    Flags.EsteConectat = true;
                    pictureBoxLogare.Image = PGConf.Properties.Resources.check;

                    // History and journal are written only after the flag and icon are set, and
                    // only for a new connection.
                    SalveazaConexiuneInIstoric();
                    AdaugaInJurnal($"Conexiune reusita - Host: {host}, Port: {port}, User: {user}");
                    //Arata schemele
                    ArataSchemele();
                }
            }
            catch (Exception ex)
            {
                pictureBoxLogare.Image = PGConf.Properties.Resources.uncheck;
                // A failed login disables Interogari and clears Flags.EsteConectat, even if an
                // earlier login had succeeded.
                Interogari.Enabled = false;
                Flags.EsteConectat = false;
                MessageBox.Show("Conectare eșuată:\n" + ex.Message, "Logare", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The finally block still runs after this return and restores the cursor.
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
