using System;

namespace RBackup.Classes
{
    /// <summary>
    /// Describes one locally backed-up file as stored in the local database: its path, checksum,
    /// size and last write time. The upload check compares these against the current file.
    /// </summary>
    public class FileItem
    {
        public int ID
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public long CRCCount
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public DateTime LastModified
        {
            get;
            set;
        }

        public FileItem()
        {
        }
    }
}
