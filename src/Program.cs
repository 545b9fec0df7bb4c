/*
 * Compresses each command-line argument that names an existing directory into a .zip file next to
 * it; Sample prints its items, then waits for a key.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace SQLiteSample
{
    class Sample<T> : System.Collections.Generic.List<T>
    {
        public void Grow()
        {
            foreach (var item in this)
            {
                System.Console.WriteLine(item.ToString());
            }
            System.Console.ReadKey();
        }
    }
    class Program
    {
        static void Main(string[] args)
        {
          foreach (var item in args)
          {
            // Arguments that are files or nonexistent paths are skipped silently.
            if (Directory.Exists(item))
            {
              // Trimming trailing separators turns "logs/" into "logs.zip" rather than
              // "logs/.zip"; true keeps the folder itself as the archive root, and an existing
              // archive makes this throw.
              ZipFile.CreateFromDirectory(item, $"{item.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)}.zip", CompressionLevel.Optimal, true);
            }
          }
        }
    }
}
