using System;
using System.Data.Common;
using System.IO;
using static Garlatix.Tests.DatabaseFiles;
using Garlatix.AmcWebService.Models.Users;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The tests' own rows in the SQLite files of the database folder the services open, and a userinfo.db
    /// of a test's own.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>Runs the SQL on the file in the database folder with the values as @p0, @p1, ... (null as NULL).</summary>
        public static void Execute(string file, string sql, params object[] values)
        {
            using (var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection())
            {
                conn.ConnectionString = $"Data Source={Path.Combine(Folder, file)}";
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = values[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The application's user context over the given userinfo.db file.</summary>
        public static UserContext OpenUsers(string file)
        {
            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = $"Data Source={file}";
            return new UserContext(conn);
        }
    }
}
