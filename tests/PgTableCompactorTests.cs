/*
 * Integration tests that run PgTableCompactor against a live PostgreSQL server. They seed bloated
 * or healthy tables, drive the compactor, then check sizes, row counts and catalog rows through
 * plain SQL. A compactor is built and InitializeAsync is awaited before any other call, which is
 * what the Started helper does. The Recorder reporter captures progress phases, completions and
 * errors so tests can assert their order and count. Tests that create a ptc_ schema drop it in a
 * finally block, so a failed assertion leaves nothing behind for later tests.
 */
using PgCompactTable;
using Xunit;

public class PgTableCompactorTests
{
    /// <summary>
    /// Keeps only three callbacks: each progress phase, each finished table as "schema.table", and
    /// each error message; the other callbacks are ignored.
    /// </summary>
    private sealed class Recorder : ICompactProgressReporter
    {
        public readonly List<string> Completed = new();
        public readonly List<string> Errors = new();
        public readonly List<CompactPhase> Phases = new();
        /// <summary>
        /// Only the phase is stored, so a table skipped below the threshold leaves exactly
        /// [Skipped] here.
        /// </summary>
        public void OnProgress(CompactProgress progress) => Phases.Add(progress.Phase);
        public void OnTableStart(string schema, string table, TableBloatInfo bloatInfo) { }
        /// <summary>
        /// Also called for a table that failed, which is why the missing-table test expects both
        /// names in call order.
        /// </summary>
        public void OnTableComplete(CompactResult result) => Completed.Add($"{result.Schema}.{result.TableName}");
        public void OnIndexStart(string schema, string indexName, IndexBloatInfo bloatInfo) { }
        public void OnIndexComplete(string schema, string indexName, bool success, TimeSpan duration) { }
        public void OnReplicationWait(ReplicationStats stats, TimeSpan waitTime) { }
        public void OnWarning(string message) { }
        public void OnError(string message, Exception? ex = null) => Errors.Add(message);
    }

    /// <summary>
    /// Construct-then-initialize in one step; the first test shows the compactor throws
    /// InvalidOperationException when this second step is left out.
    /// </summary>
    private static async Task<PgTableCompactor> Started(CompactOptions options, ICompactProgressReporter? reporter = null)
    {
        var compactor = new PgTableCompactor(options, reporter);
        await compactor.InitializeAsync();
        return compactor;
    }

    [Fact]
    public async Task InitializeAsync_installs_pgstattuple_and_methods_need_it_first()
    {
        // Dropping the extension first means the count of 1 below can only come from
        // InitializeAsync creating it.
        Db.Exec("DROP EXTENSION IF EXISTS pgstattuple");
        using var notStarted = new PgTableCompactor(Db.Options(null));
        // An uninitialized compactor must refuse the call rather than query the server.
        await Assert.ThrowsAsync<InvalidOperationException>(() => notStarted.GetBloatedTablesAsync());

        using var compactor = await Started(Db.Options(null));
        Assert.Equal(1, Db.Scalar<int>("SELECT count(*) FROM pg_extension WHERE extname = 'pgstattuple'"));
    }

    [Fact]
    public async Task InitializeAsync_fails_on_a_wrong_password()
    {
        var options = Db.Options(null);
        // Any exception type passes; the test only pins that a failed login surfaces from
        // InitializeAsync instead of later.
        options.Password = "not-the-password";
        using var compactor = new PgTableCompactor(options);
        await Assert.ThrowsAnyAsync<Exception>(() => compactor.InitializeAsync());
    }

    [Fact]
    public async Task GetBloatedTablesAsync_finds_bloat_within_schema_and_threshold()
    {
        // The bloated twin in ptc_scan_other checks the schema filter, and the healthy table
        // checks the bloat threshold.
        Db.SeedTable("ptc_scan", "bloated", bloated: true);
        Db.SeedTable("ptc_scan", "healthy", bloated: false);
        Db.SeedTable("ptc_scan_other", "bloated", bloated: true);
        try
        {
            using var compactor = await Started(Db.Options("ptc_scan"));
            var tables = await compactor.GetBloatedTablesAsync();

            // Exactly one match: the other schema is out of scope and the healthy table is under
            // the default threshold.
            var found = Assert.Single(tables);
            Assert.Equal("ptc_scan.bloated", found.FullName);
            Assert.InRange(found.BloatPercent, 80, 100);
            Assert.True(found.ReclaimableBytes > found.TupleLen);
            Assert.Equal(2000, found.TupleCount);
            // TableSize matches pg_total_relation_size, so it counts indexes and TOAST as well as
            // the heap.
            Assert.Equal(Db.Scalar<long>("SELECT pg_total_relation_size('ptc_scan.bloated')"), found.TableSize);

            var options = Db.Options("ptc_scan");
            // The same bloated table stays under a 99.9 percent threshold, so raising
            // MinBloatPercent alone empties the result.
            options.MinBloatPercent = 99.9;
            using var strict = await Started(options);
            Assert.Empty(await strict.GetBloatedTablesAsync());
        }
        finally
        {
            Db.DropSchema("ptc_scan");
            Db.DropSchema("ptc_scan_other");
        }
    }

