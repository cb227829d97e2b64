namespace ToolPostgresConf;

public partial class FormPrincipala : Form
{
    /// <summary>
    ///     Returnează parametri ordonați și grupați logic pentru afișare clară
    /// </summary>
    private List<(string Parametru, string Grup, string Valoare, string Explicatie)> GetParametriOrdonati()
    {
        var parametri = new List<(string Parametru, string Grup, string Valoare, string Explicatie)>();

        // Detectare CPU o dată pentru toți parametrii paraleli
        var cpuCount = Environment.ProcessorCount;

        // GRUP: MEMORIE
        var sharedBuffers = (int)sharedBuffersNumericUpDown.Value;
        // The control holds MB, and a unitless shared_buffers is read in 8 kB pages, so MB × 128
        // gives pages. For example, 4096 MB becomes 524288 pages.
        parametri.Add(("shared_buffers", "MEMORIE", (sharedBuffers * 128).ToString(), FormatMB(sharedBuffers)));

        var effectiveCacheSize = (int)effectiveCacheSizeNumericUpDown.Value;
        parametri.Add(("effective_cache_size", "MEMORIE", (effectiveCacheSize * 128).ToString(),
            FormatMB(effectiveCacheSize)));

        // Calcul work_mem dinamic: bazat pe RAM (total sau disponibil)
        var ramMB = 0L;
        var ramText = rBTotalRAM.Checked ? textBoxMemorieRAMTotala.Text : textBoxMemorieRAMDisponibila.Text;
        if (long.TryParse(ramText.Replace(",", "."), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var ramParsed))
            ramMB = ramParsed;

        var maxConns = (int)maxConnectionsNumericUpDown.Value;
        var shBuf = (double)sharedBuffersNumericUpDown.Value; // MB

        // Calcul: (RAM - shared_buffers) / (max_connections * 3)
        // Împărțit la 3 pentru că o query poate avea: 1 sort + 2 hash joins
        // Pentru OLTP/ERP standard: 8-16MB | OLTP heavy: 32-64MB | Analytical: 64-256MB
        var workMemCandidate = ramMB > 0 ? (ramMB - shBuf) / (maxConns * 3.0) : 64;
        // work_mem is (RAM − shared_buffers) / (max_connections × 3), clamped to 4..2047 MB. For
        // 16384 MB RAM, 4096 MB shared_buffers and 100 connections: 12288 / 300 = 40.96, truncated
        // to 40 MB. When RAM could not be parsed (ramMB = 0), the candidate is 64 MB.
        var workMemMB = Math.Max(4, Math.Min(2047, (int)workMemCandidate));
        // PostgreSQL reads a unitless work_mem as kB, so 40 MB is written as 40960.
        parametri.Add(("work_mem", "MEMORIE", (workMemMB * 1024).ToString(), $"{workMemMB} MB"));

        // maintenance_work_mem: 256MB-2GB pentru VACUUM, CREATE INDEX
        var ramGB = ramMB / 1024.0;
        // The curve grows with the log of RAM in GB. 16 GB gives 82.5 × ln 16 + 40 ≈ 268 MB, and
        // 64 GB gives about 383 MB. Under about 3 GB the result falls below 256 or goes negative,
        // and the clamp on the next line lifts it back to 256. With no RAM read, 256 is used
        // directly.
        var maintenanceWorkMemMB = ramMB > 0 ? (int)(82.5 * Math.Log(ramGB) + 40) : 256;
        maintenanceWorkMemMB = Math.Max(256, Math.Min(maintenanceWorkMemMB, 2047)); // 256MB-2GB
        parametri.Add((
            "maintenance_work_mem", "MEMORIE", (maintenanceWorkMemMB * 1024).ToString(), $"{maintenanceWorkMemMB} MB"));

        // temp_buffers: buffere temporare pentru tabele temporare per sesiune
        // Configurabil prin SliderTempBuffer (MB), convertit în pagini de 8kB pentru PG
        // Default: 8 MB | ERP desktop: 8-16 MB | OLTP heavy/rapoarte: 32-64 MB
        var tempBuffers = SliderTempBuffer.Value;
        parametri.Add(("temp_buffers", "MEMORIE", (tempBuffers * 128).ToString(), $"{tempBuffers} MB"));

        // GRUP: QUERY PLANNER
        // geqo_threshold — dacă join_collapse_limit >= geqo_threshold, GEQO poate fi declanșat fals
        var geqoThreshold = cpuCount switch
        {
            > 24 => 20, // CPU puternic → GEQO se activează târziu
            > 16 => 18,
            > 8 => 16,
            > 4 => 14,
            _ => 12 // CPU slab → GEQO mai devreme
        };
        // join_collapse_limit: 16 pentru query-uri complexe, altfel 8 (recomandare oficială PG)
        // Forțez geqo_threshold peste join_collapse_limit
        var joinCollapseLimit = 8;
        if (checkBoxOptimizareQueryComplex.Checked) joinCollapseLimit = 16;
        // GEQO must start only above the collapse limit. For example, 4 CPUs give a threshold of
        // 12, and with the complex-query option the limit is 16, so the threshold is lifted to 18.
        if (geqoThreshold <= joinCollapseLimit) geqoThreshold = joinCollapseLimit + 2; // Asigură geqoThreshold > joinCollapseLimit
        parametri.Add(("geqo_threshold", "QUERY PLANNER", geqoThreshold.ToString(), $"{geqoThreshold} (CPU={cpuCount})"));

        // geqo — activ, compatibil cu join_collapse_limit=16
        parametri.Add(("geqo", "QUERY PLANNER", "on", "on"));
        // This must match joinCollapseLimit above, because geqo_threshold was adjusted against
        // that value.
        var joinCollapseLimitVal = checkBoxOptimizareQueryComplex.Checked ? 16 : 8;
        parametri.Add(("join_collapse_limit", "QUERY PLANNER", joinCollapseLimitVal.ToString(), joinCollapseLimitVal.ToString()));
        parametri.Add(("from_collapse_limit", "QUERY PLANNER", joinCollapseLimitVal.ToString(), joinCollapseLimitVal.ToString()));
        parametri.Add(("enable_nestloop", "QUERY PLANNER", "on", "on"));
        parametri.Add(("enable_hashjoin", "QUERY PLANNER", "on", "on"));
        parametri.Add(("enable_mergejoin", "QUERY PLANNER", "on", "on"));
        parametri.Add(("enable_seqscan", "QUERY PLANNER", "on", "on"));

        // hash_mem_multiplier — multiplicatorul de memorie per operație HashAgg/HashJoin peste work_mem
        // Tiered: ≥16GB→4.0, ≥8GB→3.0, <8GB→2.0
        double hashMemMultiplier;
        if (ramMB >= 16384)
            hashMemMultiplier = 4;      // 16GB+
        else if (ramMB >= 8192)
            hashMemMultiplier = 3;      // 8-15GB
        else
            hashMemMultiplier = 2;      // <8GB
        // The invariant culture keeps the decimal point, so the value is "4.0" even under a
        // culture that uses a comma.
        var hashMemVal = hashMemMultiplier.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        parametri.Add(("hash_mem_multiplier", "QUERY PLANNER", hashMemVal, hashMemVal));

        // plan_cache_mode — controlează cache-ul de planuri pentru PREPARE
        // auto   → PG decide singur (valoarea implicită)
        // force_custom → fiecare execuție primește plan specific
        parametri.Add(("plan_cache_mode", "QUERY PLANNER", "auto", "auto"));

        // default_statistics_target — scalat cu RAM
        // 100 = implicit PG | 200 = mai multă precizie | 300 = complexitate mare
        var statisticsTarget = 100;
        if (ramMB > 0)
        {
            // Integer division truncates, so 8191 MB counts as 7 GB and keeps the default of 100.
            // Exactly 8 GB already gives 200.
            var ramGBStatistics = ramMB / 1024;
            if (ramGBStatistics > 32) // > 32GB RAM
                statisticsTarget = 300;
            else if (ramGBStatistics >= 8) // 8-32GB RAM
                statisticsTarget = 200;
        }

        parametri.Add(("default_statistics_target", "QUERY PLANNER", statisticsTarget.ToString(), statisticsTarget.ToString()));

        // GRUP: PARALELISM
        var workersCalc = Math.Min(16, Math.Max(2, cpuCount));
        var perGatherCalc = Math.Min(8, Math.Max(2, cpuCount / 2));
        var maintCalc = Math.Min(4, Math.Max(2, cpuCount / 4));

        // For 12 CPUs: max_parallel_workers = 12, per_gather = 6, maintenance = 3, and
        // max_worker_processes = max(12, 16) = 16. This keeps at least 4 worker slots beyond the
        // parallel pool. With 1 CPU every value is lifted to its floor of 2.
        var maxWorkerProcesses = Math.Max(cpuCount, workersCalc + 4);
        parametri.Add(("max_worker_processes", "PARALELISM", maxWorkerProcesses.ToString(),
            maxWorkerProcesses.ToString()));
        parametri.Add(("max_parallel_workers", "PARALELISM", workersCalc.ToString(), workersCalc.ToString()));
        parametri.Add(("max_parallel_workers_per_gather", "PARALELISM", perGatherCalc.ToString(),
            perGatherCalc.ToString()));
        parametri.Add(("max_parallel_maintenance_workers", "PARALELISM", maintCalc.ToString(), maintCalc.ToString()));

        // parallel_tuple_cost și parallel_setup_cost:
        // Când OPTIMIZARE QUERY COMPLEX = ON: cost mic → PG preferă paralelism agresiv pentru query-uri complexe
        // Când OPTIMIZARE QUERY COMPLEX = OFF: valori mai conservatoare pentru OLTP
        var parallelSetupCostVal = Math.Max(50, cpuCount * 2);
        var parallelSetupCostValOltp = Math.Max(100, cpuCount * 8);
        // For 8 CPUs, the complex-query cost is 0.5 / 8 = 0.0625, written as "0.063" with F3. The
        // OLTP cost is 1 / 8 = 0.125.
        var parallelTupleCostVal = Math.Max(0.005, 0.5 / cpuCount);
        var parallelTupleCostValOltp = Math.Max(0.01, 1.0 / cpuCount);

        var parallelTupleCost = checkBoxOptimizareQueryComplex.Checked
            ? parallelTupleCostVal.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)
            : parallelTupleCostValOltp.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
        parametri.Add(("parallel_tuple_cost", "PARALELISM", parallelTupleCost, parallelTupleCost));

