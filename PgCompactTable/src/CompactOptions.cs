using Npgsql;

namespace PgCompactTable;

/// <summary>
/// Connection and behaviour settings read by PgTableCompactor. Sizes are in bytes, timeouts in
/// seconds or milliseconds as named, percentages from 0 to 100.
/// </summary>
public class CompactOptions
{
    /// <summary>
    /// Every value from Host to Password goes unchanged into the Npgsql connection string built by
    /// GetConnectionString.
    /// </summary>
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 5432;
    public string Database { get; set; } = "postgres";
    public string Username { get; set; } = "postgres";
    public string Password { get; set; } = "";

    /// <summary>Null means every schema, or every table.</summary>
    public string? Schema { get; set; }
    public string? Table { get; set; }
    /// <summary>
    /// Compared with the schema name as PostgreSQL returns it, using the set's default string
    /// comparer, so matching is case-sensitive.
    /// </summary>
    public HashSet<string> ExcludeSchemas { get; set; } = new();
    public HashSet<string> ExcludeTables { get; set; } = new();

    /// <summary>
    /// Compared with pg_total_relation_size, which includes indexes and TOAST. The default of 0
    /// lets every size through.
    /// </summary>
    public long MinTableSizeBytes { get; set; }
    /// <summary>
    /// 0 means no upper bound; the list query tests for exactly 0.
    /// </summary>
    public long MaxTableSizeBytes { get; set; }
    public double MinBloatPercent { get; set; } = 20;
    public double MinIndexBloatPercent { get; set; } = 20;
    /// <summary>
    /// Caps the table count in CompactAllAsync after sorting by reclaimable bytes; 0 processes
    /// none.
    /// </summary>
    public int MaxTablesToProcess { get; set; } = 100;

    public bool Force { get; set; }
    public bool DryRun { get; set; }
    public bool AnalyzeAfter { get; set; } = true;
    public bool ProcessIndexes { get; set; } = true;
    public bool ReindexConcurrently { get; set; } = true;

    public int BatchSize { get; set; } = 1000;
    public int DelayMs { get; set; }
    /// <summary>
    /// Multiplies the elapsed time of each batch, and only applies while DelayMs is 0 or less.
    /// </summary>
    public double DelayRatio { get; set; }
    public int CommandTimeoutSeconds { get; set; } = 3600;
    /// <summary>
    /// Zero or less leaves the server's lock_timeout unchanged; the same holds for
    /// StatementTimeoutMs.
    /// </summary>
    public int LockTimeoutMs { get; set; }
    public int StatementTimeoutMs { get; set; }

    public bool CheckReplicationLag { get; set; }
    public int ReplicationCheckIntervalSeconds { get; set; } = 10;
    public int MaxReplicationLagSeconds { get; set; } = 60;

    public int Verbosity { get; set; } = 1;

    public string GetConnectionString() => new NpgsqlConnectionStringBuilder
    {
        Host = Host,
        Port = Port,
        Database = Database,
        Username = Username,
        Password = Password
    }.ConnectionString;
}
