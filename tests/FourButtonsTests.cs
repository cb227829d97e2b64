/*
 * Drives the main form's list-duration, server-log, backup and restore buttons against the local
 * database. It checks what lands in the grid, the chart window, files on disk and the recorded
 * dialog texts. Each test runs Seed.Firm first so the firm's schema and durata_liste exist, then
 * works the form inside Ui.Run and deletes its temporary files or tables afterward. The tests
 * share one schema and one server, which is why Db.cs turns off xunit's parallel test runs.
 */
using Xunit;

/// <summary>"Durată liste", "Ultimele log-uri", "Backup complet" and "Restore".</summary>
public class FourButtonsTests
{
    /// <summary>
    /// Empties durata_liste and inserts three runs: two finished runs of list 1, one lasting five
    /// and a half minutes and one lasting an hour, and an unfinished run of list 2 with a NULL end
    /// and a two-line SQL text.
    /// </summary>
    private static void SeedRuns()
    {
        Seed.Firm();
        Db.Exec($"TRUNCATE {Seed.Firma}.durata_liste;" +
                $"INSERT INTO {Seed.Firma}.durata_liste (listid, nume_lista, utilizator, data_inceput, data_sfarsit, sql_lista) VALUES" +
                "(1, 'Facturi', 'ana', '2026-12-01 10:00', '2026-12-01 10:05:30', 'SELECT * FROM facturi')," +
                "(1, 'Facturi', 'ion', '2026-12-02 09:00', '2026-12-02 10:00:00', 'SELECT * FROM facturi')," +
                "(2, 'Stocuri', 'ana', '2026-12-03 08:00', NULL, 'SELECT * FROM stocuri\nWHERE cant > 0')");
    }

