/*
 * Finds PostgreSQL tables with a lot of dead or free space and compacts them, sending every step
 * to a progress reporter. InitializeAsync must run first: it builds the shared data source, reads
 * the server version and makes sure pgstattuple is installed, and GetBloatedTablesAsync and
 * CompactTableAsync throw if it has not run. GetBloatedTablesAsync filters tables by size,
 * measures each one with pgstattuple and keeps those over the bloat threshold, and CompactAllAsync
 * passes the most reclaimable of them to CompactTableAsync. CompactTableAsync measures the table,
 * then compacts it with pg_repack if that extension is installed, or else with
 * CompactByRecreateAsync. After that it can run ANALYZE and REINDEX, and it measures the table
 * again. Each operation opens its own pooled connection from the data source, and Dispose releases
 * that data source.
 */
using System.Diagnostics;
using Npgsql;
using NpgsqlTypes;

namespace PgCompactTable;

/// <summary>
/// Core class for PostgreSQL table compaction
/// </summary>
public class PgTableCompactor : IDisposable
{
    /// <summary>
    /// Holds every threshold, filter, timeout and switch the methods read. The constructor rejects
    /// null, so it is always set.
    /// </summary>
    private readonly CompactOptions _options;
    /// <summary>
    /// Never null, because the constructor substitutes NullProgressReporter.Instance when no
    /// reporter is given. Every call site can therefore report without a null check.
    /// </summary>
    private readonly ICompactProgressReporter _reporter;
    /// <summary>
    /// Stays null until InitializeAsync runs. EnsureInitialized uses that null as its "not
    /// initialized" signal, and Dispose releases the data source.
    /// </summary>
    private NpgsqlDataSource? _dataSource;
    /// <summary>
    /// Set only by InitializeAsync. RebuildIndexesAsync and WaitForReplicationAsync dereference it
    /// with "!", so they depend on initialization having happened first.
    /// </summary>
    private PostgresVersion? _pgVersion;
    /// <summary>
    /// Makes Dispose a no-op after its first call.
    /// </summary>
    private bool _disposed;

    public PgTableCompactor(CompactOptions options, ICompactProgressReporter? reporter = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _reporter = reporter ?? NullProgressReporter.Instance;
    }

    /// <summary>
    /// Initializează conexiunea și detectează versiunea PostgreSQL
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // The data source pools connections. Every later operation opens and returns its own
        // connection from this pool instead of sharing one.
        _dataSource = NpgsqlDataSource.Create(_options.GetConnectionString());

        // This connection is used only for setup and goes back to the pool when the method ends.
        // CompactTableAsync therefore applies the session parameters again on the connection it
        // opens for itself.
        await using var conn = await _dataSource.OpenConnectionAsync(ct);
        
        // Detectează versiunea PostgreSQL
        _pgVersion = await GetPostgresVersionAsync(conn, ct);
        
        // Verifică/instalează pgstattuple
        await EnsurePgStatTupleAsync(conn, ct);
        
