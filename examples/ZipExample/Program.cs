/*
 * Packs the third and later arguments into the zip file named first, then extracts that same zip
 * into the folder named second, so the unzip has to follow the zip. One handler prints every
 * progress report of both steps.
 */
using System;
using System.Linq;
using Zip;

namespace ZipExample
{
    // Zips the files and folders given into a zip file, then unzips it into an output folder.
    // Usage: ZipExample.exe <zip file> <output folder> <file or folder>...
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: ZipExample.exe <zip file> <output folder> <file or folder>...");
                return;
            }
            ZipProgressHandler print = progress =>
                Console.WriteLine("{0} ({1}/{2}) {3}%", progress.CurrentFile, progress.CurrentIndex, progress.TotalFiles, progress.Percentage);

            Compression.ZipFiles(args.Skip(2).ToArray(), args[0], true, print);
            Compression.UnzipFiles(args[0], args[1], print);
        }
    }
}