    [Fact]
    public async Task GetIndexBloatInfoAsync_reports_a_bloated_btree()
    {
        Db.SeedTable("ptc_index", "t", bloated: true);
        try
        {
            using var compactor = await Started(Db.Options("ptc_index"));
            using var conn = Db.Open();
            // The caller supplies the connection; the seeded table has a single index, its primary
            // key.
            var index = Assert.Single(await compactor.GetIndexBloatInfoAsync(conn, "ptc_index", "t"));

            Assert.Equal("t_pkey", index.IndexName);
            Assert.True(index.IsPrimary && index.IsUnique && !index.IsPartial);
            Assert.InRange(index.BloatPercent, 50, 100);
            // Reclaimable space must be positive yet smaller than the whole index.
            Assert.True(index.ReclaimableBytes > 0 && index.ReclaimableBytes < index.IndexSize);
        }
        finally { Db.DropSchema("ptc_index"); }
    }

    [Fact]
    public async Task CompactTableAsync_shrinks_the_table_and_keeps_its_rows()
    {
        Db.SeedTable("ptc_compact", "t", bloated: true);
        try
        {
            // Measured once, before both the dry run and the real run, so each is compared with
            // the untouched size.
            long before = Db.Scalar<long>("SELECT pg_total_relation_size('ptc_compact.t')");

            var dry = Db.Options("ptc_compact");
            dry.DryRun = true;
            using (var dryRun = await Started(dry))
            {
                var result = await dryRun.CompactTableAsync("ptc_compact", "t");
                Assert.True(result.Success);
                // A dry run still reports success but reclaims nothing and leaves the on-disk size
                // unchanged.
                Assert.Equal(0, result.BytesReclaimed);
                Assert.Equal(before, Db.Scalar<long>("SELECT pg_total_relation_size('ptc_compact.t')"));
            }

            using var compactor = await Started(Db.Options("ptc_compact"));
            var compacted = await compactor.CompactTableAsync("ptc_compact", "t");

            Assert.True(compacted.Success, compacted.ErrorMessage);
            Assert.Equal(before, compacted.InitialSize);
            Assert.True(compacted.FinalSize < before);
            Assert.True(compacted.BytesReclaimed > 0);
            // BytesReclaimed equals the exact size drop; for example, 1,000,000 bytes before and
            // 200,000 after must report 800,000.
            Assert.Equal(before, Db.Scalar<long>("SELECT pg_total_relation_size('ptc_compact.t')") + compacted.BytesReclaimed);
            // All 2000 seeded rows survive, and every one still has an id that is a multiple of
            // 10.
            Assert.Equal(2000, Db.Scalar<int>("SELECT count(*) FROM ptc_compact.t WHERE id % 10 = 0"));
            Assert.Equal(2000, Db.Scalar<int>("SELECT count(*) FROM ptc_compact.t"));
            // Only t_pkey exists afterwards, as both index and constraint, under its original
            // name.
            Assert.Equal("t_pkey", Db.Scalar<string>("SELECT string_agg(indexname, ',') FROM pg_indexes WHERE schemaname = 'ptc_compact'"));
            Assert.Equal("t_pkey", Db.Scalar<string>("SELECT conname FROM pg_constraint WHERE conrelid = 'ptc_compact.t'::regclass"));
        }
        finally { Db.DropSchema("ptc_compact"); }
    }

    [Fact]
    public async Task CompactTableAsync_vacuums_full_a_table_that_others_reference()
    {
        Db.SeedTable("ptc_fk", "t", bloated: true);
        // A child table whose foreign key points at t; the test expects a VACUUM FULL warning and
        // that the key still targets ptc_fk.t.
        Db.Exec("CREATE TABLE ptc_fk.child (id int PRIMARY KEY, t_id int REFERENCES ptc_fk.t(id)); INSERT INTO ptc_fk.child VALUES (1, 10)");
        try
        {
            var warnings = new List<string>();
            // The collector writes warnings into the first list; the second list is not read here.
            using var compactor = await Started(Db.Options("ptc_fk"), new ToolPostgresConf.CompactProgressCollector(warnings, new List<string>()));
            long before = Db.Scalar<long>("SELECT pg_total_relation_size('ptc_fk.t')");
            var result = await compactor.CompactTableAsync("ptc_fk", "t");

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Contains(warnings, w => w.Contains("VACUUM FULL"));
            Assert.True(Db.Scalar<long>("SELECT pg_total_relation_size('ptc_fk.t')") < before);
            Assert.Equal("ptc_fk.t", Db.Scalar<string>("SELECT confrelid::regclass::text FROM pg_constraint WHERE conrelid = 'ptc_fk.child'::regclass AND contype = 'f'"));
        }
        finally { Db.DropSchema("ptc_fk"); }
    }

