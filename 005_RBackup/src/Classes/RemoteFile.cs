namespace RBackup.Classes
{
    /// <summary>
    /// Class for handling FTP files and folders
    /// </summary>
    public class RemoteFile
    {
        /// <summary>
        /// Distinguishes folders from files in a remote listing; Dir is the first member, so an
        /// unset value reads as a folder.
        /// </summary>
        public enum RemoteFileType
        {
            Dir,
            File
        }

        /// <summary>
        /// Constructor for Remote File class
        /// </summary>
        public RemoteFile() : this("",RemoteFileType.Dir)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">FTP file or Folder name</param>
        /// <param name="fileType">File type Folder or File</param>
        public RemoteFile(string filename, RemoteFileType fileType)
        {
            // The name is stored as given, and null is not rejected. The parameterless constructor
            // gives an empty name of type Dir.
            FileName = filename;
            FileType = fileType;
        }

        /// <summary>
        /// Gets or Sets file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or Sets file type
        /// </summary>
        public RemoteFileType FileType { get; set; }
    }
}
