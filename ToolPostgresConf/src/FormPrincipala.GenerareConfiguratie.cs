/*
 * Builds a PostgreSQL settings text from the form's inputs and the machine's hardware, writes it
 * to Parametri.txt in the database directory, and can then hand it to validation. The click
 * handler first makes sure a disk speed result exists, or lets the user go on without one. It then
 * reads RAM, core count, connection count and the sliders, and appends key = value lines in a
 * fixed order. Many values are picked by RAM tier, by disk type (SSD or HDD) and by the
 * Windows/Linux radio button. When Flags.EsteConectat is set, the live server is queried for its
 * table count and for pg_stat_statements, and any failure falls back to defaults.
 */
namespace ToolPostgresConf
{
    using System;
    using System.Windows.Forms;
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// Single long pass: each setting is appended to the config string in output order, so
        /// moving a block moves its line in Parametri.txt. Three exits stop before any file is
        /// written: Cancel on the disk dialog, an untested disk after running the test, and
        /// unreadable RAM.
        /// </summary>
        private void generateConfigButton_Click(object sender, EventArgs e)
        {
            if (!discTestat)
            {
                DialogResult raspuns = MessageBox.Show(
                    "Testul de viteză disc nu a fost efectuat!\n\n" +
                    "Fără acest test, parametrii random_page_cost, effective_io_concurrency,\n" +
                    "bgwriter_delay și alți parametri I/O vor fi setați pentru HDD (valori implicite).\n\n" +
                    "Doriți să efectuați testul de disc acum?",
                    "Test disc necesar",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning);
                // Yes runs the speed test in place, synchronously through its click handler, and
                // goes on only if that run set discTestat. No skips the test and continues, and
                // Cancel aborts generation.
                if (raspuns == DialogResult.Yes)
                {
                    btnViteza_Click(sender, e);
                    if (!discTestat) return;
                }
                else if (raspuns == DialogResult.Cancel)
                {
                    return;
                }
            }
            // The directory serves three purposes: it is where Parametri.txt is written, where the
            // SSL certificate files are looked for, and, for the internal domain, where
            // Comentarii.txt is written.
            string directory = databaseDirectoryTextBox.Text;
            int maxConnections = (int)maxConnectionsNumericUpDown.Value;
            int sharedBuffers = (int)sharedBuffersNumericUpDown.Value;
            string config = "# Setarile generate vor fi adaugate la finalul fisierului postgresql.conf dupa tagul - Add settings for extensions here\n\n";
            // An empty or non-numeric port box silently gives 5432; a value like "5433 " is
            // trimmed and kept as 5433.
            int port = int.TryParse(tBPort.Text.Trim(), out int portVal) ? portVal : 5432;
            config += $"port = {port}\n";
            // The Windows radio button drives several OS-specific lines below: shared memory
            // types, wal_sync_method, bgwriter_flush_after, effective_io_concurrency,
            // client_connection_check_interval and the locale format.
            config += rBWindows.Checked ? "shared_memory_type = windows\n" : "shared_memory_type = mmap\n";
            config += "huge_page_size = 0\n";
            if (rBWindows.Checked)
                config += "dynamic_shared_memory_type = windows\n";
            config += "fsync = on\n";
            if (rBWindows.Checked)
            {
                config += "wal_sync_method = open_datasync\n";
                config += "# open_datasync pe Windows PG 14+: SIGUR — bypass-eaza disk write cache la nivel OS. Recomandat de docs PG.\n";
            }
            else
            {
                config += "wal_sync_method = fdatasync\n";
            }
            config += "wal_level = replica\n";
            config += "full_page_writes = on\n";
            config += "wal_log_hints = off\n";
            config += "wal_compression = on\n";
            int coresGeqo = Environment.ProcessorCount;
            config += "geqo = on\n";
            config += "geqo_effort = 5\n";
            config += "geqo_generations = 0\n";  // 0 = auto, PostgreSQL calculeaza singur
            config += "geqo_pool_size = 0\n";    // 0 = auto, 2^(n+1) pentru n relatii
            config += "geqo_seed = 0\n";
            config += "geqo_selection_bias = 2\n";
            // geqo_threshold scalat cu numarul de nuclee
            int geqoThreshold;
            // Strict > comparisons: exactly 8 cores falls into the >4 tier and gets 14, and 9
            // cores gets 16.
            if (coresGeqo > 24) geqoThreshold = 20;
            else if (coresGeqo > 16) geqoThreshold = 18;
            else if (coresGeqo > 8) geqoThreshold = 16;
            else if (coresGeqo > 4) geqoThreshold = 14;
            else geqoThreshold = 12;
            // Query complex ERP necesita threshold mai mare pentru JOIN-uri > 12 tabele
            int geqoComplexThreshold = checkBoxOptimizareQueryComplex.Checked ? 16 : 8;
            // Keeps geqo_threshold above the collapse limits written later (16 with complex
            // queries, otherwise 8). Example: 8 cores gives 14; with the checkbox on, 14 <= 16, so
            // it becomes 18. With it off, 14 > 8 and 14 stays. With more than 24 cores, 20 already
            // exceeds 16 and is kept.
            if (geqoThreshold <= geqoComplexThreshold) geqoThreshold = geqoComplexThreshold + 2;
            config += $"geqo_threshold = {geqoThreshold}\n";
            // temp_buffers: valoarea din slider, cel putin minimul tier-ului dupa RAM
            int tempBuffers = SliderTempBuffer.Value;
            // Every later RAM tier, and the temp_buffers and work_mem formulas, use this integer
            // MB value, so all of them depend on the textbox chosen by rBTotalRAM.
            long ramMB = 0;
            string ramText = rBTotalRAM.Checked ? textBoxMemorieRAMTotala.Text : textBoxMemorieRAMDisponibila.Text;
            // Only the integer part is kept: "16384,75" becomes "16384.75", splits on the dot, and
            // parses as 16384. A non-numeric value or one that is zero or less aborts before
            // anything is written, which also keeps the later divisions by ramMB away from zero.
            if (!long.TryParse(ramText.Replace(",", ".").Split('.')[0], out ramMB) || ramMB <= 0)
            {
                MessageBox.Show("Nu s-a putut citi valoarea RAM! Verificati ca ati rulat detectia hardware (AflaDatePC).", "Eroare RAM", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Minimul temp_buffers dupa RAM
            int tempBuffersMin = ComputeTempBuffersTierMB(ramMB);
            // Aplicam maximul dintre slider si tier-ul minim
            int tempBuffersSecured = Math.Max(tempBuffersMin, tempBuffers);
            // A completed disk test wins; otherwise the disk type text is upper-cased and any of
            // "SSD", "NVME" or "SOLID" marks it as SSD. When neither gives SSD, every
            // disk-dependent value below takes its HDD branch.
            bool esteSSD = discTestat ? discEsteSSD : (textBoxTipDisc.Text.ToUpper().Contains("SSD") || textBoxTipDisc.Text.ToUpper().Contains("NVME") || textBoxTipDisc.Text.ToUpper().Contains("SOLID"));
            // The two size tiers use the same core thresholds: more than 8 cores, more than 4, or
            // fewer. minParallelIndexSize is written later as min_parallel_table_scan_size, and
            // the kB value becomes min_parallel_index_scan_size.
            string minParallelIndexSize;
            if (coresGeqo > 8) minParallelIndexSize = "2MB";
            else if (coresGeqo > 4) minParallelIndexSize = "4MB";
            else minParallelIndexSize = "8MB";
            string minParallelIndexSizeBlocks;
            if (coresGeqo > 8) minParallelIndexSizeBlocks = "128kB";
            else if (coresGeqo > 4) minParallelIndexSizeBlocks = "256kB";
            else minParallelIndexSizeBlocks = "512kB";
            if (esteSSD)
            {
                // On SSD the background writer wakes twice as often as on HDD, and its page budget
                // grows with RAM: 16 GB or more gives 400, 8 to 16 GB gives 200, and less gives
                // 100.
                config += "bgwriter_delay = 100ms\n";
                if (ramMB >= 16384)      config += "bgwriter_lru_maxpages = 400\n";
                else if (ramMB >= 8192)  config += "bgwriter_lru_maxpages = 200\n";
                else                          config += "bgwriter_lru_maxpages = 100\n";
                config += "bgwriter_lru_multiplier = 4.0\n";
            }
            else
            {
                config += "bgwriter_delay = 200ms\n";
                config += "bgwriter_lru_maxpages = 100\n"; // PG docs default=100
                config += "bgwriter_lru_multiplier = 2.0\n";  // default PG docs
            }
            // bgwriter_flush_after: dezactivat pe Windows
            if (rBWindows.Checked)
                config += "bgwriter_flush_after = 0\n";   // Windows: neacceptat, hint-only
            else
                config += "bgwriter_flush_after = 512kB\n"; // Linux: write combining eficient

            config += $"min_parallel_index_scan_size = {minParallelIndexSizeBlocks}\n";
            // From here tempBuffers holds the larger of the slider and the RAM tier minimum, and
            // only the two checks below can lower it.
            tempBuffers = tempBuffersSecured; // valoarea scrisa daca nu se ajusteaza mai jos

            // ===== CALCUL IMPACT TEMP_BUFFERS TOTAL =====
            long maxTempBufferImpact = (long)SliderTempBuffer.Value * maxConnections;
            double totalImpactPercent = (double)maxTempBufferImpact / ramMB * 100;

            // Verificare: max 10% din RAM pentru TOTAL impact
            if (maxTempBufferImpact > ramMB * 0.10)
            {
                // Sets the per-connection share of 10% of RAM, then raises it back to the tier
                // minimum if lower. Example: slider 64 MB, 100 connections, 16384 MB RAM gives an
                // impact of 6400 MB, above 1638.4 MB, so the value becomes (int)(1638.4 / 100) =
                // 16 MB, unless the tier minimum is larger.
                int adjustedTempBuffers = (int)(ramMB * 0.10 / maxConnections);
                if (adjustedTempBuffers < tempBuffersMin) adjustedTempBuffers = tempBuffersMin;
                tempBuffers = adjustedTempBuffers;

                MessageBox.Show(
                    $"⚠️ AJUSTARE AUTOMATĂ temp_buffers:\n\n" +
                    $"Valoare solicitată: {SliderTempBuffer.Value}MB\n" +
                    $"Impact total: {SliderTempBuffer.Value}MB × {maxConnections} conexiuni = {maxTempBufferImpact}MB ({totalImpactPercent:F1}% din RAM)\n\n" +
                    $"PERICOL: Impactul total depășește 10% din RAM!\n\n" +
                    $"✅ Ajustat automat la: {tempBuffers}MB\n" +
                    $"Impact nou: {tempBuffers}MB × {maxConnections} = {(long)tempBuffers * maxConnections}MB ({(double)tempBuffers * maxConnections / ramMB * 100:F1}% din RAM)\n\n" +
                    $"temp_buffers se multiplică cu fiecare conexiune activă!",
                    "Ajustare Automată temp_buffers",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            // Verificare mai strictă: >5% din RAM total
            else if (maxTempBufferImpact > ramMB * 0.05)
            {
                var result = MessageBox.Show(
                    $"⚠️ AVERTISMENT temp_buffers:\n\n" +
                    $"Valoare curentă: {SliderTempBuffer.Value}MB\n" +
                    $"Impact total: {SliderTempBuffer.Value}MB × {maxConnections} conexiuni = {maxTempBufferImpact}MB ({totalImpactPercent:F1}% din RAM)\n\n" +
                    $"Recomandat: <= 5% din RAM pentru temp_buffers total\n" +
                    $"Valoare sugerată: {(int)(ramMB * 0.05 / maxConnections)}MB per conexiune\n\n" +
                    $"Doriți să continuați cu valoarea actuală sau să ajustați automat?",
                    "Avertisment temp_buffers",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (result == DialogResult.No)
                {
                    tempBuffers = Math.Max(tempBuffersMin, (int)(ramMB * 0.05 / maxConnections));
                    MessageBox.Show(
                        $"✅ temp_buffers ajustat la: {tempBuffers}MB\n" +
                        $"Impact nou: {(long)tempBuffers * maxConnections}MB ({(double)tempBuffers * maxConnections / ramMB * 100:F1}% din RAM)",
                        "Ajustare Completă",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }

            // This is the only point where temp_buffers is written, after whichever of the three
            // outcomes above applied.
            config += $"temp_buffers = {tempBuffers}MB\n";
            config += "wal_init_zero = on\n";
            config += "wal_recycle = on\n";
            if (esteSSD)
                config += "wal_writer_delay = 100ms\n";
            else
                config += "wal_writer_delay = 200ms\n";
            config += "commit_delay = 0\n";
            // Enable parameters
            config += "enable_async_append = on\n";
            config += "enable_bitmapscan = on\n";
            config += "enable_gathermerge = on\n";
            config += "enable_hashagg = on\n";
            config += "enable_hashjoin = on\n";
            config += "enable_incremental_sort = on\n";
            config += "enable_indexonlyscan = on\n";
            config += "enable_indexscan = on\n";
            config += "enable_material = on\n";
            config += "enable_memoize = on\n";
            config += "enable_mergejoin = on\n";
            config += "enable_nestloop = on\n";
            config += "enable_parallel_append = on\n";
            config += "enable_parallel_hash = on\n";
            config += "enable_partition_pruning = on\n";
            config += "enable_partitionwise_aggregate = off\n";
            config += "enable_partitionwise_join = off\n";
            config += "enable_seqscan = on\n";
            config += "enable_sort = on\n";
            // Performance parameters - planner
            config += "constraint_exclusion = partition\n";
            // GetCursorTupleFraction supplies the value as a ready string, so it is written
            // unchanged.
            string cursorFraction = GetCursorTupleFraction();
            config += $"cursor_tuple_fraction = {cursorFraction}\n";

            // hash_mem_multiplier: tier by RAM (nu fix 2.0)
            double hashMemMult = ramMB >= 16384 ? 4.0 : (ramMB >= 8192 ? 3.0 : 2.0);
            // Invariant culture keeps a dot as the decimal mark, so "4.0" is written even under a
            // culture such as ro-RO that would print "4,0". Tiers: 16 GB or more gives 4.0, 8 to
            // 16 GB gives 3.0, and less gives 2.0.
            config += $"hash_mem_multiplier = {hashMemMult.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)}\n";
            // Parallel - calculate once
            int coresPg = Environment.ProcessorCount;
            // Worked example for 8 cores: the optimized setup cost is max(50, 16) = 50 and the
            // standard one is max(100, 64) = 100. The tuple costs are max(0.005, 0.0625) = 0.0625,
            // printed with F3 as "0.063", and max(0.01, 0.125) = 0.125. More cores lower the tuple
            // cost until its floor is reached.
            int parallelSetupCost = Math.Max(50, coresPg * 2);
            int standardParallelSetupCost = Math.Max(100, coresPg * 8);
            double parallelTupleCostOpt = Math.Max(0.005, 0.5 / coresPg);
            double parallelTupleCostStd = Math.Max(0.01, 1.0 / coresPg);
            // The complex-query checkbox switches both collapse limits to 16 and writes the lower
            // optimized parallel costs globally. Without it, the standard costs are written and
            // the optimized pair only appears as a per-session SET hint comment.
            if (checkBoxOptimizareQueryComplex.Checked)
            {
                config += "from_collapse_limit = 16\n";
                config += "join_collapse_limit = 16\n";
                config += $"parallel_tuple_cost = {parallelTupleCostOpt.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)}\n";
                config += $"parallel_setup_cost = {parallelSetupCost}\n";
                config += $"min_parallel_table_scan_size = {minParallelIndexSize}\n";
            }
            else
            {
                config += "from_collapse_limit = 8\n";
                config += "join_collapse_limit = 8\n";
                config += $"parallel_tuple_cost = {parallelTupleCostStd.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)}\n";
                config += $"parallel_setup_cost = {standardParallelSetupCost}\n";
                config += "# Nota: pentru listari grele ERP cu 10+ JOIN-uri, setati per-sesiune:\n";
                config += $"# SET parallel_setup_cost = {parallelSetupCost}; SET parallel_tuple_cost = {parallelTupleCostOpt.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)};\n";
                config += $"min_parallel_table_scan_size = {minParallelIndexSize}\n";
            }
            // plan_cache_mode = auto default: Ambele generic si custom plan.
            // NOTA: 'force_custom_plan' poate cauza re-planificare excesiva.
            // Recomandat pentru rapoarte cu skew: per sesiune SET, nu global.
            config += "plan_cache_mode = auto\n";
            config += "# Pentru rapoarte cu date skewed (ANULAT, BLOCAT): SET plan_cache_mode = 'force_custom_plan' per sesiune, sau CREATE STATISTICS pe coloanele afectate\n";
            config += "track_activities = on\n";
            config += "track_activity_query_size = 4096\n";
            config += "track_commit_timestamp = off\n";
            config += "track_counts = on\n";              // NECESAR: autovacuum si pg_stat_user_tables au nevoie de counters
            config += "track_functions = pl\n";            // pg_stat_user_functions pentru functiile PL. Folositor pentru profiling SPs.
            config += "track_io_timing = on\n";           // Per-buffer I/O timing pentru VACUUM/ANALYZE in pg_stat_progress_vacuum
            // Nota: pg_stat_statements.track = all/top se seteaza cu shared_preload_libraries

            // track_wal_io_timing = on: WAL I/O timing, cost mic, util pentru diagnostic
            config += "track_wal_io_timing = on\n";
            config += "autovacuum = on\n";

            // autovacuum_analyze + vacuum + insert scale factors: tier dupa RAM
            string analyzeScaleFactor, vacuumScaleFactor, insertScaleFactor;
            // Three RAM tiers, and the top one is strict: exactly 32768 MB takes the middle tier.
            // Example: 40000 MB gives analyze 0.01, vacuum 0.02, insert 0.01, analyze threshold
            // 10, vacuum threshold 25 and insert threshold 100.
            if (ramMB > 32768) { analyzeScaleFactor = "0.01"; vacuumScaleFactor = "0.02"; insertScaleFactor = "0.01"; }
            else if (ramMB >= 8192) { analyzeScaleFactor = "0.02"; vacuumScaleFactor = "0.05"; insertScaleFactor = "0.02"; }
            else { analyzeScaleFactor = "0.05"; vacuumScaleFactor = "0.1"; insertScaleFactor = "0.05"; }

            int analyzeThreshold = ramMB > 32768 ? 10 : 25;
            int vacuumThreshold = ramMB >= 8192 ? 25 : 50;

            config += $"autovacuum_analyze_scale_factor = {analyzeScaleFactor}\n";
            config += $"autovacuum_analyze_threshold = {analyzeThreshold}\n";

            int autovacuumFreezeMaxAge = 200000000;
            config += $"autovacuum_freeze_max_age = {autovacuumFreezeMaxAge}\n";

            // Formula: max(2, min(6, cores/4))
            int autovacuumWorkers = Math.Min(6, Math.Max(2, coresPg / 4));
            config += $"autovacuum_max_workers = {autovacuumWorkers}\n";

            int autovacuumMultixactFreezeMaxAge = 400000000;
            config += $"autovacuum_multixact_freeze_max_age = {autovacuumMultixactFreezeMaxAge}\n";

            // autovacuum_naptime: 10s productie normal, 5s doar high-traffic critic
            int autovacuumNaptime = maxConnections > 200 ? 5 : 10;
            config += $"autovacuum_naptime = {autovacuumNaptime}s\n";
            config += $"autovacuum_vacuum_cost_delay = {(esteSSD ? "2ms" : "10ms")}\n";

            // --- AUTOVACUUM cost_limit: tier by RAM (evita autovacuum starvation) ---
            // Default PG 200 insuficient pentru DB >8GB: workers se starve, bloat acumuleaza
            int autovacuumCostLimit;
            string autovacuumOptimProfile;
            // RAM is checked before disk type, so 16 GB on HDD and 8 to 16 GB on SSD both end up
            // at 1200. The profile text uses integer division for GB: 12000 MB shows as 11GB.
            if (ramMB >= 16384 && esteSSD)
            {
                autovacuumCostLimit = 2000;
                autovacuumOptimProfile = $"productie mare SSD (RAM={ramMB/1024}GB, SSD) | 10x default, SSD suporta I/O paralel";
            }
            else if (ramMB >= 16384)
            {
                autovacuumCostLimit = 1200;
                autovacuumOptimProfile = $"productie mare HDD (RAM={ramMB/1024}GB, HDD) | 6x default, conservator pt I/O disc";
            }
            else if (ramMB >= 8192 && esteSSD)
            {
                autovacuumCostLimit = 1200;
                autovacuumOptimProfile = $"productie SSD (RAM={ramMB/1024}GB, SSD) | 6x default";
            }
            else if (ramMB >= 8192)
            {
                autovacuumCostLimit = 800;
                autovacuumOptimProfile = $"productie HDD (RAM={ramMB/1024}GB, HDD) | 4x default, protejeaza I/O disc";
            }
            else
            {
                autovacuumCostLimit = 400;
                autovacuumOptimProfile = $"dezvoltare/test (RAM={ramMB/1024}GB) | 2x default, resurse limitate";
            }
            config += $"autovacuum_vacuum_cost_limit = {autovacuumCostLimit}\n";
            config += $"# Profil autovacuum: {autovacuumOptimProfile}\n";

            // --- AUTOVACUUM INSERT SETTINGS ---
            // autovacuum_vacuum_insert_*: vacuum pentru tabele cu multe INSERT-uri (PG 13+)
            config += $"autovacuum_vacuum_insert_scale_factor = {insertScaleFactor}\n";
            int insertThreshold = ramMB > 32768 ? 100 : (ramMB >= 8192 ? 200 : 500);
            config += $"autovacuum_vacuum_insert_threshold = {insertThreshold}\n";
            config += $"autovacuum_vacuum_scale_factor = {vacuumScaleFactor}\n";
            config += $"autovacuum_vacuum_threshold = {vacuumThreshold}\n";
            config += $"# Autovacuum scale: analyze={analyzeScaleFactor}/vacuum={vacuumScaleFactor}/insert={insertScaleFactor} (RAM={ramMB/1024}GB)\n";

            // autovacuum_work_mem: setat explicit, nu -1 (care mosteneste maintenance_work_mem)
            // autovacuum_work_mem mare = mai putine scanari de index per ciclu
            int autovacuumWorkMem;
            if (ramMB >= 16384)      autovacuumWorkMem = 512;    // 16GB+: autovacuum suporta mai multa memorie
            else if (ramMB >= 8192)  autovacuumWorkMem = 256;
            else                          autovacuumWorkMem = 128;
            config += $"autovacuum_work_mem = {autovacuumWorkMem}MB\n";
            config += $"# autovacuum_work_mem: {autovacuumWorkMem}MB x {autovacuumWorkers} workers = {autovacuumWorkMem * autovacuumWorkers / 1024.0:F1}GB total (explicit, nu -1 care mosteneste maintenance_work_mem)\n";

            // Dynamic paging work_mem calc - always defined for logging context
            double totalRAM = ramMB;
            double valoareSharedBuffers = (double)sharedBuffersNumericUpDown.Value;
            // Example: 16384 MB RAM, 4096 MB shared_buffers and 100 connections give 12288 / 300 =
            // 40.96, written as 40MB. The value is clamped to the range 4 to 2047 first, so small
            // machines still get 4 MB.
            double dynamicWorkMem = (totalRAM - valoareSharedBuffers) / (maxConnections * 3);
            dynamicWorkMem = Math.Max(4, Math.Min(2047, dynamicWorkMem));
            config += $"work_mem = {(int)dynamicWorkMem}MB\n";
            config += $"# work_mem: (RAM-shared_buffers)/(max_connections*3) = ({ramMB}-{(int)valoareSharedBuffers})/({maxConnections}*3) = {(int)dynamicWorkMem}MB\n";
            config += "# Sursa: Radu Marinescu, PostgresWorld 2025 — per operatie sort/hash, nu per conexiune\n";
            // The integer division (int)dynamicWorkMem/1024.0 runs as floating point, so 100 × 5 ×
            // 40 prints as 19.5GB.
            config += $"# Worst case: {maxConnections} conn x 5 ops x {(int)dynamicWorkMem}MB = {maxConnections*5*(int)dynamicWorkMem/1024.0:F1}GB (trebuie < RAM)\n";
            int effectiveCacheSize = (int)effectiveCacheSizeNumericUpDown.Value;
            config += $"effective_cache_size = {effectiveCacheSize}MB\n";
            int checkpointTimeout;
            string checkpointOptimProfile;
            // Checkpoint timeout tiers: 16 GB or more gives 15 min, 8 to 16 GB gives 10 min, and
            // less gives 5 min.
            if (ramMB >= 16384)
            {
                checkpointTimeout = 15;
                checkpointOptimProfile = $"productie intensiva (RAM={ramMB/1024}GB >= 16GB)";
            }
            else if (ramMB >= 8192)
            {
                checkpointTimeout = 10;
                checkpointOptimProfile = $"productie (RAM={ramMB/1024}GB >= 8GB)";
            }
            else
            {
                checkpointTimeout = 5;
                checkpointOptimProfile = $"dezvoltare/test (RAM={ramMB/1024}GB < 8GB)";
            }
            config += $"checkpoint_timeout = {checkpointTimeout}min\n";
            config += $"# Profil: {checkpointOptimProfile} | recomandat productie: 10-15min | creste la 15min pentru write-uri intensive\n";
            config += "checkpoint_completion_target = 0.9\n";
            // max_wal_size and min_wal_size come straight from their sliders with no check here
            // that the minimum stays below the maximum.
            int maxWalValue = SliderMaxWalSize.Value;
            config += $"max_wal_size = {maxWalValue}MB\n";
            int minWalValue = SliderMinWalSize.Value;
            config += $"min_wal_size = {minWalValue}MB\n";
            // wal_buffers - min(shared_buffers/32, 16-64MB), nu fix 16MB default
            int walBasedOnSB = (int)sharedBuffersNumericUpDown.Value / 32;
            int walMaxBySize = ramMB >= 16384 ? 64 : (ramMB >= 8192 ? 32 : 16);
            int walBuffers = Math.Max(1, Math.Min(walMaxBySize, walBasedOnSB));
            config += $"wal_buffers = {walBuffers}MB\n";
            config += $"# wal_buffers: shared_buffers/32={walBasedOnSB}MB, limitat la {walMaxBySize}MB (profil RAM={ramMB/1024}GB)\n";
            // default_statistics_target - tier by RAM (nu fix 200)
            int statsTargetTier;
            // Statistics target tiers, with a strict top tier: 300 only above 32 GB, 200 from 8
            // GB, and 100 below.
            if (ramMB > 32768) statsTargetTier = 300;
            else if (ramMB >= 8192) statsTargetTier = 200;
            else statsTargetTier = 100;
            config += $"default_statistics_target = {statsTargetTier}\n";
            config += "seq_page_cost = 1.0\n";
            // random_page_cost - crucial for index usage in ERP
            if (esteSSD)
            {
                config += "random_page_cost = 1.1\n";
            }
            else
            {
                config += "random_page_cost = 4.0\n";
            }
            config += "cpu_tuple_cost = 0.01\n"; // PG doc default
            config += "cpu_index_tuple_cost = 0.005\n"; // PG doc default
            config += "cpu_operator_cost = 0.0025\n"; // PG doc default

            int effectiveIOConcurrency = SliderEffectiveIOConcurrency.Value;
            // On Windows the slider value is not used and 0 is written; only the Linux branch
            // writes the slider value.
            if (rBWindows.Checked)
            {
                config += "effective_io_concurrency = 0\n";
                config += "# PG 18+: effective_io_concurrency suportat pe Windows via io_method=worker (default=16, setati din slider)\n";
            }
            else
                config += $"effective_io_concurrency = {effectiveIOConcurrency}\n";
            
            // With nothing selected in the combo box the value falls back to "try". Choosing "on"
            // raises an OS-specific warning where Yes downgrades to "try" and No keeps "on".
            string hugePages = comboBoxHugePages.SelectedItem?.ToString() ?? "try";
            
            // Critical warning for huge_pages = on
            if (hugePages == "on")
            {
                if (MessageBox.Show(
                    rBWindows.Checked
                        ? "ATENTIE: huge_pages = on necesita privilegiul 'Lock pages in memory' configurat!\n\n" +
                          "Fara acest privilegiu, PostgreSQL NU VA PORNI.\n\n" +
                          "Configurare: gpedit.msc -> Computer Configuration -> Windows Settings -> Security Settings\n" +
                          "-> Local Policies -> User Rights Assignment -> Lock pages in memory\n" +
                          "-> Adaugati contul de serviciu PostgreSQL\n\n" +
                          "Doriti sa folositi 'try' (sigur, cu fallback automat) in loc de 'on'?"
                        : "ATENTIE: huge_pages = on necesita configurare vm.nr_hugepages in /etc/sysctl.conf!\n\n" +
                          "Fara aceasta configurare, PostgreSQL NU VA PORNI.\n\n" +
                          "Configurare:\n" +
                          "  1. Calculati: grep Hugepagesize /proc/meminfo (de obicei 2MB)\n" +
                          "  2. sysctl -w vm.nr_hugepages=<shared_buffers_MB / 2>\n" +
                          "  3. Persistent: echo 'vm.nr_hugepages = ...' >> /etc/sysctl.conf\n\n" +
                          "Doriti sa folositi 'try' (sigur, cu fallback automat) in loc de 'on'?",
                        "Huge Pages — Risc de nepornire",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    hugePages = "try";
                }
            }
            
            config += $"huge_pages = {hugePages}\n";
            if (rBWindows.Checked) config += "# Windows: 'try' e sigur (fallback automat). 'on' necesita 'Lock pages in memory' (gpedit.msc) altfel PG nu porneste!\n";

            // synchronous_commit - from checkbox
            if (checkBoxSynchronousCommit.Checked)
            {
                config += "synchronous_commit = on\n";
            }
            else
            {
                config += "synchronous_commit = off\n";
            }

            // This re-parses the same textbox as ramMB, but as a double, so the fractional part is
            // kept for the log below.
            double totalRAMGB;
            if (rBTotalRAM.Checked)
            {
                // RAM is converted to GB here because the maintenance_work_mem formula below takes
                // a natural log of GB. Either separator marks the decimals, as for ramMB below.
                totalRAMGB = Convert.ToDouble(textBoxMemorieRAMTotala.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) / 1024;
            }
            else
            {
                totalRAMGB = Convert.ToDouble(textBoxMemorieRAMDisponibila.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) / 1024;
            }

            int maintenanceWorkMemCap = 2047;
            // Logarithmic in RAM with a 256 MB floor. Example: 16 GB gives 82.5 × ln 16 + 40 ≈
            // 268.7, so 268MB; 8 GB gives about 211, raised to 256; 64 GB gives about 383. Values
            // below 1 GB make the log negative, and the floor covers that too.
            int maintenanceWorkMem = Math.Max(256, (int)((82.5 * Math.Log(totalRAMGB)) + 40));
            if (maintenanceWorkMem > maintenanceWorkMemCap) maintenanceWorkMem = maintenanceWorkMemCap;
            config += $"maintenance_work_mem = {maintenanceWorkMem}MB\n";

            // Example for 8 cores: max_parallel_workers 8, per gather 4, maintenance max(2, 2) =
            // 2, and worker processes max(8, 8 + 4) = 12. The +4 keeps max_worker_processes above
            // max_parallel_workers on every core count.
            int maxParallelWorkers = Math.Min(16, Math.Max(2, coresPg));
            int maxParallelWorkersPerGather = Math.Min(8, Math.Max(2, coresPg / 2));
            int maxParallelMaintenanceWorkers = Math.Min(4, Math.Max(2, coresPg / 4));
            int maxWorkerProcesses = Math.Max(coresPg, maxParallelWorkers + 4); // extensions headroom
            config += $"max_worker_processes = {maxWorkerProcesses}\n";
            config += $"max_parallel_workers = {maxParallelWorkers}\n";
            config += $"max_parallel_workers_per_gather = {maxParallelWorkersPerGather}\n";
            config += $"max_parallel_maintenance_workers = {maxParallelMaintenanceWorkers}\n";
            config += $"# Paralelism: {coresPg} CPU → workers={maxParallelWorkers} (cap 16), per_gather={maxParallelWorkersPerGather} (cores/2), maintenance={maxParallelMaintenanceWorkers}, worker_processes={maxWorkerProcesses}\n";
            // shared_buffers is written from the numeric box as entered. The range from
            // ComputeSharedBuffersRange is only printed as a comment and does not clamp it.
            int sharedBuffersInt = Convert.ToInt32(Math.Round(sharedBuffersNumericUpDown.Value));
            (int Min, int Default, int Max) sbRange = ComputeSharedBuffersRange(ramMB);
            config += $"shared_buffers = {sharedBuffersInt}MB\n";
            config += $"# Tier range pentru {ramMB / 1024}GB RAM: {sbRange.Min}-{sbRange.Max}MB (default {sbRange.Default}MB). Sursa: EDB Harnessing Shared Buffers 2024 + pgdba.org 2025.\n";
            // The server is set to listen on every interface; client access is then governed by
            // pg_hba.conf, which this method does not write.
            config += "listen_addresses = '*'\n";
            config += $"max_connections = {maxConnections}\n";

            // SSL Detection - check for certificates in database directory
            bool sslCertExists = System.IO.File.Exists(System.IO.Path.Combine(directory, "server.crt"));
            bool sslKeyExists = System.IO.File.Exists(System.IO.Path.Combine(directory, "server.key"));
            // SSL is turned on only when both server.crt and server.key exist in the database
            // directory. The off comment lists whichever of the two is missing.
            if (sslCertExists && sslKeyExists)
            {
                config += "ssl = on\n";
                config += $"# SSL activat automat: server.crt si server.key gasite in {directory}\n";
            }
            else
            {
                config += "ssl = off\n";
                config += $"# SSL dezactivat: lipsesc certificate ({(sslCertExists?"":"server.crt ")}{(sslKeyExists?"":"server.key ")}) din {directory}\n";
            }

            // === max_locks_per_transaction DINAMIC (bazat pe nr tabele detectate) ===
            int dynamicEstimatedTables = 0;
            // Uses a separate short-lived connection. Any failure, including no connection string
            // or a failed query, leaves the count at 0, which selects the fixed default below.
            if (Flags.EsteConectat)
            {
                try
                {
                    using (var conn = new Npgsql.NpgsqlConnection(GetConnectionString()))
                    {
                        conn.Open();
                        using (var cmd = new Npgsql.NpgsqlCommand(
                            "SELECT count(*) FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog','information_schema')", conn))
                        {
                            dynamicEstimatedTables = Convert.ToInt32(cmd.ExecuteScalar());
                        }
                    }
                }
                catch { /* Silently fail - use safe default */ }
            }

            // Calculeaza valoare dinamica: formula standard
            int dynamicLocksPerTransaction;
            // Rounds a third of the table count up to the next multiple of 64, then clamps it to
            // 256–2048. Example: 900 tables gives 300 / 64 = 4, plus 1, times 64 = 320; 100 tables
            // gives (0 + 1) × 64 = 64, raised to 256.
            if (dynamicEstimatedTables > 0)
                dynamicLocksPerTransaction = Math.Min(2048, Math.Max(256, (dynamicEstimatedTables / 3 / 64 + 1) * 64));
            else
                dynamicLocksPerTransaction = 512; // Safe default pentru ERP cu ~50-100 tabele + 10 extensii

            config += $"max_locks_per_transaction = {dynamicLocksPerTransaction}\n";
            if (dynamicEstimatedTables > 0)
                config += $"# Detectat {dynamicEstimatedTables} tabele in schema — {(dynamicEstimatedTables > 500 ? "schema mare, lock table generos" : "schema standard")}\n";
            // Predicate locks get half of the regular lock value, so 320 gives 160 and the default
            // 512 gives 256.
            config += $"max_pred_locks_per_transaction = {dynamicLocksPerTransaction / 2}\n";
            config += "deadlock_timeout = 1s\n";
            config += "log_lock_waits = on\n";  // Critic: vizibilitate diagnosticare blocaje ERP
            // The lock wait limit is 15 s on SSD and 30 s on HDD.
            config += esteSSD ? "lock_timeout = 15s\n" : "lock_timeout = 30s\n";
            // timeout-urile vor fi setate pe roluri specifice
            config += $"idle_in_transaction_session_timeout = 0\n";
            config += $"idle_session_timeout = 0\n";
            config += $"statement_timeout = 0\n";
            config += "\n";
            // TCP keepalives - detecteaza conexiuni moarte
            config += "# Detectie conexiuni moarte (inlocuieste idle_in_transaction_session_timeout)\n";
            // With these values a dead peer is declared after 60 s idle plus 3 unanswered probes
            // 10 s apart, about 90 s in total.
            config += "tcp_keepalives_idle = 60\n";      // 60s idle inainte de prima sonda keepalive
            config += "tcp_keepalives_interval = 10\n";  // 10s intre sondele keepalive
            config += "tcp_keepalives_count = 3\n";       // 3 sonde fara raspuns = conexiune moarta (~90s detectie)
            // client_connection_check_interval - DOAR Linux
            if (!rBWindows.Checked)
            {
                config += "client_connection_check_interval = 5000\n";  // Linux: detect client disconnect early
            }
            config += "\n";
            config += "# TCP keepalives: detecteaza crash app/network drop in ~90s fara a ucide utilizatori legitimi lenti\n";
            config += "# idle_in_transaction/idle_session_timeout=0: nu mai ucide sesiuni pe baza de timp (cauza DEALLOCATE obsesiv cu FireDAC)\n";
            config += "# statement_timeout=0 global, setati per sesiune: SET statement_timeout = '300s'; sau per rol: ALTER ROLE app_user SET statement_timeout = '300s';\n";

            // Check pg_stat_statements extension availability
            bool pgStatAvailable = false;
            // A second independent connection checks whether the extension is available on the
            // server. A null scalar (no row) or any exception leaves it false.
            if (Flags.EsteConectat)
            {
                try
                {
                    using (var conn = new Npgsql.NpgsqlConnection(GetConnectionString()))
                    {
                        conn.Open();
                        using (var cmd = new Npgsql.NpgsqlCommand(
                            "SELECT 1 FROM pg_available_extensions WHERE name = 'pg_stat_statements'", conn))
                        {
                            pgStatAvailable = cmd.ExecuteScalar() != null;
                        }
                    }
                }
                catch { /* Silently fail */ }
            }

            // When it is unavailable the preload line is still emitted, but commented out with
            // install steps, so a stripped client file loses both, depending on
            // StripComentariiPastreazaGrupare.
            if (pgStatAvailable)
            {
                config += "shared_preload_libraries = 'pg_stat_statements'\n";
            }
            else
            {
                config += "# shared_preload_libraries = 'pg_stat_statements'\n";
                config += "# ATENTIE: pg_stat_statements NU este instalat pe server! Decomentati DOAR dupa:\n";
                config += "#   1. Verificati: SELECT * FROM pg_available_extensions WHERE name = 'pg_stat_statements';\n";
                config += "#   2. Daca lipseste, instalati contrib: apt install postgresql-XX-contrib (Linux) sau reinstalati cu optiunea contrib (Windows)\n";
                config += "#   3. Decomentati linia shared_preload_libraries si restartati PostgreSQL\n";
                config += "#   4. Apoi: CREATE EXTENSION pg_stat_statements;\n";
            }

            // pg_stat_statements tier: top-level vs all (by RAM)
            string pgStatTrack;
            int pgStatMax;
            string pgStatOptimProfile;
            // Tracking level and entry count follow RAM: 16 GB or more gives all/20000, 8 to 16 GB
            // gives all/10000, and less gives top/5000. They are written as live settings only
            // when the extension was found.
            if (ramMB >= 16384)
            {
                pgStatTrack = "all";
                pgStatMax = 20000;
                pgStatOptimProfile = $"productie mare (RAM={ramMB/1024}GB >= 16GB) | track=all pentru vizibilitate completa functii/triggere";
            }
            else if (ramMB >= 8192)
            {
                pgStatTrack = "all";
                pgStatMax = 10000;
                pgStatOptimProfile = $"productie (RAM={ramMB/1024}GB >= 8GB) | track=all pentru vizibilitate completa functii/triggere";
            }
            else
            {
                pgStatTrack = "top";
                pgStatMax = 5000;
                pgStatOptimProfile = $"dezvoltare/test (RAM={ramMB/1024}GB < 8GB) | track=top pentru overhead redus";
            }

            if (pgStatAvailable)
            {
                config += $"pg_stat_statements.track = {pgStatTrack}\n";
                config += $"pg_stat_statements.max = {pgStatMax}\n";
                config += $"# Profil pg_stat_statements: {pgStatOptimProfile}\n";
            }
            else
            {
                config += $"# pg_stat_statements.track = {pgStatTrack}\n";
                config += $"# pg_stat_statements.max = {pgStatMax}\n";
                config += $"# Profil pg_stat_statements: {pgStatOptimProfile} (decomentati dupa instalare extensie)\n";
            }

            // log_min_messages = warning (default): logheaza DOAR WARNING/ERROR/FATAL/PANIC
            config += "log_min_messages = warning\n";
            // log_min_duration: tier by RAM (logheaza queries lente pentru diagnostic)
            int logMinDuration;
            // Slow-query logging threshold: more RAM gives a lower threshold, so larger machines
            // log more statements. Example: 24 GB gives 1000 ms.
            if (ramMB >= 65536)      logMinDuration = 500;    // 64GB+: logheaza tot peste 500ms
            else if (ramMB >= 32768) logMinDuration = 750;    // 32-64GB: logheaza peste 750ms
            else if (ramMB >= 16384) logMinDuration = 1000;   // 16-32GB: standard
            else                          logMinDuration = 1500;   // < 16GB: doar cele mai lente
            config += $"log_min_duration_statement = {logMinDuration}\n";
            config += "log_checkpoints = on\n";   // Critic: diagnosticare spike WAL
            config += "log_statement = none\n";   // Default: none. Productie cu APM externa (Datadog/NewRelic): 'ddl' sau 'mod' cu log_min_duration_statement propriu, nu global 'all' care loggheza tot trafic
            config += "log_destination = 'stderr'\n";          // log_destination = 'stderr' — logging_collector scrie fisier local
            config += "logging_collector = on\n";
            config += "log_directory = 'log'\n";
            // Files rotate daily with no size-based rotation, and truncation is off, so a
            // same-named file is appended to.
            config += "log_filename = 'postgres-%Y.%m.%d.log'\n";
            config += "log_truncate_on_rotation = off\n";
            config += "log_rotation_age = 1d\n";  // Pentru prod high-traffic se poate seta 6h-12h
            config += "log_rotation_size = 0\n";
            // === LOCALE SI INTERNATIONALIZARE: detectate din OS curent ===
            config += "\n# --- LOCALE SI INTERNATIONALIZARE ---\n";

            // 1. Timezone din OS (DetecteazaTimezonePostgreSQL)
            string pgTimezone = DetecteazaTimezonePostgreSQL();
            config += $"TimeZone = '{pgTimezone}'\n";
            config += $"log_timezone = '{pgTimezone}'\n";

            // 2. DateStyle din CurrentCulture.DateTimeFormat.ShortDatePattern
            //    Exemple: "dd.MM.yyyy"→"iso,dmy" | "MM/dd/yyyy"→"iso,mdy" | "yyyy.MM.dd"→"iso,ymd"
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            string shortDatePattern = culture.DateTimeFormat.ShortDatePattern; // ex: "dd.MM.yyyy", "M/d/yyyy"
            string dateStyle;
            // Only the first character of the short date pattern is checked, case-insensitively:
            // "dd.MM.yyyy" gives dmy, "yyyy.MM.dd" gives ymd, and anything else, such as
            // "M/d/yyyy", gives mdy.
            if (shortDatePattern.StartsWith("d", StringComparison.OrdinalIgnoreCase))
                dateStyle = "iso, dmy";   // Day first: 28.08.2016, 28/08/2016 — Europa
            else if (shortDatePattern.StartsWith("y", StringComparison.OrdinalIgnoreCase))
                dateStyle = "iso, ymd";   // Year first: 2016.08.28
            else
                dateStyle = "iso, mdy";   // Month first: 08/28/2016 — US
            config += $"DateStyle = '{dateStyle}'\n";

            // 3. Locale OS reale (nu hardcodate)
            string cultureName = culture.Name; // ex: "ro-RO", "en-US", "de-DE"

            // Pe Windows PG foloseste nume de forma Language_Region.CodePage (ex: "Romanian_Romania.1250"), nu BCP-47
            string pgLocale;
            // On Windows the locale is built as parent culture English name, region English name
            // and ANSI code page. If building the RegionInfo throws, for example for a culture
            // with no region, it falls back to the culture's English name and code page.
            if (rBWindows.Checked)
            {
                // LanguageName = "Romanian", "English", "German", ...
                // RegionName = "Romania", "United States", "Germany", ...
                // ANSICodePage = pagina de cod ANSI a culturii curente
                string langName = culture.TextInfo.CultureName.Replace("-","_");
                try
                {
                    string parsename = culture.Parent.EnglishName; // "Romanian" din "ro-RO"
                    string regionName = new System.Globalization.RegionInfo(culture.Name).EnglishName; // "Romania"
                    int acpCode = culture.TextInfo.ANSICodePage;   // 1250 pentru Romanian, 1252 English
                    pgLocale = $"{parsename}_{regionName}.{acpCode}";
                }
                catch
                {
                    pgLocale = $"{culture.EnglishName}.{culture.TextInfo.ANSICodePage}";
                }
            }
            else
            {
                // Linux UTF-8
                pgLocale = cultureName.Replace("-", "_") + ".UTF-8";
            }

            // 4. Locale pentru mesaje, moneda, numere si timp
            config += $"lc_messages = '{pgLocale}'\n";
            config += $"lc_monetary = '{pgLocale}'\n";
            config += $"lc_numeric = '{pgLocale}'\n";
            config += $"lc_time = '{pgLocale}'\n";

            // 5. Default text search config
            config += "default_text_search_config = 'pg_catalog.simple'\n";

            // 6. NOTA IMPORTANTA: lc_collate/lc_ctype sunt READ-ONLY dupa initdb
            //    Se seteaza la instalare BD, nu modificabil prin ALTER SYSTEM / postgresql.conf reload
            config += "# NOTA: LC_COLLATE si LC_CTYPE se seteaza doar la initdb, nu pot fi schimbate ulterior!\n";

            config += $"# Locale detectat din OS: cultura={cultureName}, timezone={pgTimezone}\n";

            // Parametri.txt is overwritten on each run; File.WriteAllText throws if the directory
            // does not exist, and nothing here catches that.
            string path = System.IO.Path.Combine(directory, "Parametri.txt");
            // Sterge liniile '# ...' pentru clienti; pe domeniul intern pastreaza comentariile
            bool isInternalDev = false;
            // The internal-domain check compares the machine's DNS domain name, ignoring case,
            // against a fixed name. Any exception leaves it false, so such machines get the
            // stripped output.
            try { isInternalDev = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName.Equals("intern.example", StringComparison.OrdinalIgnoreCase); } catch { }
            string configFinal = isInternalDev ? config : StripComentariiPastreazaGrupare(config);
            System.IO.File.WriteAllText(path, configFinal);

            // ===== GENERARE FIȘIER COMENTARII SEPARAT =====
            // ARHITECTURĂ: Parametri.txt = doar chei=valori (pentru applyToDatabase/executăSet/psql)
            //              Comentarii.txt = tooltip-uri, warning-uri MB/GB, exemple (pentru VERIFICĂ UI)
            if (isInternalDev)
            {
                try
                {
                    string comentariiPath = System.IO.Path.Combine(directory, "Comentarii.txt");
                    string comentariiContent = GetComentariiContent();
                    System.IO.File.WriteAllText(comentariiPath, comentariiContent);
                }
                catch { /* Comentarii.txt este optional */ }
            }

            // ===== VERIFICARE PARAMETRI DUPĂ GENERARE FIȘIER =====
            if (Flags.EsteConectat)
            {
                var raspunsVerificare = MessageBox.Show(
                    "Fișierul Parametri.txt a fost generat cu succes!\n\n" +
                    $"Locație: {path}\n\n" +
                    "Doriți să verificăm parametrii înainte de a-i aplica?\n" +
                    "(Verificare prin pg_settings — nu modifică nimic pe server)",
                    "Verificare Parametri",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (raspunsVerificare == DialogResult.Yes)
                {
                    ValidateParametri(path, ramMB, maxConnections);
                    return; // Utilizatorul va reveni la UI
                }
            }
            else
            {
                MessageBox.Show("Fișierul Parametri.txt a fost generat cu succes!\n\nLocație: " + path);
            }
        }
    }
}