    [Fact]
    public async Task CompactTableAsync_keeps_serial_and_identity_keys_working()
    {
        Db.Exec("CREATE SCHEMA ptc_seq;" +
                "CREATE TABLE ptc_seq.s (id serial PRIMARY KEY, payload text);" +
                "CREATE TABLE ptc_seq.i (id int GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY, payload text)");
        try
        {
            foreach (var table in new[] { "s", "i" })
            {
                // 20000 rows are inserted and every id not divisible by 10 is deleted, leaving
                // 2000 rows with ids 10 through 20000.
                Db.Exec($"INSERT INTO ptc_seq.{table} (payload) SELECT repeat('x', 100) FROM generate_series(1, 20000);" +
                        $"DELETE FROM ptc_seq.{table} WHERE id % 10 <> 0");
                // A plain VACUUM frees the dead rows without shrinking the file, so the later size
                // drop comes from the compactor.
                Db.Exec($"VACUUM ptc_seq.{table}");
                var warnings = new List<string>();
                using var compactor = await Started(Db.Options("ptc_seq"), new ToolPostgresConf.CompactProgressCollector(warnings, new List<string>()));
                long before = Db.Scalar<long>($"SELECT pg_total_relation_size('ptc_seq.{table}')");
                var result = await compactor.CompactTableAsync("ptc_seq", table);

                Assert.True(result.Success, result.ErrorMessage);
                // Each run must warn about the serial or identity column.
                Assert.Contains(warnings, w => w.Contains("serial/identity"));
                Assert.True(Db.Scalar<long>($"SELECT pg_total_relation_size('ptc_seq.{table}')") < before);
                Assert.Equal(2000, Db.Scalar<int>($"SELECT count(*) FROM ptc_seq.{table}"));
                Assert.Equal($"{table}_pkey", Db.Scalar<string>($"SELECT conname FROM pg_constraint WHERE conrelid = 'ptc_seq.{table}'::regclass"));
                // The last id used was 20000, so a new default of 20001 shows the sequence
                // position carried through compaction.
                Assert.Equal(20001, Db.Scalar<int>($"INSERT INTO ptc_seq.{table} (payload) VALUES ('new') RETURNING id"));
            }
            // After both tables, no relation in the schema may have "compact" in its name.
            Assert.Equal(0, Db.Scalar<int>("SELECT count(*) FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'ptc_seq' AND c.relname LIKE '%compact%'"));
        }
        finally { Db.DropSchema("ptc_seq"); }
    }

    [Fact]
    public async Task CompactTableAsync_vacuums_full_a_table_whose_triggers_keys_or_rights_a_copy_would_lose()
    {
        // Table p is the foreign-key target and f is the trigger function used by the extras
        // below.
        Db.Exec("CREATE SCHEMA ptc_own; CREATE TABLE ptc_own.p (id int PRIMARY KEY); INSERT INTO ptc_own.p VALUES (1);" +
                "CREATE FUNCTION ptc_own.f() RETURNS trigger LANGUAGE plpgsql AS 'BEGIN RETURN NEW; END'");
        // Each pair is a table name and the statement that adds a trigger, an outgoing foreign
        // key, or a grant to it.
        var extras = new[]
        {
            ("trig", "CREATE TRIGGER tr BEFORE UPDATE ON ptc_own.trig FOR EACH ROW EXECUTE FUNCTION ptc_own.f()"),
            ("fk", "ALTER TABLE ptc_own.fk ADD COLUMN p_id int REFERENCES ptc_own.p(id)"),
            ("acl", "GRANT SELECT ON ptc_own.acl TO PUBLIC"),
        };
        try
        {
            foreach (var (table, extra) in extras)
            {
                Db.SeedTable("ptc_own", table, bloated: true);
                Db.Exec(extra);
                var warnings = new List<string>();
                using var compactor = await Started(Db.Options("ptc_own"), new ToolPostgresConf.CompactProgressCollector(warnings, new List<string>()));
                var result = await compactor.CompactTableAsync("ptc_own", table);

                Assert.True(result.Success, result.ErrorMessage);
                // For each of the three cases the compactor must warn that it used VACUUM FULL.
                Assert.Contains(warnings, w => w.Contains("VACUUM FULL"));
                Assert.Equal(2000, Db.Scalar<int>($"SELECT count(*) FROM ptc_own.{table}"));
            }
            // Checked after the loop: the trigger, the foreign key to p, and the grant all still
            // exist.
            Assert.Equal(1, Db.Scalar<int>("SELECT count(*) FROM pg_trigger WHERE tgrelid = 'ptc_own.trig'::regclass AND tgname = 'tr'"));
            Assert.Equal("ptc_own.p", Db.Scalar<string>("SELECT confrelid::regclass::text FROM pg_constraint WHERE conrelid = 'ptc_own.fk'::regclass AND contype = 'f'"));
            Assert.Equal(1, Db.Scalar<int>("SELECT count(*) FROM pg_class WHERE oid = 'ptc_own.acl'::regclass AND relacl IS NOT NULL"));
        }
        finally { Db.DropSchema("ptc_own"); }
    }