        // Setează parametri sesiune
        await SetSessionParametersAsync(conn, ct);
    }

    /// <summary>
    /// Obține lista tabelelor cu bloat semnificativ
    /// </summary>
    public async Task<List<TableBloatInfo>> GetBloatedTablesAsync(CancellationToken ct = default)
    {
        // Throws InvalidOperationException when InitializeAsync has not been called.
        EnsureInitialized();
        
        await using var conn = await _dataSource!.OpenConnectionAsync(ct);
        
        var tables = new List<TableBloatInfo>();
        
        // Query pentru a găsi tabelele cu dimensiuni mari
        var sql = @"
            SELECT 
                n.nspname as schema_name,
                c.relname as table_name,
                pg_total_relation_size(c.oid) as total_size
            FROM pg_class c
            JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE c.relkind = 'r'
                AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')
                AND (@schema IS NULL OR n.nspname = @schema)
                AND (@table IS NULL OR c.relname = @table)
                AND pg_total_relation_size(c.oid) >= @minSize
                AND (@maxSize = 0 OR pg_total_relation_size(c.oid) <= @maxSize)
            ORDER BY pg_total_relation_size(c.oid) DESC";

        // The query keeps only ordinary tables (relkind 'r') outside the system schemas, largest
        // first. A null schema or table parameter switches that filter off, and a maxSize of 0
        // means there is no upper bound. For example, MinTableSizeBytes of 1 MB with
        // MaxTableSizeBytes of 0 keeps every table of at least 1 MB.
        using var cmd = new NpgsqlCommand(sql, conn);
        // The type is given explicitly because the value may be DBNull. That keeps the parameter
        // typed as text inside the "@schema IS NULL" test.
        cmd.Parameters.Add(new NpgsqlParameter("schema", NpgsqlDbType.Text) 
        { 
            Value = (object?)_options.Schema ?? DBNull.Value 
        });
        cmd.Parameters.Add(new NpgsqlParameter("table", NpgsqlDbType.Text) 
        { 
            Value = (object?)_options.Table ?? DBNull.Value 
        });
        // AddWithValue infers the parameter types from the CLR types of the two option values.
        cmd.Parameters.AddWithValue("minSize", _options.MinTableSizeBytes);
        cmd.Parameters.AddWithValue("maxSize", _options.MaxTableSizeBytes);

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        
        // Collect tables to analyze first (to avoid command overlap)
        var tablesToAnalyze = new List<(string schema, string table, long size)>();

        while (await reader.ReadAsync(ct))
        {
            // The ordinals follow the SELECT list: schema name, table name, total size.
            var schema = reader.GetString(0);
            var table = reader.GetString(1);
            var size = reader.GetInt64(2);
            
            // Skip excluded schemas/tables
            if (_options.ExcludeSchemas.Contains(schema)) continue;
            // Exclusions are matched against the unquoted "schema.table" text, for example
            // "public.audit_log".
            if (_options.ExcludeTables.Contains($"{schema}.{table}")) continue;
            
            tablesToAnalyze.Add((schema, table, size));
        }

        // Close reader before any other DB operations
        await reader.CloseAsync();
        // The size list is fully read before any other command runs. Each table is then measured
        // below on its own pooled connection.
        await conn.CloseAsync();

        // Now analyze each table for bloat with fresh connections
        foreach (var (schema, table, size) in tablesToAnalyze)
        {
            // A failure on one table, such as a permission error, a dropped table or a pgstattuple
            // timeout, becomes a warning. Only that table is left out.
            try
            {
                await using var analyzeConn = await _dataSource!.OpenConnectionAsync(ct);
                var bloatInfo = await GetTableBloatInfoAsync(
                    analyzeConn, schema, table, ct);
                
                if (bloatInfo != null)
                {
                    // Replaces pgstattuple's table_len with pg_total_relation_size from the
                    // listing query. That figure also counts the table's indexes and TOAST data.
                    bloatInfo.TableSize = size;
                    // With Force set, every table that could be measured is kept, whatever its
                    // bloat.
                    if (_options.Force || bloatInfo.BloatPercent >= _options.MinBloatPercent)
                    {
                        tables.Add(bloatInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                _reporter.OnWarning($"Nu pot analiza {schema}.{table}: {ex.Message}");
            }
        }

        // The size order from SQL is replaced here by descending ReclaimableBytes. That way
        // CompactAllAsync's Take picks the tables that free the most space first.
        return tables.OrderByDescending(t => t.ReclaimableBytes).ToList();
    }

    /// <summary>
    /// Obține informații despre bloat pentru o tabelă specifică
    /// </summary>
    public async Task<TableBloatInfo?> GetTableBloatInfoAsync(
        NpgsqlConnection conn, string schema, string table, CancellationToken ct = default)
    {
        // Folosim pgstattuple pentru analiză exactă
        var sql = @"
            SELECT 
                table_len,
                tuple_count,
                tuple_len,
                dead_tuple_count,
                dead_tuple_len,
                free_space,
                free_percent
            FROM pgstattuple(quote_ident(@schema) || '.' || quote_ident(@table))";

        // Runs on a connection supplied by the caller and does not check initialization.
        // pgstattuple reads the whole table, so its run time grows with table size.
        using var cmd = new NpgsqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("schema", schema);
        cmd.Parameters.AddWithValue("table", table);
        // The qualified name is built on the server with quote_ident, so mixed-case names or names
        // containing dots resolve as single identifiers.
        cmd.CommandTimeout = 300; // 5 minute pentru tabele mari

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        
        // pgstattuple returns one row for an existing table. Errors it raises are passed on to the
        // caller.
        if (await reader.ReadAsync(ct))
        {
            // Every column but free_percent is a bigint read with GetInt64. free_percent is a
            // float read with GetDouble.
            return new TableBloatInfo
            {
                Schema = schema,
                TableName = table,
                TableSize = reader.GetInt64(0),
                TupleCount = reader.GetInt64(1),
                TupleLen = reader.GetInt64(2),
                DeadTupleCount = reader.GetInt64(3),
                DeadTupleLen = reader.GetInt64(4),
                FreeSpace = reader.GetInt64(5),
                FreePercent = reader.GetDouble(6)
            };
        }

        // Null is returned only when the query yields no row.
        return null;
    }

    /// <summary>
    /// Obține informații despre indexurile unei tabele
    /// </summary>
    public async Task<List<IndexBloatInfo>> GetIndexBloatInfoAsync(
        NpgsqlConnection conn, string schema, string table, CancellationToken ct = default)
    {
        // Collects one entry per B-tree index that pgstatindex can measure. Any other index is
        // reported as a warning and left out.
        var indexes = new List<IndexBloatInfo>();
        
        // Prima parte: citeste toate indexurile
        var listSql = @"
            SELECT 
                i.relname as index_name,
                pg_relation_size(i.oid) as index_size,
                ix.indisunique,
                ix.indisprimary,
                pg_get_indexdef(ix.indexrelid) as index_def,
                ts.spcname as tablespace
            FROM pg_index ix
            JOIN pg_class i ON i.oid = ix.indexrelid
            JOIN pg_class t ON t.oid = ix.indrelid
            JOIN pg_namespace n ON n.oid = t.relnamespace
            LEFT JOIN pg_tablespace ts ON ts.oid = i.reltablespace
            WHERE n.nspname = @schema
                AND t.relname = @table
                AND i.relkind = 'i'
            ORDER BY pg_relation_size(i.oid) ASC";

        // Lists only plain indexes (relkind 'i'), smallest first. The tablespace column is null
        // when the index uses the database default, because the LEFT JOIN then finds no row.
        using var listCmd = new NpgsqlCommand(listSql, conn);
        listCmd.Parameters.AddWithValue("schema", schema);
        listCmd.Parameters.AddWithValue("table", table);

        // Collect all index info first (to avoid command overlap)
        var indexList = new List<(string name, long size, bool unique, bool primary, string def, string? ts)>();
        
        // The reader is disposed before the per-index queries start, because a connection can have
        // only one open reader at a time.
        await using (var reader = await listCmd.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                indexList.Add((
                    reader.GetString(0),
                    reader.GetInt64(1),
                    reader.GetBoolean(2),
                    reader.GetBoolean(3),
                    reader.GetString(4),
                    reader.IsDBNull(5) ? null : reader.GetString(5)
                ));
            }
        }

        // Then read bloat info for each index (after main query completes)
        foreach (var (name, size, unique, primary, def, ts) in indexList)
        {
            // pgstatindex works only on B-tree indexes. GIN, hash and other index types fail here,
            // are reported through OnWarning, and do not appear in the result.
            try
            {
                var bloatSql = @"
                    SELECT 
                        leaf_pages,
                        avg_leaf_density
                    FROM pgstatindex(quote_ident(@schema) || '.' || quote_ident(@index))";

                // Reuses the caller's connection, which is free now that the listing reader is
                // closed.
                using var bloatCmd = new NpgsqlCommand(bloatSql, conn);
                bloatCmd.Parameters.AddWithValue("schema", schema);
                bloatCmd.Parameters.AddWithValue("index", name);
                // Each index gets up to 120 seconds for its pgstatindex scan.
                bloatCmd.CommandTimeout = 120;

                await using var bloatReader = await bloatCmd.ExecuteReaderAsync(ct);
                if (await bloatReader.ReadAsync(ct))
                {
                    var leafPages = bloatReader.GetInt64(0);
                    // avg_leaf_density is the average fill of leaf pages as a percentage.
                    var density = bloatReader.GetDouble(1);
                    
                    // Calculează bloat: 100 - avg_leaf_density
                    var bloatPercent = 100.0 - density;
                    
                    indexes.Add(new IndexBloatInfo
                    {
                        Schema = schema,
                        IndexName = name,
                        TableName = table,
                        IndexSize = size,
                        LeafPages = leafPages,
                        BloatPercent = bloatPercent,
                        IsUnique = unique,
                        IsPrimary = primary,
                        IsPartial = def.IndexOf(" WHERE ", StringComparison.OrdinalIgnoreCase) >= 0,
                        IndexDef = def,
                        Tablespace = ts
                    });
                }
            }
            catch (Exception ex)
            {
                _reporter.OnWarning($"Nu pot analiza index {schema}.{name}: {ex.Message}");
            }
        }

        // Contains only the indexes whose pgstatindex call returned a row.
        return indexes;
    }

    /// <summary>
    /// Compactează o singură tabelă
    /// </summary>
    public async Task<CompactResult> CompactTableAsync(
        string schema, string table, CancellationToken ct = default)
    {
        // Throws before the try block, so an uninitialized compactor gets an exception instead of
        // a failed CompactResult.
        EnsureInitialized();
        
        // Timing covers everything, including the skip and dry-run exits. The finally block
        // records the elapsed time on every path.
        var stopwatch = Stopwatch.StartNew();
        var result = new CompactResult
        {
            Schema = schema,
            TableName = table
        };

        try
        {
            // One connection carries the whole compaction, from the first measurement to the last.
            await using var conn = await _dataSource!.OpenConnectionAsync(ct);
            
            // Setează parametri
            await SetSessionParametersAsync(conn, ct);
            
            // Obține info despre bloat
            var bloatInfo = await GetTableBloatInfoAsync(conn, schema, table, ct);
            // Null here means pgstattuple returned no row. The call ends as a failed result
            // without touching the table.
            if (bloatInfo == null)
            {
                result.Success = false;
                result.ErrorMessage = "Nu pot obține informații despre tabelă";
                return result;
            }

            // The quoted qualified name is passed as a string literal that the server resolves to
            // the relation. For example, public and Orders produce
            // pg_total_relation_size('"public"."Orders"').
            using (var initSizeCmd = new NpgsqlCommand(
                $"SELECT pg_total_relation_size({QuoteLiteral($"{QuoteIdentifier(schema)}.{QuoteIdentifier(table)}")})", conn))
            {
                // The scalar comes back boxed as a bigint, and it is unboxed to long.
                result.InitialSize = (long)await initSizeCmd.ExecuteScalarAsync(ct)!;
            }
            result.InitialBloatPercent = bloatInfo.BloatPercent;

            // Verifică pragul
            if (!_options.Force && bloatInfo.BloatPercent < _options.MinBloatPercent)
            {
                // A table below the threshold counts as success, and ErrorMessage carries the
                // reason. OnTableStart is not called, but OnTableComplete still fires from the
                // finally block.
                result.Success = true;
                result.ErrorMessage = $"Bloat ({bloatInfo.BloatPercent:F1}%) sub prag ({_options.MinBloatPercent}%)";
                _reporter.OnProgress(new CompactProgress 
                { 
                    Schema = schema, 
                    TableName = table, 
                    Phase = CompactPhase.Skipped,
                    Message = result.ErrorMessage
                });
                return result;
            }

            _reporter.OnTableStart(schema, table, bloatInfo);

            // A dry run stops after measuring and after OnTableStart, before anything is changed.
            if (_options.DryRun)
            {
                result.Success = true;
                result.ErrorMessage = "Dry run - nu s-au făcut modificări";
                return result;
            }

            // Încearcă pg_repack mai întâi (cel mai eficient)
            var hasPgRepack = await CheckExtensionExistsAsync(conn, "pg_repack", ct);
            
            // Only the current database's pg_extension catalog is checked for pg_repack.
            if (hasPgRepack)
            {
                _reporter.OnProgress(new CompactProgress
                {
                    Schema = schema, TableName = table,
                    Phase = CompactPhase.Compacting,
                    Message = "pg_repack în curs (online, fără blocare)..."
                });
                
                // The function receives the unquoted "schema.table" text as a single string
                // literal.
                using var repackCmd = new NpgsqlCommand(
                    $"SELECT pg_repack.repack_table({QuoteLiteral($"{schema}.{table}")})", conn);
                // The repack runs under the configured command timeout. Session settings such as
                // statement_timeout can still end it sooner.
                repackCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await repackCmd.ExecuteNonQueryAsync(ct);
            }
            else
            {
                _reporter.OnProgress(new CompactProgress
                {
                    Schema = schema, TableName = table,
                    Phase = CompactPhase.Compacting,
                    Message = "Compactare prin recreare tabelă..."
                });
                // This path ends in one of two ways: a VACUUM FULL, or a copy-and-swap that
                // replaces the table under the same name.
                await CompactByRecreateAsync(conn, schema, table, ct);
            }

            // Re-populează stats bloat după compactare - estimăm procesate
            result.RowsProcessed = bloatInfo.TupleCount;

            // ANALYZE dacă e configurat
            if (_options.AnalyzeAfter)
            {
                // ANALYZE refreshes planner statistics. After a copy-and-swap, it runs on the new
                // table under the original name.
                _reporter.OnProgress(new CompactProgress
                { Schema = schema, TableName = table, Phase = CompactPhase.Analyze });
                
                using var analyzeCmd = new NpgsqlCommand($"ANALYZE {QuoteIdentifier(schema)}.{QuoteIdentifier(table)}", conn);
                analyzeCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await analyzeCmd.ExecuteNonQueryAsync(ct);
            }

            // REINDEX dacă e configurat
            if (_options.ProcessIndexes)
            {
                _reporter.OnProgress(new CompactProgress
                {
                    Schema = schema, TableName = table,
                    Phase = CompactPhase.Reindexing,
                    Message = "REINDEX TABLE în curs..."
                });
                
                // REINDEX TABLE rebuilds all the table's indexes in a single statement.
                using var reindexCmd = new NpgsqlCommand($"REINDEX TABLE {QuoteIdentifier(schema)}.{QuoteIdentifier(table)}", conn);
                reindexCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await reindexCmd.ExecuteNonQueryAsync(ct);
                // Records 1 whatever the number of indexes the table has.
                result.IndexesRebuilt = 1; // Cel puțin reindexat
            }

            // Get final size
            using (var sizeCmd = new NpgsqlCommand(
                $"SELECT pg_total_relation_size({QuoteLiteral($"{QuoteIdentifier(schema)}.{QuoteIdentifier(table)}")})", conn))
            {
                // Measured the same way as InitialSize, so the two sizes can be compared directly.
                result.FinalSize = (long)await sizeCmd.ExecuteScalarAsync(ct)!;
            }

            // Get final bloat
            var finalBloat = await GetTableBloatInfoAsync(conn, schema, table, ct);
            // Falls back to 0 when pgstattuple returns no row after compaction.
            result.FinalBloatPercent = finalBloat?.BloatPercent ?? 0;

            result.Success = true;
        }
        catch (Exception ex)
        {
            // Every exception ends up here as a failed result instead of propagating, and that
            // includes OperationCanceledException from the token.
            result.Success = false;
            result.ErrorMessage = ex.Message;
            result.Exception = ex;
            _reporter.OnError($"Eroare la compactarea {schema}.{table}", ex);
        }
        finally
        {
            // Runs on every exit, including the skip and dry-run returns, so OnTableComplete fires
            // exactly once per call.
            stopwatch.Stop();
            result.Duration = stopwatch.Elapsed;
            _reporter.OnTableComplete(result);
        }

        return result;
    }

    /// <summary>
    /// Compactează mai multe tabele
    /// </summary>
    public async Task<List<CompactResult>> CompactAllAsync(CancellationToken ct = default)
    {
        // Returns one result per table attempted, in the order of GetBloatedTablesAsync.
        var results = new List<CompactResult>();
        
        // Obține tabelele care trebuie procesate
        var tables = await GetBloatedTablesAsync(ct);
        
        // A MaxTablesToProcess of 0 leaves nothing to process.
        var tablesToProcess = tables.Take(_options.MaxTablesToProcess).ToList();
        
        foreach (var table in tablesToProcess)
        {
            // Cancellation is checked between tables. A cancellation during a table comes back as
            // a failed result from CompactTableAsync, and this check then stops the loop.
            if (ct.IsCancellationRequested)
                break;

            // CompactTableAsync measures the table again and applies the bloat threshold a second
            // time, this time to its fresh figures.
            var result = await CompactTableAsync(table.Schema, table.TableName, ct);
            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Walks the table in ctid order with LIMIT/OFFSET batches and applies a no-op UPDATE to the
    /// selected rows, so that they are written as new row versions. The loop ends on an empty batch
    /// or on cancellation, and it returns the total of affected rows.
    /// </summary>
    private async Task<long> CompactTableInternalAsync(
        NpgsqlConnection conn, string schema, string table,
        List<PrimaryKeyColumn> pkColumns, long totalRows, CancellationToken ct)
    {
        // Obține prima coloană a tabelei (fallback dacă nu există PK)
        var firstColumnSql = @"
            SELECT column_name
            FROM information_schema.columns
            WHERE table_schema = @schema AND table_name = @table
            ORDER BY ordinal_position
            LIMIT 1";
            
        // The no-op UPDATE needs one real column name. The table's first column by ordinal
        // position is used.
        string firstColumn;
        using (var colCmd = new NpgsqlCommand(firstColumnSql, conn))
        {
            colCmd.Parameters.AddWithValue("schema", schema);
            colCmd.Parameters.AddWithValue("table", table);
            
            // The cast expects the table to have at least one column.
            firstColumn = (string)(await colCmd.ExecuteScalarAsync(ct))!;
        }
        
        long processed = 0;
        long offset = 0;
        var batchStopwatch = new Stopwatch();
        // Starts at the current time, so the first replication check happens only once the
        // configured interval has passed.
        var lastReplicationCheck = DateTime.UtcNow;
        
        while (!ct.IsCancellationRequested)
        {
            // Times only this batch's work, which CalculateDelay then uses to size the pause.
            batchStopwatch.Restart();
            
            // Check replication if enabled
            if (_options.CheckReplicationLag && 
                (DateTime.UtcNow - lastReplicationCheck).TotalSeconds >= _options.ReplicationCheckIntervalSeconds)
            {
                // Runs at most once per ReplicationCheckIntervalSeconds. It can block until the
                // replicas catch up.
                await WaitForReplicationAsync(conn, ct);
                lastReplicationCheck = DateTime.UtcNow;
            }

            // Selectează batch-ul de rânduri (fără PRIMARY KEY)
            var selectSql = $@"
                SELECT ctid
                FROM {QuoteIdentifier(schema)}.{QuoteIdentifier(table)}
                ORDER BY ctid
                LIMIT {_options.BatchSize} OFFSET {offset}";

            // Holds the batch's ctids as text. The UPDATE below casts them back to tid.
            var ctidsToUpdate = new List<string>();
            
            using (var selectCmd = new NpgsqlCommand(selectSql, conn))
            {
                selectCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                
                await using var reader = await selectCmd.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    ctidsToUpdate.Add(reader.GetValue(0).ToString()!);
                }
            }

            // An empty batch means the offset has moved past the last row, which ends the loop.
            if (ctidsToUpdate.Count == 0)
                break;

            // Update pentru a forța rescrierea (fără PRIMARY KEY)
            // Folosim primul column cu valoarea sa pentru a forța rescrierea tuple-ului
            var updateSql = $@"
                UPDATE {QuoteIdentifier(schema)}.{QuoteIdentifier(table)} t
                SET {QuoteIdentifier(firstColumn)} = t.{QuoteIdentifier(firstColumn)}
                WHERE t.ctid = ANY(ARRAY[{string.Join(",", ctidsToUpdate.Select(c => $"'{c}'::tid"))}])";

            // Every matched row has its first column set to its own value. rowsAffected is the
            // number of rows rewritten.
            using (var updateCmd = new NpgsqlCommand(updateSql, conn))
            {
                updateCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                var rowsAffected = await updateCmd.ExecuteNonQueryAsync(ct);
                processed += rowsAffected;
            }

            // The offset always advances by BatchSize, whatever number of rows were affected.
            offset += _options.BatchSize;

            // TotalRows comes from the caller, so the reported progress can exceed or fall short
            // of the real count.
            _reporter.OnProgress(new CompactProgress
            {
                Schema = schema, TableName = table,
                Phase = CompactPhase.Compacting,
                TotalRows = totalRows,
                ProcessedRows = processed,
                Message = $"Procesat {processed:N0} / {totalRows:N0} rânduri"
            });

            // Throttling
            batchStopwatch.Stop();
            // Pauses between batches so that other sessions and replicas can keep up.
            var delayMs = CalculateDelay(batchStopwatch.ElapsedMilliseconds);
            if (delayMs > 0)
                await Task.Delay(delayMs, ct);
        }

        return processed;
    }

    /// <summary>
    /// Passes the key columns on to CompactTableInternalAsync, which addresses rows by ctid.
    /// </summary>
    private async Task<long> CompactWithPrimaryKeyAsync(
        NpgsqlConnection conn, string schema, string table,
        List<PrimaryKeyColumn> pkColumns, long totalRows, CancellationToken ct)
    {
        return await CompactTableInternalAsync(conn, schema, table, pkColumns, totalRows, ct);
    }

    /// <summary>
    /// Calls the same routine with an empty key list.
    /// </summary>
    private async Task<long> CompactWithCtidAsync(
        NpgsqlConnection conn, string schema, string table,
        long totalRows, CancellationToken ct)
    {
        return await CompactTableInternalAsync(conn, schema, table, [], totalRows, ct);
    }

    /// <summary>
    /// Returns one success flag per index attempted, in processing order. An empty list means no
    /// index met the threshold or none could be measured.
    /// </summary>
    private async Task<List<bool>> RebuildIndexesAsync(
        NpgsqlConnection conn, string schema, string table, CancellationToken ct)
    {
        var results = new List<bool>();
        var indexes = await GetIndexBloatInfoAsync(conn, schema, table, ct);
        
        // With Force set, every measured index qualifies. Otherwise an index must reach
        // MinIndexBloatPercent.
        var indexesToRebuild = indexes
            .Where(i => _options.Force || i.BloatPercent >= _options.MinIndexBloatPercent)
            .OrderBy(i => i.IndexSize) // process smaller indexes first
            .ToList();

        // Returns before any progress event when there is nothing to rebuild.
        if (indexesToRebuild.Count == 0)
            return results;

        _reporter.OnProgress(new CompactProgress
        {
            Schema = schema,
            TableName = table,
            Phase = CompactPhase.ReindexingStart,
            IndexesTotal = indexesToRebuild.Count
        });

        var indexNum = 0;
        foreach (var index in indexesToRebuild)
        {
            if (ct.IsCancellationRequested)
                break;

            indexNum++;
            var indexSuccess = false;
            var indexStopwatch = Stopwatch.StartNew();
            
            _reporter.OnIndexStart(schema, index.IndexName, index);
            // IndexesCompleted counts the indexes finished before this one, so the first index
            // reports 0.
            _reporter.OnProgress(new CompactProgress
            {
                Schema = schema, TableName = table,
                Phase = CompactPhase.Reindexing,
                CurrentIndex = index.IndexName,
                IndexesTotal = indexesToRebuild.Count,
                IndexesCompleted = indexNum - 1
            });

            try
            {
                // Check replication before starting
                if (_options.CheckReplicationLag)
                    await WaitForReplicationAsync(conn, ct);

                // Use REINDEX CONCURRENTLY if supported and enabled
                var reindexSql = _pgVersion!.SupportsReindexConcurrently && _options.ReindexConcurrently
                    ? $"REINDEX INDEX CONCURRENTLY {QuoteIdentifier(schema)}.{QuoteIdentifier(index.IndexName)}"
                    : $"REINDEX INDEX {QuoteIdentifier(schema)}.{QuoteIdentifier(index.IndexName)}";

                // CONCURRENTLY is used only when the server supports it and the option is set.
                using var cmd = new NpgsqlCommand(reindexSql, conn);
                cmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await cmd.ExecuteNonQueryAsync(ct);
                indexSuccess = true;
            }
            catch (Exception ex)
            {
                // The first failure is reported as a warning. What follows decides whether the
                // index still counts as rebuilt.
                _reporter.OnWarning($"Reindexare eșuată pentru {index.IndexName}: {ex.Message}");
                
                // Fallback to non-concurrent if concurrent failed
                if (_options.ReindexConcurrently)
                {
                    // One plain REINDEX is tried after the failure. If that also fails, it is
                    // silently ignored and indexSuccess stays false.
                    try
                    {
                        var reindexSql = $"REINDEX INDEX {QuoteIdentifier(schema)}.{QuoteIdentifier(index.IndexName)}";
                        using var cmd = new NpgsqlCommand(reindexSql, conn);
                        cmd.CommandTimeout = _options.CommandTimeoutSeconds;
                        await cmd.ExecuteNonQueryAsync(ct);
                        indexSuccess = true;
                    }
                    catch { /* ignore secondary errors */ }
                }
            }

            indexStopwatch.Stop();
            results.Add(indexSuccess);
            // Reports the outcome and the duration for each index, whether it succeeded or not.
            _reporter.OnIndexComplete(schema, index.IndexName, indexSuccess, indexStopwatch.Elapsed);
        }

        return results;
    }

    /// <summary>
    /// Polls pg_stat_replication once a second until the largest replay lag among the streaming
    /// replicas is at most MaxReplicationLagSeconds. For example, with a limit of 10 and lags of 3
    /// s and 12 s, it reports the 12-second replica and waits. It returns at once when the server
    /// lacks replay_lag support or when no replicas are listed.
    /// </summary>
    private async Task WaitForReplicationAsync(NpgsqlConnection conn, CancellationToken ct)
    {
        if (!_pgVersion!.SupportsReplayLag)
            return;

        var waitStart = DateTime.UtcNow;
        
        while (!ct.IsCancellationRequested)
        {
            var stats = await GetReplicationStatsAsync(conn, ct);
            
            // Unreadable replication stats also produce an empty list, so that case ends the wait
            // too.
            if (stats.Count == 0)
                return; // No replicas, no waiting needed
            
            // Replicas with a null replay_lag are ignored. If every lag is null, the maximum is
            // zero and the wait ends.
            var maxLag = stats.Where(s => s.ReplayLag.HasValue)
                              .Select(s => s.ReplayLag!.Value)
                              .DefaultIfEmpty(TimeSpan.Zero)
                              .Max();
            
            if (maxLag.TotalSeconds <= _options.MaxReplicationLagSeconds)
                return; // Within threshold
            
            // Picks the first replica over the limit, so the reporter hears about one replica per
            // poll.
            var laggingReplica = stats.FirstOrDefault(s => 
                s.ReplayLag.HasValue && s.ReplayLag.Value.TotalSeconds > _options.MaxReplicationLagSeconds);
            
            if (laggingReplica != null)
            {
                _reporter.OnReplicationWait(laggingReplica, DateTime.UtcNow - waitStart);
            }
            
            // Cancelling the token makes Task.Delay throw OperationCanceledException, and the
            // exception propagates to the caller.
            await Task.Delay(1000, ct);
        }
    }

    /// <summary>
    /// Reads only replicas in the 'streaming' state. Lag columns that are null stay null.
    /// </summary>
    private async Task<List<ReplicationStats>> GetReplicationStatsAsync(NpgsqlConnection conn, CancellationToken ct)
    {
        var stats = new List<ReplicationStats>();
        
        var sql = @"
            SELECT 
                application_name,
                state,
                replay_lag,
                write_lag,
                flush_lag,
                pg_wal_lsn_diff(sent_lsn, replay_lsn) as bytes_behind
            FROM pg_stat_replication
            WHERE state = 'streaming'";

        // Any failure, such as missing rights or a server that has no such view, leaves the list
        // empty.
        try
        {
            using var cmd = new NpgsqlCommand(sql, conn);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            
            while (await reader.ReadAsync(ct))
            {
                // The interval columns are read as TimeSpan, and an empty application name or
                // state becomes "".
                stats.Add(new ReplicationStats
                {
                    ApplicationName = reader.IsDBNull(0) ? "" : reader.GetString(0),
                    State = reader.IsDBNull(1) ? "" : reader.GetString(1),
                    ReplayLag = reader.IsDBNull(2) ? null : reader.GetTimeSpan(2),
                    WriteLag = reader.IsDBNull(3) ? null : reader.GetTimeSpan(3),
                    FlushLag = reader.IsDBNull(4) ? null : reader.GetTimeSpan(4),
                    BytesBehind = reader.IsDBNull(5) ? null : reader.GetInt64(5)
                });
            }
        }
        catch
        {
            // Replication stats might not be available (e.g., on replica)
        }

        return stats;
    }

    /// <summary>
    /// Returns the primary key columns in key order, or an empty list when the table has no primary
    /// key. For example, PRIMARY KEY (tenant_id, id) yields tenant_id at position 1 and id at
    /// position 2.
    /// </summary>
    private async Task<List<PrimaryKeyColumn>> GetPrimaryKeyColumnsAsync(
        NpgsqlConnection conn, string schema, string table, CancellationToken ct)
    {
        var columns = new List<PrimaryKeyColumn>();
        
        var sql = @"
            SELECT 
                a.attname,
                pg_catalog.format_type(a.atttypid, a.atttypmod),
                array_position(i.indkey, a.attnum)
            FROM pg_index i
            JOIN pg_attribute a ON a.attrelid = i.indrelid 
                AND a.attnum = ANY(i.indkey)
            JOIN pg_class c ON c.oid = i.indrelid
            JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE i.indisprimary
                AND n.nspname = @schema
                AND c.relname = @table
            ORDER BY array_position(i.indkey, a.attnum)";

        using var cmd = new NpgsqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("schema", schema);
        cmd.Parameters.AddWithValue("table", table);

        // Each row carries the column name, its formatted type including modifiers, and its
        // position in the key.
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            columns.Add(new PrimaryKeyColumn
            {
                ColumnName = reader.GetString(0),
                DataType = reader.GetString(1),
                OrdinalPosition = reader.GetInt32(2)
            });
        }

        return columns;
    }

    /// <summary>
    /// Splits server_version on dots. For example, "16.2" gives Major 16 and Minor 2, and "9.6.24"
    /// gives 9 and 6. If the text before the first dot is not a plain integer, int.Parse throws and
    /// InitializeAsync fails.
    /// </summary>
    private async Task<PostgresVersion> GetPostgresVersionAsync(NpgsqlConnection conn, CancellationToken ct)
    {
        var sql = "SHOW server_version";
        using var cmd = new NpgsqlCommand(sql, conn);
        
        var versionStr = (string)(await cmd.ExecuteScalarAsync(ct))!;
        var parts = versionStr.Split('.');
        
        return new PostgresVersion
        {
            Major = int.Parse(parts[0]),
            Minor = parts.Length > 1 && int.TryParse(parts[1], out var m) ? m : 0,
            FullVersion = versionStr
        };
    }

    private async Task EnsurePgStatTupleAsync(NpgsqlConnection conn, CancellationToken ct)
    {
        // Check if extension exists
        var checkSql = "SELECT 1 FROM pg_extension WHERE extname = 'pgstattuple'";
        using var checkCmd = new NpgsqlCommand(checkSql, conn);
        // ExecuteScalarAsync returns null when no row exists, meaning the extension is not
        // installed.
        var exists = await checkCmd.ExecuteScalarAsync(ct);
        
        if (exists == null)
        {
            // Try to create
            try
            {
                // IF NOT EXISTS keeps this from failing when another session created the extension
                // after the check above.
                using var createCmd = new NpgsqlCommand(
                    "CREATE EXTENSION IF NOT EXISTS pgstattuple", conn);
                await createCmd.ExecuteNonQueryAsync(ct);
            }
            catch (Exception ex)
            {
                // Only the original message is carried over, as part of the new message. It is not
                // attached as an inner exception.
                throw new InvalidOperationException(
                    "Nu pot instala extensia pgstattuple. Rulați ca superuser: CREATE EXTENSION pgstattuple; " +
                    $"Eroare: {ex.Message}");
            }
        }
    }

    private async Task<bool> CheckExtensionExistsAsync(NpgsqlConnection conn, string extensionName, CancellationToken ct)
    {
        using var cmd = new NpgsqlCommand(
            "SELECT 1 FROM pg_extension WHERE extname = @ext", conn);
        cmd.Parameters.AddWithValue("ext", extensionName);
        
        var result = await cmd.ExecuteScalarAsync(ct);
        // A row exists only when the extension is installed in the current database.
        return result != null;
    }

    /// <summary>
    /// Compacts the table in one of two ways. Five catalog checks run first, and if any of them
    /// finds an object tied to the table, the method runs VACUUM FULL. Otherwise, in one
    /// transaction, it locks the table, creates a LIKE copy, copies the rows, swaps the names,
    /// drops the old table and gives the copied indexes their old names back. Errors are reported,
    /// followed by a cleanup attempt, and rethrown to CompactTableAsync.
    /// </summary>
    private async Task CompactByRecreateAsync(
        NpgsqlConnection conn, string schema, string table, CancellationToken ct)
    {
        // Metodă alternativă: recreează tabela cu o altă schema temporare
        var fullTableName = QuoteIdentifier(schema) + "." + QuoteIdentifier(table);
        // Eight hex digits of a new GUID make the temporary name unlikely to clash with an
        // existing table. For example, orders becomes "_compact_temp_orders_" followed by eight
        // hex digits.
        var tempSuffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        var tempTableName = QuoteIdentifier(schema) + "." + QuoteIdentifier($"_compact_temp_{table}_{tempSuffix}");
        // Uses a separate random suffix for the name the original table gets during the swap.
        var oldTableSuffix = Guid.NewGuid().ToString("N").Substring(0, 8);

        try
        {
            // Verifică dependențele altor obiecte
            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Verificare dependențe..."
            });

            var dependencies = new List<string>();

            // 1. Verifică dependențe generale în pg_depend (ex: alte tabele, view-uri, trigger-uri, etc.)
            var depCheckSql = @"
                SELECT DISTINCT
                    CASE d.classid::regclass::text
                        WHEN 'pg_constraint' THEN 'FK: ' || pg_get_constraintdef(d.objid)
                        WHEN 'pg_rewrite' THEN 'VIEW: ' || (SELECT relname FROM pg_class WHERE oid = (SELECT ev_class FROM pg_rewrite WHERE oid = d.objid))
                        WHEN 'pg_trigger' THEN 'TRIGGER: ' || (SELECT tgname FROM pg_trigger WHERE oid = d.objid)
                        WHEN 'pg_proc' THEN 'FUNCTION: ' || (SELECT proname FROM pg_proc WHERE oid = d.objid)
                        ELSE d.classid::regclass::text || ': ' || d.objid::text
                    END as dependency_info
                FROM pg_depend d
                JOIN pg_class c ON c.oid = d.refobjid
                JOIN pg_namespace n ON n.oid = c.relnamespace
                WHERE n.nspname = @schema
                AND c.relname = @table
                AND (d.deptype = 'n'  -- normal dependency
                    -- triggers, policies, rules and the table's own FKs, which LIKE does not copy
                    OR (d.deptype = 'a' AND (d.classid IN ('pg_trigger'::regclass, 'pg_policy'::regclass, 'pg_rewrite'::regclass)
                        OR (d.classid = 'pg_constraint'::regclass AND EXISTS (SELECT 1 FROM pg_constraint k WHERE k.oid = d.objid AND k.contype = 'f')))))
                AND d.classid != 'pg_class'::regclass  -- exclude self-references
                AND d.objid != d.refobjid  -- exclude self
                LIMIT 20";

            // Keeps up to 20 descriptions. Any non-empty one is enough to trigger the VACUUM FULL
            // path.
            using var depCheckCmd = new NpgsqlCommand(depCheckSql, conn);
            depCheckCmd.Parameters.AddWithValue("schema", schema);
            depCheckCmd.Parameters.AddWithValue("table", table);

            // The reader is closed explicitly below, because the next command on this connection
            // cannot start while it is open.
            await using var reader = await depCheckCmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var dep = reader.GetString(0);
                if (!string.IsNullOrEmpty(dep))
                    dependencies.Add(dep);
            }
            await reader.CloseAsync();

            // 2. Verifică FK-uri specifice
            var fkCheckSql = @"
                SELECT COUNT(*)
                FROM pg_constraint c
                JOIN pg_class t ON t.oid = c.confrelid
                JOIN pg_namespace n ON n.oid = t.relnamespace
                WHERE c.contype = 'f'
                AND n.nspname = @schema
                AND t.relname = @table";

            // Counts foreign keys whose referenced table (confrelid) is this table, wherever they
            // are declared.
            using var fkCheckCmd = new NpgsqlCommand(fkCheckSql, conn);
            fkCheckCmd.Parameters.AddWithValue("schema", schema);
            fkCheckCmd.Parameters.AddWithValue("table", table);
            var referencingFKs = Convert.ToInt32(await fkCheckCmd.ExecuteScalarAsync(ct));

            // 3. Verifică view-uri dependente
            var viewCheckSql = @"
                SELECT COUNT(DISTINCT v.oid)
                FROM pg_depend d
                JOIN pg_rewrite r ON r.oid = d.objid
                JOIN pg_class v ON v.oid = r.ev_class AND v.relkind = 'v'
                JOIN pg_class t ON t.oid = d.refobjid
                JOIN pg_namespace n ON n.oid = t.relnamespace
                WHERE n.nspname = @schema AND t.relname = @table";

            // Counts distinct views whose rewrite rules refer to this table.
            using var viewCheckCmd = new NpgsqlCommand(viewCheckSql, conn);
            viewCheckCmd.Parameters.AddWithValue("schema", schema);
            viewCheckCmd.Parameters.AddWithValue("table", table);
            var dependentViews = Convert.ToInt32(await viewCheckCmd.ExecuteScalarAsync(ct));

            // 4. Verifică secvențe deținute (serial / identity)
            var sequenceCheckSql = @"
                SELECT COUNT(*)
                FROM pg_depend d
                JOIN pg_class s ON s.oid = d.objid AND s.relkind = 'S'
                JOIN pg_class t ON t.oid = d.refobjid
                JOIN pg_namespace n ON n.oid = t.relnamespace
                WHERE d.deptype IN ('a', 'i')
                AND n.nspname = @schema AND t.relname = @table";

            // Auto dependencies ('a') cover serial sequences, and internal dependencies ('i')
            // cover identity sequences.
            using var sequenceCheckCmd = new NpgsqlCommand(sequenceCheckSql, conn);
            sequenceCheckCmd.Parameters.AddWithValue("schema", schema);
            sequenceCheckCmd.Parameters.AddWithValue("table", table);
            var ownedSequences = Convert.ToInt32(await sequenceCheckCmd.ExecuteScalarAsync(ct));

            // 5. Verifică drepturile, proprietarul și row level security, pe care LIKE nu le copiază
            var rightsCheckSql = @"
                SELECT COUNT(*)
                FROM pg_class t
                JOIN pg_namespace n ON n.oid = t.relnamespace
                WHERE n.nspname = @schema AND t.relname = @table
                AND (t.relacl IS NOT NULL OR t.relrowsecurity OR pg_get_userbyid(t.relowner) <> current_user)";

            // Yields 1 when the table has explicit grants, has row level security enabled, or is
            // owned by someone other than the current user.
            using var rightsCheckCmd = new NpgsqlCommand(rightsCheckSql, conn);
            rightsCheckCmd.Parameters.AddWithValue("schema", schema);
            rightsCheckCmd.Parameters.AddWithValue("table", table);
            var ownRights = Convert.ToInt32(await rightsCheckCmd.ExecuteScalarAsync(ct));

            // Any referencing FK, dependent view, other dependency, owned sequence or own rights
            // makes the method use VACUUM FULL instead of the swap. PostgreSQL binds those objects
            // to the table's OID, so after the rename they would follow the old table, and that
            // table is dropped below; LIKE copies none of the table's own triggers, policies,
            // rules, FKs, grants or owner, and a copy's identity would start over.
            if (referencingFKs > 0 || dependentViews > 0 || dependencies.Count > 0 || ownedSequences > 0 || ownRights > 0)
            {
                // Warning and fall back to VACUUM FULL
                var reasons = new List<string>();
                // The reasons become part of the warning, for example "2 FK, 1 view-uri".
                if (referencingFKs > 0) reasons.Add($"{referencingFKs} FK");
                if (dependentViews > 0) reasons.Add($"{dependentViews} view-uri");
                if (dependencies.Count > 0) reasons.Add($"{dependencies.Count} alte dependențe");
                if (ownedSequences > 0) reasons.Add($"{ownedSequences} secvențe serial/identity");
                if (ownRights > 0) reasons.Add("drepturi/proprietar");

                _reporter.OnWarning(
                    $"Tabela {schema}.{table} are dependențe ({string.Join(", ", reasons)}) - se face VACUUM FULL în loc de recreare.");
                // VACUUM FULL rewrites the table in place and keeps its OID, so dependent objects
                // stay attached. It holds an ACCESS EXCLUSIVE lock on the table while it runs.
                using var vacuumCmd = new NpgsqlCommand($"VACUUM FULL {fullTableName}", conn);
                vacuumCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await vacuumCmd.ExecuteNonQueryAsync(ct);
                // Returns without the final success message that the swap path sends.
                return;
            }

            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Creez tabela temporară..."
            });

            // The copy and the swap run in one transaction, and the table is locked against
            // writes first (readers go on), so no row committed meanwhile stays in the old table
            // that is dropped below. An error rolls it all back as the transaction is disposed.
            using var swapTx = conn.BeginTransaction();
            // Taken inside the transaction before anything is copied. If lock_timeout was set by
            // SetSessionParametersAsync, it limits the wait, and a timeout throws and rolls back.
            using (var lockCmd = new NpgsqlCommand($"LOCK TABLE {fullTableName} IN EXCLUSIVE MODE", conn))
            {
                lockCmd.CommandTimeout = _options.CommandTimeoutSeconds;
                await lockCmd.ExecuteNonQueryAsync(ct);
            }

            // Create temp table with same structure
            using var createCmd = new NpgsqlCommand(
                $"CREATE TABLE {tempTableName} (LIKE {fullTableName} INCLUDING ALL)", conn);
            createCmd.CommandTimeout = _options.CommandTimeoutSeconds;
            // INCLUDING ALL also creates the copy's indexes now, so they are filled row by row
            // during the INSERT below.
            await createCmd.ExecuteNonQueryAsync(ct);

            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Copiez datele în tabela compactată..."
            });

            // Copy data - much faster than row-by-row update
            using var insertCmd = new NpgsqlCommand(
                $"INSERT INTO {tempTableName} SELECT * FROM {fullTableName}", conn);
            insertCmd.CommandTimeout = _options.CommandTimeoutSeconds;
            
            // SELECT * works because LIKE gives the copy the same columns in the same order.
            await insertCmd.ExecuteNonQueryAsync(ct);


            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Swap tabele..."
            });

            // Rename old table first
            var oldTableName = $"_compact_old_{table}_{oldTableSuffix}";
            // Both renames go in one command and run inside the transaction. Afterwards the
            // original name points to the copy, and the old table keeps its OID under the new
            // name.
            using var renameCmd = new NpgsqlCommand(
                $@"
                ALTER TABLE {fullTableName} RENAME TO {QuoteIdentifier(oldTableName)};
                ALTER TABLE {tempTableName} RENAME TO {QuoteIdentifier(table)}", conn);
            renameCmd.CommandTimeout = _options.CommandTimeoutSeconds;
            // Renaming takes an ACCESS EXCLUSIVE lock, so from this point readers of the table
            // also wait until the commit.
            await renameCmd.ExecuteNonQueryAsync(ct);


            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Șterg tabela veche..."
            });

            // The copy's indexes (and the constraints they back) were named after the temp table.
            // Each is paired with the old index of the same definition, whose name it takes once
            // the old table is gone.
            var indexNames = new List<(string NewName, string OldName)>();
            // Compares index definitions after " USING ", because the text before it contains
            // index and table names that differ. For example, "CREATE UNIQUE INDEX orders_pkey ON
            // public.orders USING btree (id)" reduces to "btree (id)". DISTINCT ON keeps one old
            // name for each new index.
            using (var namesCmd = new NpgsqlCommand(@"
                SELECT DISTINCT ON (ni.indexrelid) n.relname, o.relname
                FROM pg_index ni
                JOIN pg_class n ON n.oid = ni.indexrelid
                JOIN pg_index oi ON oi.indrelid = @old::regclass
                JOIN pg_class o ON o.oid = oi.indexrelid
                WHERE ni.indrelid = @new::regclass
                  AND regexp_replace(pg_get_indexdef(ni.indexrelid), '^.* USING ', '') = regexp_replace(pg_get_indexdef(oi.indexrelid), '^.* USING ', '')", conn))
            {
                // Both names are resolved to relations by regclass. After the swap, the original
                // qualified name resolves to the copy.
                namesCmd.Parameters.AddWithValue("old", $"{QuoteIdentifier(schema)}.{QuoteIdentifier(oldTableName)}");
                namesCmd.Parameters.AddWithValue("new", fullTableName);
                await using var namesReader = await namesCmd.ExecuteReaderAsync(ct);
                while (await namesReader.ReadAsync(ct))
                    indexNames.Add((namesReader.GetString(0), namesReader.GetString(1)));
            }

            // Dropping the old table also drops its indexes, which frees their names for the
            // renames below.
            using var dropCmd = new NpgsqlCommand($"DROP TABLE IF EXISTS {QuoteIdentifier(schema)}.{QuoteIdentifier(oldTableName)}", conn);
            dropCmd.CommandTimeout = _options.CommandTimeoutSeconds;
            await dropCmd.ExecuteNonQueryAsync(ct);

            // Each new index is renamed to its paired old name. The renames have to wait for the
            // drop above, or the names would still be taken.
            foreach (var (newName, oldName) in indexNames)
            {
                using var renameIndexCmd = new NpgsqlCommand(
                    $"ALTER INDEX {QuoteIdentifier(schema)}.{QuoteIdentifier(newName)} RENAME TO {QuoteIdentifier(oldName)}", conn);
                await renameIndexCmd.ExecuteNonQueryAsync(ct);
            }
            // Until this commit, other sessions see the old table. After it, the swap, the drop
            // and the renamed indexes all become visible together.
            await swapTx.CommitAsync(ct);

            _reporter.OnProgress(new CompactProgress 
            {
                Schema = schema,
                TableName = table,
                Phase = CompactPhase.Compacting,
                Message = "Compactare prin recreare finalizată cu succes"
            });
        }
        catch (PostgresException pgEx)
        {
            // The SQL state from the PostgresException is added to the report. A C# using
            // declaration inside the try block disposes the transaction as the block exits, so the
            // transaction is rolled back before this handler runs.
            _reporter.OnError($"Eroare PostgreSQL la compactare {schema}.{table}: {pgEx.MessageText} (Code: {pgEx.SqlState})", pgEx);
            
            // Cleanup on error
            try
            {
                using var cleanupCmd = new NpgsqlCommand($"DROP TABLE IF EXISTS {tempTableName};", conn);
                // Runs with CancellationToken.None so that the cleanup still runs when the failure
                // was a cancellation. A failure of the cleanup itself is discarded.
                await cleanupCmd.ExecuteNonQueryAsync(CancellationToken.None);
            }
            catch { /* ignore cleanup errors */ }
            
            // "throw" rethrows the original exception with its stack trace, and CompactTableAsync
            // turns it into a failed result.
            throw;
        }
        catch (Exception ex)
        {
            // Handles every other exception, including cancellation, with the same
            // cleanup-and-rethrow steps.
            _reporter.OnError($"Eroare la compactare {schema}.{table}: {ex.Message}", ex);
            
            // Cleanup on error
            try
            {
                using var cleanupCmd = new NpgsqlCommand($"DROP TABLE IF EXISTS {tempTableName};", conn);
                await cleanupCmd.ExecuteNonQueryAsync(CancellationToken.None);
            }
            catch { /* ignore cleanup errors */ }
            
            throw;
        }
    }

    /// <summary>
    /// Builds SET commands for the current session only. A timeout of zero or less leaves the
    /// server's setting untouched. For example, LockTimeoutMs 5000 sends SET lock_timeout =
    /// '5000ms'.
    /// </summary>
    private async Task SetSessionParametersAsync(NpgsqlConnection conn, CancellationToken ct)
    {
        var commands = new List<string>();

        if (_options.LockTimeoutMs > 0)
            commands.Add($"SET lock_timeout = '{_options.LockTimeoutMs}ms'");

        if (_options.StatementTimeoutMs > 0)
            commands.Add($"SET statement_timeout = '{_options.StatementTimeoutMs}ms'");

        // Switches off cost-based vacuum delay for this session, which affects VACUUM FULL run
        // from here.
        commands.Add("SET vacuum_cost_delay = 0");

        foreach (var sql in commands)
        {
            // Each SET is sent as a separate command, in the order built above.
            using var cmd = new NpgsqlCommand(sql, conn);
            await cmd.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// A fixed DelayMs takes priority. Otherwise the pause is the batch time multiplied by
    /// DelayRatio. For example, 400 ms of work at a ratio of 0.5 gives 200 ms, and a ratio of zero
    /// or less gives no pause. The cast truncates any fractional milliseconds.
    /// </summary>
    private int CalculateDelay(long workMs)
    {
        if (_options.DelayMs > 0)
            return _options.DelayMs;

        if (_options.DelayRatio <= 0)
            return 0;

        return (int)(workMs * _options.DelayRatio);
    }

    private void EnsureInitialized()
    {
        // Checks only that InitializeAsync created a data source.
        if (_dataSource == null)
            throw new InvalidOperationException("Apelați InitializeAsync() înainte de a folosi alte metode");
    }

    /// <summary>
    /// Doubles embedded double quotes and wraps the result, keeping case. For example, my"tab
    /// becomes "my""tab".
    /// </summary>
    private static string QuoteIdentifier(string identifier) =>
        $"\"{identifier.Replace("\"", "\"\"")}\"";

    /// <summary>
    /// Doubles embedded single quotes and wraps the result. For example, it's becomes 'it''s'.
    /// </summary>
    private static string QuoteLiteral(string value) =>
        $"'{value.Replace("'", "''")}'";

    public void Dispose()
    {
        if (_disposed) return;
        // Disposing the data source closes its pooled connections. Any later call returns at once
        // because of _disposed.
        _dataSource?.Dispose();
        _disposed = true;
    }
}
