/*
 * Holds a zip operation's progress as plain get/set properties, with no checks and no values
 * worked out from others. An instance is what a ZipProgressHandler callback receives. Whoever
 * fills it must keep the counts, byte totals and percentage in step, because nothing here
 * recomputes one field from another.
 */
using System;

namespace Zip
{
    public class ZipProgress
    {
        private string zipFile = null;
        public string ZipFile
        {
            get { return zipFile; }
            set { zipFile = value; }
        }

        private string currentFile = null;
        public string CurrentFile
        {
            get { return currentFile; }
            set { currentFile = value; }
        }

        /// <summary>
        /// Percentage is stored as given. It is not derived from the byte counts, and nothing
        /// limits it to 0–100.
        /// </summary>
        private int percentage = 0;
        public int Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        private int totalFiles = 0;
        public int TotalFiles
        {
            get { return totalFiles; }
            set { totalFiles = value; }
        }

        private int currentIndex = 0;
        public int CurrentIndex
        {
            get { return currentIndex; }
            set { currentIndex = value; }
        }

        /// <summary>
        /// FileBytes and FileBytesProcessed describe the current entry, while the Total pair covers
        /// the whole operation. Using long lets counts pass int's range.
        /// </summary>
        private long fileBytes = 0;
        public long FileBytes
        {
            get { return fileBytes; }
            set { fileBytes = value; }
        }

        private long fileBytesProcessed = 0L;
        public long FileBytesProcessed
        {
            get { return fileBytesProcessed; }
            set { fileBytesProcessed = value; }
        }

        private long totalBytes = 0L;
        public long TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; }
        }

        private long totalBytesProcessed = 0L;
        public long TotalBytesProcessed
        {
            get { return totalBytesProcessed; }
            set { totalBytesProcessed = value; }
        }

        /// <summary>
        /// Cancel and Cancelled are separate flags, and setting one never changes the other.
        /// </summary>
        private bool cancel = false;
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        private bool cancelled = false;
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }

        /// <summary>
        /// Until it is assigned, DateTimeStarted holds the default DateTime value and
        /// EstimatedTimeLeft holds a zero span.
        /// </summary>
        private DateTime dateTimeStarted = new DateTime();
        public DateTime DateTimeStarted
        {
            get { return dateTimeStarted; }
            set { dateTimeStarted = value; }
        }

        private TimeSpan estimatedTimeLeft = new TimeSpan();
        public TimeSpan EstimatedTimeLeft
        {
            get { return estimatedTimeLeft; }
            set { estimatedTimeLeft = value; }
        }
    }
}