        var parallelSetupCost = checkBoxOptimizareQueryComplex.Checked
            ? parallelSetupCostVal.ToString()
            : parallelSetupCostValOltp.ToString();
        parametri.Add(("parallel_setup_cost", "PARALELISM", parallelSetupCost, parallelSetupCost));

        // min_parallel_table_scan_size și min_parallel_index_scan_size:
        // Mai multe core-uri → prag mai mic → paralelism mai devreme
        string tableScanSize, indexScanSize;
        if (cpuCount > 8)
            (tableScanSize, indexScanSize) = ("2MB", "128kB"); // > 8 cores
        else if (cpuCount > 4)
            (tableScanSize, indexScanSize) = ("4MB", "256kB");
        else
            (tableScanSize, indexScanSize) = ("8MB", "512kB");
        parametri.Add(("min_parallel_table_scan_size", "PARALELISM", tableScanSize, tableScanSize));
        parametri.Add(("min_parallel_index_scan_size", "PARALELISM", indexScanSize, indexScanSize));

        // GRUP: WAL / CHECKPOINT
        var walBuffersVal = (int)sharedBuffersNumericUpDown.Value / 32;
        var walBuffError = ramMB >= 16384 ? 64 : ramMB >= 8192 ? 32 : 16;
        var walBuffersCalc = Math.Max(1, Math.Min(walBuffError, walBuffersVal));
        // PostgreSQL reads a unitless wal_buffers as 8 kB pages, so 16 MB is written as 2048.
        parametri.Add(("wal_buffers", "WAL / CHECKPOINT", (walBuffersCalc * 128).ToString(), $"{walBuffersCalc} MB"));

