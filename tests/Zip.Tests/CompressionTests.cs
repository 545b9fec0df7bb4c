/*
 * Tests Compression and the SQLiteSample program against a small folder tree that the constructor
 * writes under the temp path and Dispose removes. Zips are checked by reading entry names back
 * with SharpZipLib. Extractions are checked by reading the extracted files. While the code under
 * test runs, Answering clicks buttons on its overwrite and message dialogs from Application.Idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using Xunit;

namespace Zip.Tests
{
    public class CompressionTests : IDisposable
    {
        /// <summary>
        /// A new random folder per instance; xUnit builds one instance per test, so tests never
        /// share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CompressionTests()
        {
            Write("a/folder/x.txt", "x");
            Write("a/folder/z.log", "z");
            Write("a/folder/.hidden", "h");
            Write("a/folder/sub/y.txt", "y");
            Write("ab/file.txt", "f"); // a and ab start alike but are sibling folders
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string Write(string name, string content)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private static List<string> EntryNames(string zipFile)
        {
            using (ZipFile zip = new ZipFile(zipFile))
            {
                return zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToList();
            }
        }

        [Fact]
        public void SQLiteSampleZipsEachFolderUnderItsName()
        {
            string folder = Path.Combine(root, "a");
            string missing = Path.Combine(root, "missing");
            string endingInSeparator = Path.Combine(root, "ab") + Path.DirectorySeparatorChar;
            // Main takes one string[] argument, so the paths array is the single invoke argument:
            // an existing folder, a path that does not exist, and a folder ending in a separator.
            Assembly.Load("SQLiteSample").EntryPoint.Invoke(null, new object[] { new[] { folder, missing, endingInSeparator } });

            // Each folder's zip sits beside it, and its entries start with the folder name, with
            // the hidden file kept. The trailing separator still yields ab.zip, and the missing
            // path yields no zip.
            Assert.Equal(new[] { "a/folder/.hidden", "a/folder/sub/y.txt", "a/folder/x.txt", "a/folder/z.log" }, EntryNames(folder + ".zip"));
            Assert.Equal(new[] { "ab/file.txt" }, EntryNames(Path.Combine(root, "ab.zip")));
            Assert.False(File.Exists(missing + ".zip"));
        }

        [Fact]
        public void ZipFilesNamesEntriesBelowTheLongestSharedFolder()
        {
            string zipFile = Path.Combine(root, "out.zip");
            ZipProgress last = null;
            Compression.ZipFiles(new[] { Path.Combine(root, "a/folder"), Path.Combine(root, "ab/file.txt") }, zipFile, true, p => last = p);

            // The inputs' longest shared folder is root, so entries keep their a/folder and ab
            // prefixes. Here .hidden is expected to be absent, unlike in the SQLiteSample zip.
            Assert.Equal(new[] { "a/folder/sub/y.txt", "a/folder/x.txt", "a/folder/z.log", "ab/file.txt" }, EntryNames(zipFile));
            Assert.Equal(100, last.Percentage);
            Assert.Equal(4, last.TotalFiles);
        }

        [Fact]
        public void ZipFilesDeletesTheZipWhenCancelled()
        {
            string zipFile = Path.Combine(root, "out.zip");
            ZipProgress last = null;
            // The handler cancels on its first report. The partial zip must then be gone and the
            // last report marked Cancelled.
            Compression.ZipFiles(new[] { Path.Combine(root, "a/folder") }, zipFile, true, p => { p.Cancel = true; last = p; });

            Assert.False(File.Exists(zipFile));
            Assert.True(last.Cancelled);
        }

        [Fact]
        public void EnumFilesFiltersAndRecursesOnlyWhenAsked()
        {
            ArrayList top = new ArrayList();
            Compression.EnumFiles(ref top, Path.Combine(root, "a/folder"), "*.txt", false);
            ArrayList all = new ArrayList();
            Compression.EnumFiles(ref all, Path.Combine(root, "a/folder"), "*.txt", true);

            // Without recursion only x.txt matches *.txt; with recursion sub/y.txt joins it, while
            // z.log and .hidden stay out. The recursive list is sorted because its order is not
            // fixed.
            Assert.Equal(new[] { Path.Combine(root, "a/folder/x.txt") }, top.Cast<string>());
            Assert.Equal(new[] { Path.Combine(root, "a/folder/sub/y.txt"), Path.Combine(root, "a/folder/x.txt") }, all.Cast<string>().OrderBy(f => f));
        }

        [Fact]
        public void UnpackZipFileExtractsEveryEntryOverwritingExistingFiles()
        {
            string zipFile = Path.Combine(root, "out.zip");
            Compression.ZipFiles(new[] { Path.Combine(root, "a/folder") }, zipFile, true, null);
            string output = Path.Combine(root, "unpacked");
            // A file already at one entry's target shows that UnpackZipFile overwrites without
            // asking. Entries are named from folder, the last part of the zipped path.
            Write("unpacked/folder/x.txt", "old");

            Compression.UnpackZipFile(zipFile, output);

            Assert.Equal("x", File.ReadAllText(Path.Combine(output, "folder/x.txt")));
            Assert.Equal("y", File.ReadAllText(Path.Combine(output, "folder/sub/y.txt")));
            Assert.Equal("z", File.ReadAllText(Path.Combine(output, "folder/z.log")));
        }

        private static readonly string[] Extracted = { "out/a.txt", "out/sub/b.txt", "out/sub/c.txt", "out/sub/deep/d.txt" };

        private string ZipInSubfolders()
        {
            string zipFile = Path.Combine(root, "sub.zip");
            // The files are passed one by one. Their shared folder is src, so the entries are
            // a.txt, sub/b.txt, sub/c.txt and sub/deep/d.txt.
            string[] files = { Write("src/a.txt", "a"), Write("src/sub/b.txt", "b"), Write("src/sub/c.txt", "c"), Write("src/sub/deep/d.txt", "d") };
            Compression.ZipFiles(files, zipFile, true, null);
            return zipFile;
        }

        private string[] ExtractedContents()
        {
            // "gone" marks a file that was never written, which shows where a cancelled extraction
            // stopped.
            return Extracted.Select(n => File.Exists(Path.Combine(root, n)) ? File.ReadAllText(Path.Combine(root, n)) : "gone").ToArray();
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            // Recursive, because the dialog's buttons sit inside a panel rather than directly on
            // the form.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        // Runs the action, clicking the buttons named in answers, one on each dialog that opens;
        // fails when an answer is left over or a dialog opens beyond them (that one is answered Cancel).
        private static void Answering(string[] answers, Action action)
        {
            Queue<string> queue = new Queue<string>(answers);
            int extra = 0;
            Form answered = null;
            // Runs whenever a message loop goes idle, including each dialog's modal loop. answered
            // skips the dialog just clicked, which can still be visible while it closes, so each
            // dialog gets one answer.
            EventHandler click = (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f != answered);
                if (dialog == null) return;
                answered = dialog;
                if (queue.Count == 0) extra++;
                string text = queue.Count > 0 ? queue.Dequeue() : "Cancel";
                // Ampersands are dropped before matching, so "Yes to all" finds "Yes to &all".
                // First throws when no button has that text.
                Descendants(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
            };
            Application.Idle += click;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally, so the handler clicks no dialogs in later tests, even when
                // the action throws.
                Application.Idle -= click;
            }
            Assert.Empty(queue);
            Assert.Equal(0, extra);
        }

        [Fact]
        public void UnzipFilesExtractsSubfoldersAndReportsProgress()
        {
            string zipFile = ZipInSubfolders();
            List<int> indexes = new List<int>();
            ZipProgress last = null;

            Compression.UnzipFiles(zipFile, Path.Combine(root, "out"), p => { indexes.Add(p.CurrentIndex); last = p; });

            Assert.Equal(new[] { "a", "b", "c", "d" }, ExtractedContents());
            // One file may report its index more than once, so duplicates are dropped. Indexes run
            // from 1 to 4 in order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, indexes.Distinct());
            Assert.Equal(100, last.Percentage);
        }

        /// <summary>
        /// Files a, b and c start as "old", and d is absent. "No,Yes to all" keeps a and overwrites
        /// b and c. "No to all" keeps all three, yet d is still written. "Cancel" on the first
        /// question stops before anything more is written.
        /// </summary>
        [Theory]
        [InlineData("No,Yes to all", "old,b,c,d")]
        [InlineData("No to all", "old,old,old,d")]
        [InlineData("Cancel", "old,old,old,gone")]
        public void UnzipFilesAsksBeforeOverwriting(string answers, string expected)
        {
            string zipFile = ZipInSubfolders();
            foreach (string name in Extracted.Take(3))
            {
                Write(name, "old");
            }

            Answering(answers.Split(','), () => Compression.UnzipFiles(zipFile, Path.Combine(root, "out"), null));

            Assert.Equal(expected.Split(','), ExtractedContents());
        }

        [Fact]
        public void UnzipFilesRefusesAnEntryOutsideTheOutputFolder()
        {
            string zipFile = Path.Combine(root, "evil.zip");
            // Hand-built zip whose first entry name climbs out of the folder with ../, followed by
            // an ordinary entry. Each entry holds one byte, which reads back as "A".
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
            {
                foreach (string name in new[] { "../evil.txt", "good.txt" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 65 }, 0, 1);
                }
            }

            // Exactly one dialog with an OK button is expected, for the refused entry. Extraction
            // then goes on with good.txt.
            Answering(new[] { "OK" }, () => Compression.UnzipFiles(zipFile, Path.Combine(root, "out"), null));

            Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
            Assert.Equal("A", File.ReadAllText(Path.Combine(root, "out/good.txt")));
        }
    }
}