    [Fact]
    public async Task CompactTableAsync_keeps_a_row_committed_while_it_copies()
    {
        Db.SeedTable("ptc_write", "t", bloated: true);
        try
        {
            using var compactor = await Started(Db.Options("ptc_write"));
            using var writer = Db.Open();
            // The open transaction holds an uncommitted row, and its lock, while compaction
            // starts.
            using var writerTx = writer.BeginTransaction();
            using (var cmd = new Npgsql.NpgsqlCommand("INSERT INTO ptc_write.t VALUES (999999, 'during')", writer, writerTx)) cmd.ExecuteNonQuery();
            // Not awaited yet, so compaction runs concurrently with the open writer transaction.
            var compacting = compactor.CompactTableAsync("ptc_write", "t");
            // Polls up to 600 times 50 ms, about 30 seconds, until some lock request is waiting,
            // then commits the writer.
            for (int i = 0; i < 600 && Db.Scalar<long>("SELECT count(*) FROM pg_locks WHERE NOT granted") == 0; i++) Thread.Sleep(50);
            writerTx.Commit();

            Assert.True((await compacting).Success);
            // 2001 rows: the row committed mid-compaction, with its payload, is kept.
            Assert.Equal(2001, Db.Scalar<int>("SELECT count(*) FROM ptc_write.t"));
            Assert.Equal("during", Db.Scalar<string>("SELECT payload FROM ptc_write.t WHERE id = 999999"));
        }
        finally { Db.DropSchema("ptc_write"); }
    }

    [Fact]
    public async Task CompactTableAsync_skips_below_threshold_and_reports_a_missing_table()
    {
        Db.SeedTable("ptc_rules", "healthy", bloated: false);
        try
        {
            var recorder = new Recorder();
            using var compactor = await Started(Db.Options("ptc_rules"), recorder);

            // Under the default threshold the call succeeds, puts a "sub prag" text in
            // ErrorMessage, and reports only the Skipped phase.
            var skipped = await compactor.CompactTableAsync("ptc_rules", "healthy");
            Assert.True(skipped.Success);
            Assert.Contains("sub prag", skipped.ErrorMessage);
            Assert.Equal([CompactPhase.Skipped], recorder.Phases);

            // A missing table fails, raises exactly one error, and is still reported as complete
            // after the skipped table.
            var missing = await compactor.CompactTableAsync("ptc_rules", "absent");
            Assert.False(missing.Success);
            Assert.Single(recorder.Errors);
            Assert.Equal(["ptc_rules.healthy", "ptc_rules.absent"], recorder.Completed);
        }
        finally { Db.DropSchema("ptc_rules"); }
    }

    [Fact]
    public async Task CompactAllAsync_compacts_each_bloated_table_once()
    {
        Db.SeedTable("ptc_all", "a", bloated: true);
        Db.SeedTable("ptc_all", "b", bloated: true);
        Db.SeedTable("ptc_all", "healthy", bloated: false);
        try
        {
            var recorder = new Recorder();
            using var compactor = await Started(Db.Options("ptc_all"), recorder);
            var results = await compactor.CompactAllAsync();

            // Only the two bloated tables are returned; results are sorted because their order is
            // not asserted.
            Assert.Equal(["ptc_all.a", "ptc_all.b"], results.Select(r => $"{r.Schema}.{r.TableName}").OrderBy(n => n));
            // Every returned result must have succeeded and reclaimed bytes, with no errors
            // recorded.
            Assert.All(results, r => Assert.True(r.Success && r.BytesReclaimed > 0, r.ErrorMessage));
            Assert.Equal(["ptc_all.a", "ptc_all.b"], recorder.Completed.OrderBy(n => n));
            Assert.Empty(recorder.Errors);
        }
        finally { Db.DropSchema("ptc_all"); }
    }
}