        var minWalSize = SliderMinWalSize.Value;
        parametri.Add(("min_wal_size", "WAL / CHECKPOINT", minWalSize.ToString(), $"{minWalSize} MB"));

        var maxWalSize = SliderMaxWalSize.Value;
        parametri.Add(("max_wal_size", "WAL / CHECKPOINT", maxWalSize.ToString(), FormatMB(maxWalSize)));

        // checkpoint_timeout:
        // >= 16384 MB RAM → 15 min | >= 8192 MB → 10 min | < 8192 MB → 5 min
        var checkpointTimeout = ramMB >= 16384 ? 15 : ramMB >= 8192 ? 10 : 5;
        parametri.Add(("checkpoint_timeout", "WAL / CHECKPOINT", $"{checkpointTimeout}min",
            $"{checkpointTimeout} min (automat)"));

        parametri.Add(("checkpoint_completion_target", "WAL / CHECKPOINT", "0.9", "0.9"));

        // wal_level=replica: baza pentru orice replicare viitoare (HA standby, logical replication)
        parametri.Add(("wal_level", "WAL / CHECKPOINT", "replica", "replica"));

        // wal_compression: comprimă WAL records înainte de scriere — reduce I/O la preț mic CPU
        parametri.Add(("wal_compression", "WAL / CHECKPOINT", "on", "on"));

