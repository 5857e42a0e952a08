using System;

namespace RBackup.Classes
{
    /// <summary>
    /// Describes one locally backed-up file as stored in the local database: its path, checksum,
    /// size and last write time. The upload check compares these against the current file. The
    /// other members stand with the list item in FileHandler.cs.
    /// </summary>
    public partial class FileItem
    {
        public int ID
        {
            get;
            set;
        }
    }
}
