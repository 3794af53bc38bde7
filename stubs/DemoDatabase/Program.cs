// STAND-IN helper: creates a database file for the Microsoft.Data.SqlClient replacement and runs
// T-SQL scripts on it (the POS tables of stubs/pos/pos.sql and DraleRel's own schema).
// Usage: mono DemoDatabase.exe <folder (the Server setting)> <database (the Database setting)> <script.sql>...
using Microsoft.Data.SqlClient;

namespace DemoDatabase;

public static class Program
{
    public static void Main(string[] args) => Create(args[0], args[1], args.Skip(2).ToArray());

    public static void Create(string folder, string database, params string[] scripts)
    {
        File.Delete(Path.Combine(folder, database + ".db"));
        using var connection = new SqlConnection($"Data Source={folder};Initial Catalog={database};");
        connection.Open();
        foreach (var script in scripts)
        {
            using var command = new SqlCommand(File.ReadAllText(script), connection);
            command.ExecuteNonQuery();
        }
    }
}