        // wal_sync_method: Windows=open_datasync | Linux/ext4=fdatasync
        var walSyncMethodVal = rBWindows.Checked ? "open_datasync" : "fdatasync";
        parametri.Add(("wal_sync_method", "WAL / CHECKPOINT", walSyncMethodVal, walSyncMethodVal));

        // synchronous_commit: on=durabilitate WAL | off=performanță
        var syncCommitVal = checkBoxSynchronousCommit.Checked ? "on" : "off";
        parametri.Add(("synchronous_commit", "WAL / CHECKPOINT", syncCommitVal, syncCommitVal));

        // huge_pages: valoarea aleasă, implicit try
        var hugePagesVal = comboBoxHugePages.SelectedItem?.ToString() ?? "try";
        parametri.Add(("huge_pages", "WAL / CHECKPOINT", hugePagesVal, hugePagesVal));

        // wal_writer_delay: SSD=100ms | HDD=200ms
        var isSSD = discTestat
            ? discEsteSSD
            : textBoxTipDisc.Text.ToUpper().Contains("SSD") || textBoxTipDisc.Text.ToUpper().Contains("NVME") ||
              textBoxTipDisc.Text.ToUpper().Contains("SOLID");
        var walWriterDelay = isSSD ? 100 : 200;
        parametri.Add(("wal_writer_delay", "WAL / CHECKPOINT", walWriterDelay.ToString(), $"{walWriterDelay} ms"));

        // effective_io_concurrency: 0 pe Windows | valoarea din slider în rest
        var effIoConcVal = SliderEffectiveIOConcurrency.Value;
        // The server's OS is the Windows/Linux choice, as for the other OS-dependent settings.
        if (rBWindows.Checked) effIoConcVal = 0;
        parametri.Add(("effective_io_concurrency", "I/O", effIoConcVal.ToString(), effIoConcVal.ToString()));

        // random_page_cost: SSD=1.1 | HDD=4.0
        var randomPageCost = isSSD ? "1.1" : "4.0";
        parametri.Add(("random_page_cost", "I/O", randomPageCost, randomPageCost));

        parametri.Add(("seq_page_cost", "I/O", "1.0", "1.0"));

        // PostgreSQL default-urile sunt 0.01 / 0.005 / 0.0025
        parametri.Add(("cpu_tuple_cost", "I/O", "0.01", "0.01 (default PG)"));
        parametri.Add(("cpu_index_tuple_cost", "I/O", "0.005", "0.005 (default PG)"));
        parametri.Add(("cpu_operator_cost", "I/O", "0.0025", "0.0025 (default PG)"));

        // GRUP: BGWRITER
        var bgwriterDelay = isSSD ? 100 : 200;
        parametri.Add(("bgwriter_delay", "BGWRITER", bgwriterDelay.ToString(), $"{bgwriterDelay} ms"));

        // bgwriter_lru_maxpages: crește pe SSD cu RAM mare
        // >= 16384: 400 | >= 8192: 200 | < 8192 sau HDD: 100
        int bgMaxPages;
        // Unknown RAM (0) keeps 100 pages even on SSD.
        if (isSSD && ramMB > 0)
        {
            if (ramMB >= 16384) bgMaxPages = 400;
            else if (ramMB >= 8192) bgMaxPages = 200;
            else bgMaxPages = 100;
        }
        else
        {
            bgMaxPages = 100;
        }
        parametri.Add(("bgwriter_lru_maxpages", "BGWRITER", bgMaxPages.ToString(), $"{bgMaxPages} pages"));

        // bgwriter_lru_multiplier: mai agresiv pe SSD, conservativ pe HDD
        var bgMultiplier = isSSD ? "4.0" : "2.0";
        // bgwriter_flush_after: Windows: 0 | Linux: 64 (512kB)
        var flushVal = rBWindows.Checked ? "0" : "64";
        var flushExplicatie = rBWindows.Checked ? "0 (default PG pe Windows)" : "64 (512kB pe Linux)";
        parametri.Add(("bgwriter_lru_multiplier", "BGWRITER", bgMultiplier, bgMultiplier));
        parametri.Add(("bgwriter_flush_after", "BGWRITER", flushVal, flushExplicatie));

        // GRUP: CONEXIUNI
        var maxConnectionsActual = (int)maxConnectionsNumericUpDown.Value;
        parametri.Add(("max_connections", "CONEXIUNI", maxConnectionsActual.ToString(),
            maxConnectionsActual.ToString()));

        // GRUP: TIMEOUT
        parametri.Add(("deadlock_timeout", "TIMEOUT", "1s", "1s"));
        parametri.Add(("log_lock_waits", "TIMEOUT", "on", "on (diagnoza contention)"));

