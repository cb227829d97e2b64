using Npgsql;
using PgCompactTable;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The local server that .ci/run starts; PGHOST, PGPORT, PGUSER and PGPASSWORD override it.</summary>
internal static class Db
{
    internal static string Host => Environment.GetEnvironmentVariable("PGHOST") ?? "localhost";
    internal static int Port => int.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
    internal static string User => Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
    internal static string Password => Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";

    internal static CompactOptions Options(string? schema) => new()
    {
        Host = Host, Port = Port, Database = "postgres", Username = User, Password = Password, Schema = schema
    };

    internal static NpgsqlConnection Open()
    {
        var conn = new NpgsqlConnection(Options(null).GetConnectionString());
        conn.Open();
        return conn;
    }

    internal static void Exec(string sql)
    {
        using var conn = Open();
        using var cmd = new NpgsqlCommand(sql, conn) { CommandTimeout = 300 };
        cmd.ExecuteNonQuery();
    }

    internal static T Scalar<T>(string sql)
    {
        using var conn = Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        return (T)Convert.ChangeType(cmd.ExecuteScalar()!, typeof(T));
    }

    /// <summary>A fresh schema with table <c>name</c> (id primary key, text payload) of 20,000 rows, of which
    /// all but every tenth are deleted and vacuumed when <c>bloated</c>.</summary>
    internal static void SeedTable(string schema, string name, bool bloated)
    {
        Exec($"CREATE SCHEMA IF NOT EXISTS {schema}; DROP TABLE IF EXISTS {schema}.{name} CASCADE;" +
             $"CREATE TABLE {schema}.{name} (id int PRIMARY KEY, payload text);" +
             $"INSERT INTO {schema}.{name} SELECT g, repeat('x', 100) FROM generate_series(1, 20000) g;");
        if (bloated)
            Exec($"DELETE FROM {schema}.{name} WHERE id % 10 <> 0");
        Exec($"VACUUM {schema}.{name}");
    }

    internal static void DropSchema(string schema) => Exec($"DROP SCHEMA IF EXISTS {schema} CASCADE");
}

/// <summary>What a run of the program needs in database postgres (README, "Seeds").</summary>
internal static class Seed
{
    internal const string Firma = "firma_test";

    /// <summary>A firm's schema: a table npart (which enables "Interogări") and the durata_liste table.</summary>
    internal static void Firm()
    {
        Db.Exec($"CREATE SCHEMA IF NOT EXISTS {Firma}; CREATE TABLE IF NOT EXISTS {Firma}.npart (id int PRIMARY KEY, nume text);" +
                "CREATE EXTENSION IF NOT EXISTS pgstattuple; CREATE EXTENSION IF NOT EXISTS pg_stat_statements;");
        string sql = File.ReadAllText(Path.Combine(RepoRoot, "ToolPostgresConf", "sql", "durata_liste.sql"));
        Db.Exec($"SET search_path TO {Firma}; {sql}");
    }

    internal static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "README.md"))) dir = dir.Parent!;
            return dir.FullName;
        }
    }
}

/// <summary>A session of its own that runs one statement in the background, as another user would.</summary>
internal sealed class Session : IDisposable
{
    private readonly Npgsql.NpgsqlConnection conn = Db.Open();
    public readonly int Pid;
    public readonly Task Running;

    public Session(string sql)
    {
        using (var cmd = new Npgsql.NpgsqlCommand("SELECT pg_backend_pid()", conn)) Pid = (int)cmd.ExecuteScalar()!;
        var run = new Npgsql.NpgsqlCommand(sql, conn) { CommandTimeout = 0 };
        Running = Task.Run(() => run.ExecuteNonQuery());
        for (int i = 0; i < 200 && Db.Scalar<long>($"SELECT count(*) FROM pg_stat_activity WHERE pid = {Pid} AND state <> 'idle'") == 0; i++)
            Thread.Sleep(25);
    }

    public void Dispose()
    {
        Db.Exec($"SELECT pg_terminate_backend({Pid})");
        try { Running.Wait(5000); } catch { }
        conn.Dispose();
    }
}
