/*
 * Keeps one process-wide Npgsql connection. Initialize must run first: it closes and disposes any
 * earlier connection, then opens a new one. GetConnection hands out that same shared instance to
 * every caller. CloseConnection disposes it and sets it to null, so GetConnection throws until
 * Initialize runs again.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public static class DbConnectionManager
    {
        private static NpgsqlConnection _conn;
        /// <summary>
        /// Stored, but read only inside Initialize, so nothing reconnects from it later.
        /// </summary>
        private static string _connectionString;

        public static void Initialize(string connectionString)
        {
            _connectionString = connectionString;
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
            }
            _conn = new NpgsqlConnection(_connectionString);
            _conn.Open();
        }

        public static NpgsqlConnection GetConnection()
        {
            // Also throws when a connection exists but has closed or broken. It does not try to
            // reopen it.
            if (_conn == null || _conn.State != System.Data.ConnectionState.Open)
            {
                throw new InvalidOperationException("Conexiunea nu este ini?ializata. Apeleza Initialize mai �nt�i.");
            }
            return _conn;
        }

        public static void CloseConnection()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }
    }
}