    /// <summary>
    /// Matches the menu entry by a substring of its text; First throws when nothing matches, so a
    /// renamed entry fails the test here and not at a later assertion.
    /// </summary>
    private static ToolStripItem MenuItem(DataGridView grid, string text) =>
        grid.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text.Contains(text));

    [Fact]
    public void List_durations_filter_export_and_chart()
    {
        SeedRuns();
        // GUID-named temp paths keep reruns from colliding with an earlier file; both are deleted
        // at the end only if the UI part does not throw.
        string csv = Path.Combine(Path.GetTempPath(), $"liste_{Guid.NewGuid():N}.csv");
        string png = Path.Combine(Path.GetTempPath(), $"grafic_{Guid.NewGuid():N}.png");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            Ui.Click(form, "btnAnalizaModificari");
            var grid = Ui.Grid(form);
            var rows = Ui.Rows(grid);
            Assert.Equal(7, grid.Columns.Count);
            // The unfinished run must come first, with an empty end column and START in the
            // duration column, and the newline inside its SQL text is kept in the cell.
            Assert.Equal(new[] { "2", "Stocuri", "ana", "2026-12-03 08:00:00", "", "START", "SELECT * FROM stocuri\nWHERE cant > 0" }, rows[0]);
            // Durations read as hours, minutes and seconds: the one-hour run gives 1h 0m 0s and
            // the 330-second run gives 0h 5m 30s.
            Assert.Equal("1h 0m 0s", rows[1][5]);
            Assert.Equal("0h 5m 30s", rows[2][5]);

            // The menu is shown once so the item reports Visible as true; it is then closed, and
            // the items are clicked directly with PerformClick.
            grid.ContextMenuStrip.Show(form, Point.Empty);
            Assert.True(MenuItem(grid, "Filtrează").Visible);
            grid.ContextMenuStrip.Close();
            MenuItem(grid, "Filtrează").PerformClick();
            // The filter must leave only the run whose duration column reads START, which is the
            // one without an end.
            Assert.Equal("START", Assert.Single(Ui.Rows(grid))[5]);
            dialogs.Then(csv, DialogResult.OK);
            MenuItem(grid, "Export Nume").PerformClick();
            Application.DoEvents();
            // The export writes a semicolon-separated header and then name and SQL, with the line
            // break inside the SQL replaced by a space so that the row stays on one CSV line.
            Assert.Equal(new[] { "Nume Lista;SQL Lista", "Stocuri;SELECT * FROM stocuri WHERE cant > 0" }, File.ReadAllLines(csv));
            MenuItem(grid, "Arată tot").PerformClick();
            Assert.Equal(3, Ui.Rows(grid).Count);
            // Filtering again and then pressing the button brings back all three rows, so a reload
            // drops the filter; the next show-all must then report that no filter is active.
            MenuItem(grid, "Filtrează").PerformClick();
            Ui.Click(form, "btnAnalizaModificari");
            Assert.Equal(3, Ui.Rows(grid).Count);
            MenuItem(grid, "Arată tot").PerformClick();
            Assert.Contains("Nu există filtru activ", dialogs.Last);

            MenuItem(grid, "Grafic").PerformClick();
            // Single fails if no chart window opened, and also if more than one is open.
            var chartWindow = Application.OpenForms.OfType<PGConf.FormGraficListe>().Single();
            var tabs = chartWindow.Controls.OfType<TabControl>().Single();
            Assert.Equal(4, tabs.TabPages.Count);
            // Each of the four tabs is selected and events are pumped so its chart is laid out,
            // then the chart is drawn into a bitmap. Sampling every seventh pixel in both
            // directions and requiring more than three distinct colours separates a drawn chart
            // from a blank surface. The tab's text serves as the failure message.
            foreach (TabPage page in tabs.TabPages)
            {
                tabs.SelectedTab = page;
                Application.DoEvents();
                var chart = page.Controls[0];
                using var bitmap = new Bitmap(chart.Width, chart.Height);
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                var colors = new HashSet<int>();
                for (int x = 0; x < bitmap.Width; x += 7)
                    for (int y = 0; y < bitmap.Height; y += 7)
                        colors.Add(bitmap.GetPixel(x, y).ToArgb());
                Assert.True(colors.Count > 3, page.Text);
            }
            dialogs.Then(png, DialogResult.OK);
            // The PNG export button sits in the chart window's only Panel, and the saved image
            // must be wider than 100 pixels.
            chartWindow.Controls.OfType<Panel>().Single().Controls.OfType<Button>().First(b => b.Text == "Export PNG").PerformClick();
            Application.DoEvents();
            using (var saved = Image.FromFile(png)) Assert.True(saved.Width > 100);
        });
        File.Delete(csv);
        File.Delete(png);
    }

    [Fact]
    public void List_durations_need_their_table()
    {
        Seed.Firm();
        // With durata_liste gone, the button must name the missing table; the Seed.Firm call at
        // the end recreates it for later tests.
        Db.Exec($"DROP TABLE {Seed.Firma}.durata_liste");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            Ui.Click(form, "btnAnalizaModificari");
            Assert.Contains("durata_liste", dialogs.Last);
        });
        Seed.Firm();
    }

    [Fact]
    public void Last_logs_show_the_server_log()
    {
        Seed.Firm();
        // RAISE LOG writes a marker line to the server log.
        Db.Exec("DO $$ BEGIN RAISE LOG 'marcaj-test-loguri'; END $$");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            // The marker may reach the log file late, so the button is clicked again on each try
            // until some row's second column holds the marker, with 20 as the limit passed to
            // WaitUntil.
            Ui.WaitUntil(() =>
            {
                Ui.Click(form, "btnUltimeleLoguri");
                return Ui.Rows(Ui.Grid(form)).Any(r => r[1].Contains("marcaj-test-loguri"));
            }, 20);
            // The second column's header must equal the log file name that the server reports as
            // current.
            Assert.Equal(Db.Scalar<string>("SELECT pg_current_logfile()"), Ui.Grid(form).Columns[1].HeaderText);
        });
    }

    [Fact]
    public void Backup_and_restore_bring_back_a_tables_rows()
    {
        Seed.Firm();
        Db.Exec($"DROP TABLE IF EXISTS {Seed.Firma}.salvat; CREATE TABLE {Seed.Firma}.salvat AS SELECT g AS id FROM generate_series(1, 500) g");
        string file = Path.Combine(Path.GetTempPath(), $"backup_{Guid.NewGuid():N}.backup");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            // Cancelling the save dialog must end the backup with no file written and with only
            // that one dialog recorded.
            dialogs.Then(DialogResult.Cancel);
            Ui.Click(form, "btnBackupFull");
            Assert.False(File.Exists(file));
            Assert.Single(dialogs.Seen);

            dialogs.Then(file, DialogResult.OK);
            Ui.Click(form, "btnBackupFull");
            Assert.Contains("realizat cu succes", dialogs.Last);

            Db.Exec($"DELETE FROM {Seed.Firma}.salvat");
            // All rows are deleted before the restore, so a count of 500 afterwards can only come
            // from the backup file.
            dialogs.Then(file, DialogResult.Yes, DialogResult.OK);
            Ui.Click(form, "btnRestore");
            Assert.Contains("Restore realizat cu succes", dialogs.Last);
        });
        Assert.Equal(500, Db.Scalar<long>($"SELECT count(*) FROM {Seed.Firma}.salvat"));
        Db.Exec($"DROP TABLE {Seed.Firma}.salvat");
        File.Delete(file);
    }
}