        // lock_timeout: SSD=15s | HDD=30s
        var lockTimeout = isSSD ? "15s" : "30s";
        parametri.Add(("lock_timeout", "TIMEOUT", lockTimeout, lockTimeout));

        // GRUP: SESSION TIMEOUT (PostgreSQL 14+) — toate dezactivate
        // Conexiunile moarte sunt detectate prin TCP keepalives; statement_timeout se setează per sesiune/rol
        parametri.Add(("idle_in_transaction_session_timeout", "TIMEOUT", "0", "0 (dezactivat - TCP keepalives)"));
        parametri.Add(("idle_session_timeout", "TIMEOUT", "0", "0 (dezactivat - TCP keepalives)"));
        parametri.Add(("statement_timeout", "TIMEOUT", "0", "0 (dezactivat - per sesiune/rol)"));

        // GRUP: TCP KEEPALIVES (ERP desktop over internet)
        // Detectează conexiuni moarte în ~90s (60+10+10+10) vs ~2h fără keepalives
        parametri.Add(("tcp_keepalives_idle", "TCP KEEPALIVES", "60", "60s"));
        parametri.Add(("tcp_keepalives_interval", "TCP KEEPALIVES", "10", "10s"));
        parametri.Add(("tcp_keepalives_count", "TCP KEEPALIVES", "3", "3 (detectie ~90s)"));

        // client_connection_check_interval (PG 14+)
        // Detectează conexiuni moarte în timpul execuției unei query
        // Linux: 5000 = 5 secunde
        // Windows: 0 = dezactivat
        var clientConnCheckInterval = rBWindows.Checked ? "0" : "5000";
        var clientConnCheckComment = rBWindows.Checked ? "0 (Windows: nu suporta poll/epoll)" : "5000ms (PG 14+)";
        parametri.Add(("client_connection_check_interval", "TCP KEEPALIVES", clientConnCheckInterval, clientConnCheckComment));

        // GRUP: AUTOVACUUM
        parametri.Add(("autovacuum", "AUTOVACUUM", "on", "on"));

        // autovacuum_max_workers: CPU/4, între 2 și 6 — controlează câte tabele pot fi vacuumate simultan
        var autovacuumWorkers = Math.Min(6, Math.Max(2, cpuCount / 4));
        // autovacuum_max_workers is CPU/4 clamped to 2..6. For example, 16 CPUs give 4, and 40 or
        // more CPUs give 6.
        parametri.Add(("autovacuum_max_workers", "AUTOVACUUM", autovacuumWorkers.ToString(),
            $"{autovacuumWorkers} (CPU/{4})"));

        // autovacuum_naptime: delay între cicluri autovacuum — 5s peste 200 conexiuni, altfel 10s
        var naptime = maxConnectionsActual > 200 ? 5 : 10;
        parametri.Add(("autovacuum_naptime", "AUTOVACUUM", naptime.ToString(), $"{naptime} sec"));

        // autovacuum_vacuum_cost_limit: cat IO poate consuma autovacuum — scalat cu RAM + SSD/HDD
        // >=16GB + SSD: 2000 | >=16GB + HDD: 1200 | >=8GB + SSD: 1200 | >=8GB + HDD: 800 | <8GB: 400 (PG default implicit: 200)
        int vacuumCostLimit;
        // The checks run in order, so 16 GB or more wins over the 8 GB tiers. Less than 8 GB, or
        // unknown RAM, always gives 400.
        if (ramMB >= 16384 && isSSD) vacuumCostLimit = 2000;
        else if (ramMB >= 16384) vacuumCostLimit = 1200;
        else if (ramMB >= 8192 && isSSD) vacuumCostLimit = 1200;
        else if (ramMB >= 8192) vacuumCostLimit = 800;
        else vacuumCostLimit = 400;
        parametri.Add(("autovacuum_vacuum_cost_limit", "AUTOVACUUM", vacuumCostLimit.ToString(), vacuumCostLimit.ToString()));

        // autovacuum_vacuum_cost_delay: delay between vacuum cost units
        // SSD: 2ms (mai agresiv) | HDD: 10ms (conservativ)
        var vacuumCostDelay = isSSD ? "2" : "10";
        parametri.Add(("autovacuum_vacuum_cost_delay", "AUTOVACUUM", vacuumCostDelay,
            $"{vacuumCostDelay} ms"));

