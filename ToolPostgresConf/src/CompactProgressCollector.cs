/*
 * Records only the warnings and errors from a compaction run into lists that the caller supplies,
 * and ignores every progress, table, index and replication callback. The lists are kept by
 * reference, so the caller sees each message as soon as it is added. The collector does no locking
 * of its own.
 */
using PgCompactTable;

namespace ToolPostgresConf
{
    internal class CompactProgressCollector : ICompactProgressReporter
    {
        private readonly List<string> _warnings;
        private readonly List<string> _errors;

        public CompactProgressCollector(List<string> warnings, List<string> errors)
        {
            _warnings = warnings;
            _errors = errors;
        }

        public void OnProgress(CompactProgress progress)
        {
        }

        public void OnTableStart(string schema, string table, TableBloatInfo bloatInfo)
        {
        }

        public void OnTableComplete(CompactResult result)
        {
        }

        public void OnIndexStart(string schema, string indexName, IndexBloatInfo bloatInfo)
        {
        }

        public void OnIndexComplete(string schema, string indexName, bool success, TimeSpan duration)
        {
        }

        public void OnReplicationWait(ReplicationStats stats, TimeSpan waitTime)
        {
        }

        public void OnWarning(string message)
        {
            _warnings.Add(message);
        }

        public void OnError(string message, Exception ex = null)
        {
            // An exception adds only its Message, so "Timeout" with an exception whose message is
            // "connection lost" is stored as "Timeout: connection lost". The inner exceptions and
            // the stack trace are dropped.
            _errors.Add(ex != null ? $"{message}: {ex.Message}" : message);
        }
    }
}
