/*
 * UI tests that drive the main window, FormPrincipala, against the local server through the shared
 * UI thread in Ui. Modal dialogs are answered by Dialogs. LoggedIn calls Seed.Firm, then logs in
 * with Seed.Firma selected, checks that the Interogari group is enabled, clears the dialog log,
 * and runs the body. Each body clicks a button or grid cell, reads dataGridViewProcese through
 * Ui.Rows, and asserts on the grid, on the server's state or on the last dialog text. Answers
 * queued with Dialogs.Then are used in the order the handlers open dialogs, and any further dialog
 * gets OK.
 */
using ToolPostgresConf;
using Xunit;

/// <summary>The "Interogări" group after "Logare", each button on the local server.</summary>
public class QueriesTests
{
    private static void LoggedIn(Action<FormPrincipala, Dialogs> body)
    {
        Seed.Firm();
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            // An enabled Interogari group is the proof that the login succeeded.
            Assert.True(Ui.Get<GroupBox>(form, "Interogari").Enabled);
            // Clearing the log drops the login's dialogs, so Seen and Last refer only to the body.
            dialogs.Seen.Clear();
            body(form, dialogs);
        });
    }

    [Fact]
    public void Long_processes_cancel_and_terminate_a_session()
    {
        // A separate backend that sleeps 60 seconds; its Pid locates its row in column 0.
        using var sleeper = new Session("SELECT pg_sleep(60)");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnListaProcese");
            var grid = Ui.Grid(form);
            int row = Ui.RowWith(grid, 0, sleeper.Pid.ToString());
            Assert.Contains("pg_sleep", grid.Rows[row].Cells[4].Value.ToString());

            // Yes confirms the cancel prompt and OK closes the result message.
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Ui.ClickCell(grid, Ui.Column(grid, "btnAnulare"), row);
            Assert.Contains("anulată cu succes", dialogs.Last);
            // Once the query is cancelled, the session's task faults within 10 seconds, and Wait
            // rethrows that as AggregateException, well before the 60-second sleep ends.
            Assert.Throws<AggregateException>(() => sleeper.Running.Wait(10000));

            // A fresh session is needed for the terminate button, because the first one's query is
            // already gone.
            using var second = new Session("SELECT pg_sleep(60)");
            // Reloading the list makes the new pid appear in the grid.
            Ui.Click(form, "btnListaProcese");
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Ui.ClickCell(grid, Ui.Column(grid, "btnTerminare"), Ui.RowWith(grid, 0, second.Pid.ToString()));
            Assert.Contains("terminată cu succes", dialogs.Last);
            // Termination removes the backend from pg_stat_activity.
            Assert.Equal(0, Db.Scalar<long>($"SELECT count(*) FROM pg_stat_activity WHERE pid = {second.Pid}"));
        });
    }

    [Fact]
    public void Long_active_queries_list_the_running_statements()
    {
        using var sleeper = new Session("SELECT pg_sleep(60)");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnListaActive");
            Assert.Empty(dialogs.Seen);
            // Column 0 is the user and column 1 is the state; the button opens no dialog.
            Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r[0] == Db.User && r[1] == "active");
        });
    }

    [Fact]
    public void Space_use_vacuums_a_row_or_a_whole_column_and_copies_others()
    {
        Seed.Firm();
        // Inserting 1000 rows and deleting all with id above 100 leaves dead tuples; ON CONFLICT
        // skips ids already present.
        Db.Exec($"INSERT INTO {Seed.Firma}.npart SELECT g, 'x' FROM generate_series(1, 1000) g ON CONFLICT DO NOTHING; DELETE FROM {Seed.Firma}.npart WHERE id > 100");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnSpatiuUtilizat");
            var grid = Ui.Grid(form);
            int row = Ui.RowWith(grid, 0, "npart");
            Assert.True(double.Parse(grid.Rows[row].Cells[3].Value.ToString()!) > 0);

            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            // Column 6 acts on one row: confirm, then success text and a LightGreen row.
            Ui.ClickCell(grid, 6, row);
            Assert.Contains("executată cu succes", dialogs.Last);
            Assert.Equal(Color.LightGreen, grid.Rows[row].DefaultCellStyle.BackColor);

            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            // The header of column 6 acts on every row, and the summary count equals the grid's
            // row count.
            Ui.ClickHeader(grid, 6);
            Assert.Contains($"Executate cu succes: {grid.Rows.Count}", dialogs.Last);

            Ui.ClickHeader(grid, 0);
            Assert.Contains("copiată în clipboard", dialogs.Last);

            // After btn1GB replaces the grid, a click on header 0 shows no dialog.
            Ui.Click(form, "btn1GB");
            dialogs.Seen.Clear();
            Ui.ClickHeader(Ui.Grid(form), 0);
            Assert.Empty(dialogs.Seen);
        });
    }

    [Fact]
    public void Size_reports_list_large_tables_top_tables_and_schemas()
    {
        Seed.Firm();
        // 135000 rows of 8000 bytes each, about 1.08 GB, exceed 1 GiB because PLAIN storage keeps
        // each value in its row uncompressed.
        Db.Exec($"DROP TABLE IF EXISTS {Seed.Firma}.mare; CREATE UNLOGGED TABLE {Seed.Firma}.mare (x text); ALTER TABLE {Seed.Firma}.mare ALTER x SET STORAGE PLAIN;" +
                $"INSERT INTO {Seed.Firma}.mare SELECT repeat('x', 8000) FROM generate_series(1, 135000)");
        try
        {
            LoggedIn((form, dialogs) =>
            {
                Ui.Click(form, "btn1GB");
                // Only the large table passes the size filter.
                Assert.Equal($"{Seed.Firma}.mare", Assert.Single(Ui.Rows(Ui.Grid(form)))[0]);
                Ui.Click(form, "btnTabeleMari");
                Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r[0] == $"{Seed.Firma}.npart");
                Ui.Click(form, "btnSpatiuScheme");
                Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r.Contains(Seed.Firma));
                // None of the three reports showed a dialog containing "Nu m-am putut".
                Assert.Empty(dialogs.Seen.Where(d => d.Contains("Nu m-am putut")));
            });
        }
        finally { Db.Exec($"DROP TABLE IF EXISTS {Seed.Firma}.mare"); }
    }

    [Fact]
    public void Force_index_turns_seqscan_off_and_default_back_on()
    {
        LoggedIn((form, dialogs) =>
        {
            dialogs.Then(DialogResult.Yes, DialogResult.OK);
            Ui.Click(form, "btnSeqScan");
            // enable_seqscan is polled on the server because the change may land after the click
            // returns.
            Ui.WaitUntil(() => Db.Scalar<string>("SHOW enable_seqscan") == "off", 10);
            Assert.Same(PGConf.Properties.Resources.noplanificator, Ui.Get<PictureBox>(form, "pictureBoxPlanificator").Image);
            Assert.Equal("Default", Ui.Get<Button>(form, "btnSeqScan").Text);
            Assert.True(((System.Windows.Forms.Timer)Ui.Field(form, "timerSeqScanCheck")!).Enabled);

            // A second click restores the setting, the planner image and the stopped timer.
            Ui.Click(form, "btnSeqScan");
            Ui.WaitUntil(() => Db.Scalar<string>("SHOW enable_seqscan") == "on", 10);
            Assert.Same(PGConf.Properties.Resources.planificator, Ui.Get<PictureBox>(form, "pictureBoxPlanificator").Image);
            Assert.False(((System.Windows.Forms.Timer)Ui.Field(form, "timerSeqScanCheck")!).Enabled);

            // A login that finds it off resets it.
            Db.Exec("ALTER SYSTEM SET enable_seqscan = off; SELECT pg_reload_conf()");
            Ui.WaitUntil(() => Db.Scalar<string>("SHOW enable_seqscan") == "off", 10);
            // Logging in again with the same Dialogs records the correction message.
            Ui.Start(dialogs, Db.Password);
            Assert.Contains("CORECȚIE AUTOMATĂ", dialogs.Last);
            Ui.WaitUntil(() => Db.Scalar<string>("SHOW enable_seqscan") == "on", 10);
        });
    }

    [Fact]
    public void Reset_plans_runs_its_four_steps()
    {
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnResetarePlanuri");
            var rows = Ui.Rows(Ui.Grid(form));
            // Each step is found by its statement in column 1, and column 2 must not contain
            // "Eroare".
            foreach (var step in new[] { "SHOW server_version", "ANALYZE", "SELECT pg_stat_reset()", "DISCARD PLANS" })
                Assert.DoesNotContain("Eroare", rows.Single(r => r[1] == step)[2]);
        });
    }

    [Fact]
    public void Settings_and_comparison_apply_a_recommendation()
    {
        // postgresql.conf is saved before the test so the finally block can restore its exact
        // text.
        string confPath = Path.Combine(Db.Scalar<string>("SHOW data_directory"), "postgresql.conf");
        string conf = File.ReadAllText(confPath);
        try
        {
            LoggedIn((form, dialogs) =>
            {
                Ui.Click(form, "btnSetari");
                Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r[0] == "default_statistics_target" || r[0] == "random_page_cost");

                Assert.True(Ui.Get<RadioButton>(form, "rBWindows").Checked);
                Ui.Click(form, "btnComparatie");
                var grid = Ui.Grid(form);
                var rows = Ui.Rows(grid);
                // With the Windows option checked, column 2 recommends 0 for
                // effective_io_concurrency.
                Assert.Equal("0", rows.Single(r => r[0] == "effective_io_concurrency")[2]);
                // DateStyle and TimeZone, in either letter case, must never show "Nu există" in
                // column 1.
                Assert.DoesNotContain(rows, r => (r[0] == "DateStyle" || r[0] == "TimeZone" || r[0] == "datestyle" || r[0] == "timezone") && r[1] == "Nu există");
                int row = rows.FindIndex(r => r[6].Contains("Aplică") && r[0] == "default_statistics_target");
                // The row's Tag holds the value that applying the recommendation writes.
                string value = grid.Rows[row].Tag!.ToString()!;

                // Two Yes answers then OK: the value reaches both the running server and the conf
                // file.
                dialogs.Then(DialogResult.Yes, DialogResult.Yes, DialogResult.OK);
                Ui.ClickCell(grid, 6, row);
                Assert.Equal(value, Db.Scalar<string>("SHOW default_statistics_target"));
                Assert.Contains($"default_statistics_target = {value}", File.ReadAllText(confPath));

                row = rows.FindIndex(r => r[6].Contains("Aplică") && r[0] == "autovacuum_work_mem");
                // Yes then No still changes the server; the expected value is column 2 without
                // spaces, so "64 MB" becomes "64MB".
                dialogs.Then(DialogResult.Yes, DialogResult.No);
                Ui.ClickCell(grid, 6, row);
                Ui.WaitUntil(() => Db.Scalar<string>("SHOW autovacuum_work_mem") == rows[row][2].Replace(" ", ""), 10);
            });
        }
        finally
        {
            // The conf text is written back and both ALTER SYSTEM entries are reset, with one
            // reload at the end.
            File.WriteAllText(confPath, conf);
            Db.Exec("ALTER SYSTEM RESET autovacuum_work_mem");
            Db.Exec("ALTER SYSTEM RESET default_statistics_target; SELECT pg_reload_conf()");
        }
    }

    [Fact]
    public void Fragmented_indexes_reindex_from_their_row()
    {
        Seed.Firm();
        // Deleting 90 percent of 50000 rows leaves 5000 and a bloated frag_pkey; a hash index is
        // added beside it.
        Db.Exec($"DROP TABLE IF EXISTS {Seed.Firma}.frag; CREATE TABLE {Seed.Firma}.frag (id int PRIMARY KEY);" +
                $"INSERT INTO {Seed.Firma}.frag SELECT g FROM generate_series(1, 50000) g; DELETE FROM {Seed.Firma}.frag WHERE id % 10 <> 0;" +
                $"CREATE INDEX frag_hash ON {Seed.Firma}.frag USING hash (id)");
        // VACUUM frees the dead entries but leaves the index file at its old size.
        Db.Exec($"VACUUM {Seed.Firma}.frag");
        try
        {
            LoggedIn((form, dialogs) =>
            {
                // The two buttons must not overlap on the form.
                Assert.True(Ui.Get<Button>(form, "btnIndexiFragmentati").Bounds.IntersectsWith(Ui.Get<Button>(form, "btnSpatiuScheme").Bounds) == false);
                dialogs.Then(DialogResult.OK);
                Ui.Click(form, "btnIndexiFragmentati");
                var grid = Ui.Grid(form);
                int row = Ui.RowWith(grid, 2, "frag_pkey");
                long before = Db.Scalar<long>($"SELECT pg_relation_size('{Seed.Firma}.frag_pkey')");

                dialogs.Then(DialogResult.Yes, DialogResult.OK);
                // Column 7 runs REINDEX on that row's index, and the index then shrinks.
                Ui.ClickCell(grid, 7, row);
                Assert.Contains("REINDEX executat cu succes", dialogs.Last);
                Assert.True(Db.Scalar<long>($"SELECT pg_relation_size('{Seed.Firma}.frag_pkey')") < before);
            });
        }
        finally { Db.Exec($"DROP TABLE IF EXISTS {Seed.Firma}.frag"); }
    }

    [Fact]
    public void Tpcc_benchmark_runs_and_saves_its_csv()
    {
        // A unique temp path keeps parallel or repeated runs apart.
        string file = Path.Combine(Path.GetTempPath(), $"tpcc_{Guid.NewGuid():N}.csv");
        LoggedIn((form, dialogs) =>
        {
            // OK, then Yes to save, then the path for the save dialog, then OK on the
            // confirmation.
            dialogs.Then(DialogResult.OK, DialogResult.Yes, file, DialogResult.OK);
            Ui.Click(form, "btnTPCC");
            Assert.Contains(dialogs.Seen, d => d.Contains("TPC-C Benchmark finalizat cu succes"));
            Assert.Contains("Warehouses", File.ReadAllText(file));
        });
        File.Delete(file);
    }

    [Fact]
    public void Winmadmin_analysis_reads_its_schema()
    {
        Db.Exec("CREATE SCHEMA IF NOT EXISTS winmadmin; CREATE TABLE IF NOT EXISTS winmadmin.utilizatori (id int PRIMARY KEY, nume text)");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnAnalizaWinmadmin");
            Assert.Contains("finalizata cu succes", dialogs.Last);
            Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r.Any(c => c.Contains("utilizatori")));
        });
    }

    [Fact]
    public void Sql_analysis_lists_slow_statements_and_explains_a_row()
    {
        // A statement running longer than one second is recorded so it passes the one-second
        // filter.
        Db.Exec("CREATE EXTENSION IF NOT EXISTS pg_stat_statements; SELECT pg_sleep(1.1) FROM generate_series(1, 1)");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnAnalizaSQL");
            Assert.Contains("query-uri care durează mai mult de 1 secundă", dialogs.Last);
            var grid = Ui.Grid(form);
            int row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[1].Value?.ToString()?.Contains("pg_sleep") == true).Index;

            string shown = "";
            // The Action answer copies the first TextBox's text, then closes the window so the
            // click can return.
            dialogs.Then(new Action<Form>(window => { shown = window.Controls.OfType<TextBox>().First().Text; window.Close(); }));
            Ui.ClickCell(grid, 1, row);
            Assert.Contains("pg_sleep", shown);
            Assert.Contains("EXPLAIN ANALYZE", shown);
        });
    }

    [Fact]
    public void Harmless_mistakes_are_reported()
    {
        LoggedIn((form, dialogs) =>
        {
            // The extension is dropped after login, so the button's own check reports it missing.
            Db.Exec("DROP EXTENSION IF EXISTS pgstattuple");
            Ui.Click(form, "btnIndexiFragmentati");
            Assert.Contains("pgstattuple' nu este instalată", dialogs.Last);
            // With no schema selected, the same button asks for one instead.
            Ui.Get<ComboBox>(form, "comboBoxFirme").SelectedIndex = -1;
            Ui.Click(form, "btnIndexiFragmentati");
            Assert.Contains("selectați o schemă", dialogs.Last);
        });
        // Restores the extension for the tests that need it.
        Db.Exec("CREATE EXTENSION IF NOT EXISTS pgstattuple");
    }

    [Fact]
    public void Context_menu_exports_the_grid_as_csv()
    {
        string file = Path.Combine(Path.GetTempPath(), $"ctx_{Guid.NewGuid():N}.csv");
        LoggedIn((form, dialogs) =>
        {
            Ui.Click(form, "btnSetari");
            var grid = Ui.Grid(form);
            dialogs.Then(file, DialogResult.OK);
            // The first context-menu item exports; the queued path answers the save dialog.
            grid.ContextMenuStrip.Items[0].PerformClick();
            Application.DoEvents();
            // One line per grid row plus one header line.
            Assert.Equal(Ui.Rows(grid).Count + 1, File.ReadAllLines(file).Length);
        });
        File.Delete(file);
    }
}
