/*
 * Runs the main form's startup and its hardware probing. Load first checks an expiry cutoff, then
 * reads total and free RAM to set the ranges and defaults for the shared_buffers,
 * effective_cache_size and temp_buffers controls. It then derives max_connections from the
 * concurrent-user count and the pooler checkbox, and warns about nearly full fixed drives. On
 * demand, VitezaScriereDisk locates the disk holding PostgreSQL's data directory, times repeated
 * 100 MB writes and reads, and passes the averages and the WMI disk properties to ClasificaDisc.
 * The classification is stored in the form fields discTestat and discEsteSSD and shown in the UI.
 */
using System.Management;
using System.Diagnostics;
using Npgsql;
namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {

        /// <summary>
        /// Startup order matters here: the expiry gate runs first, and RAM detection runs before
        /// any control that depends on the RAM-derived ranges. Each of VerificaToateDiscurile,
        /// VerificaDomeniu and the link setup may show a message box, and each one blocks the rest
        /// of the load until it is dismissed.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // ==================== BLOCARE DUPĂ DATA EXPIRĂRII ====================
            DateTime dataExpirare = new DateTime(2026, 12, 30); // YYYY, MM, DD

            // Compares the local clock with the fixed cutoff above. After the cutoff a warning is
            // shown and the form is closed. The return stops the rest of Load from filling
            // controls on a form that is already closing.
            if (DateTime.Now > dataExpirare)
            {
                MessageBox.Show(
                    "Aceasta versiune a aplicației a expirat.\n\n" +
                    "Vă rugăm să verificați dacă nu există o versiune mai nouă generată de firma Exemplu Soft.",
                    "Versiune Expirată",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // Închide aplicația
                this.Close();
                return;
            }

            // Fills totalMemory and availableMemory and sets the memory-based control ranges, so
            // it must run before anything that reads those fields or controls.
            AflaDatePC();

            // The initial values are assigned before the handlers are attached, so these
            // assignments do not trigger a recompute. The explicit call after the attachments then
            // computes the starting max_connections exactly once.
            numUseriConcurenti.Value = 40;
            chkPgBouncer.Checked = false;
            numUseriConcurenti.ValueChanged += (s, i) => RecomputeMaxConnections();
            chkPgBouncer.CheckedChanged += (s, p) => RecomputeMaxConnections();
            RecomputeMaxConnections();

            // Both checks can pop up dialogs while the form is still loading.
            // VerificaToateDiscurile catches its own errors and reports them.
            VerificaToateDiscurile();
            VerificaDomeniu();
            AdaugaLinkuri();

            // Default connection fields for a local server: superuser name, empty password and the
            // standard PostgreSQL port.
            tBUtilizator.Text = "postgres";
            tBParola.Text = "";
            tBPort.Text = "5432";

            // Index 1 of the huge pages combo is the starting choice. Index 2 of the cursor
            // profile combo maps to "1.0" in GetCursorTupleFraction.
            comboBoxHugePages.SelectedIndex = 1;
            comboBoxHugePages.Enabled = true;
            comboBoxCursorProfil.SelectedIndex = 2;
            // The IO concurrency slider starts at its minimum and is disabled. It only takes part
            // in the configuration once something else enables it.
            SliderEffectiveIOConcurrency.Value = SliderEffectiveIOConcurrency.Minimum;
            SliderEffectiveIOConcurrency.Enabled = false;
            checkBoxSynchronousCommit.Checked = true;

            // The OS radio-button handlers are attached after the defaults above are set, so
            // loading does not fire them for the initial state.
            rBWindows.CheckedChanged += rBWindows_CheckedChanged;
            rBLinux.CheckedChanged += rBLinux_CheckedChanged;
            ProceseRulate();

            // Afișează versiunea aplicației (auto-calculată)
            this.Text = $"Parametri PostgreSQL v{GetAppVersion()}";
            // Clicks in the processes grid are routed to dataGridViewProcese_CellClick from this
            // point on.
            dataGridViewProcese.CellClick += dataGridViewProcese_CellClick;
        }

        // Returnează valoarea DBMS fraction pentru cursor_tuple_fraction.

        private string GetCursorTupleFraction()
        {
            // Maps the cursor profile index to cursor_tuple_fraction: 0 gives "0.1" and 1 gives
            // "0.5". Index 2, no selection (-1) and a null combo (the null-conditional makes the
            // switch input null) all fall to "1.0".
            return comboBoxCursorProfil?.SelectedIndex switch
            {
                0 => "0.1",
                1 => "0.5",
                _ => "1.0"
            };
        }

        // Returnează numele profilului selectat (pentru audit în pgc_ancora).
        private string GetCursorProfilNume()
        {
            // When the combo is null or nothing is selected, the fallback name matches the profile
            // that the default "1.0" fraction represents.
            return comboBoxCursorProfil?.SelectedItem?.ToString()
                   ?? "Rapoarte - full scan (1.0)";
        }

        // Întoarce valoarea recomandată pentru temp_buffers (MB) în funcție de RAM.
        private int ComputeTempBuffersTierMB(long ramMB)
        {
            // The tiers are inclusive upper bounds in GB. For example, 16384 MB is 16.0 GB, which
            // fails the first test and passes "<= 32", so the result is 16 MB. 8192 MB gives 8,
            // and anything above 128 GB gives 64.
            double ramGB = ramMB / 1024.0;
            if (ramGB <= 8) return 8;
            if (ramGB <= 32) return 16;
            if (ramGB <= 128) return 32;
            return 64;
        }

        // Formula non-PGB (pos=1):
        //   mc = useri + 10
        // Formula PGB (pos=2):
        //   pool_size = min(useri, max(20, cpu*4))
        //   mc    = pool_size + 10
        private int ComputeMaxConnectionsFromWorkload(int useri, bool pgBouncer)
        {
            // Example with 8 logical CPUs and 40 users: without the pooler, mc = 40 + 10 = 50.
            // With the pooler, pool = min(40, max(20, 32)) = 32 and mc = 42. The floor of 20 on
            // the pool means small machines still get at least min(useri, 20) pooled connections.
            int cpu = Environment.ProcessorCount;
            int mc = pgBouncer
                ? Math.Min(useri, Math.Max(20, cpu * 4)) + 10
                : useri + 10;
            // Clamps to 20..500. With 0 users and no pooler, mc = 10 becomes 20. With 600 users
            // and no pooler, 610 becomes 500.
            return Math.Max(20, Math.Min(500, mc));
        }

        /// <summary>
        /// Handler shared by the user-count and pooler controls. It writes the recommendation into
        /// the max_connections spinner and explains it in the info label.
        /// </summary>
        private void RecomputeMaxConnections()
        {
            // Does nothing while any of the three controls is still null, so it can be invoked at
            // any point without a null dereference.
            if (numUseriConcurenti == null ||
                chkPgBouncer == null ||
                maxConnectionsNumericUpDown == null) return;

            int useri = (int)numUseriConcurenti.Value;
            bool pgBouncer = chkPgBouncer.Checked;
            int recomandat = ComputeMaxConnectionsFromWorkload(useri, pgBouncer);

            // The recommendation is clamped again to the spinner's own Minimum/Maximum. Assigning
            // a NumericUpDown.Value outside its range throws ArgumentOutOfRangeException.
            decimal valoareFinala = Math.Max(maxConnectionsNumericUpDown.Minimum,
                                     Math.Min(maxConnectionsNumericUpDown.Maximum,
                                              recomandat));
            maxConnectionsNumericUpDown.Value = valoareFinala;

            if (lblMaxConnInfo != null)
            {
                // The label shows the unclamped recommendation, so it can differ from the spinner
                // value. With the pooler, the pool figure is recomandat - 10. For example, 42
                // shows "pool 32 + 10 admin".
                lblMaxConnInfo.Text = pgBouncer
                    ? $"→ max_connections = {recomandat} (pool {recomandat - 10} + 10 admin)"
                    : $"→ max_connections = {useri} + 10 admin = {recomandat}";
            }
        }

        /// <summary>
        /// Fills the link list and attaches the double-click handler. Each call adds the seven
        /// items and the handler again, so it is meant to run once from Load.
        /// </summary>
        private void AdaugaLinkuri()
        {
            // Adaugă linkuri în listBox
            listBoxLinkuri.Items.Add(new LinkItem { Title = "PostgreSQL", Url = "https://www.enterprisedb.com/downloads/postgres-postgresql-downloads" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "Binare PostgreSQL", Url = "https://www.enterprisedb.com/download-postgresql-binaries" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "DBeaver", Url = "https://dbeaver.io/download" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "DBeaver driver", Url = "https://jdbc.postgresql.org/download" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "PostgreSQL extensii", Url = "https://www.postgresql.org/download/products/6-postgresql-extensions/" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "PgAdmin update", Url = "https://www.pgadmin.org/download/pgadmin-4-windows/" });
            listBoxLinkuri.Items.Add(new LinkItem { Title = "Extensii http", Url = "https://www.postgresonline.com/journal/index.php?/archives/371-http-extension-for-windows-updated-to-include-PostgreSQL19-64-bit.html/" });

            listBoxLinkuri.DoubleClick += LbLinks_DoubleClick;
        }

        private void LbLinks_DoubleClick(object sender, EventArgs e)
        {
            // The pattern match skips the handler when nothing is selected or when the selected
            // item is not a LinkItem.
            if (listBoxLinkuri.SelectedItem is LinkItem selectedItem)
            {
                // UseShellExecute = true makes the OS open the URL with the default handler.
                // Without it, Process.Start treats the URL as an executable path and fails.
                try
                {
                    // Deschide browserul
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = selectedItem.Url,
                        UseShellExecute = true
                    });

                    // Apoi afișează popup-ul (dacă e cazul)
                    if (selectedItem.Title == "Binare PostgreSQL")
                    {
                        // The install guide appears only when the title is exactly "Binare
                        // PostgreSQL", and only after the browser launch succeeds. If
                        // Process.Start throws, control jumps to the catch and the guide is
                        // skipped.
                        MessageBox.Show(
                         "GHID RAPID - INSTALARE BINARE POSTGRESQL\n\n" +
                         "1.  DESCARCA\n" +
                         "     * Alege versiunea (ex: 17.x, 16.x)\n" +
                         "     * Platforma: Windows x86-64\n" +
                         "     * Descarca arhiva ZIP (nu EXE!)\n\n" +
                         "2.  EXTRAGE SI COPIAZA\n" +
                         "     ZIP-ul contine 3 directoare obligatorii:\n\n" +
                         "     -  bin/      executabile (postgres.exe, psql.exe, etc.)\n" +
                         "     -  lib/      DLL-uri necesare (libpq.dll, libssl.dll, etc.)\n" +
                         "     -  share/    fisiere configurare (extension, timezone, SQL)\n\n" +
                         "     Copiaza TOATE 3 directoarele in: C:\\PostgreSQL\\17\\\n\n" +
                         "3.  CONFIGURARE (Optional)\n" +
                         "     * Adauga in PATH: C:\\PostgreSQL\\17\\bin\n" +
                         "     * Initializeaza: initdb -D C:\\PostgreSQL\\data -U postgres\n" +
                         "     * Porneste: pg_ctl start -D C:\\PostgreSQL\\data\n" +
                         "     * Testeaza: psql -U postgres\n\n" +
                         "IMPORTANT:\n" +
                         "    Fara lib/ si share/, PostgreSQL NU va functiona!\n" +
                         "    Nu copia doar bin/ - ai nevoie de toate 3 directoare!",
                         "Binare PostgreSQL - Ghid Rapid",
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure to launch the URL, such as no registered handler, is reported
                    // with the exception message instead of crashing the form.
                    MessageBox.Show("Nu am putut deschide browserul: " + ex.Message);
                }
            }
        }

        private void OpenUrl(string url)
        {
            MessageBox.Show("Open-ul se apeleaza!");
            // Failures from an empty or malformed URL and from the launch itself all land in the
            // catch below.
            try
            {
                // Dacă URL-ul nu conține http:// sau https://, adaugă-le
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "https://" + url;
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true // necesar pentru a deschide browserul default
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nu am putut deschide browserul: " + ex.Message);
            }
        }

        private void ProceseRulate()
        {
        }

        /// <summary>
        /// Helper: Formați MB/s → MB/s sau GB/s automat
        /// </summary>
        /// <param name="speedMBps">Viteză în MB/s</param>
        /// <returns>String formatată (ex: "150.23 MB/s" sau "1.46 GB/s")</returns>
        private string FormatSpeed(double speedMBps)
        {
            // Switches to GB/s at 1024 MB/s using binary units. For example, 1500 MB/s gives
            // 1500/1024 = 1.46 GB/s, and 980.5 gives "980.50 MB/s".
            if (speedMBps >= 1024) // >= 1 GB/s
            {
                double speedGBps = speedMBps / 1024.0;
                return $"{speedGBps:F2} GB/s";
            }
            else
            {
                return $"{speedMBps:F2} MB/s";
            }
        }

        /// <summary>
        /// Helper: Formatează dimensiune disc (TB/GB/MB/KB/bytes)
        /// </summary>
        /// <param name="bytes">Dimensiune în bytes</param>
        /// <returns>String formatată (ex: "1.82 TB", "250.5 GB", "123.4 MB")</returns>
        private string FormatDiskSize(long bytes)
        {
            // The thresholds are powers of 1024 (2^40, 2^30, 2^20, 2^10), and the first match
            // wins. For example, 1500000000 bytes is below 2^40 but at least 2^30, so it gives
            // 1500000000/1073741824 ≈ "1.40 GB". Values under 1024 are printed as whole bytes.
            if (bytes >= 1099511627776) // 1 TB
            {
                double tb = bytes / 1099511627776.0;
                return $"{tb:F2} TB";
            }
            if (bytes >= 1073741824) // 1 GB
            {
                double gb = bytes / 1073741824.0;
                return $"{gb:F2} GB";
            }
            if (bytes >= 1048576) // 1 MB
            {
                double mb = bytes / 1048576.0;
                return $"{mb:F2} MB";
            }
            if (bytes >= 1024) // 1 KB
            {
                double kb = bytes / 1024.0;
                return $"{kb:F2} KB";
            }
            return $"{bytes} bytes";
        }

        /// <summary>
        /// Disk benchmark in four steps. Step one picks the drive from the server's data_directory,
        /// with C: as the fallback. Step two confirms that the drive is usable locally and offers
        /// C: otherwise. Step three times testRuns write-through writes and testRuns reads of a 100
        /// MB random buffer. The averages then feed DetectDiskTypeFromWMI and ClasificaDisc, and
        /// the results fill the disk text boxes and set discTestat and discEsteSSD. Every path,
        /// including errors, removes the temp file and resets the progress bar.
        /// </summary>
        private void VitezaScriereDisk()
        {
            medieVitezaScriere = 0;
            medieVitezaCitire = 0;

            // === PAS 1: Detectează discul unde va exista PostgreSQL ===
            string postgresDataDir = "";
            // The default drive letter, used when not connected, when the query fails or when
            // data_directory has no drive root.
            string driveLetter = "C";

            // Verifică dacă suntem conectați la PostgreSQL
            if (Flags.EsteConectat)
            {
                // Opens a short-lived connection just for SHOW data_directory. Any failure falls
                // through to the warning and keeps the defaults.
                try
                {
                    // Află data_directory REAL din server PostgreSQL
                    using (var conn = new NpgsqlConnection(GetConnectionString()))
                    {
                        conn.Open();
                        using (var cmd = new NpgsqlCommand("SHOW data_directory;", conn))
                        {
                            // A null scalar becomes "", so the root extraction below is skipped
                            // and the drive stays "C".
                            postgresDataDir = cmd.ExecuteScalar()?.ToString() ?? "";
                        }
                    }

                    // Extrage letera drive-ului (ex: "D:\Data\PostgreSQL" → "D")
                    if (!string.IsNullOrEmpty(postgresDataDir))
                    {
                        // For example, "D:\Data\PostgreSQL" has the root "D:\". Trimming ':', '\'
                        // and '/' and upper-casing gives "D". A longer remainder is cut to its
                        // first character.
                        string root = Path.GetPathRoot(postgresDataDir);
                        if (!string.IsNullOrEmpty(root))
                        {
                            driveLetter = root.TrimEnd(':', '\\', '/').ToUpper();
                            if (driveLetter.Length > 1)
                                driveLetter = driveLetter.Substring(0, 1); // Ia doar prima literă
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Dacă nu merge, va folosi C: implicit
                    MessageBox.Show("Nu s-a putut afla data_directory: " + ex.Message + "\nTestul va folosi discul C: implicit.",
                        "Avertisment", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // Neconectat → Avertizează utilizatorul
                MessageBox.Show(
                    "Nu sunteți conectat la PostgreSQL.\n" +
                    "Testul va folosi discul C: implicit.\n\n" +
                    "Pentru a testa discul PostgreSQL, conectați-vă mai întâi.",
                    "Avertisment",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            // === PAS 2: Verifică dacă drive-ul există și e disponibil ===
            DriveInfo driveInfo;
            // On systems with drive letters the drive comes from the letter. Otherwise, of all
            // mounts whose name prefixes the data directory (or the temp path when the directory
            // is not local), the one with the longest name is taken, so "/var" beats "/" for
            // "/var/lib/...".
            try
            {
                // Without drive letters (Mono on Linux) the disk is the mount that holds the
                // folder the test writes to (PAS 4).
                driveInfo = Path.VolumeSeparatorChar == ':' ? new DriveInfo(driveLetter + ":")
                    : DriveInfo.GetDrives().Where(d => (Directory.Exists(postgresDataDir) ? postgresDataDir : Path.GetTempPath()).StartsWith(d.Name)).OrderBy(d => d.Name.Length).Last();
                // An existing but unready drive, such as an empty card reader, is turned into
                // DriveNotFoundException so that it goes through the same "use C: instead?"
                // prompt.
                if (!driveInfo.IsReady)
                {
                    throw new DriveNotFoundException($"Discul {driveLetter}: nu este disponibil.");
                }
            }
            catch (Exception ex) when (ex is DriveNotFoundException ||
                                       ex is ArgumentException ||
                                       ex is IOException)
            {
                // Drive-ul extras din data_directory NU există local
                // Probabil server remote (Linux) cu D:\ diferit față de local
                var result = MessageBox.Show(
                    $"Discul '{driveLetter}:' nu există pe acest calculator.\n\n" +
                    $"Cauză probabilă:\n" +
                    $"• Serverul PostgreSQL este pe un calculator remote\n" +
                    $"• Directorul data_directory de pe server este: {postgresDataDir}\n" +
                    $"• Acest disc ({driveLetter}:) există pe server, dar nu local\n\n" +
                    $"Doriți să testați discul C:\\ local în schimb?\n" +
                    $"(Rezultatul va reflecta performanța discului local, nu a serverului)",
                    "Disc indisponibil",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                // Yes switches to the local C: drive. Clearing postgresDataDir sends the test file
                // to the temp directory and makes the drive name, not the remote path, appear in
                // the results.
                if (result == DialogResult.Yes)
                {
                    driveLetter = "C";
                    postgresDataDir = ""; // Reset data directory
                    try
                    {
                        driveInfo = new DriveInfo("C:");
                        if (!driveInfo.IsReady)
                        {
                            MessageBox.Show("Discul C:\\ nu este disponibil.", "Eroare",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Nu s-a putut accesa discul C:\\.", "Eroare",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    // Choosing No cancels the whole test before any file is written or any control
                    // is changed.
                    return; // Utilizatorul a ales să nu continue
                }
            }

            // === PAS 3: Pregătește progress bar ===
            int testRuns = SliderCitiri.Value;
            // The bar counts testRuns write steps followed by testRuns read steps. The read loop
            // offsets its value by testRuns to continue where the write loop stopped.
            progressBarViteza.Value = 0;
            progressBarViteza.Maximum = testRuns * 2; // *2 (write + read)
            progressBarViteza.Show();

            // A single 100 MB buffer of random bytes is reused for every run. totalSizeMB is the
            // figure divided by the elapsed seconds, and totalSize is the byte count the read loop
            // stops at.
            int totalSizeMB = 100;
            int totalSize = totalSizeMB * 1024 * 1024;
            byte[] data = new byte[totalSize];
            new Random().NextBytes(data);

            // === PAS 4: Build test file path pe discul PostgreSQL ===
            string testDirectory;

            // Încearcă să folosească subdirectory din data_directory
            if (!string.IsNullOrEmpty(postgresDataDir) && Directory.Exists(postgresDataDir))
            {
                // Folosește data_directory (ex: D:\Data\PostgreSQL\)
                testDirectory = postgresDataDir;
            }
            else
            {
                // Fallback: Temp directory-ul sistemului
                testDirectory = Path.GetTempPath();
            }

            // A GUID in the name keeps the test file from clashing with existing files in the data
            // directory or temp folder.
            string testFile = Path.Combine(testDirectory,
                "pgconf_disktest_" + Guid.NewGuid().ToString() + ".tmp");

            // Everything from the first write to the display is covered by one catch and a
            // finally. A failure in any run aborts the test, and the temp file is still deleted.
            try
            {
                var writeSpeeds = new List<double>();

                // === TEST SCRIERE (constant speed cu Stopwatch) ===
                for (int i = 0; i < testRuns; i++)
                {
                    // The timed span includes opening, writing, the flush to disk and closing the
                    // file, so each sample measures the full durable write of 100 MB.
                    var sw = Stopwatch.StartNew();
                    using (var fs = new FileStream(
                        testFile,
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.None,
                        4096,
                        FileOptions.WriteThrough))
                    {
                        // WriteThrough together with Flush(true) pushes the data past the OS cache
                        // to the device before the stopwatch stops. Without both, the timing would
                        // mostly reflect memory speed.
                        fs.Write(data, 0, data.Length);
                        fs.Flush(true);
                    }
                    sw.Stop();

                    double secunde = sw.Elapsed.TotalSeconds;
                    // Example: 100 MB in 0.5 s gives 200 MB/s for this run.
                    double mbPerSec = totalSizeMB / secunde;
                    writeSpeeds.Add(mbPerSec);

                    progressBarViteza.Value = i + 1;
                    // Pumps the message loop so that the progress bar repaints between runs of
                    // this synchronous test on the UI thread.
                    Application.DoEvents();

                    // Deleting after each run means the next FileMode.Create writes a fresh file
                    // instead of overwriting the blocks it just wrote.
                    if (File.Exists(testFile))
                        File.Delete(testFile);
                }

                // === TEST CITIRE (sequencial optimizat) ===
                var readSpeedsOnly = new List<double>();
                // The read file is written once, outside any stopwatch, so the read runs below
                // time only reading.
                using (var fs = new FileStream(
                           testFile,
                           FileMode.Create,
                           FileAccess.Write,
                           FileShare.None,
                           4096,
                           FileOptions.None))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Flush(true);
                }

                // Each run reopens the file and reads the full totalSize in 1 MB chunks. An early
                // zero-byte read ends the loop instead of spinning.
                for (int i = 0; i < testRuns; i++)
                {
                    var sw = Stopwatch.StartNew();
                    using (var fs = new FileStream(
                               testFile,
                               FileMode.Open,
                               FileAccess.Read,
                               FileShare.None,
                               4096,
                               FileOptions.SequentialScan | (FileOptions)0x20000000))
                               // ↑ SequentialScan + NoBuffering
                    {
                        byte[] buffer = new byte[1024 * 1024];
                        int totalRead = 0;

                        while (totalRead < totalSize)
                        {
                            int bytesToRead = Math.Min(buffer.Length, totalSize - totalRead);
                            int read = fs.Read(buffer, 0, bytesToRead);
                            if (read == 0) break;
                            totalRead += read;
                        }
                    }
                    sw.Stop();

                    double secunde = sw.Elapsed.TotalSeconds;
                    double mbPerSec = totalSizeMB / secunde;
                    readSpeedsOnly.Add(mbPerSec);

                    // The read progress starts after the writes. For example, with 5 runs, read
                    // run 0 sets the bar to 6 and the last read sets it to 10.
                    progressBarViteza.Value = testRuns + i + 1;
                    Application.DoEvents();
                }

                // === CALCUL MEDIE (excludem primul test - cold cache) ===
                double writeAvg = writeSpeeds.Count > 1
                    ? writeSpeeds.Skip(1).Average()  // Excludem #1
                    : writeSpeeds.Average();

                // When there is more than one run, the first sample is dropped. For example, write
                // samples [120, 200, 210] give (200 + 210) / 2 = 205. With a run count of 0 both
                // lists are empty, Average throws, and the outer catch reports it.
                double readAvg = readSpeedsOnly.Count > 1
                    ? readSpeedsOnly.Skip(1).Average()  // Excludem #1
                    : readSpeedsOnly.Average();

                textBoxVitezaScriereDisc.Text = FormatSpeed(writeAvg);
                textBoxVitezaCitireDisc.Text = FormatSpeed(readAvg);

                // === DETECTARE TIP STOCARE (pentru discul PostgreSQL detectat) ===
                var wmiResult = DetectDiskTypeFromWMI(driveInfo.Name.TrimEnd('\\'));
     
                // The WMI fields are unpacked for the classifier and for the extra labels shown in
                // the disk-type box.
                string wmiMediaType = wmiResult.MediaType;
                uint spindleSpeed = wmiResult.SpindleSpeed;
                string busType = wmiResult.BusType;
                string model = wmiResult.Model;
                bool isRAID = wmiResult.IsRAID;

                // === CLASIFICARE INTELIGENTĂ (cu RAID + NVMe detection + heuristici) ===
                var classification = ClasificaDisc(
                    writeAvg, readAvg,
                    wmiMediaType, spindleSpeed, busType, model, isRAID);

                // The classifier returns a category, a detail and the SSD flag. Only the flag is
                // kept in form state, next to discTestat, for later use.
                string tipStocare = classification.Tip;
                string tipDiscDetaliu = classification.Detaliu;
                bool esteSSD = classification.EsteSSD;

                // === SALVARE GLOBALĂ ===
                discTestat = true;
                discEsteSSD = esteSSD;

                // === AFIȘARE IMAGINE ===
                pictureBoxDisk.Image = esteSSD ? global::PGConf.Properties.Resources.SSD : global::PGConf.Properties.Resources.HDD;

                // === AFIȘARE TIP (detaliat) ===
                string tipDisplay = "";

                // Adaugă modelul dacă e cunoscut
                if (!string.IsNullOrEmpty(model) && model != "Unknown")
                    tipDisplay += $" [{model}]";

                // Adaugă RPM dacă e HDD și avem date
                if (spindleSpeed > 0)
                    tipDisplay += $" [{spindleSpeed} RPM]";

                // Adaugă BusType dacă e cunoscut
                if (!string.IsNullOrEmpty(busType) && busType != "Unknown")
                    tipDisplay += $" [{busType}]";

                // Warning pentru cache/buffering (ratio R/W > 3x = suspect RAID cache)
                double ratio = readAvg / Math.Max(writeAvg, 1.0);
                // Example: reads at 600 MB/s and writes at 150 MB/s give a ratio of 4.0, which
                // adds the cache note. The write figure is floored at 1.0 so that a near-zero
                // write average cannot divide by zero.
                if (ratio > 3.0)
                {
                    tipDisplay += $" [Ratio R/W: {ratio:F1}x - probabil cache]";
                }

                // The text is built as category, detail and then any bracketed model, RPM, bus and
                // ratio notes collected above.
                textBoxTipDisc.Text = tipStocare + " - " + tipDiscDetaliu + tipDisplay;

                // === AFIȘARE INFO DRIVE (discul PostgreSQL) ===
                textBoxNumeDisc.Text = !string.IsNullOrEmpty(postgresDataDir)
                    ? postgresDataDir
                    : driveInfo.Name;
                // The file system, capacity and free space come from the drive chosen in step two.
                // Used space is total minus free space available to the current user.
                textBoxSistemFisiere.Text = driveInfo.DriveFormat;
                textBoxCapacitateTotala.Text = FormatDiskSize(driveInfo.TotalSize);
                textBoxSpatiuLiber.Text = FormatDiskSize(driveInfo.AvailableFreeSpace);
                textBoxSpatiuUtilizat.Text = FormatDiskSize(driveInfo.TotalSize - driveInfo.AvailableFreeSpace);
            }
            catch (Exception ex)
            {
                // A failure in any run or in the display is reported in one box. The results
                // already written stay as they are.
                MessageBox.Show($"Eroare la testarea discului: {ex.Message}",
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Cleanup runs on every path. Delete errors are swallowed so that they cannot hide
                // the original exception or stop the progress reset.
                try
                {
                    if (File.Exists(testFile))
                        File.Delete(testFile);
                }
                catch { }

                // Resetting to 0 leaves the bar empty for the next test, whatever happened above.
                progressBarViteza.Value = 0;
            }
        }

        /// <summary>
        /// Detectează tipul disc, RAID, NVMe cu 2 metode (PRIORITY ORDER)
        /// </summary>
        private (string MediaType, uint SpindleSpeed, string BusType, string Model, bool IsRAID)
     DetectDiskTypeFromWMI(string driveLetter)
        {
            // Queries the storage namespace first and falls back to Win32_DiskDrive only when no
            // media type was found. Each disk returned overwrites media type, speed, bus and
            // model, so the values describe the last disk enumerated, while isRAID stays true once
            // any disk sets it. The driveLetter argument takes no part in the queries. Every query
            // error is swallowed, so the defaults below are returned when both methods fail.
            string wmiMediaType = "Unknown";
            uint spindleSpeed = 0;
            string busType = "Unknown";
            string model = "Unknown";
            bool isRAID = false;

            // ============================================================
            // METODA 1: MSFT_PhysicalDisk (PRIMARY - Windows 8+)
            // ============================================================
            try
            {
                // The scope is set before Get() is called, so the query runs against the storage
                // namespace instead of the default root\cimv2.
                using (var searcherPhys = new ManagementObjectSearcher(
                    "SELECT * FROM MSFT_PhysicalDisk"))
                {
                    searcherPhys.Scope = new ManagementScope(
                        @"\\.\root\microsoft\windows\storage");

                    // There is no break, so later disks replace the fields written by earlier
                    // ones.
                    foreach (ManagementObject obj in searcherPhys.Get())
                    {
                        // MediaType: 0=Unspecified, 3=HDD, 4=SSD, 5=SCM
                        var mediaType = obj["MediaType"];
                        if (mediaType != null)
                        {
                            switch (Convert.ToUInt16(mediaType))
                            {
                                case 3: wmiMediaType = "HDD"; break;
                                case 4: wmiMediaType = "SSD"; break;
                                case 5: wmiMediaType = "SCM"; break; // Storage Class Memory
                                default: wmiMediaType = "Unspecified"; break;
                            }
                        }

                        // SpindleSpeed: 0=not HDD, >0=RPM (HDD only)
                        var spindle = obj["SpindleSpeed"];
                        if (spindle != null)
                        {
                            // A positive spindle speed overrides the media type to "HDD" even when
                            // MediaType reported SSD for the same disk.
                            spindleSpeed = Convert.ToUInt32(spindle);
                            if (spindleSpeed > 0)
                                wmiMediaType = "HDD";
                        }

                        // BusType: SATA, NVMe, SAS, RAID, etc.
                        var busTypeVal = obj["BusType"];
                        if (busTypeVal != null)
                        {
                            // Bus codes without a case, such as 0 or 14, are kept as "Other(n)",
                            // which makes them visible in the UI.
                            switch (Convert.ToUInt16(busTypeVal))
                            {
                                case 1: busType = "SCSI"; break;
                                case 2: busType = "ATAPI"; break;
                                case 3: busType = "ATA"; break;
                                case 4: busType = "IEEE 1394"; break;
                                case 5: busType = "SSA"; break;
                                case 6: busType = "Fibre Channel"; break;
                                case 7: busType = "USB"; break;
                                // The RAID bus code is one of two ways to set isRAID. The other is
                                // the keyword check on the model name below.
                                case 8: busType = "RAID"; isRAID = true; break;
                                case 9: busType = "iSCSI"; break;
                                case 10: busType = "SAS"; break;
                                case 11: busType = "SATA"; break;
                                case 12: busType = "SD"; break;
                                case 13: busType = "MMC"; break;
                                case 15: busType = "File Backed Virtual"; break;
                                case 16: busType = "Storage Spaces"; break;
                                case 17: busType = "NVMe"; break;
                                default: busType = $"Other({busTypeVal})"; break;
                            }
                        }

                        // Model/Friendly Name - PRIMARY source
                        string friendly = obj["FriendlyName"]?.ToString() ?? "";
                        // When FriendlyName is empty, model keeps the previous disk's name or
                        // "Unknown", and the keyword check below then runs on that value.
                        if (!string.IsNullOrEmpty(friendly))
                            model = friendly;

                        // Check RAID keywords in model
                        if (model.ToUpper().Contains("RAID") ||
                            model.ToUpper().Contains("PERC") ||
                            model.ToUpper().Contains("MEGARAID") ||
                            model.ToUpper().Contains("ADAPTEC") ||
                            model.ToUpper().Contains("LSI") ||
                            model.ToUpper().Contains("VIRTUAL"))
                        {
                            isRAID = true;
                        }
                    }
                }
            }
            catch { /* MSFT_PhysicalDisk: fallback to Win32_DiskDrive */ }

            // ============================================================
            // METODA 2: Win32_DiskDrive (FALLBACK + Heuristics)
            // ============================================================
            // DOAR dacă MSFT_PhysicalDisk eșuează sau e incomplet
            if (wmiMediaType == "Unknown" || wmiMediaType == "Unspecified")
            {
                // Runs only when method one left the media type at its initial value or saw only
                // code 0 or other unmapped codes. A disk already reported as HDD, SSD or SCM skips
                // this fallback.
                try
                {
                    using (var searcherDrive = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_DiskDrive"))
                    {
                        foreach (ManagementObject obj in searcherDrive.Get())
                        {
                            // Model is overwritten for each disk, so, as in method one, the final
                            // values come from the last drive enumerated.
                            model = obj["Model"]?.ToString() ?? "Unknown";
                            string mediaText = obj["InterfaceType"]?.ToString() ?? "";

                            // Check RAID in model (SECONDARY heuristic)
                            if (model.ToUpper().Contains("RAID") ||
                                model.ToUpper().Contains("PERC") ||
                                model.ToUpper().Contains("MEGARAID") ||
                                model.ToUpper().Contains("VIRTUAL") ||
                                model.ToUpper().Contains("LOGICAL") ||
                                mediaText.ToUpper().Contains("SCSI"))
                            {
                                // The "SCSI" interface test also marks ordinary SCSI-attached
                                // disks as RAID and sets busType to "RAID/SCSI", which keeps the
                                // interface fallback below from replacing it.
                                isRAID = true;
                                busType = "RAID/SCSI";
                            }

                            // Heuristic: Keywords pentru SSD
                            if (model.ToUpper().Contains("SSD") ||
                                model.ToUpper().Contains("NVME") ||
                                model.ToUpper().Contains("SOLID") ||
                                model.ToUpper().Contains("SAMSUNG 9") ||
                                model.ToUpper().Contains("KINGSTON") ||
                                model.ToUpper().Contains("CRUCIAL") ||
                                model.ToUpper().Contains("SANDISK") ||
                                model.ToUpper().Contains("WD BLUE SN") ||
                                model.ToUpper().Contains("INTEL SSD"))
                            {
                                // The SSD keyword test runs after the RAID test, so a RAID-flagged
                                // disk with an SSD keyword still becomes "SSD". A RAID disk
                                // without one keeps the earlier value, "Unknown" or "Unspecified".
                                wmiMediaType = "SSD";
                            }
                            else if (!isRAID)
                            {
                                wmiMediaType = "HDD";
                            }

                            // Interface type fallback
                            if (!string.IsNullOrEmpty(mediaText) && busType == "Unknown")
                                busType = mediaText;
                        }
                    }
                }
                catch { /* Fallback silent fail */ }
            }

            // Tuple order: media type, spindle speed, bus type, model and RAID flag. The caller
            // reads them by name.
            return (wmiMediaType, spindleSpeed, busType, model, isRAID);
        }

        /// <summary>
        /// Clasifică disc cu RAID detection + NVMe support + Cache heuristics
        /// </summary>
        private (string Tip, string Detaliu, bool EsteSSD) ClasificaDisc(
    double scriereMBps, double citireMBps,
    string wmiMediaType, uint spindleSpeed, string busType, string model, bool isRAID)
        {
            // Tests ten branches in a fixed order, and the first match wins, so measured speeds in
            // the first two branches outrank the WMI media type. The read/write ratio is computed
            // once, with the write speed floored at 1.0. Example: read 1800, write 900 meets
            // branch one and gives "SSD NVMe"/"Rapid". Read 150, write 100 with no WMI data
            // matches none of the earlier tests, and the last branch gives "HDD"/"7200 RPM".
            string tipStocare;
            string tipDiscDetaliu;
            bool esteSSD = false;

            // Calculează ratio citire:scriere (importantă pentru cache detection)
            double rwRatio = citireMBps / Math.Max(scriereMBps, 1.0);

            // ============================================================
            // PRIORITATE 1: NVMe PCIe 4.0/5.0 (citire > 1000 MB/s)
            // ============================================================
            if (citireMBps > 1000 && scriereMBps > 300)
            {
                // Needs both read above 1000 and write above 300. The read speed alone then picks
                // the tier: above 5000, above 2000, or otherwise plain NVMe.
                esteSSD = true;
                if (citireMBps > 5000)
                {
                    tipStocare = "SSD NVMe PCIe 4.0/5.0";
                    tipDiscDetaliu = "Ultra rapid";
                }
                else if (citireMBps > 2000)
                {
                    tipStocare = "SSD NVMe PCIe 3.0";
                    tipDiscDetaliu = "Foarte rapid";
                }
                else
                {
                    tipStocare = "SSD NVMe";
                    tipDiscDetaliu = "Rapid";
                }
            }
            // ============================================================
            // PRIORITATE 2: SATA SSD (citire 400-1000 MB/s)
            // ============================================================
            else if (citireMBps > 400 && scriereMBps > 150)
            {
                // Reached only when branch one failed, which also covers fast reads with writes of
                // 300 or less. The write speed then grades the result. For example, read 550 and
                // write 180 give "SSD (probabil)".
                esteSSD = true;
                if (scriereMBps > 400)
                {
                    tipStocare = "SSD SATA";
                    tipDiscDetaliu = "Rapid";
                }
                else if (scriereMBps > 200)
                {
                    tipStocare = "SSD SATA";
                    tipDiscDetaliu = "Entry-level";
                }
                else
                {
                    // Speed scris slab dar citește bine - posibil cache RAID SSD
                    tipStocare = "SSD (probabil)";
                    tipDiscDetaliu = "Scriere limitată - verificați";
                }
            }
            // ============================================================
            // PRIORITATE 3: WMI indica SSD + citire/scriere buna
            // ============================================================
            else if (wmiMediaType == "SSD" && spindleSpeed == 0)
            {
                // The WMI SSD flag counts only with a zero spindle speed. An NVMe bus, or writes
                // above 1000, leads to the NVMe labels. Otherwise it is SATA, "Rapid" above 450
                // MB/s.
                esteSSD = true;
                if (busType == "NVMe" || scriereMBps > 1000)
                {
                    if (scriereMBps > 5000)
                    {
                        tipStocare = "SSD NVMe PCIe 4.0/5.0";
                        tipDiscDetaliu = "Ultra rapid";
                    }
                    else
                    {
                        tipStocare = "SSD NVMe PCIe 3.0";
                        tipDiscDetaliu = "Foarte rapid";
                    }
                }
                else
                {
                    tipStocare = "SSD SATA";
                    tipDiscDetaliu = scriereMBps > 450 ? "Rapid" : "Entry-level";
                }
            }
            // ============================================================
            // PRIORITATE 4: RAID/SCSI - Disc fizic cu cache
            // ============================================================
            // INDICATOR: Citire >> Scriere (ratio > 3:1)
            // POSIBILE INTERPRETĂRI:
            // 1. RAID Array cu cache bateria-backup (8-32GB) pe HDD-uri mecanice
            // 2. HDD enterprise cu cache adaptiv
            // 3. RAID 0/1/10 cu 2+ discuri paralele
            // ============================================================
            else if (isRAID || busType == "RAID" || busType == "RAID/SCSI" || busType == "SAS" || busType == "SCSI")
            {
                // Every RAID-like bus, including plain SAS and SCSI, lands here before the HDD
                // check. The ratio then decides between the cached and uncached wording.
                esteSSD = false; // RAID generic - NU asumăm SSD

                // ANALIZA: Cache vs Real Disk Speed
                if (rwRatio > 3.0)
                {
                    // RAID CU CACHE ON (probabil)
                    tipStocare = "RAID cu Cache";

                    // Example: ratio 5 with spindle speed 10000 gives "RAID cu Cache" and "SAS 10K
                    // RPM (model)". An unknown speed of 0 gives the controller-cache wording.
                    if (spindleSpeed >= 15000)
                    {
                        tipDiscDetaliu = "SAS 15K RPM (" + model + ")";
                    }
                    else if (spindleSpeed >= 10000)
                    {
                        tipDiscDetaliu = "SAS 10K RPM (" + model + ")";
                    }
                    else if (spindleSpeed >= 7200)
                    {
                        tipDiscDetaliu = "SATA 7200 RPM (" + model + ")";
                    }
                    else
                    {
                        tipDiscDetaliu = "Controller cache (" + model + ")";
                    }
                }
                else
                {
                    // RAID WITHOUT SIGNIFICANT CACHE (or array deficiency)
                    tipStocare = "RAID";

                    // Heuristic basată pe load speed (scris nu-i cached, indică real perf)
                    if (scriereMBps > 300)
                    {
                        // Without a high ratio, the write speed grades the array. For example, 200
                        // MB/s gives "RAID 5/6 (model)".
                        tipDiscDetaliu = "RAID 10 sau SSD (" + model + ")";
                    }
                    else if (scriereMBps > 150)
                    {
                        tipDiscDetaliu = "RAID 5/6 (" + model + ")";
                    }
                    else
                    {
                        tipDiscDetaliu = "RAID lent (" + model + ")";
                    }
                }
            }
            // ============================================================
            // PRIORITATE 5: HDD (confirmat de WMI SpindleSpeed)
            // ============================================================
            else if (wmiMediaType == "HDD" || spindleSpeed > 0)
            {
                // The RPM value is used when WMI supplied one. Otherwise the write speed estimates
                // the class: above 150 MB/s reads as 7200 RPM, and anything lower as 5400 RPM.
                esteSSD = false;
                tipStocare = "HDD";

                // RPM determinat din WMI (ceea ce e mai safety)
                if (spindleSpeed >= 10000)
                    tipDiscDetaliu = spindleSpeed + " RPM (Enterprise)";
                else if (spindleSpeed >= 7200)
                    tipDiscDetaliu = spindleSpeed + " RPM";  // Tipic: Desktop SATA
                else if (spindleSpeed > 0)
                    tipDiscDetaliu = spindleSpeed + " RPM (Lent)";
                else
                {
                    // Fallback: estimare din speed
                    if (scriereMBps > 150)
                        tipDiscDetaliu = "7200 RPM (estimat)";
                    else
                        tipDiscDetaliu = "5400 RPM (estimat)";
                }
            }
            // ============================================================
            // PRIORITATE 6: Citire rapidă (>1000) generic
            // ============================================================
            else if (citireMBps > 1000)
            {
                // Only reachable when writes are 300 MB/s or less, since faster writes with fast
                // reads were taken by branch one. The read-based tiers are the same as there.
                esteSSD = true;
                if (citireMBps > 5000)
                {
                    tipStocare = "SSD NVMe PCIe 4.0/5.0";
                    tipDiscDetaliu = "Ultra rapid";
                }
                else if (citireMBps > 2000)
                {
                    tipStocare = "SSD NVMe PCIe 3.0";
                    tipDiscDetaliu = "Foarte rapid";
                }
                else
                {
                    tipStocare = "SSD NVMe";
                    tipDiscDetaliu = "Rapid";
                }
            }
            // ============================================================
            // PRIORITATE 7: RAID cu cache read heavy (ratio > 4:1)
            // ============================================================
            else if (rwRatio > 4.0 && scriereMBps < 200)
            {
                // Example: read 700 and write 150 already matched branch two. Read 400 and write
                // 100 (ratio 4.0) do not exceed 4.0, so they fall through to the speed fallback.
                esteSSD = false;
                tipStocare = "RAID/HDD (probabil)";
                tipDiscDetaliu = "Citire din cache, scriere pe HDD";
            }
            // ============================================================
            // PRIORITATE 8: Speed-based SSD detection (FALLBACK)
            // High write OR high read = probabil SSD (HDD NU poate 300+ MB/s)
            // ============================================================
            else if (scriereMBps > 300 || citireMBps > 500)
            {
                // With branches one and two already ruled out, this catches writes above 300 with
                // slow reads, or reads above 500 with writes of 150 or less.
                esteSSD = true;

                if (scriereMBps > 1500)
                {
                    tipStocare = "SSD NVMe";
                    tipDiscDetaliu = "Foarte rapid";
                }
                else
                {
                    tipStocare = "SSD SATA";
                    tipDiscDetaliu = "Rapid";
                }
            }
            // ============================================================
            // PRIORITATE 9: Speed limita - nu sigur de SSD/HDD
            // Citire+Scriere ambele decente (200+), dar WMI nu confirmat
            // ============================================================
            else if (scriereMBps > 200 && citireMBps > 300)
            {
                // Example: write 250 and read 350 land here, and the SSD flag is false because the
                // write does not exceed 300.
                tipStocare = "SSD/RAID";
                tipDiscDetaliu = "Nedeterminat - verificați manual";
                esteSSD = scriereMBps > 300; // Heuristic: >300 MB/s write = SSD

            }
            // ============================================================
            // PRIORITATE 10: Default HDD (lent)
            // ============================================================
            else
            {
                // The final fallback grades only by write speed. For example, 60 MB/s gives "HDD
                // Lent", 120 gives "HDD" and 170 gives "HDD Rapid".
                esteSSD = false;
                if (scriereMBps < 80)
                {
                    tipStocare = "HDD Lent";
                    tipDiscDetaliu = "5400 RPM sau defect";
                }
                else if (scriereMBps < 160)
                {
                    tipStocare = "HDD";
                    tipDiscDetaliu = "7200 RPM";
                }
                else
                {
                    tipStocare = "HDD Rapid";
                    tipDiscDetaliu = "Enterprise sau RAID";
                }
            }

            // Every branch above assigns both strings, so the definite-assignment rule is met on
            // all paths.
            return (tipStocare, tipDiscDetaliu, esteSSD);
        }

        private static (int min, int recomandat, int max) ComputeSharedBuffersRange(double ramMB)
        {
            // Returns (r, rMax, rDefault) in the tuple slots named (min, recomandat, max). In
            // AflaDatePC, r becomes the spinner minimum, rMax its value and rDefault its maximum.
            int r, rMax, rDefault;

            // Example with 16384 MB: r = 2457, rMax = 4096 and rDefault = 6553. With 100000 MB:
            // rMax = min(25000, 32768) = 25000 and rDefault = 32768. With 200000 MB: r = 20000 and
            // both caps are 49152.
            if (ramMB <= 65536)
            {
                r = (int)(ramMB * 0.15);
                rMax = (int)(ramMB * 0.25);
                rDefault = (int)(ramMB * 0.4);
            }
            else if (ramMB <= 131072)
            {
                r = (int)(ramMB * 0.15);
                rMax = Math.Min((int)(ramMB * 0.25), 32 * 1024);
                rDefault = 32 * 1024;
            }
            else
            {
                r = (int)(ramMB * 0.1);
                rMax = 48 * 1024;
                rDefault = 48 * 1024;
            }

            // Keeps the first value between 128 and rMax - 1, so it stays strictly below the
            // second. The third is raised to at least the second, so the returned triple is
            // ordered and can be used directly as minimum, value and maximum.
            r = Math.Max(128, Math.Min(r, rMax - 1));
            rDefault = Math.Max(rMax, rDefault);

            return (r, rMax, rDefault);
        }

        /// <summary>
        /// Versiunea auto-calculată: 0.lună.săptămână – independentă de .csproj.
        /// Săptămâna 1: 1-7 | săptămâna 2: 8-14 | săptămâna 3: 15-21 | săptămâna 4: 22+
        /// </summary>
        private static string GetAppVersion()
        {
            // The version is built from the local clock, so it changes with the run date and not
            // with the build.
            var now = DateTime.Now;
            int start = 2025;
            // luni counts months since the start of the start year. Month m of the start year
            // gives m, and month 3 of the following year gives 15.
            int luni = (now.Year - start) * 12 + now.Month;
            // (Day - 1) / 7 + 1 gives 1 for days 1–7, 2 for 8–14, 3 for 15–21 and 4 for 22–28.
            // Days 29–31 give 5.
            int sapt = (now.Day - 1) / 7 + 1;
            return $"0.{luni}.{sapt}";
        }

        /// <summary>
        /// Reads total RAM (MB) into totalMemory and free RAM into availableMemory. It shows both,
        /// plus their difference, and then derives the shared_buffers, effective_cache_size and
        /// temp_buffers limits from the total. A Mono.Runtime type marks the Mono runtime, which
        /// uses Mono's own counters instead of WMI.
        /// </summary>
        private void AflaDatePC()
        {
            // Preluare memorie RAM totală. Under Mono WMI is not implemented and the "Memory"
            // category reads 0; Mono's own "Mono Memory" counters give both figures in bytes.
            bool peMono = Type.GetType("Mono.Runtime") != null;
            if (peMono)
            {
                // The Mono counter reports bytes, so its raw value is divided by 1024 * 1024 to
                // match the MB figure used everywhere else.
                using (var totalCounter = new PerformanceCounter("Mono Memory", "Total Physical Memory"))
                    totalMemory = (ulong)totalCounter.RawValue / (1024 * 1024);
                textBoxMemorieRAMTotala.Text = totalMemory.ToString();
            }
            else
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
            foreach (var obj in searcher.Get())
            {
                // TotalPhysicalMemory is in bytes. For example, 17179869184 bytes becomes 16384
                // MB.
                totalMemory = (ulong)obj["TotalPhysicalMemory"] / (1024 * 1024);
                textBoxMemorieRAMTotala.Text = totalMemory.ToString();
            }
            using PerformanceCounter ramCounter = peMono ? new PerformanceCounter("Mono Memory", "Available Physical Memory") : new PerformanceCounter("Memory", "Available MBytes");
            // The Windows "Available MBytes" counter already reports MB, so only the Mono byte
            // value is divided down.
            availableMemory = peMono ? ramCounter.RawValue / (1024 * 1024) : ramCounter.NextValue();
            textBoxMemorieRAMDisponibila.Text = availableMemory.ToString();

            // Used RAM is total minus available, both in MB. For example, 16384 - 6000 = 10384.
            textBoxMemorieRAMOcupata.Text = ((float)totalMemory - availableMemory).ToString();

            // The range must be applied before Value is set, because a WinForms NumericUpDown
            // throws when Value falls outside Minimum..Maximum. For 16384 MB the spinner becomes
            // 2457..6553 with the value 4096.
            var sbRange = ComputeSharedBuffersRange(totalMemory);

            sharedBuffersNumericUpDown.Minimum = sbRange.min;
            sharedBuffersNumericUpDown.Maximum = sbRange.max;
            sharedBuffersNumericUpDown.Value = sbRange.Item2;
            // The range text is appended, not assigned, so each call adds another suffix to the
            // label.
            lbSharedBuffers.Text += $" (min {sbRange.min}, max {sbRange.max})";

            // effective_cache_size may range from 50% to 75% of RAM and starts at the top. For
            // example, 16384 MB gives 8192..12288 with the value 12288.
            effectiveCacheSizeNumericUpDown.Minimum = (int)(totalMemory * 0.5);
            effectiveCacheSizeNumericUpDown.Maximum = (int)(totalMemory * 0.75);
            effectiveCacheSizeNumericUpDown.Value = (int)(totalMemory * 0.75);

            // === tempBuffers: bazat pe RAM ===
            int temp = ComputeTempBuffersTierMB((long)totalMemory);
            // The RAM tier is clamped to the slider's own bounds so that assigning Value cannot
            // throw. A tier of 8 on a slider whose minimum is 16 becomes 16.
            int tempSelectat = Math.Max(
                SliderTempBuffer.Minimum,
                Math.Min(SliderTempBuffer.Maximum, temp));
            SliderTempBuffer.Value = tempSelectat;
        }

        /// <summary>
        /// Checks every ready fixed drive and collects the low-space ones into one warning box.
        /// Removable, network and unready drives are skipped. Any exception, for example from
        /// reading a drive's size, is caught and reported in a single error box.
        /// </summary>
        private void VerificaToateDiscurile()
        {
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                List<string> lowSpaceDrives = new List<string>();

                foreach (DriveInfo drive in drives)
                {
                    // IsReady is tested before any size property is read, because reading sizes on
                    // an unready drive throws.
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        long freeSpace = drive.AvailableFreeSpace;
                        long totalSpace = drive.TotalSize;
                        // A drive is flagged by either rule: under 10% free, or under 10 GiB free.
                        // For example, a 500 GB drive with 40 GB free (8%) is flagged, and a 2 TB
                        // drive with 300 GB free (about 15%) is not.
                        double freePercent = ((double)freeSpace / totalSpace) * 100;

                        // Verifică dacă spațiul liber < 10%
                        if (freePercent < 10 || freeSpace < 10737418240) // < 10% SAU < 10GB
                        {
                            string message = $"Disc {drive.Name} - Spațiu liber: {FormatDiskSize(freeSpace)} " +
                                            $"({freePercent:F1}%) din {FormatDiskSize(totalSpace)}";
                            lowSpaceDrives.Add(message);
                        }
                    }
                }

                // Nothing is shown when no drive was flagged. Otherwise every flagged drive
                // appears on its own line in one dialog.
                if (lowSpaceDrives.Count > 0)
                {
                    MessageBox.Show(
                        "⚠️ AVERTISMENT: Spațiu insuficient pe următoarele discuri:\n\n" +
                        string.Join("\n", lowSpaceDrives) +
                        "\n\nVă rugăm să eliberați spațiu pentru funcționare optimă!",
                        "Avertizare Spațiu Disc",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // An error here is reported but does not stop the form from finishing its load.
                MessageBox.Show($"Eroare la verificarea discurilor: {ex.Message}",
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }

}