        // autovacuum_work_mem:
        // 512 MB (16GB RAM) | 256 MB (8-15GB RAM) | 128 MB (< 8GB RAM)
        var autovacuumWorkMemMB = ramMB >= 16384 ? 512 :
            ramMB >= 8192 ? 256 : 128;
        // PostgreSQL reads a unitless autovacuum_work_mem as kB, so 512 MB is written as 524288.
        parametri.Add(("autovacuum_work_mem", "AUTOVACUUM", (autovacuumWorkMemMB * 1024).ToString(),
            $"{autovacuumWorkMemMB} MB"));

        // GRUP: AUTOVACUUM TUNING — scale factor și praguri scalate invers cu RAM
        // > 32GB: vacuum 2%, analyze/insert 1% | > 8GB: vacuum 5%, analyze/insert 2% | restul: 10% / 5%
        string vSF, aSF, iSF;
        int vThr, aThr, iThr;
        if (ramMB > 0)
        {
            // Integer GB with strict comparisons: exactly 32 GB falls in the middle tier, and
            // exactly 8 GB falls in the lowest tier. This differs from default_statistics_target,
            // where 8 GB already counts as the higher tier.
            var ramGBAutovacuum = ramMB / 1024;
            if (ramGBAutovacuum > 32)
            {
                vSF = "0.02"; aSF = "0.01"; iSF = "0.01"; vThr = 25; aThr = 10; iThr = 100;
            }
            else if (ramGBAutovacuum > 8)
            {
                vSF = "0.05"; aSF = "0.02"; iSF = "0.02"; vThr = 25; aThr = 10; iThr = 200;
            }
            else
            {
                vSF = "0.1"; aSF = "0.05"; iSF = "0.05"; vThr = 50; aThr = 25; iThr = 500;
            }
        }
        else
        {
            // When RAM is unknown, the middle-tier values are used.
            vSF = "0.05"; aSF = "0.02"; iSF = "0.02"; vThr = 25; aThr = 10; iThr = 200;
        }

        // The percentage text is computed from the fixed strings chosen above, so the parse always
        // succeeds.
        parametri.Add(("autovacuum_vacuum_scale_factor", "AUTOVACUUM", vSF,
            $"{vSF} ({double.Parse(vSF, System.Globalization.CultureInfo.InvariantCulture) * 100}%)"));
        parametri.Add(("autovacuum_analyze_scale_factor", "AUTOVACUUM", aSF,
            $"{aSF} ({double.Parse(aSF, System.Globalization.CultureInfo.InvariantCulture) * 100}%)"));
        parametri.Add(("autovacuum_vacuum_threshold", "AUTOVACUUM", vThr.ToString(), $"{vThr} rows"));
        parametri.Add(("autovacuum_analyze_threshold", "AUTOVACUUM", aThr.ToString(), $"{aThr} rows"));
        parametri.Add(("autovacuum_vacuum_insert_scale_factor", "AUTOVACUUM", iSF,
            $"{iSF} ({double.Parse(iSF, System.Globalization.CultureInfo.InvariantCulture) * 100}%)"));
        parametri.Add(("autovacuum_vacuum_insert_threshold", "AUTOVACUUM", iThr.ToString(), $"{iThr} rows"));

        // GRUP: LOGGING — on/off switch + parametri
        if (checkBoxLogging.Checked)
        {
            // This 1000 ms value is replaced further down by a value scaled with RAM.
            parametri.Add(("log_min_duration_statement", "LOGGING", "1000", "1000 ms (1 sec)"));
            parametri.Add(("log_checkpoints", "LOGGING", "on", "on"));
            parametri.Add(("logging_collector", "LOGGING", "on", "on"));
            parametri.Add(("track_io_timing", "LOGGING", "on", "on (pentru EXPLAIN ANALYZE)"));
        }
        else
        {
            parametri.Add(("log_min_duration_statement", "LOGGING", "-1", "dezactivat (performanță)"));
            parametri.Add(("log_checkpoints", "LOGGING", "off", "off"));
            parametri.Add(("logging_collector", "LOGGING", "off", "off"));
            parametri.Add(("track_io_timing", "LOGGING", "off", "off (performanță)"));
        }

        // pg_stat_statements
        parametri.Add(("pg_stat_statements.track", "EXTENSII", "all", "all"));
        parametri.Add(("pg_stat_statements.max", "EXTENSII", "20000", "20000"));

        // GRUP: CONEXIUNI — shared_memory_type după tipul OS
        var shMemVal = rBWindows.Checked ? "windows" : "mmap";
        parametri.Add(("shared_memory_type", "CONEXIUNI", shMemVal, shMemVal));

