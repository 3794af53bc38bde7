// STAND-IN: replacement for the Microsoft.Data.SqlClient package (SQL Server's client), for machines
// without SQL Server or the package's Windows native library. It holds only the members DraleRel
// calls and hands the work to SQLite through Mono.Data.Sqlite.
// "Data Source" names a folder and "Initial Catalog" a database: the file is <Data Source>/<Initial Catalog>.db.
// DraleRel's T-SQL is run unchanged; what it uses is translated: BEGIN TRANSACTION … COMMIT, GETDATE(),
// DATEADD(unit, n, …), N'…', INFORMATION_SCHEMA.TABLES, IF/ELSE with BEGIN … END blocks, IF EXISTS (…),
// IF (…) > 0, @@ROWCOUNT, and INT IDENTITY(1,1) PRIMARY KEY in a schema. As on SQL Server, a reader
// yields the first result set the script produces, and NextResult moves on to the next.
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlConnection : IDisposable
{
    internal SqliteConnection Inner { get; }

    public SqlConnection(string connectionString)
    {
        var parts = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
            .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
        Inner = new SqliteConnection($"Data Source={Path.Combine(parts["Data Source"], parts["Initial Catalog"] + ".db")};Version=3;");
    }

    public void Open()
    {
        Inner.Open();
        using var pragma = new SqliteCommand("PRAGMA busy_timeout = 10000;", Inner);
        pragma.ExecuteNonQuery();
    }

    public Task OpenAsync()
    {
        // Opens synchronously and returns a finished task, whereas the real OpenAsync opens
        // without blocking the caller.
        Open();
        return Task.CompletedTask;
    }

    public void Dispose() => Inner.Dispose();
}

public sealed class SqlParameter
{
    public SqlParameter(string parameterName, object? value)
    {
        ParameterName = parameterName;
        Value = value;
    }

    public string ParameterName { get; }
    public object? Value { get; set; }
}

public sealed class SqlParameterCollection : List<SqlParameter>
{
    /// <summary>
    /// The SqlDbType is ignored here and the value goes to SQLite as is, whereas the real Add gives
    /// the parameter that type.
    /// </summary>
    public SqlParameter Add(string parameterName, SqlDbType dbType)
    {
        var parameter = new SqlParameter(parameterName, null);
        Add(parameter);
        return parameter;
    }

    public SqlParameter AddWithValue(string parameterName, object value)
    {
        var parameter = new SqlParameter(parameterName, value);
        Add(parameter);
        return parameter;
    }
}

public sealed class SqlCommand : IDisposable
{
    private readonly SqlConnection _connection;

    public SqlCommand(string commandText, SqlConnection connection)
    {
        CommandText = commandText;
        _connection = connection;
    }

    public string CommandText { get; set; }
    public SqlParameterCollection Parameters { get; } = new();

    public SqlDataReader ExecuteReader() => new(Run().Results);

    public int ExecuteNonQuery() => Run().RowsAffected;

    public object? ExecuteScalar()
    {
        var result = Run().Result;
        return result == null || result.Rows.Count == 0 ? null : result.Rows[0][0];
    }

    private ScriptRun Run()
    {
        var run = new ScriptRun(_connection.Inner, Parameters, Translate(CommandText));
        run.Execute();
        return run;
    }

    private static string Translate(string sql)
    {
        const RegexOptions ic = RegexOptions.IgnoreCase;
        sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
        sql = Regex.Replace(sql, @"GETDATE\(\)", "datetime('now','localtime')", ic);
        sql = Regex.Replace(sql, @"DATEADD\(\s*(\w+)\s*,\s*(-?\d+)\s*,\s*((?:[^()]|\([^()]*\))+?)\s*\)", "datetime($3, '$2 $1')", ic);
        sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", ic);
        return Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", ic);
    }

    public void Dispose()
    {
    }
}

public sealed class SqlDataReader : IDisposable
{
    private readonly List<ResultSet> _sets;
    private int _index;
    private int _row = -1;

    internal SqlDataReader(List<ResultSet> sets) => _sets = sets;

    private ResultSet? Current => _index < _sets.Count ? _sets[_index] : null;

    public int FieldCount => Current?.Columns ?? 0;
    public bool Read() => Current != null && ++_row < Current.Rows.Count;

    public bool NextResult()
    {
        if (_index + 1 >= _sets.Count) return false;
        _index++;
        _row = -1;
        return true;
    }

    public object GetValue(int i) => Current!.Rows[_row][i];
    public bool IsDBNull(int i) => GetValue(i) is DBNull;
    public bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture);
    /// <summary>
    /// These getters convert whatever the column holds, whereas the real SqlDataReader throws
    /// InvalidCastException when the column's type does not match.
    /// </summary>
    public int GetInt32(int i) => Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture);
    public decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture);
    public string GetString(int i) => Convert.ToString(GetValue(i), CultureInfo.InvariantCulture)!;

    public DateTime GetDateTime(int i) => GetValue(i) is DateTime value
        ? value
        : DateTime.Parse(GetString(i), CultureInfo.InvariantCulture);

    /// <summary>
    /// Does nothing here, whereas the real Dispose closes the reader.
    /// </summary>
    public void Dispose()
    {
    }
}

internal sealed class ResultSet
{
    public int Columns;
    public List<object[]> Rows { get; } = new();
}

