/*
 * Packs files and folders into a zip archive with entry paths relative to their deepest common
 * folder, and unpacks archives either in one call or entry by entry with overwrite prompts.
 * ZipFiles expands folders through EnumFiles and finds the common base with
 * determineLongestSharedPath and isInFolder. It then streams each file into the archive, passing
 * one shared ZipProgress object to the handler, which may set Cancel to stop and delete the
 * partial archive. UnzipFiles reads the archive twice, first to total entries and bytes for
 * progress and then to extract, resolving each target through GetEntryPath, which throws for names
 * that would land outside the output folder.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;				// MessageBox Class, DialogResult Enum

namespace Zip
{
	public class Compression
	{
		/// <summary>
		/// The target archive is created with File.Create, so an existing file of that name is
		/// replaced; the handler is called after every written chunk with the same progress
		/// instance.
		/// </summary>
		public static void ZipFiles(string[] files, string zipFilename, bool preserveRelativePaths, ZipProgressHandler progressHandler)
		{
			// make ArrayList off all the files found and store the longest shared path which is the absolute base path
			// of all files
			ArrayList fileList = new ArrayList();
			string longestSharedPath = null;
			string dirName;
			foreach (string fileOrDir in files)
			{
				// A folder input adds its non-hidden files recursively, but its own parent is used
				// as the base below, so the folder name stays in entry names: input C:\Data\Photos
				// gives base C:\Data and entries like Photos/a.jpg.
				if (Directory.Exists(fileOrDir)) // if just a directory was send with 'All Files', enumerate all files
				{ 
					Compression.EnumFiles(ref fileList, fileOrDir, "*.*", true);
				}
				if (File.Exists(fileOrDir))
				{
					fileList.Add(fileOrDir);
				}
			
				// GetDirectoryName returns null for a root such as C:\, so a root counts as its
				// own folder.
				dirName = Path.GetDirectoryName(fileOrDir) ?? fileOrDir; // get dirname, a root is its own
				if (longestSharedPath == null) // first one
				{
					longestSharedPath = dirName;
				}
				else if (longestSharedPath != "" && longestSharedPath != dirName) // compare with last
				{
					// Once the inputs share no folder the base becomes "", and the condition above
					// stops any further comparison.
					longestSharedPath = determineLongestSharedPath(longestSharedPath, dirName);
				}
			}

			longestSharedPath = longestSharedPath ?? ""; // no files given
			int longestSharedPathLength = longestSharedPath.Length;
			// Skipping the separator after the base keeps entry names from starting with one: base
			// C:\Data (length 7) gives 8, and C:\Data\Photos\a.jpg cut at 8 is Photos\a.jpg; a
			// root like C:\ already ends in the separator.
			if (!longestSharedPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && longestSharedPath != "") 
			{
				longestSharedPathLength++;
			}

			// create zip file
			byte[] buffer = new byte[1048576]; // 1MO buffer
			ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFilename));
			zipStream.SetLevel(9);			// best compression
			
			ZipProgress progress = new ZipProgress();
			progress.TotalFiles = fileList.Count;
			progress.ZipFile = zipFilename;
			progress.DateTimeStarted = DateTime.Now;
			int counter = 0;
			// Sizes are summed before writing so the percentage is known from the first chunk;
			// with only empty files the read loop never runs, so there is no division by zero.
			foreach (string fileName in fileList) 
			{
				FileInfo file = new FileInfo(fileName);
				progress.TotalBytes += file.Length;
			}

			// zip all files
			bool canceled = false;
			foreach (string fileName in fileList) 
			{
				counter++;
				FileStream fileStream = null;
				try 
				{
					fileStream = File.OpenRead(fileName);
				}
				catch
				{
					// Files that cannot be opened are skipped without notice, yet counter has
					// already advanced, so CurrentIndex can skip numbers.
					continue;
				}

				// get entryName and build directory structure
				string entryName = fileName.Substring(longestSharedPathLength).Replace(@"\","/");		// remove absolute path information
				// ZipEntry doesn't like : in the entryName
				entryName = entryName.Replace(":", "");
				// With files on C:\ and D:\ the base is "", so C:\a.txt becomes C/a.txt after both
				// replacements.
				ZipEntry entry = new ZipEntry(entryName);
				FileInfo fileInfo = new FileInfo(fileName);
				entry.DateTime = fileInfo.LastWriteTime;
				zipStream.PutNextEntry(entry);

				progress.CurrentFile = entryName;
				progress.CurrentIndex = counter;
				progress.FileBytes = fileInfo.Length;
				progress.FileBytesProcessed = 0;

				// transfer bytes from fileStream to zipStream
				int read;
				while((read = fileStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					zipStream.Write(buffer, 0, read);

					progress.FileBytesProcessed += read;
					progress.TotalBytesProcessed += read;

					// calculate time left
					float fPercentage = ((float)progress.TotalBytesProcessed / progress.TotalBytes) * 100;
					progress.Percentage = (int) fPercentage;
					TimeSpan timeElapsed = DateTime.Now - progress.DateTimeStarted;
					if (fPercentage != 0) 
					{
						// Remaining time is elapsed time scaled to the whole job minus what has
						// passed: 25 percent after 10 s gives 10000 * 4 - 10000 = 30000 ms.
						progress.EstimatedTimeLeft = TimeSpan.FromMilliseconds((int)((float)timeElapsed.TotalMilliseconds * (100/fPercentage)) - timeElapsed.TotalMilliseconds);
					}
					if (progressHandler != null)
					{		
						progressHandler(progress);
						if (progress.Cancel) 
						{
							canceled = true;
							// This break only leaves the read loop; the check below leaves the
							// file loop.
							break;
						}
					}
				}
				fileStream.Close();
				if (progress.Cancel) 
				{
					canceled = true;
					break;
				}
			}
			// Finish writes the archive's closing directory; this also runs after a cancel, and
			// the finished file is then deleted.
			zipStream.Finish();
			zipStream.Close();

			
			if (canceled)
			{ 
				if (File.Exists(zipFilename))
				{
					File.Delete(zipFilename);
				}
				progress.Cancelled = true;
				// The handler is called once more with Cancelled set so it can tell the stop was
				// done.
				if (progressHandler != null) progressHandler(progress);
			}
		}

		/**
		 * returns longest shared path between 2 paths
		 * 
		 * for example:
		 * C:\Users\Public\Pictures
		 * C:\Users\Shared
		 * 
		 * will return: C:\Users
		 */
		private static string determineLongestSharedPath(string pathA, string pathB) 
		{
			// Starts from the shorter path and strips trailing folders until both paths lie inside
			// it: C:\Users\Public\Pictures and C:\Users\Shared start at C:\Users\Shared, which
			// fails, then C:\Users, which holds both.
			string longestSharedPath = (pathA.Length < pathB.Length ? pathA : pathB);
			while (! (isInFolder(pathA, longestSharedPath) && isInFolder(pathB, longestSharedPath))) 
			{
				longestSharedPath = Path.GetDirectoryName(longestSharedPath);
				if(longestSharedPath == null) {
					return "";
				}
				// At three characters or fewer, a drive root like C:\, one last check is made and
				// otherwise no folder is shared.
				if (longestSharedPath.Length <= 3) 
				{ // end of line reached C:\\ -- thats it
					if (isInFolder(pathA, longestSharedPath) && isInFolder(pathB, longestSharedPath))
					{
						break; // allow 
					}
					longestSharedPath = "";
					break;
				}
			}
			return longestSharedPath;
		}

		/**
		 * returns true when path is the folder or lies below it, not when a name in it merely starts alike
		 */
		private static bool isInFolder(string path, string folder)
		{
			string separator = Path.DirectorySeparatorChar.ToString();
			// The || is evaluated before ?:, so an empty folder or one ending in a separator is a
			// plain prefix test; otherwise a separator is appended to both, so C:\Users\Public is
			// not inside C:\Users\Pub.
			return folder == "" || folder.EndsWith(separator) ? path.StartsWith(folder) : (path + separator).StartsWith(folder + separator);
		}

		/**
		 * build a file list from a directory
		 */
		public static void EnumFiles(ref ArrayList fileList, string s_Path, string s_Filter, bool b_Subfolders) 
		{ 
			if (s_Path == null || s_Path == "") return;

			// Add files of the current folder to the list
			string[] file_list= Directory.GetFiles(s_Path, s_Filter.Trim()); 
			foreach (string file in file_list) 
			{
				// Only files are checked for the hidden flag; hidden subfolders are still
				// searched.
				if ((File.GetAttributes(file) & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					fileList.Add(file);
				}
			}// foreach
 
			// Recursion
			if (b_Subfolders) 
			{ 
				string[] dir_list = Directory.GetDirectories(s_Path); 
				foreach (string dir in dir_list) 
				{ 
					EnumFiles(ref fileList, dir, s_Filter, true); 
				}
			}
		}

		public static void UnpackZipFile(string filename, string outputPath) 
		{
			FastZip fastZip = new FastZip();
			// Extracts everything and overwrites existing files without prompts or progress.
			fastZip.ExtractZip(filename, outputPath, FastZip.Overwrite.Always, null, "", "", false);
		}


		public static void UnzipFiles(string zipFilename, string outputDirectory, ZipProgressHandler progressHandler) 
		{
			ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilename));
			// The output folder is created first so it exists even when the archive is empty.
			Directory.CreateDirectory(outputDirectory); // ensure root exists
			ZipEntry theEntry;
			ZipProgress progress = new ZipProgress();
			progress.ZipFile = zipFilename;
			progress.DateTimeStarted = DateTime.Now;

			// first run is necessary to collect all information
			try
			{
				// The first pass only counts entries and sums their sizes, giving the totals the
				// percentage needs.
				while ((theEntry = s.GetNextEntry()) != null) 
				{
					progress.TotalFiles++;
					progress.TotalBytes += theEntry.Size;
				}
			}
			finally
			{
				s.Close();
			}

			// second run, real extraction: https://forum.icsharpcode.net/topic1267.html
			s = new ZipInputStream(File.OpenRead(zipFilename));
			theEntry = null;
			bool canceled = false;
			bool yesToAll = false;
			bool noToAll = false;
			while ((theEntry = s.GetNextEntry()) != null) 
			{

				if (theEntry.IsDirectory)
				{
					try 
					{
						// A folder entry's name ends in a slash, so GetDirectoryName of its path
						// is the folder itself: docs/ under out gives out\docs.
						Directory.CreateDirectory(Path.GetDirectoryName(GetEntryPath(outputDirectory, theEntry.Name)));
					}
					catch (Exception x) 
					{
						if (DialogResult.Cancel == MessageBox.Show(
							String.Format("Failed to create folder {0}, because: {1} \n\nContinue?", theEntry.Name, x.Message), 
							"Failed to create folder - Altator Zip", 
							MessageBoxButtons.OKCancel, 
							MessageBoxIcon.Question))
						{
							canceled = true;
							break;
						}
					}
				}
				else if (theEntry.Name.Length > 0) 
				{
					FileStream fileStream = null;
					try 
					{
						string entryName = GetEntryPath(outputDirectory, theEntry.Name);
						Directory.CreateDirectory(Path.GetDirectoryName(entryName));

						// check if the file we're about to write already exists
						if (File.Exists(entryName)) 
						{
							if (noToAll) continue;
							// check or overwrite silently
							if (!yesToAll) 
							{
								// Yes falls through and overwrites; YesToAll also sets the flag so
								// later existing files are replaced without asking.
								OverwriteDialogResult overwriteResult = OverwriteMessageBox.Show(entryName);
								if (overwriteResult != OverwriteDialogResult.Yes) 
								{
									if (overwriteResult == OverwriteDialogResult.YesToAll) 
									{
										yesToAll = true;
									}
									else if (overwriteResult == OverwriteDialogResult.No) 
									{
										continue;
									}
									else if (overwriteResult == OverwriteDialogResult.NoToAll) 
									{
										noToAll = true;
										continue;
									}
									else if (overwriteResult == OverwriteDialogResult.Cancel) 
									{
										// This break leaves the entry loop itself, ending
										// extraction without setting canceled.
										break;
									}
								}
							}
						}

						progress.CurrentFile = theEntry.Name;
						progress.CurrentIndex++;
						progress.FileBytes = theEntry.Size;
						progress.FileBytesProcessed = 0;
						fileStream = File.Create(entryName);
						// A 9 MiB buffer is allocated anew for each file entry.
						int maxBufferSize = 9 * 1024 * 1024;
						int size = maxBufferSize;
                        byte[] data = new byte[size];
                        while (true) 
						{
                            // Read returns decompressed bytes of the current entry and 0 at its
                            // end, which ends this loop.
                            size = s.Read(data, 0, data.Length);
                            if (size > 0) 
							{
								fileStream.Write(data, 0, size);
								progress.FileBytesProcessed += size;
                                progress.TotalBytesProcessed += size;

								// calculate time left
								float fPercentage = ((float)progress.TotalBytesProcessed / progress.TotalBytes) * 100;
								progress.Percentage = (int) fPercentage;
								TimeSpan timeElapsed = DateTime.Now - progress.DateTimeStarted;
								if (fPercentage != 0) 
								{
									progress.EstimatedTimeLeft = TimeSpan.FromMilliseconds((int)((float)timeElapsed.TotalMilliseconds * (100/fPercentage)) - timeElapsed.TotalMilliseconds);
								}
								if (progressHandler != null)
								{		
									progressHandler(progress);
									if (progress.Cancel) 
									{
										canceled = true;
										// Leaves the read loop; the canceled check after closing
										// the file then leaves the entry loop, and the partly
										// written file stays on disk.
										break;
									}
								}
							} 
							else 
							{
								break;
							}
						}
                    } 
					catch (Exception x) 
					{
						if (fileStream != null)
						{
							fileStream.Close();
						}
						// Errors from GetEntryPath, folder creation or writing all land here; OK
						// moves on to the next entry, Cancel stops extraction.
						if (DialogResult.Cancel == MessageBox.Show(
							String.Format("Failed to create file {0}, because: {1} \n\nContinue?", theEntry.Name, x.Message), 
							"Failed to create file - Altator Zip", 
							MessageBoxButtons.OKCancel, 
							MessageBoxIcon.Question))
						{
							canceled = true;
							break;
						}
					}
					if (fileStream != null)
					{
						fileStream.Close();
					}
					if (canceled)
					{
						break;
					}
				}
			}
			s.Close();
		}

		/**
		 * returns the full path of an entry below the output directory
		 */
		private static string GetEntryPath(string outputDirectory, string entryName)
		{
			// An empty output directory means the current directory; a trailing separator is added
			// so the prefix test below matches whole folder names.
			string root = Path.GetFullPath(outputDirectory.Length == 0 ? "." : outputDirectory);
			string separator = Path.DirectorySeparatorChar.ToString();
			if (!root.EndsWith(separator))
			{
				root += separator;
			}
			string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
			// A name like ..\x.txt under C:\out\ resolves to C:\x.txt and is rejected; the second
			// test accepts a name that resolves to the root itself, and case is ignored.
			if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)
				&& !String.Equals(fullPath + separator, root, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException(String.Format("Entry {0} lies outside the output folder.", entryName));
			}
			return fullPath;
		}
	}
}