        // listen_addresses mereu '*' acceptând conexiuni remote
        parametri.Add(("listen_addresses", "CONEXIUNI", "*", "'*' (retea ERP)"));

        // GRUP: CURSOR & QUERY PLANNER — cursor_tuple_fraction controlează preferința planner pentru fast-start plans
        var cursorTupleFrac = GetCursorTupleFraction();
        parametri.Add(("cursor_tuple_fraction", "QUERY PLANNER", cursorTupleFrac,
            $"{cursorTupleFrac} ({GetCursorProfilNume()})"));

        // max_pred_locks_per_transaction — 256
        parametri.Add(("max_pred_locks_per_transaction", "LOCK MANAGEMENT", "256", "max_locks/2"));

        // timezone + log_timezone — sistem+tip OS
        var pgTimezone = DetecteazaTimezonePostgreSQL();
        parametri.Add(("timezone", "LOCALE", pgTimezone, pgTimezone));
        parametri.Add(("log_timezone", "LOCALE", pgTimezone, pgTimezone));

        // datestyle — ISO+MDY/DMY/YMD din cultura sistem Windows
        var shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        // A short date pattern starting with d means day-first and y means year-first. Anything
        // else falls back to month-first.
        var datestyle = shortDatePattern.StartsWith("d", StringComparison.OrdinalIgnoreCase) ? "iso, dmy"
            : shortDatePattern.StartsWith("y", StringComparison.OrdinalIgnoreCase) ? "iso, ymd"
            : "iso, mdy";
        parametri.Add(("datestyle", "LOCALE", datestyle, datestyle));

        // log_min_duration_statement — scalat cu RAM: 500 / 750 / 1000 / 1500 ms
        var logMinDurationVal = ramMB >= 65536 ? 500 : ramMB >= 32768 ? 750 : ramMB >= 16384 ? 1000 : 1500;
        // The entry is replaced in place, so the row keeps its position among the logging rows.
        // For example, 32 GB gives 750 ms, and less than 16 GB gives 1500 ms.
        if (checkBoxLogging.Checked)
        {
            for (var i = 0; i < parametri.Count; i++)
                if (parametri[i].Parametru == "log_min_duration_statement")
                {
                    parametri[i] = ("log_min_duration_statement", "LOGGING", logMinDurationVal.ToString(),
                        $"{logMinDurationVal} ms (scalat RAM)");
                    break;
                }
        }

