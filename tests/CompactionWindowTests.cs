using System.Reflection;
using Npgsql;
using ToolPostgresConf;
using Xunit;

/// <summary>The "Compactare &amp; Monitorizare" window, opened from the main window on a firm's schema.</summary>
public class CompactionWindowTests
{
    /// <summary>
    /// Each test drops and recreates this schema, so runs never see one another's tables or
    /// leftovers.
    /// </summary>
    private const string Firma = "firma_compact";

    private static void SeedSchema()
    {
        Db.Exec($"DROP SCHEMA IF EXISTS {Firma} CASCADE; CREATE SCHEMA {Firma}; CREATE TABLE {Firma}.npart (id int PRIMARY KEY)");
        Db.SeedTable(Firma, "bloat", bloated: true);
        Db.SeedTable(Firma, "sanatos", bloated: false);
    }

    /// <summary>
    /// Depth-first over the whole tree, so controls inside tab pages and panels are found too.
    /// </summary>
    private static IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Matches part of the text, so when several buttons contain it the first in tree order wins.
    /// </summary>
    private static Button Button(Form window, string text) => All(window).OfType<Button>().First(b => b.Text.Contains(text));

    private static DataGridView Grid(Form window, string column) =>
        All(window).OfType<DataGridView>().First(g => g.Columns.Contains(column));

    /// <summary>
    /// Relies on the status being at column 0, row 4 of the first TableLayoutPanel in the tree.
    /// </summary>
    private static string Status(Form window) =>
        All(window).OfType<TableLayoutPanel>().First().GetControlFromPosition(0, 4).Text;

