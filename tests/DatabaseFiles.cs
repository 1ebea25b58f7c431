using System;
using System.IO;
using System.Linq;

namespace Garlatix.Tests
{
    /// <summary>
    /// The database folder the programs open (compiled into each test project), and the tests' own files
    /// in place of those found there.
    /// </summary>
    internal static class DatabaseFiles
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service");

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