        return parametri;
    }

    private string FormatMB(int mb)
    {
        // The value is shown with one decimal in the current culture, so 1536 gives "1.5 GB".
        // Values below 1024 stay in whole MB.
        if (mb >= 1024)
        {
            var gb = mb / 1024.0;
            return $"{gb:F1} GB";
        }

        return $"{mb} MB";
    }

    /// <summary>
    ///     Compare valoarea actuală cu recomandarea și returnează info detaliat
    /// </summary>
    private (string status, string detalii, string culoare) CompareValuesEnhanced(
        string paramName, string valActualaRaw, string valRecomandataRaw, string unit, bool exista)
    {
        // A parameter missing on the server is reported as one to add, before any value
        // comparison.
        if (!exista) return ("+ Adaugă", "Parametru nou recomandat", "albastru");

        // Parametri trade-off: ambele valori sunt corecte, depinde de context
        string[] tradeoffParams = ["wal_compression", "synchronous_commit", "huge_pages"];

        // Valori booleane (on/off)
        if (valActualaRaw == "on" || valActualaRaw == "off")
        {
            if (valActualaRaw == valRecomandataRaw)
                return ("OK", "Fără modificare", "galben");
            if (tradeoffParams.Contains(paramName))
            {
                var tradeoff = paramName switch
                {
                    "wal_compression" => "Trade-off: on=↓I/O ↑CPU, off=↓CPU ↑I/O",
                    "synchronous_commit" => "Trade-off: on=sigur, off=rapid dar risc",
                    "huge_pages" => "Necesită config OS",
                    _ => "Depinde de context"
                };
                return ("ℹ Info", tradeoff, "galben");
            }

            return ("≠ Diferit", "Schimbă în: " + valRecomandataRaw, "rosu");
        }

        // -1 = default/necesită schimbare, unless -1 is also the recommendation
        if (valActualaRaw == "-1" && valRecomandataRaw != "-1")
            return ("⚙ Default", "Setează explicit: " + valRecomandataRaw, "albastru");

        // Valori identice
        if (valActualaRaw == valRecomandataRaw)
            return ("OK", "Valoare corectă", "galben");

        // Parametri categorice a căror valoare recomandată arată ce ar trebui setat
        string[] modoParams =
        [
            "plan_cache_mode", "wal_level", "pg_stat_statements.track",
            "synchronous_commit", "shared_memory_type", "listen_addresses", "datestyle", "wal_sync_method"
        ];

        // Categorical parameters stop here, so text values such as "replica" or "iso, dmy" never
        // reach numeric parsing.
        if (modoParams.Contains(paramName)) return ("⚠ Schimbă", "Recomandare: " + valRecomandataRaw, "verde");

        // Valori numerice — calcula direcție și magnitudine
        var valActualaNum = 0.0;
        var isNumericActual = double.TryParse(valActualaRaw.Replace(",", "."), System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture, out valActualaNum);

        var valRecomandataNum = 0.0;
        var isNumericRecommended = double.TryParse(valRecomandataRaw.Replace(",", "."),
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture, out valRecomandataNum);

        // Values carrying units, such as "4MB" or "15s", fail to parse and are reported only as
        // different, with no direction.
        if (!isNumericActual || !isNumericRecommended) return ("≠ Diferit", "Actual: " + valActualaRaw, "galben");

        var delta = valRecomandataNum - valActualaNum;
        var percentChange = 0.0;

        if (valActualaNum != 0 && Math.Abs(valActualaNum) > 0.001)
        {
            // The change is relative to the actual value and clamped to ±999 %. For example,
            // actual 100 and recommended 200 give +100 %.
            percentChange = delta / Math.Abs(valActualaNum) * 100;
            // Limitare rezonabilă pentru afișare
            percentChange = Math.Max(-999, Math.Min(999, percentChange));
        }
        else if (valRecomandataNum != 0)
        {
            // Moving from 0 (or nearly 0) to a nonzero value is reported as 100 %. Both values 0
            // leave 0 %, which reads as OK.
            percentChange = 100; // De la 0 la valoare mare = crește mult
        }

        // Prag de diferență pentru a ignora micile variații (< 5%)
        if (Math.Abs(percentChange) < 5) return ("OK", "Valoare apropiată", "galben");

        // Parametri la care valoarea mai MARE e BINE (crește recomandat)
        string[] mariIsBine =
        [
            "shared_buffers", "effective_cache_size",
            "work_mem", "maintenance_work_mem", "temp_buffers",
            "max_parallel_workers", "max_parallel_workers_per_gather", "max_parallel_maintenance_workers",
            "max_worker_processes",
            "wal_buffers", "min_wal_size", "max_wal_size", "checkpoint_completion_target",
            "checkpoint_timeout", "effective_io_concurrency", "geqo_threshold",
            "join_collapse_limit", "from_collapse_limit",
            "hash_mem_multiplier", "autovacuum_vacuum_cost_limit",
            "autovacuum_max_workers", "pg_stat_statements.max"
        ];

        // Parametri la care valoarea MAI MICĂ e BINE (scade recomandat)
        string[] miciBinue =
        [
            "random_page_cost", "seq_page_cost",
            "parallel_tuple_cost", "parallel_setup_cost",
            "autovacuum_naptime", "log_min_duration_statement"
        ];

        // The direction lists decide whether a gap means "can raise" or "already above".
        // Parameters in neither list fall through to the generic direction.
        if (mariIsBine.Contains(paramName))
        {
            if (delta > 0)
                return ("↑ Poate crește", $"Actual e cu {Math.Abs(percentChange):F0}% sub recomandat", "verde");
            return ("✓ Peste rec.", $"Actual e cu {Math.Abs(percentChange):F0}% peste recomandat", "galben");
        }

        if (miciBinue.Contains(paramName))
        {
            if (delta < 0) return ("↓ Poate scădea", $"Actual e cu {Math.Abs(percentChange):F0}% peste optim", "verde");
            return ("✓ Sub rec.", $"Actual e cu {Math.Abs(percentChange):F0}% sub recomandat", "galben");
        }

        // max_connections special — doar informativ
        if (paramName == "max_connections")
        {
            if (delta > 0)
                return ("ℹ Mai puține", "Actual: " + valActualaRaw + ", Recomandat: " + valRecomandataRaw, "galben");
            return ("ℹ Mai multe", $"Actual: {valActualaRaw}, Recomandat: {valRecomandataRaw}", "galben");
        }

        // Fallback: arată direcția generic
        if (delta > 0)
            return ("↑ Recomandare", "Crește la " + valRecomandataRaw, "verde");
        if (delta < 0)
            return ("↓ Recomandare", "Scade la " + valRecomandataRaw, "verde");

        return ("OK", "Valoare identică", "galben");
    }
}
