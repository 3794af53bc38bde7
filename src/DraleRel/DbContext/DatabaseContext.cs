using DraleRel.DBUtilities;
using Microsoft.Data.SqlClient;

namespace DraleRel.DbContext;

public class DatabaseContext
{
    /// <summary>
    /// Each call returns a new, unopened connection; the caller opens and disposes it.
    /// </summary>
    public SqlConnection GetConnection() => new(DBConnections.GetConString());
}
