/*
 * Builds SQL Server connection strings from the saved application settings or from values the
 * caller supplies, all through one private builder that picks integrated or user/password login
 * and appends a fixed timeout and certificate option.
 */
using System.Text;

namespace DraleRel.DBUtilities
{
    public static class DBConnections
    {
        public static string GetConString()
        {
            // The stored password setting goes through PasswordHashing.Decrypt before it enters
            // the string.
            return BuildConnectionString(Properties.Settings.Default.Server,
                                    Properties.Settings.Default.Database,
                                    Properties.Settings.Default.WinAuth,
                                    Properties.Settings.Default.Username,
                                    En_Decypt.PasswordHashing.Decrypt(Properties.Settings.Default.Password));
        }

        public static string TestConnectionString(string server, string db, bool winAuth, string username, string password)
        {
            return BuildConnectionString(server, db, winAuth, username, password);
        }

        public static string GetServerConString(string server, bool winAuth, string username, string password)
        {
            // Fixes the catalog to master, so the string reaches the server without naming a user
            // database.
            return BuildConnectionString(server, "master", winAuth, username, password);
        }

        private static string BuildConnectionString(string server, string database, bool useWindowsAuth, string username, string password)
        {
            var builder = new StringBuilder();
            builder.Append($"Data Source={server};Initial Catalog={database};");

            // With integrated security the username and password arguments are ignored entirely.
            if (useWindowsAuth)
                builder.Append("Integrated Security=True;");
            else
                builder.Append($"User Id={username};Password={password};");

            // The timeout is in seconds, so an unreachable server fails after ten seconds.
            builder.Append("Connection Timeout=10;");
            builder.Append("TrustServerCertificate=True;");

            return builder.ToString();
        }
    }
}