/// <summary>
/// Runs one T-SQL script: statements are split at ';' and at the keywords that start or end a
/// block; IF conditions are asked of SQLite, and the branches not taken are skipped.
/// </summary>
internal sealed class ScriptRun
{
    private static readonly Regex TokenPattern = new(@"\s+|--[^\n]*|'(?:[^']|'')*'|@@?\w+|\w+|.", RegexOptions.Singleline);
    private static readonly HashSet<string> StatementStarts = new() { "BEGIN", "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "CREATE", "DROP", "WITH" };
    private static readonly HashSet<string> StatementEnds = new() { "IF", "ELSE", "END", "BEGIN", "COMMIT" };

    private readonly SqliteConnection _connection;
    private readonly IList<SqlParameter> _parameters;
    private readonly string _sql;
    private readonly List<Match> _tokens;
    private int _pos;
    private int _rowCount;

    public ScriptRun(SqliteConnection connection, IList<SqlParameter> parameters, string sql)
    {
        _connection = connection;
        _parameters = parameters;
        _sql = sql;
        _tokens = TokenPattern.Matches(sql).Cast<Match>()
            .Where(m => !char.IsWhiteSpace(m.Value[0]) && !m.Value.StartsWith("--")).ToList();
    }

    public List<ResultSet> Results { get; } = new();
    public ResultSet? Result => Results.FirstOrDefault();
    public int RowsAffected { get; private set; } = -1;

    public void Execute()
    {
        while (_pos < _tokens.Count)
        {
            Statement(true);
        }
    }

    private string Word(int pos) => pos < _tokens.Count ? _tokens[pos].Value.ToUpperInvariant() : "";

    private void Statement(bool run)
    {
        var word = Word(_pos);
        var next = Word(_pos + 1);
        if (word == ";")
        {
            _pos++;
        }
        else if (word == "IF")
        {
            var start = ++_pos;
            int depth = 0;
            while (_pos < _tokens.Count && !(depth == 0 && _pos > start && StatementStarts.Contains(Word(_pos))))
            {
                depth += Word(_pos) == "(" ? 1 : Word(_pos) == ")" ? -1 : 0;
                _pos++;
            }
            bool taken = run && Condition(Slice(start, _pos));
            Statement(taken);
            if (Word(_pos) == "ELSE")
            {
                _pos++;
                Statement(run && !taken);
            }
        }
        else if (word == "BEGIN" && next != "TRANSACTION" && next != "TRAN")
        {
            _pos++;
            while (_pos < _tokens.Count && Word(_pos) != "END")
            {
                Statement(run);
            }
            _pos++;
        }
        else if (word is "BEGIN" or "COMMIT")
        {
            _pos += word == "BEGIN" || next is "TRANSACTION" or "TRAN" ? 2 : 1;
            if (run) Run(word == "BEGIN" ? "BEGIN TRANSACTION" : "COMMIT");
        }
        else
        {
            var start = _pos++;
            int depth = 0, caseDepth = 0;
            while (_pos < _tokens.Count)
            {
                var w = Word(_pos);
                if (depth == 0 && (w == ";" || (caseDepth == 0 && StatementEnds.Contains(w)))) break;
                depth += w == "(" ? 1 : w == ")" ? -1 : 0;
                caseDepth += w == "CASE" ? 1 : w == "END" ? -1 : 0;
                _pos++;
            }
            if (run) Run(Slice(start, _pos));
        }
    }

    private string Slice(int from, int to) => to <= from ? "" :
        _sql.Substring(_tokens[from].Index, _tokens[to - 1].Index + _tokens[to - 1].Length - _tokens[from].Index);

    private bool Condition(string condition)
    {
        using var command = Command($"SELECT CASE WHEN ({condition}) THEN 1 ELSE 0 END");
        return Convert.ToInt64(command.ExecuteScalar()) == 1;
    }

    private void Run(string sql)
    {
        using var command = Command(sql);
        var verb = sql.TrimStart().Split(' ', '\t', '\r', '\n')[0].ToUpperInvariant();
        if (verb is "SELECT" or "WITH")
        {
            var set = new ResultSet();
            using (var reader = command.ExecuteReader())
            {
                set.Columns = reader.FieldCount;
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // SQLite hands integers back as Int64; SQL Server's INT and COUNT are Int32.
                        row[i] = reader.GetValue(i) is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : reader.GetValue(i);
                    }
                    set.Rows.Add(row);
                }
            }
            Results.Add(set);
            _rowCount = set.Rows.Count;
            return;
        }

        int changed = command.ExecuteNonQuery();
        if (verb is "INSERT" or "UPDATE" or "DELETE")
        {
            _rowCount = changed;
            RowsAffected = Math.Max(RowsAffected, 0) + changed;
        }
    }

    private SqliteCommand Command(string sql)
    {
        sql = Regex.Replace(sql, "@@ROWCOUNT", _rowCount.ToString(CultureInfo.InvariantCulture), RegexOptions.IgnoreCase);
        var command = new SqliteCommand(sql, _connection);
        foreach (var parameter in _parameters)
        {
            if (!Regex.IsMatch(sql, Regex.Escape(parameter.ParameterName) + @"\b", RegexOptions.IgnoreCase)) continue;
            command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value switch
            {
                null => DBNull.Value,
                Enum e => Convert.ToInt32(e),
                bool b => b ? 1 : 0,
                decimal d => (double)d,
                // Local time as text, so it compares with datetime('now','localtime').
                DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                var v => v,
            }));
        }
        return command;
    }
}
