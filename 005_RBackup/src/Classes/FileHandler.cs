/*
 * Builds the list of files to back up from the entries DBAccess returns. The constructor reads
 * those entries, LoadFiles turns each one into records in a SortedList, and GetFileList hands that
 * list out. An entry whose FileName is "*.*" stands for its whole folder tree, walked by
 * FileSearch and then by DirSearch recursively; any other entry is a single file. Each record is
 * keyed by the running fileCount. The cancelRequest event is polled before each entry and each
 * file so a caller can stop the scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using RBackup.DataAccess;


namespace RBackup.Classes
{
    public class FileHandler
    {
        /// <summary>
        /// Handlers return true to stop the scan; LoadFiles, FileSearch and DirSearch invoke the
        /// event without a null check, so a handler must be attached before LoadFiles runs.
        /// </summary>
        public delegate bool CancelRequest();
        public event CancelRequest cancelRequest = null;
        
        /// <summary>
        /// Output of the scan: the key is fileCount at the time of adding, and the value is
        /// {FullName, Length, CRCCount, LastWriteTime} as strings.
        /// </summary>
        SortedList fileList;
        /// <summary>
        /// Entries read in the constructor; each is one file or, with FileName "*.*", a folder
        /// tree.
        /// </summary>
        ArrayList m_FileList;

        /// <summary>
        /// Only ever incremented, so SortedList.Add never meets a duplicate key; it also advances
        /// for files that are not added, so keys can have gaps.
        /// </summary>
        int fileCount;

        public FileHandler()
        {
            fileList = new SortedList();
            m_FileList = new ArrayList();
            DBAccess dba = null;

            // The second argument is passed as given; the using block disposes DBAccess once the
            // list is read, and the returned list replaces the empty one created above.
            using (dba = new DBAccess(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, 1))
            {
                m_FileList = dba.ReadFileListToArray();
            }
        }

        public void LoadFiles()
        {
            try
            {
                FileInfoExt fileInfo;
                string[] temp;

                foreach (FileItem item in m_FileList)
                {
                    // Checked once per entry; a true result ends the loop and keeps the records
                    // already added in fileList.
                    if (this.cancelRequest() == true)
                        break;

                    // An exception from a folder scan is logged and the loop moves on to the next
                    // entry, so one unreadable folder does not stop the rest.
                    if (item.FileName.Equals("*.*"))
                    {
                        try
                        {
                            FileSearch(item.Path);
                        }
                        catch (Exception ex)
                        {
                            LogFile.WriteLn("RBNet", "Local folder " + item.FullPath + " " + ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            fileInfo = new FileInfoExt(item.FullPath);
                            if (fileInfo.GetFileInfo.Exists)
                            {
                                temp = new string[] { fileInfo.GetFileInfo.FullName, fileInfo.GetFileInfo.Length.ToString(), fileInfo.CRCCount.ToString(), fileInfo.GetFileInfo.LastWriteTime.ToString() };

                                if (fileInfo.FileExists == true)
                                    fileList.Add(fileCount, temp);
                            }
                            // For a single-file entry the counter advances here and again at the
                            // bottom of the loop, so each such entry uses two key values.
                            fileCount++;
                        }
                        catch (Exception ex)
                        {
                            // A failure for one file is logged under RBNet with its path, leaves
                            // fileList unchanged for this entry and the loop continues.
                            LogFile.WriteLn("RBNet", "Local file " + item.FullPath + " " + ex.Message);
                        }
                    }

                    fileCount++;
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-entry handlers, including one raised by invoking the
                // cancel event, leave as LZException with the source and message.
                throw new LZException(ex.Source, ex.Message);
            }
        }

        /// <summary>
        /// Adds the files directly in folder, then passes folder to DirSearch for its subfolders,
        /// so the whole tree is covered.
        /// </summary>
        private void FileSearch(string folder)
        {
            try
            {
                foreach(string file in Directory.GetFiles(folder, "*.*"))
                {                    
                    if (this.cancelRequest() == true)
                        break;

                    FileInfoExt fileInfo = new FileInfoExt(file);

                    if (fileInfo.GetFileInfo.Exists)
                    {
                        string[] temp = new string[] { fileInfo.GetFileInfo.FullName, fileInfo.GetFileInfo.Length.ToString(), fileInfo.CRCCount.ToString(), fileInfo.GetFileInfo.LastWriteTime.ToString() };

                        if (fileInfo.FileExists == true)
                            fileList.Add(fileCount, temp);
                    }
                    fileCount++;

                    // Sleeps one millisecond per file so the thread gives up its time slice
                    // between files.
                    Thread.Sleep(1);
                }
                
                DirSearch(folder);
            }
            catch (Exception ex)
            {
                throw new LZException(ex.Source, ex.Message);
            }
        }

        /// <summary>
        /// For each subfolder, adds its files and then recurses into it, giving a depth-first walk;
        /// a cancel inside the file loop only ends that loop, and the check in the outer loop or in
        /// the recursive call stops the rest.
        /// </summary>
        private void DirSearch(string folder)
        {
            try
            {
                foreach (string d in Directory.GetDirectories(folder))
                {
                    if (this.cancelRequest() == true)
                        break;

                    foreach(string file in Directory.GetFiles(d, "*.*"))
                    {
                        if (this.cancelRequest() == true)
                            break;

                        FileInfoExt fileInfo = new FileInfoExt(file);

                        if (fileInfo.GetFileInfo.Exists)
                        {
                            string[] temp = new string[] { fileInfo.GetFileInfo.FullName, fileInfo.GetFileInfo.Length.ToString(), fileInfo.CRCCount.ToString(), fileInfo.GetFileInfo.LastWriteTime.ToString() };
                            
                            if(fileInfo.FileExists == true)
                                fileList.Add(fileCount, temp);                            
                        }

                        fileCount++;

                        Thread.Sleep(1);
                    }
                    DirSearch(d);
                }
            }
            catch (Exception ex)
            {
                // Each recursion level rethrows with the same source and message, so a deep error
                // reaches LoadFiles, where it is logged for the folder entry.
                throw new LZException(ex.Source, ex.Message);
            }
        }

        /// <summary>
        /// List of files to back
        /// </summary>
        /// <returns>SortedList (int position, string[] file data)</returns>
        public System.Collections.SortedList GetFileList()
        {
            // Returns the same instance the scans fill, not a copy, so a later LoadFiles call adds
            // to what the caller holds.
            return this.fileList;
        }
    }

    /// <summary>
    /// Wraps FileInfo for one path and derives CRCCount and FileExists from its last write time,
    /// all computed once in the constructor.
    /// </summary>
    public class FileInfoExt
    {
        private const int BUFFER_SIZE = 32768;    
   
        private FileInfo m_FileInfo;
        private long m_Crc;
        private bool m_FileExists;
       
        public FileInfoExt(string filePath)
        {
            // Asserts read access to just this path so the FileInfo work below can run under code
            // access security.
            System.Security.Permissions.FileIOPermission p = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, filePath);

            //Assert the identity.
           p.Assert();

            //Expensive operation.
            m_FileInfo = new FileInfo(filePath);
            // Must follow the FileInfo assignment, since GetFileCRC reads m_FileInfo.
            m_Crc = GetFileCRC();               
            p = null;
        }

        public FileInfo GetFileInfo
        {
            get
            {
                return m_FileInfo;
            }
        }

        public long CRCCount
        {
            get
            {
                return m_Crc;
            }
        }

        public bool FileExists
        {
            get
            {
                return m_FileExists;
            }
        }

        /// <summary>
        /// The value returned as CRCCount is LastWriteTime.ToBinary(), so it changes when the write
        /// time changes rather than with the content; a nonzero value also sets m_FileExists, which
        /// otherwise stays false.
        /// </summary>
        private long GetFileCRC()
        {
            long lastWriteTime = m_FileInfo.LastWriteTime.ToBinary();
            if(lastWriteTime != 0)
            {
                m_FileExists = true;
            }
            return lastWriteTime;
        }
    }       
          
    public partial class FileItem
    {
        private string m_Path;

        public FileItem()
        {
        }

        public int ItemID { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
        public bool Backup { get; set; }
        public long CRCCount { get; set; }
        
        public string Path
        {
            get
            {                
                return m_Path;                
            }
            set
            {
                // Upper-cases only the first character, so "c:\data" becomes "C:\data"; null keeps
                // the old value, and an empty string throws from Substring.
                string os = value;
                if (os != null)
                {
                    string drive = os.Substring(0, 1);
                    m_Path = os.Remove(0, 1);
                    m_Path = m_Path.Insert(0, drive.ToUpper());
                }
            }
        }

        public string FullPath
        {
            get
            {
                // Path "C:\data" with FileName "a.txt" gives "C:\data\a.txt"; for a "*.*" entry
                // LoadFiles uses this only in log messages.
                return Path + @"\" + FileName;
            }
        }

        public bool FileExists
        {
            get
            {
                // Checks the disk on every read; nothing is cached.
                return File.Exists(this.FullPath);
            }
        }
    }

    public class FileSizeObject
    {
        public FileSizeObject()
        {
        }

        public long FileSize { get; set; }
        public int Value { get; set; }
    }
}