    /// <summary>The window's state, which its Cancel button's handler belongs to.</summary>
    private static object State(Form window)
    {
        // Reads the private Click handler list of the Cancel button. With several handlers, Target
        // is that of the last one added.
        var key = typeof(Control).GetField("ClickEvent", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        var events = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component)
            .GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Button(window, "Anulare"))!;
        return events[key]!.Target!;
    }

    /// <summary>Logs in on the firm, opens the window, waits for its start-up checks and runs drive in it.</summary>
    private static void InWindow(Action<Form, Dialogs> drive, Action<FormPrincipala>? afterClose = null)
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Firma);
            Exception? failure = null;
            dialogs.Then(new Action<Form>(window =>
            {
                try
                {
                    Ui.WaitUntil(() => Status(window).StartsWith("Gata") || Status(window).Contains("elemente temporare"), 30, () => Status(window));
                    // Cleared so drive indexes Seen only by its own dialogs.
                    dialogs.Seen.Clear();
                    drive(window, dialogs);
                }
                catch (Exception ex) { failure = ex; }
                finally { window.Close(); }
            }));
            Ui.Click(form, "btnCompactare");
            if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        });
    }

    /// <summary>Brings the control's tab to the front, as a user does before using it.</summary>
    private static void Show(Control control)
    {
        // Selects every enclosing tab, so a nested tab control also ends up showing the control.
        for (Control? page = control; page != null; page = page.Parent)
            if (page is TabPage tab) ((TabControl)tab.Parent).SelectedTab = tab;
        Application.DoEvents();
    }

    private static void Press(Form window, string text)
    {
        var button = Button(window, text);
        // PerformClick does nothing for a button that can't be selected, such as one on a hidden
        // tab.
        Show(button);
        button.PerformClick();
    }

    /// <summary>Shows the grid's tab and selects the row, as a user clicking it does.</summary>
    private static void Select(DataGridView grid, int row)
    {
        // Setting CurrentCell throws for a cell that isn't visible, so the tab is shown first.
        Show(grid);
        grid.CurrentCell = grid.Rows[row].Cells[0];
        Application.DoEvents();
    }

    /// <summary>The window's own connection has no command running.</summary>
    private static bool Idle(Form window) =>
        ((NpgsqlConnection)Ui.Field(State(window), "directConn")!).FullState == System.Data.ConnectionState.Open;

    /// <summary>
    /// On timeout the message carries the status and every dialog seen, which shows where the
    /// window stopped.
    /// </summary>
    private static void Wait(Form window, Dialogs dialogs, Func<bool> condition, int seconds = 120) =>
        Ui.WaitUntil(condition, seconds, () => Status(window) + " | " + string.Join(" # ", dialogs.Seen));

    private static void Scan(Form window, Dialogs dialogs)
    {
        Press(window, "Scanare");
        // Waits for the button to come back as well as the count message, so the scan has
        // finished.
        Wait(window, dialogs, () => Button(window, "Scanare").Enabled && Status(window).StartsWith("Găsite"));
    }

    [Fact]
    public void Scan_lists_bloat_over_the_threshold_and_fills_the_gauges()
    {
        SeedSchema();
        InWindow((window, dialogs) =>
        {
            Scan(window, dialogs);
            var tables = Ui.Rows(Grid(window, "DeadTuples"));
            // Only the bloated table may be listed; sanatos stays under the threshold.
            Assert.Equal("bloat", Assert.Single(tables)[1]);
            Assert.Equal("bloat_pkey", Assert.Single(Ui.Rows(Grid(window, "IndexName")))[1]);
            var labels = All(window).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains("Table Bloat\n1/3", labels);
            Assert.Contains("Index Bloat\n1/3", labels);
            Assert.Contains(labels, l => l.StartsWith("Conexiuni\n") && l.EndsWith("/100"));
            Assert.Contains("Tranzactii\nLungi: 0", labels);
        });
    }

    [Fact]
    public void Compact_shrinks_the_selected_table_and_brings_back_its_foreign_keys()
    {
        SeedSchema();
        Db.Exec($"CREATE TABLE {Firma}.copil (id int PRIMARY KEY, bloat_id int REFERENCES {Firma}.bloat(id)); INSERT INTO {Firma}.copil VALUES (1, 10)");
        long before = Db.Scalar<long>($"SELECT pg_total_relation_size('{Firma}.bloat')");
        InWindow((window, dialogs) =>
        {
            Scan(window, dialogs);
            // Stays off while "Doar analiză" is checked.
            Assert.False(Button(window, "Compactare").Enabled);
            All(window).OfType<CheckBox>().Single(c => c.Text == "Doar analiză").Checked = false;
            All(window).OfType<CheckBox>().Single(c => c.Text == "Forțează dependințe").Checked = true;
            // Yes answers the confirmation and OK closes the report, so Seen[1] is the report.
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "Compactare");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2 && Button(window, "Scanare").Enabled && Status(window).StartsWith("Găsite"));
            Assert.Contains("Compactare completă", dialogs.Seen[1]);
            Assert.Contains("FK recreate: 1/1", dialogs.Seen[1]);
        });
        // Smaller, yet every row kept.
        Assert.True(Db.Scalar<long>($"SELECT pg_total_relation_size('{Firma}.bloat')") < before);
        Assert.Equal(2000, Db.Scalar<long>($"SELECT count(*) FROM {Firma}.bloat"));
        // The key must point at bloat by its name again, not at a temporary copy.
        Assert.Equal($"{Firma}.bloat", Db.Scalar<string>($"SELECT confrelid::regclass::text FROM pg_constraint WHERE conrelid = '{Firma}.copil'::regclass AND contype = 'f'"));
        // Underscores are escaped because LIKE treats _ as any single character.
        Assert.Equal(0, Db.Scalar<long>("SELECT count(*) FROM pg_class WHERE relname LIKE '\\_compact\\_%'"));
    }

    [Fact]
    public void Foreign_keys_that_cannot_come_back_after_a_cancel_or_a_failure_are_reported()
    {
        SeedSchema();
        Db.Exec($"CREATE TABLE {Firma}.copil (id int PRIMARY KEY, bloat_id int REFERENCES {Firma}.bloat(id)); INSERT INTO {Firma}.copil VALUES (1, 10)");
        // Each ungranted lock is a session left waiting.
        string blocked = "SELECT count(*) FROM pg_locks WHERE NOT granted";
        InWindow((window, dialogs) =>
        {
            Scan(window, dialogs);
            All(window).OfType<CheckBox>().Single(c => c.Text == "Doar analiză").Checked = false;
            All(window).OfType<CheckBox>().Single(c => c.Text == "Forțează dependințe").Checked = true;
            // First pass stops with Cancel, second by killing the waiting backends, and both must
            // report the key that can't be rebuilt.
            foreach (bool cancel in new[] { true, false })
            {
                // A reader holds the table while the key is dropped; a second one, queued behind
                // the drop, then holds the compaction before its swap, while a child row loses its parent.
                dialogs.Seen.Clear();
                // These usings end with each pass, so the reader is closed before the next one.
                using var reader = Db.Open();
                using var readerTx = reader.BeginTransaction();
                using (var cmd = new NpgsqlCommand($"SELECT count(*) FROM {Firma}.bloat", reader, readerTx)) cmd.ExecuteScalar();
                dialogs.Then(DialogResult.Yes);
                Select(Grid(window, "DeadTuples"), 0);
                Press(window, "Compactare");
                Wait(window, dialogs, () => Db.Scalar<long>(blocked) > 0, 30);
                using var second = new Session($"SELECT count(*) FROM {Firma}.bloat, pg_sleep(60)");
                Wait(window, dialogs, () => Db.Scalar<long>(blocked) > 1, 30);
                readerTx.Rollback();
                Wait(window, dialogs, () => Db.Scalar<long>($"SELECT count(*) FROM pg_constraint WHERE conrelid = '{Firma}.copil'::regclass AND contype = 'f'") == 0 && Db.Scalar<long>(blocked) > 0, 30);
                // 999999 has no parent row, so adding the key back has to fail.
                Db.Exec($"INSERT INTO {Firma}.copil VALUES (2, 999999)");
                if (cancel) Press(window, "Anulare");
                else Db.Exec($"SELECT pg_terminate_backend(pid) FROM pg_locks WHERE NOT granted AND relation = '{Firma}.bloat'::regclass");
                Wait(window, dialogs, () => Button(window, "Scanare").Enabled && dialogs.Seen.Any(d => d.Contains("Erori la recreare FK")), 30);
                Assert.Contains(dialogs.Seen, d => d.Contains("copil_bloat_id_fkey") && d.Contains("violates foreign key constraint"));
                // Restores the row and the key, so the second pass starts from the same state.
                Db.Exec($"DELETE FROM {Firma}.copil WHERE id = 2; ALTER TABLE {Firma}.copil ADD FOREIGN KEY (bloat_id) REFERENCES {Firma}.bloat(id)");
            }
        });
    }

    [Fact]
    public void Reindex_all_and_the_selected_index_report_sizes()
    {
        SeedSchema();
        // Deleting 9 of every 10 rows and vacuuming leaves sanatos_pkey sparse without shrinking
        // it.
        Db.Exec($"CREATE INDEX bloat_payload ON {Firma}.bloat (payload, id); DELETE FROM {Firma}.sanatos WHERE id % 10 <> 0");
        Db.Exec($"VACUUM {Firma}.sanatos");
        InWindow((window, dialogs) =>
        {
            Scan(window, dialogs);
            var indexes = Grid(window, "IndexName");
            Assert.True(indexes.Rows.Count >= 2);
            All(window).OfType<CheckBox>().Single(c => c.Text == "Doar analiză").Checked = false;

            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Select(indexes, Ui.RowWith(indexes, 1, "sanatos_pkey"));
            Press(window, "Reindex Selectat");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2 && Status(window).StartsWith("Găsite"));
            Assert.Contains("Dimensiune actuală", dialogs.Seen[0]);
            Assert.Contains("reindexat cu succes", dialogs.Seen[1]);
            Assert.Contains("Dimensiune după", dialogs.Seen[1]);

            dialogs.Seen.Clear();
            // Counted before the reindex-all, since every listed index must then succeed.
            int bloated = Grid(window, "IndexName").Rows.Count;
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "🔄 Reindex");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2 && Status(window).StartsWith("Găsite"));
            Assert.Contains($"Reușite: {bloated}", dialogs.Seen[1]);
        });
        // The rebuilt primary key of bloat must come out under 200 000 bytes.
        Assert.True(Db.Scalar<long>($"SELECT pg_relation_size('{Firma}.bloat_pkey')") < 200_000);
    }

    [Fact]
    public void Blocking_transactions_show_details_and_terminate()
    {
        SeedSchema();
        // This transaction holds a read lock on bloat. The second one only ran SELECT 1, so it
        // holds no table lock, and both must still be listed.
        using var first = Db.Open();
        using var firstTx = first.BeginTransaction();
        using (var cmd = new NpgsqlCommand($"SELECT count(*) FROM {Firma}.bloat", first, firstTx)) cmd.ExecuteScalar();
        int firstPid = first.ProcessID;
        using var second = Db.Open();
        using var secondTx = second.BeginTransaction();
        using (var cmd = new NpgsqlCommand("SELECT 1", second, secondTx)) cmd.ExecuteScalar();
        int secondPid = second.ProcessID;

        InWindow((window, dialogs) =>
        {
            var grid = Grid(window, "PID");
            bool Listed(int pid) => grid.Rows.Cast<DataGridViewRow>().Any(r => r.Cells[0].Value?.ToString() == pid.ToString());
            Assert.True(Listed(firstPid) && Listed(secondPid));

            string query = "";
            // Three dialogs follow: the details form, the Yes confirmation, then the result as
            // Seen[2].
            dialogs.Then(new Action<Form>(details =>
            {
                query = All(details).OfType<TextBox>().Single().Text;
                Press(details, "Copiază");
                Press(details, "Termină");
            }), DialogResult.Yes, DialogResult.OK);
            Select(grid, Ui.RowWith(grid, 0, firstPid.ToString()));
            Press(window, "Detalii");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 3 && Idle(window));
            Assert.Contains($"{Firma}.bloat", query);
            Assert.Equal(query, Clipboard.GetText());
            Assert.Contains($"Tranzacția {firstPid} a fost terminată", dialogs.Seen[2]);

            Select(grid, Ui.RowWith(grid, 0, secondPid.ToString()));
            dialogs.Seen.Clear();
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "Termină Tranzacție");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2 && Idle(window));
            Assert.Contains($"Tranzacția {secondPid} a fost terminată", dialogs.Seen[1]);

            Press(window, "Refresh");
            Wait(window, dialogs, () => Idle(window) && !Listed(firstPid) && !Listed(secondPid), 20);
        });
        // Both backends must be gone from the server, not just from the grid.
        Assert.Equal(0, Db.Scalar<long>($"SELECT count(*) FROM pg_stat_activity WHERE pid IN ({firstPid}, {secondPid})"));
    }

    [Fact]
    public void Autovacuum_settings_apply_and_analyze_runs()
    {
        SeedSchema();
        // With autovacuum off nothing analyzes this table, and the forced flush makes its
        // statistics visible at once, so it shows as never analyzed.
        Db.Exec($"CREATE TABLE {Firma}.neanalizat (id int) WITH (autovacuum_enabled = false); INSERT INTO {Firma}.neanalizat SELECT generate_series(1, 100); SELECT pg_stat_force_next_flush()");
        InWindow((window, dialogs) =>
        {
            Scan(window, dialogs);
            var tables = Grid(window, "DeadTuples");
            Select(tables, 0);
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            // Row 0 is bloat, the only listed table; its threshold of 50 is checked after the
            // window closes.
            Press(window, "Aplică pe Tabela");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2);
            Assert.Contains("Setări autovacuum aplicate", dialogs.Seen[1]);

            var autovacuum = Grid(window, "ScaleFactor");
            // The grid reloads after the success message closes.
            Wait(window, dialogs, () => Ui.Rows(autovacuum).Any(r => r[1] == "neanalizat" && r[2].Contains("NICIODATĂ")), 10);
            dialogs.Seen.Clear();
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "ANALYZE toate criticele");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2);
            Assert.Contains("ANALYZE finalizat", dialogs.Seen[1]);

            dialogs.Seen.Clear();
            Select(autovacuum, Ui.RowWith(autovacuum, 1, "sanatos"));
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "ANALYZE tabela selectată");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2);
            Assert.Contains("\"sanatos\"", dialogs.Seen[0]);
            Assert.Contains("1 reușite", dialogs.Seen[1]);
        });
        Assert.Contains("autovacuum_vacuum_threshold=50", Db.Scalar<string>($"SELECT array_to_string(reloptions, ',') FROM pg_class WHERE oid = '{Firma}.bloat'::regclass"));
        // neanalizat comes from the run over all critical tables, sanatos from the selected-table
        // run.
        Assert.Equal(0, Db.Scalar<long>($"SELECT count(*) FROM pg_stat_user_tables WHERE relname IN ('neanalizat', 'sanatos') AND schemaname = '{Firma}' AND last_analyze IS NULL"));
    }

    [Fact]
    public void Temp_leftovers_are_found_and_dropped_alone()
    {
        SeedSchema();
        // Three leftovers: the table, its own _pkey index and the orphan index on sanatos.
        Db.Exec($"CREATE TABLE {Firma}._compact_temp_rest_0a1b2c3d (id int PRIMARY KEY); CREATE INDEX _compact_temp_idx_orfan ON {Firma}.sanatos (payload)");
        InWindow((window, dialogs) =>
        {
            Assert.Contains("Găsite 3 elemente temporare", Status(window));
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Press(window, "Curăță Temp");
            Wait(window, dialogs, () => dialogs.Seen.Count >= 2);
            Assert.Contains("Eșuate: 0", dialogs.Seen[1]);
            Assert.False(Button(window, "Curăță Temp").Enabled);
        });
        Assert.Equal(0, Db.Scalar<long>("SELECT count(*) FROM pg_class WHERE relname LIKE '\\_compact\\_temp\\_%'"));
        // Only npart, bloat and sanatos may remain, and dropping the orphan index must leave the
        // rows of sanatos intact.
        Assert.Equal(3, Db.Scalar<long>($"SELECT count(*) FROM pg_tables WHERE schemaname = '{Firma}'"));
        Assert.Equal(20000, Db.Scalar<long>($"SELECT count(*) FROM {Firma}.sanatos"));
    }

    [Fact]
    public void Cancel_stops_a_blocked_compaction_and_closing_releases_the_connection()
    {
        SeedSchema();
        using var reader = Db.Open();
        using var readerTx = reader.BeginTransaction();
        using (var cmd = new NpgsqlCommand($"SELECT count(*) FROM {Firma}.bloat", reader, readerTx)) cmd.ExecuteScalar();
        // Taken inside the window, so its connection can be checked after the window closes.
        object? state = null;
        InWindow((window, dialogs) =>
        {
            state = State(window);
            Scan(window, dialogs);
            All(window).OfType<CheckBox>().Single(c => c.Text == "Doar analiză").Checked = false;
            dialogs.Then(DialogResult.Yes);
            Press(window, "Compactare");
            Wait(window, dialogs, () => Db.Scalar<long>("SELECT count(*) FROM pg_locks WHERE NOT granted") > 0, 30);
            Press(window, "Anulare");
            Wait(window, dialogs, () => Status(window) == "Compactare anulată.", 30);
        });
        // Closing the window must close its own connection.
        Assert.Equal(System.Data.ConnectionState.Closed, ((NpgsqlConnection)Ui.Field(state!, "directConn")!).State);
        // Released first, so the count below isn't left waiting behind the cancelled work.
        readerTx.Rollback();
        // bloat must still hold all 2000 of its rows.
        Assert.Equal(20000, Db.Scalar<long>($"SELECT count(*) FROM {Firma}.bloat") * 10);
        Assert.Equal(0, Db.Scalar<long>("SELECT count(*) FROM pg_class WHERE relname LIKE '\\_compact\\_temp\\_%'"));
    }
}
