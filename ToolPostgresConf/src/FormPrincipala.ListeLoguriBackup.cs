using System.Diagnostics;
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        // procedura : btnAnalizaModificari_Click ("Durată liste")
        //  - rulările listelor firmei din tabela durata_liste a schemei selectate (sql/durata_liste.sql)
        //  - 7 coloane: listid, nume_lista, utilizator, data_inceput, sfarsit, durata, sql_lista
        //  - o rulare neterminată are durata "START"
        // ---------------------------------------------------------------------
        private void btnAnalizaModificari_Click(object sender, EventArgs e)
        {
            // All views share this one grid, so columns, per-row error details and both view flags
            // are reset first. Otherwise a later cell click could be handled as if an earlier view
            // were still shown.
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSQLAnalysis = false;
            showingSpaceUtilization = false;
            // A new run starts unfiltered, so the filter menu snapshots the new rows.
            toateRandurileOriginaleDurataListe.Clear();
            esteFiltratDurataListe = false;

            // SelectedItem is null when no firm is chosen. The check below then returns before the
            // try, so no connection is opened and the cursor is never changed.
            string schema = comboBoxFirme.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(schema))
            {
                MessageBox.Show("Vă rugăm să selectați o schemă din lista de firme.", "Schema neselectată", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                using (var connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    // The schema is an identifier, so it is quoted rather than bound.
                    using (var command = new NpgsqlCommand($@"
                        SELECT r.listid, r.nume_lista, r.utilizator, r.data_inceput, r.data_sfarsit,
                               CASE WHEN r.data_sfarsit IS NULL THEN 'START'
                                    ELSE format('%sh %sm %ss', d.s / 3600, d.s % 3600 / 60, d.s % 60) END,
                               r.sql_lista
                        FROM ""{schema.Replace("\"", "\"\"")}"".durata_liste r
                        CROSS JOIN LATERAL (SELECT extract(epoch FROM r.data_sfarsit - r.data_inceput)::bigint AS s) d
                        ORDER BY r.data_inceput DESC", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        dataGridViewProcese.Columns.Add("listid", "ID Listă");
                        dataGridViewProcese.Columns.Add("nume_lista", "Nume Listă");
                        dataGridViewProcese.Columns.Add("utilizator", "Utilizator");
                        dataGridViewProcese.Columns.Add("data_inceput", "Început");
                        dataGridViewProcese.Columns.Add("sfarsit", "Sfârșit");
                        dataGridViewProcese.Columns.Add("durata", "Durata");
                        dataGridViewProcese.Columns.Add("sql_lista", "SQL Listă");
                        // Index 6 is sql_lista, the widest text, so it takes whatever width is
                        // left.
                        dataGridViewProcese.Columns[6].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        dataGridViewProcese.RowHeadersVisible = false;
                        dataGridViewProcese.AllowUserToAddRows = false;
                        dataGridViewProcese.AllowUserToDeleteRows = false;

                        while (reader.Read())
                        {
                            // Column 5 is never null: the query returns START for an open run,
                            // otherwise the elapsed hours, minutes and seconds. For example, 3725
                            // seconds shows as 1h 2m 5s.
                            int rowIndex = dataGridViewProcese.Rows.Add(
                                reader.GetInt32(0),
                                reader.GetString(1),
                                reader.GetString(2),
                                reader.GetDateTime(3).ToString("yyyy-MM-dd HH:mm:ss"),
                                reader.IsDBNull(4) ? "" : reader.GetDateTime(4).ToString("yyyy-MM-dd HH:mm:ss"),
                                reader.GetString(5),
                                reader.IsDBNull(6) ? "" : reader.GetString(6));
                            // A run with no end time is tinted, matching the START text in its
                            // duration cell.
                            if (reader.IsDBNull(4))
                                dataGridViewProcese.Rows[rowIndex].DefaultCellStyle.BackColor = Color.MistyRose;
                        }
                    }
                }
                groupBox4.Text = $"Detalii ({dataGridViewProcese.Rows.Count} rezultate)";
                AdaugaInJurnal($"Durată liste în schema '{schema}': {dataGridViewProcese.Rows.Count} rulări");
            }
            catch (Exception ex)
            {
                // The cursor is restored before the dialog so the message box is not shown under
                // the wait cursor. finally restores it again on the success path.
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Eroare la citirea duratei listelor:\n\n{ex.Message}\n\n" +
                    $"Tabela durata_liste trebuie să existe în schema '{schema}' (sql/durata_liste.sql).",
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AdaugaInJurnal($"EROARE durată liste: {ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // procedura : btnUltimeleLoguri_Click
        //  - ultimele linii din fișierul de log curent al serverului (pg_current_logfile)
        // ---------------------------------------------------------------------
        private void btnUltimeleLoguri_Click(object sender, EventArgs e)
        {
            dataGridViewProcese.Rows.Clear();
            dataGridViewProcese.Columns.Clear();
            errorDetailsByRow.Clear();
            showingSQLAnalysis = false;
            showingSpaceUtilization = false;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string fisier;
                string continut;
                using (var connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    using (var command = new NpgsqlCommand("SELECT pg_current_logfile()", connection))
                        fisier = command.ExecuteScalar() as string;
                    // No log file means the server logs to stderr only (logging_collector = off).
                    if (string.IsNullOrEmpty(fisier))
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Serverul nu scrie într-un fișier de log (logging_collector = off).",
                            "Ultimele log-uri", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // Only the last 64 KB are read, so a large log stays cheap. They are read as bytes
                    // and decoded here, so a character cut at the start can't fail the read.
                    using (var command = new NpgsqlCommand(
                        "SELECT pg_read_binary_file(@fisier, GREATEST(s.size - 65536, 0), 65536) FROM pg_stat_file(@fisier) s", connection))
                    {
                        command.Parameters.AddWithValue("fisier", fisier);
                        // A null result becomes an empty array, so continut is an empty string and
                        // never null. Because the read can start mid-line, the first line shown
                        // may be partial.
                        continut = System.Text.Encoding.UTF8.GetString(command.ExecuteScalar() as byte[] ?? []);
                    }
                }

                // CRLF is folded to LF before splitting. Trailing newlines are trimmed so the
                // file's last terminator does not add an empty row. An empty read still yields one
                // empty line.
                string[] linii = continut.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
                dataGridViewProcese.Columns.Add("Nr", "Nr.");
                dataGridViewProcese.Columns.Add("Linie", fisier);
                dataGridViewProcese.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridViewProcese.RowHeadersVisible = false;
                dataGridViewProcese.AllowUserToAddRows = false;
                dataGridViewProcese.AllowUserToDeleteRows = false;
                // At most the last 200 lines of the 64 KB window are shown, numbered from 1 within
                // that window rather than in the file. With 500 lines, start is 300 and the rows
                // are numbered 1 to 200.
                int start = Math.Max(0, linii.Length - 200);
                for (int i = start; i < linii.Length; i++)
                {
                    int rowIndex = dataGridViewProcese.Rows.Add(i - start + 1, linii[i]);
                    // The test is a case-sensitive substring match, so any line containing these
                    // words is tinted, not only the severity field.
                    if (linii[i].Contains("ERROR") || linii[i].Contains("FATAL") || linii[i].Contains("PANIC"))
                        dataGridViewProcese.Rows[rowIndex].DefaultCellStyle.BackColor = Color.MistyRose;
                }
                AdaugaInJurnal($"Ultimele log-uri: {linii.Length - start} linii din {fisier}");
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Eroare la citirea log-ului:\n\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AdaugaInJurnal($"EROARE ultimele log-uri: {ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // procedura : btnBackupFull_Click
        //  - pg_dump (format custom) al bazei postgres într-un fișier ales de utilizator
        // ---------------------------------------------------------------------
        private void btnBackupFull_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "Backup PostgreSQL (*.backup)|*.backup|All files (*.*)|*.*";
                saveDialog.FileName = $"postgres_{DateTime.Now:yyyyMMdd_HHmmss}.backup";
                if (saveDialog.ShowDialog() != DialogResult.OK)
                    return;
                // Custom format produces an archive that pg_restore can read, and the Restore
                // button depends on that. The default name carries the date and time, so repeated
                // backups get distinct names unless the user changes them.
                RuleazaUtilitarPostgres("pg_dump", $"--format=custom --file=\"{saveDialog.FileName}\"", "Backup complet", saveDialog.FileName);
            }
        }

        // procedura : btnRestore_Click
        //  - pg_restore al unui backup făcut cu "Backup complet", în baza postgres, după confirmare
        // ---------------------------------------------------------------------
        private void btnRestore_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openDialog = new OpenFileDialog())
            {
                openDialog.Filter = "Backup PostgreSQL (*.backup)|*.backup|All files (*.*)|*.*";
                if (openDialog.ShowDialog() != DialogResult.OK)
                    return;
                if (MessageBox.Show($"Restaurați baza postgres din:\n{openDialog.FileName}?\n\n" +
                        "⚠️ ATENȚIE: Obiectele din backup sunt șterse și recreate cu datele din backup!",
                        "Confirmare Restore", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return;
                // --clean drops each object before recreating it, and --if-exists keeps that from
                // failing for objects absent from the target. The target is always postgres, set
                // by --dbname in RuleazaUtilitarPostgres.
                RuleazaUtilitarPostgres("pg_restore", $"--clean --if-exists \"{openDialog.FileName}\"", "Restore", openDialog.FileName);
            }
        }

        /// <summary>
        /// Runs pg_dump or pg_restore against database postgres with the window's host, port, user and
        /// password, then shows success or the tool's error text.
        /// </summary>
        private void RuleazaUtilitarPostgres(string utilitar, string argumente, string operatie, string fisier)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // FileName is the bare tool name, so pg_dump and pg_restore are looked up on PATH.
                // If they are missing, Process.Start throws and the catch reports it.
                // UseShellExecute must be false for stderr redirection and for the environment
                // variable below.
                var startInfo = new ProcessStartInfo
                {
                    FileName = utilitar,
                    Arguments = $"--host=\"{ExtrageHost(comboBoxHost.Text)}\" --port={tBPort.Text.Trim()} --username=\"{tBUtilizator.Text.Trim()}\" --no-password --dbname=postgres {argumente}",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // The password reaches the child process through PGPASSWORD, not through the
                // command line. --no-password makes the tool fail instead of waiting at a prompt
                // on a console that is never shown.
                startInfo.EnvironmentVariables["PGPASSWORD"] = tBParola.Text;
                string erori;
                int codIesire;
                using (var proces = Process.Start(startInfo)!)
                {
                    // stderr is read to the end before WaitForExit. Waiting first could block both
                    // sides once the tool fills the pipe buffer. stdout is not redirected, and
                    // pg_dump writes its output to the --file given.
                    erori = proces.StandardError.ReadToEnd();
                    proces.WaitForExit();
                    codIesire = proces.ExitCode;
                }
                // Reset here so the result dialog is not shown under the wait cursor.
                Cursor.Current = Cursors.Default;
                // Success depends on the exit code alone. The collected stderr text is shown only
                // when the code is non-zero.
                if (codIesire == 0)
                {
                    MessageBox.Show($"{operatie} realizat cu succes!\n\n{fisier}", operatie, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    AdaugaInJurnal($"{operatie}: {fisier}");
                }
                else
                {
                    MessageBox.Show($"{operatie} eșuat ({utilitar}, cod {codIesire}):\n\n{erori}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    AdaugaInJurnal($"EROARE {operatie}: {erori}");
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Eroare la pornirea {utilitar}:\n\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AdaugaInJurnal($"EROARE {operatie}: {ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
