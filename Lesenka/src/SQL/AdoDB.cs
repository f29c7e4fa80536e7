/*
 * AdoDB serves every query through Run, which opens a fresh SQLite connection under one static
 * lock. Run rewrites each @name as a positional ?, binds values in the dictionary's order and
 * hands the command to a small worker delegate. On failure Run records the message for LastError,
 * optionally shows it, and returns the caller's fallback value. The scalar getters map both
 * failure and a missing or NULL result to their default. Compaction takes the same lock, so no
 * query runs while the file is being replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace SQL
{
    /// <summary>
    /// The program's ISqlData on the file named by "Data Source" in an Access-style connection
    /// string. Jet can't be had here, so the file is an SQLite database. As with OleDb, parameters
    /// are bound by position: each new @name in the query takes the next value of the dictionary.
    /// Enums are stored as their numbers.
    /// </summary>
    public class AdoDB : ISqlData
    {
        /// <summary>
        /// The lock is static, so queries from every AdoDB instance run one at a time.
        /// </summary>
        private static readonly object Lock = new object();
        private string _file;
        private string _lastError = "";

        public void SetConnectionString(string connectionString)
        {
            // Each part is split at its first '=' only. For "Provider=X;Data Source=Data.mdb" the
            // value "Data.mdb" is passed to LocalPath.Of. With no Data Source part, an empty
            // string is passed.
            var source = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase));
            _file = TypeLib.LocalPath.Of(source?[1].Trim() ?? "");
        }

        public string LastError()
        {
            return _lastError;
        }

        private T Run<T>(string query, Dictionary<string, object> parameters, bool messageError, T onError, Func<SqliteCommand, T> work)
        {
            lock (Lock)
            {
                // The error is cleared at the start of each call, so LastError reports only the
                // most recent call.
                _lastError = "";
                try
                {
                    using (var cn = new SqliteConnection($"Data Source={_file};Default Timeout=30"))
                    {
                        cn.Open();
                        using (var cmd = cn.CreateCommand())
                        {
                            // As in Jet, a name used again in the query is the same parameter (names ignore case).
                            var values = (parameters ?? new Dictionary<string, object>()).Values.ToList();
                            var names = new List<string>();
                            // Each @name becomes '?' in the order it appears, and the lowercased
                            // names are kept in that order.
                            cmd.CommandText = Regex.Replace(query, @"@\w+", m => { names.Add(m.Value.ToLowerInvariant()); return "?"; });
                            var distinct = names.Distinct().ToList();
                            // The nth distinct name takes the dictionary's nth value. "a=@X OR
                            // b=@x" binds values[0] twice, while Revision's "@Bot ... @Bot2" binds
                            // two values. If the query has more distinct names than the dictionary
                            // has values, indexing throws and the catch below returns the
                            // fallback.
                            foreach (var value in names.Select(n => values[distinct.IndexOf(n)]))
                            {
                                var p = cmd.CreateParameter();
                                // An enum is stored as its underlying integer, and null is stored
                                // as DBNull.
                                p.Value = value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value ?? DBNull.Value;
                                cmd.Parameters.Add(p);
                            }
                            return work(cmd);
                        }
                    }
                }
                catch (Exception e)
                {
                    _lastError = e.Message;
                    if (messageError)
                        MessageBox.Show(e.Message + Environment.NewLine + query, "SQL");
                    // The fallback is caller-chosen: false for RunSql, an empty table for
                    // GetDataTable, and null for the scalars.
                    return onError;
                }
            }
        }

        public bool RunSql(string query, Dictionary<string, object> parameters = null, bool messageError = false)
        {
            return Run(query, parameters, messageError, false, cmd =>
            {
                cmd.ExecuteNonQuery();
                return true;
            });
        }

        public DataTable GetDataTable(string query, Dictionary<string, object> parameters = null, string nameTable = "myDataTable", bool messageError = false)
        {
            return Run(query, parameters, messageError, new DataTable(nameTable), cmd =>
            {
                var dt = new DataTable(nameTable);
                using (var da = new SqliteDataAdapter(cmd))
                    da.Fill(dt);
                return dt;
            });
        }

        private object GetScalar(string query, Dictionary<string, object> parameters, bool messageError)
        {
            var res = Run(query, parameters, messageError, null, cmd => cmd.ExecuteScalar());
            // Both a NULL cell and a failed query come back as null here, so callers cannot tell
            // them apart.
            return res == DBNull.Value ? null : res;
        }

        public int GetScalarInt(string query, Dictionary<string, object> parameters = null, int defaultValue = 0, bool messageError = false)
        {
            var res = GetScalar(query, parameters, messageError);
            return res == null ? defaultValue : Convert.ToInt32(res);
        }

        public string GetScalarString(string query, Dictionary<string, object> parameters = null, string defaultValue = "", bool messageError = false)
        {
            var res = GetScalar(query, parameters, messageError);
            return res == null ? defaultValue : res.ToString();
        }

        public DateTime GetScalarDateTime(string query, Dictionary<string, object> parameters = null, bool messageError = false)
        {
            var res = GetScalar(query, parameters, messageError);
            // MinValue stands for no result, NULL, or an error alike.
            return res == null ? DateTime.MinValue : Convert.ToDateTime(res);
        }

        /// <summary>
        /// Writes a compacted copy of source to destination, then puts it in source's place.
        /// </summary>
        public bool CompactAndRepairAccessDB(string source, string destination)
        {
            source = TypeLib.LocalPath.Of(source);
            destination = TypeLib.LocalPath.Of(destination);
            try
            {
                lock (Lock)
                {
                    // VACUUM INTO fails when the target file already holds a database, so an old
                    // copy is removed first.
                    if (File.Exists(destination))
                        File.Delete(destination);
                    using (var cn = new SqliteConnection($"Data Source={source}"))
                    {
                        cn.Open();
                        using (var cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "VACUUM INTO @dest";
                            cmd.Parameters.Add(new SqliteParameter("@dest", destination));
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Pooled connections may still hold the source file open. Clearing the pools
                    // before the delete lets the compacted copy take its place.
                    SqliteConnection.ClearAllPools();
                    File.Delete(source);
                    File.Move(destination, source);
                }
                return true;
            }
            catch (Exception e)
            {
                _lastError = e.Message;
                return false;
            }
        }
    }
}
