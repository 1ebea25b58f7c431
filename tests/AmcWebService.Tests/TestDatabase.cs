using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Garlatix.AmcWebService.Models.Users;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The real database folder the services open and the tests' own rows and files in it, and a
    /// userinfo.db of a test's own.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service");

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

        /// <summary>Moves the files found in the database folder aside, so that a test's own take their place.</summary>
        public static void PutAside(params string[] files)
        {
            Directory.CreateDirectory(Folder);
            foreach (var file in files.Select(f => Path.Combine(Folder, f)).Where(File.Exists))
            {
                File.Move(file, file + ".aside");
            }
        }

        /// <summary>Deletes the test's files and puts back those <see cref="PutAside"/> moved.</summary>
        public static void PutBack(params string[] files)
        {
            foreach (var file in files.Select(f => Path.Combine(Folder, f)))
            {
                File.Delete(file);
                if (File.Exists(file + ".aside"))
                {
                    File.Move(file + ".aside", file);
                }
            }
        }
    }
}
