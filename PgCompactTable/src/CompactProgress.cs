namespace PgCompactTable;

/// <summary>
/// CompactTableAsync reports Skipped for a table below the bloat threshold. ReindexingStart carries
/// only IndexesTotal.
/// </summary>
public enum CompactPhase
{
    Skipped,
    Compacting,
    Analyze,
    ReindexingStart,
    Reindexing
}

/// <summary>One progress event of a compaction; fields that do not apply to the phase stay default.</summary>
public class CompactProgress
{
    public string Schema { get; set; } = "";
    public string TableName { get; set; } = "";
    public CompactPhase Phase { get; set; }
    public string? Message { get; set; }
    public long TotalRows { get; set; }
    public long ProcessedRows { get; set; }
    public string? CurrentIndex { get; set; }
    public int IndexesTotal { get; set; }
    /// <summary>
    /// Counts indexes finished before CurrentIndex, so it is 0 while the first one runs.
    /// </summary>
    public int IndexesCompleted { get; set; }
}

/// <summary>
/// OnTableStart fires only for a table past the threshold check. OnTableComplete fires once for
/// every CompactTableAsync call.
/// </summary>
public interface ICompactProgressReporter
{
    void OnProgress(CompactProgress progress);
    void OnTableStart(string schema, string table, TableBloatInfo bloatInfo);
    void OnTableComplete(CompactResult result);
    void OnIndexStart(string schema, string indexName, IndexBloatInfo bloatInfo);
    void OnIndexComplete(string schema, string indexName, bool success, TimeSpan duration);
    void OnReplicationWait(ReplicationStats stats, TimeSpan waitTime);
    void OnWarning(string message);
    void OnError(string message, Exception? ex = null);
}

/// <summary>Ignores every event; used when no reporter is given.</summary>
public sealed class NullProgressReporter : ICompactProgressReporter
{
    /// <summary>
    /// Shared single instance; the private constructor keeps it the only one.
    /// </summary>
    public static readonly NullProgressReporter Instance = new();

    private NullProgressReporter() { }

    public void OnProgress(CompactProgress progress) { }
    public void OnTableStart(string schema, string table, TableBloatInfo bloatInfo) { }
    public void OnTableComplete(CompactResult result) { }
    public void OnIndexStart(string schema, string indexName, IndexBloatInfo bloatInfo) { }
    public void OnIndexComplete(string schema, string indexName, bool success, TimeSpan duration) { }
    public void OnReplicationWait(ReplicationStats stats, TimeSpan waitTime) { }
    public void OnWarning(string message) { }
    public void OnError(string message, Exception? ex = null) { }
}
