/*
 * Runs file backups, restores and deletions against one FTP server. Backup takes a file list from
 * FileHandler and checks each row against its database record. Changed files are compressed, then
 * encrypted, and sent with FtpWebRequest; each upload is recorded through PutFile. Restore walks
 * RemoteFile entries. Each file is fetched through the Xceed client into a temp file, then
 * decrypted and decompressed to its local path, and folders are handled by DownloadDirectory.
 * Delete removes a remote file, or a folder tree depth first, and drops the records through
 * TakeFile. All of these share the lazily built m_Ftp client, the run counters m_pCount and fso,
 * and the m_Cancelled and m_ErrorOccurred flags, and they report through events whose handlers the
 * caller supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Threading;
using CommonLib;
using Xceed.Compression;
using Xceed.Ftp;
using RBackup.Classes;
using RBackup.DataAccess;
using RBackup.Text;

namespace RBackup.Client
{
    /// <summary>
    /// Main Ftp Client 
    /// </summary>
    public class RBNet
    {
        #region Delegates

        #region classic delegates

        /// <summary>
        /// The progress delegates receive a FileSizeObject as sender: FileSize holds the total and
        /// Value holds the part done, both in bytes or both in item counts depending on the event.
        /// </summary>
        public delegate void ProgressMonitor(object sender, EventArgs e);
        public delegate void TotalProgressMonitor(object sender, EventArgs e);
        public delegate void BackupComplete(object sender, EventArgs e);
        public delegate void RestoreComplete(object sender, EventArgs e);
        public delegate void DeleteComplete(object sender, EventArgs e);
        /// <summary>
        /// isIdentical is true only on the call made for a file skipped as unchanged, where Value
        /// is 0. During byte transfers it is false.
        /// </summary>
        public delegate void CopyProgress(object sender, bool isIdentical, EventArgs e);
        public delegate void FileBeingCopied(string fileName, EventArgs e);
        /// <summary>
        /// Returns true to ask for a stop. It is polled between files, between folder entries and
        /// between transfer blocks.
        /// </summary>
        public delegate bool CancelRequest();
        /// <summary>
        /// Raised with true and a message when the first backup connection fails or a single file
        /// restore throws.
        /// </summary>
        public delegate void ErrorOccured(bool hasOccured, string strError, EventArgs e);
        public delegate void StatusText(string sender, EventArgs e);

        #endregion

        #endregion

        #region Main events

        /// <summary>
        /// Each raise carries a new FileSizeObject built by FtpfileProgress from the current byte
        /// count and the file total.
        /// </summary>
        public event ProgressMonitor ftpProgress;
        /// <summary>
        /// Carries item counts: the backup position within the file list, or m_pCount during
        /// restores.
        /// </summary>
        public event TotalProgressMonitor totalProgress;
        public event BackupComplete backupComplete;
        public event RestoreComplete restoreComplete;
        public event DeleteComplete deleteComplete;
        /// <summary>
        /// Per-file byte progress within the current upload, download or compression.
        /// </summary>
        public event CopyProgress fileProgress;
        public event FileBeingCopied fileBeingCopied;
        /// <summary>
        /// Invoked without a null check in the backup loop, DoRestore, DownloadDirectory and
        /// RemoveFolder, and in both service and interactive mode, so a handler must be attached
        /// before any of these runs.
        /// </summary>
        public event CancelRequest cancelRequest;
        public event ErrorOccured errorOccured;
        public event StatusText statusTextEvent;

        #endregion

        /// <summary>
        /// Holds one parsed row of the FileHandler list. CRC and LastWriteTime are compared with
        /// the stored record to decide whether to upload.
        /// </summary>
        public struct LocalFileItem
        {
            public string FullPath;
            public long CRC;
            public long Length;
            public DateTime LastWriteTime;
        }

        /// <summary>
        /// Result of CompressFileToDisk. Length is the source file's length as read before
        /// compression, not the size of the temp file.
        /// </summary>
        public struct CompressedFileItem
        {
            public string FullPath;
            public long Length;
        }
        
        /// <summary>
        /// Keeps the Restore arguments so that m_RestoreWorker_DoWork can reach them. DoRestore
        /// sets it back to null when it finishes.
        /// </summary>
        private class RestoreInfo
        {
            public ArrayList FileList { get; set; }
            public string LocalDirectory { get; set; }
        }

        private const long CONST_KEY = 0x118C0E0L;
        /// <summary>
        /// 0x1000 is 4096 bytes, the block size used by the upload and download copy loops.
        /// </summary>
        private const int BUFFER_SIZE = 0x1000;
        private const int FILE_UPLOAD_ATTEMPTS = 5;
        /// <summary>
        /// Used only as a 10 ms pause passed to Thread.Sleep between folder changes and restore
        /// items.
        /// </summary>
        private const int CONNECTION_ATTEMPTS = 10;

        #region Private fields

        /// <summary>
        /// Built on first use by DBAObject and reused for the life of this instance.
        /// </summary>
        private DBAccess m_dbAccess;
        private bool Verbose;
        /// <summary>
        /// The single Xceed client shared by Connect, Disconnect, downloads, listings and deletes.
        /// The current UploadFile does not use it and opens its own FtpWebRequest per file.
        /// </summary>
        private FtpClient m_Ftp;
        /// <summary>
        /// Loaded once in the constructor. It supplies host, port, credentials, passive and SSL
        /// flags, folder layout, and the password that also serves as the encryption key.
        /// </summary>
        private SiteSettingsItem site;
        /// <summary>
        /// Run-wide item progress: restores add to FileSize as folders are listed, and Value
        /// follows m_pCount.
        /// </summary>
        private FileSizeObject fso;
        private FtpWebRequest ftpRequest;
        private FtpWebResponse ftpResponse;
        /// <summary>
        /// Filled by FileHandler for each backup. Its values are string arrays indexed by
        /// RFileListItem.
        /// </summary>
        private SortedList rbFileList;
        /// <summary>
        /// Remote folders that MKRemoteDir has created or found to exist, so each one is requested
        /// only once per instance.
        /// </summary>
        private ArrayList alFolders;
        private RestoreInfo c_restoreInfo;
        private string m_Host;
        private string m_UserName;
        private string m_Password;
        /// <summary>
        /// Items finished in the current operation. Backup, Restore and Delete each reset it to 0.
        /// </summary>
        private int m_pCount;
        private bool m_AllowResume;
        private bool m_BackupComplete;
        private bool m_RestoreComplete;
        /// <summary>
        /// Set when cancelRequest answers true in the middle of a transfer. Restore resets it and
        /// Backup does not, so once set it makes every later DownloadFile call in the same restore
        /// return false.
        /// </summary>
        private bool m_Cancelled;
        /// <summary>
        /// Backup clears it at the start. A failed upload, a failed first connection or an
        /// unexpected exception sets it, and while it is set LastBackupDate is not written.
        /// </summary>
        private bool m_ErrorOccurred;

        #endregion


        /// <summary>
        /// Each of these settings is read again on every access. A missing or unparsable value
        /// throws inside the getter and falls back to the default in the catch, because bool.Parse
        /// and int.Parse both throw on null.
        /// </summary>
        private bool EnableCompressToDisk
        {
            get
            {
                try
                {
                    return bool.Parse(
                        ConfigurationManager.AppSettings["LargeFilesCompressToDisk"]);
                }
                catch { return false; }
            } //get
        }

        /// <summary>
        /// Defaults to 300 when the Timeout setting is absent or not an integer.
        /// </summary>
        private int GetFtpTimeOut
        {
            get
            {
                try
                {
                    return int.Parse(
                        ConfigurationManager.AppSettings["Timeout"]);
                }
                catch { return 300; }
            }
        }

        /// <summary>
        /// Defaults to 15. It is applied only when KeepAliveIntervalEnable parses as true.
        /// </summary>
        private int GetFtpKeepAliveInterval
        {
            get
            {
                try
                {
                    return int.Parse(
                        ConfigurationManager.AppSettings["KeepAliveInterval"]);
                }
                catch { return 15; }
            }
        }

        private bool GetFtpKeepAliveEnable
        {
            get
            {
                try
                {
                    return bool.Parse(
                        ConfigurationManager.AppSettings["KeepAliveIntervalEnable"]);
                }
                catch { return false; }
            }
        }

        private bool GetFtpSendTelnetInterruptSignal
        {
            get
            {
                try
                {
                    return bool.Parse(
                        ConfigurationManager.AppSettings["SendTelnetInterruptSignal"]);
                }
                catch { return false; }
            }
        }

        private bool GetFtpSendTypeCommand
        {
            get
            {
                try
                {
                    return bool.Parse(
                        ConfigurationManager.AppSettings["SendTypeCommand"]);
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// The arguments are the application base folder and 1. One instance serves every database
        /// call in this class.
        /// </summary>
        private DBAccess DBAObject
        {
            get
            {
                if (m_dbAccess == null)
                    m_dbAccess = new DBAccess(AppDomain.CurrentDomain.
                        SetupInformation.ApplicationBase, 1);

                return m_dbAccess;
            } //get
        }

        private FtpClient FtpClientObject
        {
            get
            {
                // Connect builds the client only while m_Ftp is null. Once a client exists, this
                // returns it as it is; Connect itself replaces one that has disconnected.
                if (m_Ftp == null)
                    Connect();

                return m_Ftp;
            } //get
        }

        /// <summary>
        /// The empty host, port 21 and empty credentials only fill the fields. Connections are made
        /// with the values held in site.
        /// </summary>
        public RBNet()
            : this("", 21, "", "")
        {
        }

        /// <summary>
        /// The initializer runs before the constructor body, which then overwrites m_Port with the
        /// port argument.
        /// </summary>
        private int m_Port = 21;

        public RBNet(String host, Int32 port, String userName, String password)
        {
            // Connect, createDirectory and UploadFile take host, port and credentials from site,
            // not from these fields.
            m_Host = host;
            m_Port = port;
            m_UserName = userName;
            m_Password = password;

            // A missing or invalid Debug setting throws here and is swallowed, which leaves
            // Verbose false and tracing off.
            try
            {
                Verbose = bool.Parse(
                    ConfigurationManager.AppSettings["Debug"]);
            }
            catch { }

            // site is assigned only here, so later changes to the stored settings are not seen by
            // this instance.
            site = DBAObject.SiteSettings();
            fso = new FileSizeObject();
            alFolders = new ArrayList();
        }

        /// <summary>
        /// When true, the backup status, file name and progress events are skipped. cancelRequest,
        /// errorOccured and backupComplete are still invoked, and DownloadFile raises
        /// fileBeingCopied in either mode.
        /// </summary>
        public bool IsService { get; set; }

        public bool DailyBackups { get; set; }

        #region Ftp Functions

        /// <summary>
        /// Initialises an Ftp connection to the server
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            // Errors while configuring, connecting or logging in are logged and not thrown, so the
            // caller learns of a failure only from the false result.
            try
            {
                // A new client is configured and logged in whenever there is none or the last one
                // is no longer connected. Otherwise the call skips straight to the Connected check.
                if (m_Ftp == null || !m_Ftp.Connected)
                {
                    // The FTP license key is set before every new client is built.
                    Xceed.Ftp.Licenser.LicenseKey = RBackLicenser.FTPLicenseKey;

                    // This is the only place where statusTextEvent is checked for null. The backup
                    // method invokes it directly.
                    if (!IsService)
                        if (statusTextEvent != null)
                            statusTextEvent.Invoke("Connecting to storage server, please wait...", EventArgs.Empty);

                    m_Ftp = new FtpClient();
                    m_Ftp.RepresentationType = Xceed.Ftp.RepresentationType.Binary;
                    // m_Ftp is already assigned at this point, so FtpClientObject inside
                    // ShowTraceInformation returns it instead of calling Connect again.
                    if(Verbose)
                        ShowTraceInformation();

                    m_Ftp.Timeout = this.GetFtpTimeOut;

                    if (GetFtpKeepAliveEnable)
                        m_Ftp.KeepAliveInterval = this.GetFtpKeepAliveInterval;

                    m_Ftp.PassiveTransfer = site.Passive;
                    m_Ftp.SendTelnetInterruptSignal = GetFtpSendTelnetInterruptSignal;
                    m_Ftp.SendTypeCommand = GetFtpSendTypeCommand;
                    // Host and port come from site. Login follows straight after, with the site
                    // credentials.
                    m_Ftp.Connect(site.Host, site.Port);

                    m_Ftp.Login(site.UserName, site.Password);
                    
                    Debug.WriteLine("Ftp connection made");
                }
            }
            catch (Exception Ex)
            {
                LogFile.WriteLn(Ex.Source, Ex.Message);
            }

            // The result is read from the client's state and not from whether the try block
            // finished.
            if (m_Ftp.Connected)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Writes the client trace to Trace.txt in the application base folder.
        /// FileMode.OpenOrCreate with write access starts at the beginning of an existing file and
        /// does not truncate it.
        /// </summary>
        private void ShowTraceInformation()
        {
            if (FtpClientObject != null)
            {
                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\Trace.txt";
                FtpClientObject.TraceWriter = new StreamWriter(new FileStream(path,
                        FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite));
            }
        }

        /// <summary>
        /// Reading FtpClientObject while m_Ftp is null runs Connect first, so calling this on a
        /// fresh instance makes a connection before closing it. Errors go to the system event log
        /// and are not thrown.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (FtpClientObject.Connected)
                    FtpClientObject.Disconnect();
            }
            catch (Exception Ex)
            {
                SystemEventLog.ApplicationEventLogEntry(Ex.Source, Ex.Message);
            }
        }

        private void m_BackupWorker_DoWork()
        {
            // The compression license has to be in place before UploadFile builds its
            // CompressedStream.
            Xceed.Compression.Licenser.LicenseKey = RBackLicenser.ZIPLicenseKey;
            // totalCount feeds totalProgress and the identical-file notice. Its FileSize is the
            // number of list rows, set only in interactive mode.
            FileSizeObject totalCount = new FileSizeObject();
            // RunAutoStop is called once the connection is up, and RunAutoStart is called in the
            // finally block, so the restart happens even after a failed run.
            AutoStartStop ats = new AutoStartStop();
            string rootFolder = "";
            int pos = 0;
            LogFile.WriteLn("Retrieving a list of folders and files", "");

            #region Retrieve the file list
            // statusTextEvent is invoked without a null check here, so an interactive caller must
            // attach it.
            if (!IsService)
                statusTextEvent.Invoke("Initialising file system, please wait...", EventArgs.Empty);

            FileHandler fh = new FileHandler();
            // Routes FileHandler's cancel question to this class's cancelRequest through
            // fh_cancelRequest, so the same handler can stop the scan.
            fh.cancelRequest += new FileHandler.CancelRequest(fh_cancelRequest);
            fh.LoadFiles();

            // The list is replaced on every run. The FileHandler is released once its list is
            // taken.
            rbFileList = fh.GetFileList();

            if (!IsService)
                statusTextEvent.Invoke("", EventArgs.Empty);

            fh = null;
            #endregion
            LogFile.WriteLn("Starting Backup", "");

            try
            {
                // If this first connection fails, no rows are processed and the run is flagged as
                // errored in the else branch.
                if (Connect())
                {
                    ats.HasCompleted += new AutoStartStop.Exited(ats_HasCompleted);
                    ats.RunAutoStop();

                    // GetSiteRootFolder reads LastBackupDate, which this method writes only at its
                    // end, so the folder is chosen from the previous run's date.
                    rootFolder = GetSiteRootFolder();

                    // Any error from creating the root folder is ignored, including the one
                    // returned when the folder already exists.
                    try
                    {
                        FtpClientObject.CreateFolder(rootFolder);
                    }
                    catch { }
                    
                    if (!IsService)
                    {
                        totalCount.FileSize = rbFileList.Count;

                        statusTextEvent.Invoke("Backing up files to storage server, please wait...", EventArgs.Empty);
                    }

                    // SortedList values come back in key order, so files are processed in the
                    // sorted order of the list keys.
                    foreach (string[] fileList in rbFileList.Values)
                    {
                        LocalFileItem itemToCopy = new LocalFileItem();
                        bool trueCompress = true;

                        // The Xceed connection is dropped and rebuilt before every row, and any
                        // error is ignored. The upload itself goes through FtpWebRequest in
                        // UploadFile.
                        try
                        {
                            Disconnect();
                        }
                        catch { }

                        try
                        {
                            Connect();
                        }
                        catch { }

                        try
                        {
                            // A row that fails to parse throws into the catch at the bottom of the
                            // loop. That row is skipped and the loop goes on with the next one.
                            itemToCopy.FullPath = fileList[(int)RFileListItem.FULL_PATH];
                            itemToCopy.Length = long.Parse(fileList[(int)RFileListItem.FILE_LENGTH]);
                            itemToCopy.CRC = long.Parse(fileList[(int)RFileListItem.FILE_CRC]);
                            itemToCopy.LastWriteTime = DateTime.Parse(fileList[(int)RFileListItem.LAST_WRITE_TIME]);

                            if (!IsService)
                                fileBeingCopied.Invoke(Path.GetFileName(itemToCopy.FullPath), null);

                            FileItem dbf = DBAObject.GetLocalFile(itemToCopy.FullPath);
                            // The remote path is built from the local path and the root folder
                            // with every separator turned into a backslash, and it serves as the
                            // key for the existence check below.
                            String strRemoteFile = Formatting.FormatPath(itemToCopy.FullPath, rootFolder.Replace("/", @"\"));
                            strRemoteFile = strRemoteFile.Replace(@"\\\", @"\\");
                            strRemoteFile = strRemoteFile.Replace("/", @"\");
                            bool fileExists = DBAObject.CheckRemoteFileBackupExists(strRemoteFile, rootFolder.Replace("/", @"\"));
                            string localPath = itemToCopy.FullPath;

                            // A file is uploaded when no remote record exists, its CRC differs, or
                            // its last write times differ as ToString text. That text stops at
                            // whole seconds, so times of 10:15:30.2 and 10:15:30.9 compare as
                            // equal.
                            if ((!fileExists) || (!itemToCopy.CRC.Equals(dbf.CRCCount)) ||
                                (!itemToCopy.LastWriteTime.ToString().Equals(dbf.LastModified.ToString())))
                            {
                                // Cancel is checked only before each upload. A true answer ends
                                // the whole loop, and m_BackupComplete is still set afterwards.
                                if (!cancelRequest.Invoke())
                                {
                                    LogFile.WriteLn("Uploading File", (Path.GetDirectoryName(itemToCopy.FullPath) + @"\" + Path.GetFileName(itemToCopy.FullPath)));
                                    try { LogFile.WriteLn("db File Mod: ", dbf.LastModified.ToString()); }
                                    catch { }
                                    try { LogFile.WriteLn("db File CRC: ", dbf.CRCCount.ToString()); }
                                    catch { }
                                    try { LogFile.WriteLn("db File FileSize: ", dbf.Size.ToString()); }
                                    catch { }

                                    // create an ftp directory mirroring the local backup directory
                                    string ftpDirectory = createDirectory(Path.GetDirectoryName(itemToCopy.FullPath) + @"\", rootFolder);

                                    if (localPath != string.Empty)
                                    {
                                        CompressionLevel level;
                                        // trueCompress is set true at the top of each iteration
                                        // and not changed, so uploads here use Normal compression.
                                        if (trueCompress)
                                            level = CompressionLevel.Normal;
                                        else
                                            level = CompressionLevel.None;

                                        // If read permission for the path is refused, Demand
                                        // throws into the per-row catch and the file is skipped.
                                        FileIOPermission f = new FileIOPermission(
                                            FileIOPermissionAccess.Read, localPath);
                                        f.Demand();

                                        if (!UploadFile(localPath, ftpDirectory, 
                                            site.Password, m_AllowResume, level))
                                        {
                                            LogFile.WriteLn("File Upload Failed", itemToCopy.FullPath);
                                            // One failed upload marks the run as errored. This
                                            // stops LastBackupDate from being updated.
                                            m_ErrorOccurred = true;
                                        }

                                        try
                                        {
                                            System.Security.CodeAccessPermission.RevertAssert();
                                        }
                                        catch (Exception) { }
                                    }
                                } else
                                    break; //if we have been requested to cancel, break out of the loop.
                            }
                            else
                            {
                                // For an unchanged file, fileProgress is raised with Value 0 and
                                // isIdentical true, so the UI can show the skip.
                                if (!IsService)
                                {
                                    totalCount.Value = 0;
                                    fileProgress.Invoke(totalCount, true, null);
                                }

                                LogFile.WriteLn("File Identical", itemToCopy.FullPath);
                            }

                            if (!IsService)
                            {
                                // pos is the count before this row, so the first file reports 0
                                // and the third file reports 2.
                                totalCount.Value = pos;
                                
                                totalProgress.Invoke(totalCount, null);
                            }

                            dbf = null;
                            // pos counts rows that were uploaded, skipped as identical or failed
                            // to upload. Rows that threw are not counted, because the increment
                            // sits inside the try.
                            pos++;

                            //give a chance for events to be processed, like user pressing cancel
                            Thread.Sleep(1);
                        }
                        catch (Exception Ex)
                        {
                            // Catching here keeps one unreadable file or bad row from ending the
                            // whole backup.
                            LogFile.WriteLn(Ex.Source, Ex.Message + " This was added to not break out of file list loop when there is an error accessing a file.");
                        }
                    }
                }
                else
                {
                    // A run that never reached the server is an error, so no backup date is kept.
                    m_ErrorOccurred = true;
                    // errorOccured is invoked without a null check in both service and interactive
                    // mode.
                    errorOccured.Invoke(true, "Server connection could not be established, see log for details.", null);
                }

                // Complete means the run got through its loop. Whether it failed is tracked
                // separately in m_ErrorOccurred.
                m_BackupComplete = true;
            }
            catch (FtpReplyException FtpReplyEx)
            {
                // An FTP reply error ends the run without setting m_ErrorOccurred, so
                // LastBackupDate can still be written for that run.
                LogFile.WriteLn(FtpReplyEx.Source, FtpReplyEx.Message);
                m_BackupComplete = true;
            }
            catch (Exception Ex)
            {
                m_ErrorOccurred = true;
                m_BackupComplete = true;
                LogFile.WriteLn(Ex.Source, Ex.Message);
            }
            finally
            {
                // The client is disconnected after every run, failed or not.
                Disconnect();
                ats.RunAutoStart();
                ats.Dispose();
            }

            // The date is stored as DateTime.Now.ToString() in the current culture.
            // GetSiteRootFolder parses it back with DateTime.Parse in the same culture.
            if (m_BackupComplete && !m_ErrorOccurred)
                DBAObject.LastBackupDate = DateTime.Now.ToString();

            if (m_ErrorOccurred)
                if (LogFile.ReadLogFile())
                {
                    Cryptography.Decrypt("w0pEwI3ZCLnFecw55ORmAg==",
                        CONST_KEY.ToString());
                    Cryptography.Decrypt("QKRZPt8TzaQZBnAy3jSHpAShIappQf8s",
                        CONST_KEY.ToString());
                    Cryptography.Decrypt("EqmaRVT3xIvttHHGsXqzfAFipn0AUtY5JmurJiR4YRM=",
                        CONST_KEY.ToString());
                }
            // backupComplete is invoked without a null check and receives the boxed
            // m_BackupComplete flag as its sender.
            backupComplete.Invoke(m_BackupComplete, null);

            GC.Collect();
        }

        private void m_BackupWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            backupComplete.Invoke(m_BackupComplete, null);
        }

        /// <summary>
        /// Runs the whole backup synchronously on the calling thread. totalFileCount is narrowed to
        /// int, so counts above int.MaxValue wrap.
        /// </summary>
        public void Backup(long totalFileCount, bool allowResume)
        {
            fso.FileSize = (int)totalFileCount;
            m_AllowResume = allowResume;
            m_pCount = 0;
            // Each run starts without the error of an earlier one.
            m_ErrorOccurred = false;
            // Exceptions that escape the run are logged and not thrown. If one escapes before the
            // end of the run, backupComplete is not raised.
            try
            {
                m_BackupWorker_DoWork();
                if (IsService)
                    LogFile.WriteLn("(SVC)", "Worker process started.");
            }
            catch (System.InvalidOperationException Ex)
            { LogFile.WriteLn(Ex.Source, Ex.Message); }
            catch (System.Exception Ex)
            { LogFile.WriteLn(Ex.Source, Ex.Message); }
        }

        /// <summary>
        /// Writes a Deflate-compressed, unencrypted copy of the file into the temp folder under the
        /// same file name. Errors are rethrown as LZException.
        /// </summary>
        private CompressedFileItem CompressFileToDisk(string localPath)
        {
            Xceed.Compression.Licenser.LicenseKey = RBackLicenser.ZIPLicenseKey;

            // Path.GetTempPath already ends with a separator, so the added backslash doubles it,
            // and Windows path handling accepts the doubled separator.
            string tmpFile = Path.GetTempPath() + @"\" + Path.GetFileName(localPath);
            long tmpLength = 0;

            try
            {
                // The source is opened with ReadWrite access, so the file must be writable as well
                // as readable.
                using (FileStream lf = new FileStream(localPath,
                    FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    FileSizeObject fso = new FileSizeObject();
                    long totalBytesRead = 0;
                    LogFile.WriteLn("RBNet", "Compressing " + localPath + " -> " + tmpFile);

                    // FileSize is an int, so progress for a file over 2 GB wraps. tmpLength keeps
                    // the full long length.
                    fso.FileSize = (int)(lf.Length);
                    tmpLength = lf.Length;
                    fso.Value = 0;

                    using (CompressedStream cs = new
                        CompressedStream(new FileStream(tmpFile, FileMode.Create,
                            FileAccess.ReadWrite, FileShare.ReadWrite),
                            CompressionMethod.Deflated, CompressionLevel.Normal))
                    {
                        // A 64 MB buffer is allocated on every call.
                        byte[] buffer = new byte[64 * 1024 * 1024]; //64 MB
                        int bytesRead = 0;

                        while ((bytesRead = lf.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (!IsService)
                                if (cancelRequest.Invoke())
                                {
                                    // A cancel stops writing, and the partial temp file is still
                                    // returned as the result.
                                    m_Cancelled = true;
                                    break;
                                }

                            cs.Write(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;

                            if (!IsService)
                            {
                                fso.Value = (int)totalBytesRead;
                                fileProgress.Invoke(fso, false, null);
                            }

                            //give a chance for events to be processed, like user pressing cancel
                            Thread.Sleep(1);
                        }
                    }

                    lf.Flush();
                    lf.Close();
                }
            }
            catch (Exception Ex)
            {
                throw new LZException("RBNet",
                    Ex.Source + ": " + Ex.Message);
            }

            return new CompressedFileItem()
            {
                Length = tmpLength,
                FullPath = tmpFile
            };
        }

        private Boolean DownloadFile(String remoteFile,
            String password, String localPath, Boolean resume)
        {
            // A temp path such as C:\Users\x\Temp\\a.txt does not start with a backslash and has a
            // colon after position 0, so ConvertRemotePath returns it unchanged, less any trailing
            // backslash.
            String tmpFile = ConvertRemotePath(Path.
                GetTempPath() + @"\" + Path.GetFileName(localPath));
            FileSizeObject fso = new FileSizeObject();
            Xceed.Ftp.Licenser.LicenseKey = RBackLicenser.FTPLicenseKey;
            Xceed.Compression.Licenser.LicenseKey = RBackLicenser.ZIPLicenseKey;

            try
            {
                fileBeingCopied.Invoke(Path.GetFileName(remoteFile), null);

                // A name that is not a UNC-style path is made absolute from the client's current
                // folder, so the database size lookup and the download use the full path.
                if (!remoteFile.StartsWith(@"\\"))
                    remoteFile = Formatting.FormatPath(FtpClientObject.GetCurrentFolder() + @"\" + remoteFile);

                if (!IsService)
                {
                    // The progress total comes from the size stored in the database for the remote
                    // path.
                    fso.FileSize = DBAObject.GetStoredFileSize(remoteFile);
                    fso.Value = 0;
                    fileProgress.Invoke(fso, false, null);

                    Thread.Sleep(CONNECTION_ATTEMPTS);
                }

                // The first stage copies the still encrypted and compressed bytes into the temp
                // file, and decoding starts only after that transfer has finished.
                using (Stream localStream = FtpClientObject.GetDownloadStream(
                    Formatting.ConvertFromQuotedString(remoteFile)))
                {
                    using (FileStream ds = new FileStream(tmpFile,
                        FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int bytesRead = 0;
                        long totalBytesRead = 0;

                        while ((bytesRead = localStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ds.Write(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;

                            if (!IsService)
                            {
                                if (cancelRequest.Invoke())
                                {
                                    // A cancel during transfer leaves a partial temp file.
                                    // Decoding and deletion are skipped, so the temp file stays on
                                    // disk.
                                    m_Cancelled = true;
                                    break;
                                }

                                fso.Value = (int)totalBytesRead;
                                fileProgress.Invoke(fso, false, null);
                                // Progress here counts the encoded bytes received against the
                                // stored size of the file.
                                this.FtpfileProgress(totalBytesRead, fso.FileSize);
                            }

                            //give a chance for events to be processed, like user pressing cancel
                            Thread.Sleep(1);
                        }

                        ds.Flush();
                        ds.Close();
                    }
                }

                // Decoding reads the temp file through decryption first and then decompression,
                // the reverse of UploadFile's order of compressing first and encrypting second.
                if (!m_Cancelled)
                {
                    using (FileStream fs = new FileStream(
                        Formatting.CleanLocalPath(tmpFile),
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (CompressedStream cs = new CompressedStream(
                            new CryptoStream(fs,
                                Cryptography.rijndaelCryptor(password,
                                    Cryptography.EncoderType.signedByte),
                                CryptoStreamMode.Read),
                            CompressionMethod.Deflated, CompressionLevel.Normal))
                        {
                            // FileMode.Create replaces any existing file at the local path.
                            using (FileStream ls = new FileStream(localPath,
                                FileMode.Create, FileAccess.Write,
                                FileShare.ReadWrite))
                            {
                                byte[] buffer = new byte[BUFFER_SIZE];
                                int bytesRead = 0;
                                long totalBytesRead = 0;

                                while ((bytesRead = cs.Read(buffer,
                                    0, buffer.Length)) > 0)
                                {
                                    ls.Write(buffer, 0, bytesRead);
                                    totalBytesRead += bytesRead;

                                    if (!IsService)
                                    {
                                        if (cancelRequest.Invoke())
                                        {
                                            // A cancel here leaves a partial local file. The temp
                                            // file is still deleted, because m_Cancelled was
                                            // checked once before decoding began.
                                            m_Cancelled = true;
                                            break;
                                        }
                                    }

                                    //give a chance for events to be processed, like user pressing cancel
                                    Thread.Sleep(1);
                                }

                                ls.Flush();
                                ls.Close();
                            }
                        }
                    }

                    File.Delete(tmpFile);
                }

                if (!IsService)
                {
                    // cancelRequest is asked again here, and only a false answer writes the
                    // restored log line.
                    if (!cancelRequest.Invoke())
                    {
                        LogFile.WriteLn("File Restored", (remoteFile + " to " + localPath));
                        fso = null;
                    }

                    // Resets the byte progress display to 0 of 0 after each file.
                    this.FtpfileProgress(0, 0);
                }
            }
            catch (Exception Ex)
            {
                // Any failure in either stage is logged and reported through errorOccured, and the
                // method returns false.
                LogFile.WriteLn("File Restore Failed", remoteFile + ": " + Ex.Message);
                errorOccured.Invoke(true, Ex.Message, null);
                return false;
            }

            // Returns false once m_Cancelled is set, even for a file that finished before the
            // cancel.
            if (!m_Cancelled)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Restores one remote folder and recurses into its subfolders, using the client's current
        /// folder as the walk position.
        /// </summary>
        private Boolean DownloadDirectory(String path,
            String localPath, String password, Boolean recurse, String mask)
        {
            Boolean hasError = false;

            // path must end with one separator. For example, /PC1/Docs/ gives /PC1/Docs to change
            // into.
            String cFolder = path.Substring(0, path.Length - 1);

            if (hasError)
                return false;

            try
            {
                // If the folder cannot be entered, false is returned, and DoRestore stops the
                // whole restore.
                FtpClientObject.ChangeCurrentFolder(cFolder);
                Thread.Sleep(CONNECTION_ATTEMPTS);
            }
            catch
            {
                return false;
            }

            FtpItemInfoList dir = GetDirListing;
            // Every listed entry is added to the total, including folders and the . and ..
            // entries, since those are counted below too.
            fso.FileSize += dir.Count;

            foreach (FtpItemInfo fii in dir)
            {
                if (cancelRequest.Invoke())
                    break;

                if (fii.Type == FtpItemType.File && IsEntryName(fii.Name))
                {
                    // For [ORG_LOCATION], the remote path is mapped back to its drive path by
                    // ConvertRemotePath. Otherwise the remote path and the name are joined under
                    // localPath.
                    String remotePath = path.Replace("/", @"\");
                    String endPath = localPath + remotePath;

                    String p = "";
                    MKLocalPath(endPath);

                    if (localPath.Equals("[ORG_LOCATION]"))
                        p = ConvertRemotePath(remotePath + fii.Name);
                    else
                        p = localPath + remotePath + fii.Name;


                    // Thumbs.db is skipped. DownloadFile's result is not checked, so the counter
                    // advances even for a failed file.
                    if (!SystemFile(fii.Name))
                    {
                        DownloadFile(fii.Name, password, p, true);

                        m_pCount++;
                        fso.Value = m_pCount;
                        if (!IsService)
                            totalProgress.Invoke(fso, null);
                    }
                }

                if (fii.Type == FtpItemType.Folder)
                {
                    if (!fii.Name.Equals(".") && !fii.Name.Equals("..") && IsEntryName(fii.Name))
                    {
                        // The child name is appended to path before recursing, and the recursion
                        // changes the client into that child.
                        path += fii.Name.Replace("/", @"\") + @"\";

                        if (!DownloadDirectory(path, localPath, password, recurse, mask))
                            return false;

                        if (cancelRequest.Invoke())
                            break;

                        // After the recursion has moved back with .., path is rebuilt from the
                        // client's current folder for the next sibling.
                        path = FtpClientObject.GetCurrentFolder() + @"/";
                    }
                    else if (dir.Count == 2)
                    {
                        String localP = localPath + path.Replace(@"/", @"\");
                        MKLocalPath(localP);
                    }

                    m_pCount++;
                    fso.Value = m_pCount;
                    if (!IsService)
                        totalProgress.Invoke(fso, null);
                }

                Thread.Sleep(CONNECTION_ATTEMPTS);
            }

            // After a cancel the client is left inside this folder. Otherwise it moves to the
            // parent so that the caller's folder is current again.
            if (cancelRequest.Invoke())
                hasError = true;
            else
            {
                try
                {
                    FtpClientObject.ChangeCurrentFolder("..");
                }
                catch (FtpInvalidStateException Ex)
                {
                    SystemEventLog.ApplicationEventLogEntry(Ex.Source, Ex.Message);
                    return false;
                }
                catch (Exception Ex)
                {
                    SystemEventLog.ApplicationEventLogEntry(Ex.Source, Ex.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rejects empty names, . and .., and any name that contains characters invalid in a file
        /// name, such as a slash, so the recursion cannot leave its tree.
        /// </summary>
        private static Boolean IsEntryName(String name)
        {
            return !String.IsNullOrEmpty(name) && name != "." && name != ".." &&
                name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private void m_RestoreWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            restoreComplete.Invoke(m_RestoreComplete, null);
        }

        private void m_RestoreWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            DoRestore(c_restoreInfo.FileList, c_restoreInfo.LocalDirectory);
        }

        private void DoRestore(ArrayList fileList, String localDirectory)
        {
            LogFile.WriteLn("Starting Restore", "");
            // The total starts as the number of top-level items, and DownloadDirectory adds the
            // size of each folder listing as it goes.
            fso.FileSize = fileList.Count;

            // If the first connection fails, nothing is restored, but the restore is still marked
            // complete and restoreComplete is raised.
            if (Connect())
            {
                foreach (RemoteFile remoteFile in fileList)
                {
                    if (cancelRequest.Invoke())
                        break;

                    string fPath = remoteFile.FileName.Replace("/", @"\");

                    string fullPath;
                    // With [ORG_LOCATION], an entry without an extension is treated as a folder
                    // path. A file's original local path comes from its database record, looked up
                    // by the formatted remote path.
                    if (localDirectory.Equals("[ORG_LOCATION]"))
                    {
                        if (string.IsNullOrEmpty(Path.GetExtension(fPath)))
                            fullPath = fPath.Replace("/", @"\");
                        else
                        {
                            FileItem lfi = DBAObject.GetLocalFileFromRemotePath(
                                Formatting.FormatPath(fPath));
                            fullPath = lfi.Path;
                        }
                    }
                    else
                        fullPath = localDirectory + fPath.Replace("/", @"\");

                    // If a reconnect fails before an item, the method returns without
                    // disconnecting, clearing c_restoreInfo or raising restoreComplete.
                    if (Connect())
                    {
                        // Creates the parent folder of the target path before any download.
                        MKLocalPath(fullPath);

                        if (remoteFile.FileType == RemoteFile.RemoteFileType.Dir)
                        {
                            // A failed folder download ends the restore loop, and the code after
                            // the loop still runs.
                            if (!DownloadDirectory(fPath, localDirectory,
                                site.Password, true, "*.*"))
                                break;
                        }
                        else if (DownloadFile(fPath, site.Password,
                            fullPath, m_AllowResume))
                        {
                            m_pCount++;
                            fso.Value = m_pCount;
                            if (!IsService)
                                totalProgress.Invoke(fso, null);
                        }
                    }
                    else
                        return;

                    Thread.Sleep(CONNECTION_ATTEMPTS);

                    // Each item starts again from the server root, unless a cancel was requested.
                    if (!cancelRequest.Invoke())
                        FtpClientObject.ChangeCurrentFolder(@"/");
                }
            }

            m_RestoreComplete = true;
            Disconnect();
            LogFile.WriteLn("Restore Complete", "");

            // The stored arguments are cleared before the completion event is raised.
            c_restoreInfo = null;
            restoreComplete.Invoke(m_RestoreComplete, null);
        }

        /// <summary>
        /// Runs the restore synchronously. Restoring to the original location is chosen by passing
        /// [ORG_LOCATION] as localDirectory.
        /// </summary>
        public void Restore(
            ArrayList fileList, String localDirectory,
            Boolean toOriginalLocation, Boolean allowResume)

        {
            // Clears any cancel from an earlier operation, since DownloadFile reports false while
            // this flag is set.
            m_Cancelled = false;
            m_AllowResume = allowResume;
            m_pCount = 0;

            c_restoreInfo = new RestoreInfo();
            c_restoreInfo.FileList = fileList;
            c_restoreInfo.LocalDirectory = localDirectory;

            try
            {
                DoRestore(c_restoreInfo.FileList, c_restoreInfo.LocalDirectory);
            }
            catch (Exception Ex)
            {
                // A failure ends the restore: it is logged and reported as not complete.
                LogFile.WriteLn(Ex.Source, Ex.Message);
                restoreComplete.Invoke(false, null);
            }
        }

        /// <summary>
        /// Makes every level of the mirrored folder on the server with separate MKD requests, then
        /// returns the slash-joined path. For the folder C:\Data\Docs\ and root \PC1/Mon the result
        /// is /PC1/Mon/C/Data/Docs.
        /// </summary>
        public string createDirectory(string newDirectory, string rootFolder)
        {
            string[] rootSubs;
            string nextDir = "";

            // Removing the drive colon turns C:\Data\ into C\Data\, so the drive letter becomes a
            // folder level.
            newDirectory = newDirectory.Replace(@":\", @"\");
            newDirectory = newDirectory.Replace(@"\", "/");

            rootFolder = rootFolder.Replace(@"\", "/");
            rootFolder = rootFolder + "/" + newDirectory;
            // A single replace pass collapses the double slash that joining adds, for example
            // /PC1/Mon//C.
            rootFolder = rootFolder.Replace("//", "/");
            rootFolder = rootFolder.TrimEnd(new char[] { '/' });

            // The leading slash makes the first element empty, so the first request is MKD on /
            // alone.
            rootSubs = rootFolder.Split(new char[] { '/' });

            for (int i = 1; i <= rootSubs.Length; i++)
            {
                nextDir = nextDir + rootSubs[i - 1] + "/";
                // Any failure is ignored, whether the folder already exists, access is refused or
                // the server is unreachable, and every level is still tried.
                try
                {
                    //* build the ftp url
                    ftpRequest = (FtpWebRequest)WebRequest.Create("ftp://" + site.Host + ":" + site.Port + nextDir);

                    //* build the credentials
                    ftpRequest.Credentials =
                        new NetworkCredential(site.UserName,
                            site.Password);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = site.Passive;
                    ftpRequest.EnableSsl = site.ssl;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = "MKD";

                    //* get the response from the the ftp server, if any, 
                    //* and do nothing with it...
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (System.Exception)//folder exists
                { 
                }

            }

            return rootFolder;
        }

        /// <summary>
        /// Sends one file through compression, then encryption, over a new FtpWebRequest, and
        /// records it in the database only when every source byte was read and the streams closed
        /// without error. There is no cancel check in the copy loop.
        /// </summary>
        public Boolean UploadFile(String file, String remotePath,
            String password, Boolean resume, CompressionLevel compressionLevel)
        {
            FileSizeObject fso = new FileSizeObject();
            String ftpUrl;
            long fileSize = 0,
            bytesSentTotal = 0;
            Boolean bSucess = false;

            //used to make dateTime static, eg. 09:08:30:7747690
            long dTimeBinary = 0;

            ftpUrl = site.Host + ":" + site.Port;

            if (File.Exists(file))
            {
                // The binary form of the last write time keeps full tick precision. It is stored
                // with the record through PutFile.
                DateTime dTime = File.GetLastWriteTime(file);
                dTimeBinary = dTime.ToBinary();

                FileInfo oFileInfo = new FileInfo(file);
                fileSize = oFileInfo.Length;
                LogFile.WriteLn("nb upload file", remotePath + " " + file);

                FtpWebRequest oFtp = (FtpWebRequest)WebRequest.Create(new Uri(
                    "ftp://" + ftpUrl + "/" + remotePath + "/"
                    + oFileInfo.Name));
                oFtp.Credentials = new NetworkCredential(site.UserName, site.Password);
                oFtp.UsePassive = site.Passive;
                oFtp.EnableSsl = site.ssl;
                // KeepAlive is off, so the control connection closes after this single upload.
                oFtp.KeepAlive = false;
                oFtp.Method = WebRequestMethods.Ftp.UploadFile;
                oFtp.UseBinary = true;
                oFtp.ContentLength = oFileInfo.Length;
                fileSize = oFileInfo.Length;

                byte[] buff = new Byte[BUFFER_SIZE];
                int contentLen;
                // FileSize is an int, so progress for a file over 2 GB wraps, while fileSize keeps
                // the full length for the success test.
                fso.FileSize = (int)fileSize;
                fso.Value = 0;

                //* finally create and open streams to do read/writes to
                FileStream fs = oFileInfo.OpenRead();
                try
                {
                    // * get the request stream that we can write our file to
                    using (Stream strm = oFtp.GetRequestStream())
                    // * instantiate the encrypted stream
                    using (CryptoStream encryt = new CryptoStream(strm,
                        Cryptography.rijndaelCryptor(password,
                        Cryptography.EncoderType.unsignedByte), CryptoStreamMode.Write))
                    // * instantiate the compression stream and wrap encrypted stream in it...
                    using (CompressedStream compress = new CompressedStream(encryt,
                        CompressionMethod.Deflated, compressionLevel))
                    {
                        // * read the file in chunks and write them to the request stream
                        // * until there is nothing left to read...
                        while ((contentLen = fs.Read(buff, 0, BUFFER_SIZE)) > 0)
                        {
                            compress.Write(buff, 0, contentLen);
                            // Flushing after each block pushes the compressed data through
                            // encryption as the file is read.
                            compress.Flush();

                            bytesSentTotal += contentLen;

                            // * if we have sent all of the bytes, we are complete.
                            if (bytesSentTotal == fileSize)
                                bSucess = true;

                            if (!IsService)
                            {
                                try
                                {
                                    fso.Value = (int)bytesSentTotal;
                                    fileProgress.Invoke(fso, false, null);
                                    this.FtpfileProgress(bytesSentTotal, fileSize);
                                }
                                catch
                                { }
                            }

                            //give a chance for events to be processed, like user pressing cancel
                            Thread.Sleep(1);
                        }
                    }
                    // An empty file sends no block, so it is complete once its streams have closed.
                    if (fileSize == 0)
                        bSucess = true;
                }
                catch (Exception ex)
                {
                    // A transfer error, even one when the streams close after the last byte, fails
                    // the upload.
                    LogFile.WriteLn("NB File Uploaded - Main catch - ", ex.Message + " " + ftpUrl + remotePath);
                    bSucess = false;
                }
                finally
                {
                    //* close the file stream
                    try
                    {
                        fs.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
                // A file that is gone by now is not uploaded, and no record is written for it.
                bSucess = false;

            string dbPathname = string.Empty;

            // remotePath from createDirectory has no trailing slash, so the record path becomes,
            // for example, /PC1/Mon/C/Data\a.txt.
            if (remotePath.EndsWith("/"))
                dbPathname = remotePath + Path.GetFileName(file);
            else
                dbPathname = remotePath + @"\" + Path.GetFileName(file);

            if (bSucess)
            {
                // The file's last write time is read again here, after the upload, and stored next
                // to the binary time taken before it.
                DBAObject.PutFile(file, fileSize, dbPathname, DateTime.Now,
                    new FileInfo(file).LastWriteTime, dTimeBinary);
                LogFile.WriteLn("File Uploaded", file);
            }
            else
                LogFile.WriteLn("File failed to upload", file);

            return bSucess;
        }

        /// <summary>
        /// Uploads through the shared Xceed client into its current folder under the file name
        /// alone. remotePath is used only to build the database record path.
        /// </summary>
        private Boolean OLDUploadFile(String file, String remotePath,
            String password, Boolean resume, CompressionLevel compressionLevel)
        {
            FileSizeObject fso = new FileSizeObject();
            Byte[] buffer = new Byte[BUFFER_SIZE];
            Boolean b = false;
            long fileSize = 0,
                totalBytesRead = 0;
            int uploadAttempts = 0;
            int bytesRead = 0;

            //used to make dateTime static, eg. 09:08:30:7747690
            long dTimeBinary = 0;

            try
            {
                if (File.Exists(file))
                {
                    dTimeBinary = File.GetLastWriteTime(file).ToBinary();

                    FileStream fs = new FileStream(file, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite);

                    try
                    {
                        fileSize = fs.Length;

                        if (!IsService)
                        {
                            fileBeingCopied.Invoke(Path.GetFileName(file), null);

                            fso.FileSize = (int)fileSize;
                            fso.Value = 0;
                            FtpfileProgress(0, fileSize);
                        }

                        // Each pass waits for a connected client that is not busy. Four checks
                        // that find it unavailable raise uploadAttempts from 0 to 3 and end the
                        // loop with b false.
                        while (true)
                        {
                            if (!FtpClientObject.Connected)
                                Connect();

                            if (FtpClientObject.Connected && !FtpClientObject.Busy)
                                lock (this)
                                {
                                    using (Stream s = FtpClientObject.GetUploadStream(
                        Path.GetFileName(file), false))
                                    {
                                        using (CryptoStream rs = new
                                            CryptoStream(s,
                                            Cryptography.rijndaelCryptor(password,
                                            Cryptography.EncoderType.unsignedByte),
                                            CryptoStreamMode.Write))
                                        {
                                            using (CompressedStream cs = new
                                                CompressedStream(rs,
                                                CompressionMethod.Deflated,
                                                compressionLevel))
                                            {
                                                while ((bytesRead = fs.Read(buffer,
                                                    0, buffer.Length)) > 0)
                                                {
                                                    cs.Write(buffer, 0, bytesRead);
                                                    cs.Flush();

                                                    totalBytesRead += bytesRead;

                                                    if (!IsService)
                                                    {
                                                        if (cancelRequest.Invoke())
                                                        {
                                                            m_Cancelled = true;
                                                            break;
                                                        }

                                                        fso.Value = (int)totalBytesRead;
                                                        fileProgress.Invoke(fso, false, null);
                                                        FtpfileProgress(totalBytesRead, fileSize);
                                                    }

                                                    // A server-side disconnect in the middle of the
                                                    // transfer throws and ends up in the general catch
                                                    // under code 0x005.
                                                    if (!FtpClientObject.Connected)
                                                        throw new LZException("File Upload Error",
                                                        "FTP connection was closed by the server.");

                                                    //give a chance for events to be processed, like user pressing cancel
                                                    Thread.Sleep(1);
                                                }
                                            }
                                        }
                                    }

                                    // b becomes true when the pass sent every byte, when three
                                    // retries have already been used, or when the pass was
                                    // cancelled. The record below still requires that the upload
                                    // was not cancelled.
                                    if (totalBytesRead != fs.Length &&
                                        uploadAttempts != 3 && !m_Cancelled)
                                        uploadAttempts++;
                                    else
                                    {
                                        b = true;
                                        break;
                                    }
                                }
                            else
                            {
                                if (uploadAttempts == 3)
                                    break;
                                else
                                    uploadAttempts++;
                            }
                        }

                        string pathname = string.Empty;

                        if (remotePath.EndsWith("/"))
                            pathname = remotePath + Path.GetFileName(file);
                        else
                            pathname = remotePath + @"\" + Path.GetFileName(file);

                        if (!m_Cancelled && b != false)
                        {
                            DBAObject.PutFile(file, fileSize, pathname,
                                DateTime.Now, new FileInfo(file).LastWriteTime, dTimeBinary);
                            LogFile.WriteLn("File Uploaded", file);
                        }
                        else
                            LogFile.WriteLn("File failed to upload", file);
                    }
                    finally
                    {
                        //* close the file stream

                        try
                        {
                            fs.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                    LogFile.WriteLn("File not found", file);
            }
            catch (FtpInvalidStateException Ex)
            {
                LogFile.WriteLn("RBNet 0x001", Ex.Message);
            }
            catch (FtpReplyException Ex)
            {
                LogFile.WriteLn("RBNet 0x002", "Server Reply Error:" + Ex.Message);
            }
            catch (FileNotFoundException Ex)
            {
                LogFile.WriteLn("RBNet 0x003", Ex.Message);
            }
            catch (CompressionException Ex)
            {
                LogFile.WriteLn("RBNet 0x004", "\"" + file +
                    "\": " + Ex.Message + ": Compression Engine Error");
            }
            catch (Exception Ex)
            {
                LogFile.WriteLn("RBNet 0x005", "\"" + file + "\": " + Ex.Message);
            }
            finally
            {
                if (!IsService)
                {
                    // The run-wide counter advances in interactive mode, whatever the outcome of
                    // this file.
                    m_pCount++;
                    this.fso.Value = m_pCount;

                    fso.Value = 0;
                    fileProgress.Invoke(fso, false, null); fso = null;
                    FtpfileProgress(0, fileSize);
                }
            }

            return b;
        }

        /// <summary>
        /// Deletes one remote file, or a whole folder tree, and its database records, then raises
        /// deleteComplete. Exceptions are not caught here, so on failure the event is not raised.
        /// </summary>
        public void Delete(RemoteFile remoteFile)
        {
            m_pCount = 0;

            Connect();

            String path = remoteFile.FileName.Replace("/", @"\");

            if (remoteFile.FileType == RemoteFile.RemoteFileType.File)
            {
                // The file path is used with backslashes for both the folder change and the
                // database removal.
                FtpClientObject.ChangeCurrentFolder(Path.GetDirectoryName(path));
                FtpClientObject.DeleteFile(Path.GetFileName(path));
                LogFile.WriteLn("File Deleted", path);

                DBAObject.TakeFile(path);
            }
            else
                RemoveFolder(remoteFile);

            Disconnect();

            deleteComplete.Invoke(true, null);
        }

        /// <summary>
        /// FileName must end with a trailing slash. For /PC1/Docs/, the walk works inside /PC1/Docs
        /// and finally deletes Docs from /PC1.
        /// </summary>
        private void RemoveFolder(RemoteFile folder)
        {
            //We remove all files and folders in a depth first search (DFS) order

            String remPath = folder.FileName.Substring(0, folder.FileName.Length - 1);
            int pos = remPath.LastIndexOf("/");
            String lastFolder = remPath.Substring(pos + 1);

            // Busy waits before each client call, because the Xceed client handles one command at
            // a time.
            while (FtpClientObject.Busy)
                Thread.Sleep(1);

            FtpClientObject.ChangeCurrentFolder(remPath);
            var dir = from fList in GetFileList() select fList;

            lock (this)
            {
                foreach (RemoteFile fList in dir)
                {
                    // A cancel skips the remaining entries. The final DeleteFolder is still
                    // attempted afterwards.
                    if (!cancelRequest.Invoke())
                    {
                        //find non folders at the level and delete first
                        if (fList.FileType == RemoteFile.RemoteFileType.File)
                        {
                            FtpClientObject.DeleteFile(fList.FileName);
                            LogFile.WriteLn("File Deleted", FtpClientObject.GetCurrentFolder() + @"\" + fList.FileName);
                            DBAObject.TakeFile(FtpClientObject.GetCurrentFolder() + @"\" + fList.FileName);
                        }

                        //find remote directories at the level and delete to
                        //get to the first file
                        if (fList.FileType == RemoteFile.RemoteFileType.Dir)
                            if (!fList.FileName.Equals(".") && !fList.FileName.Equals(".."))
                            {
                                String newFolder = remPath + "/" + fList.FileName + "/";

                                // If recursing into an entry throws, that entry is removed with
                                // DeleteFile instead, and its record is dropped.
                                try
                                {
                                    RemoveFolder(new RemoteFile(newFolder, RemoteFile.RemoteFileType.Dir));
                                }
                                catch
                                {
                                    while (FtpClientObject.Busy)
                                        Thread.Sleep(1);

                                    FtpClientObject.DeleteFile(fList.FileName);
                                    LogFile.WriteLn("Unkown File Deleted", FtpClientObject.
                                        GetCurrentFolder() + @"\" + fList.FileName);

                                    DBAObject.TakeFile(FtpClientObject.
                                            GetCurrentFolder() + @"\" + fList.FileName);
                                }
                            }
                    }

                    Thread.Sleep(1);
                }
            }

            while (FtpClientObject.Busy)
                Thread.Sleep(1);

            // The client moves to the parent first, because DeleteFolder is given only the last
            // folder name.
            FtpClientObject.ChangeCurrentFolder(@"..");

            while (FtpClientObject.Busy)
                Thread.Sleep(1);

            FtpClientObject.DeleteFolder(lastFolder);
            LogFile.WriteLn("Folder Deleted", lastFolder);
        }

        public string GetSiteRootDayFolder()
        {
            // DayOfWeek enum names are English whatever the current culture, for example Monday.
            return DateTime.Now.DayOfWeek.ToString();
        }

        /// <summary>
        /// Builds the backup root from the site base name, which falls back to the machine name,
        /// plus the folder layout and the schedule. With layout 0 and no monthly schedule the
        /// result is \\PC1, and with another layout on a Monday it is \PC1/Mon.
        /// </summary>
        public string GetSiteRootFolder()
        {
            DateTime currDate = DateTime.Now;
            String backupFolder = String.Empty;
            String currentDay = currDate.DayOfWeek.ToString();

            String backup_Folder = site.BasicFolderName == "" ?
                Environment.MachineName : site.BasicFolderName;

            String lastBackupDate = DBAObject.LastBackupDate;

            // The fallback date parses in either day-first or month-first cultures.
            if (String.IsNullOrEmpty(lastBackupDate))
                lastBackupDate = "01/01/1900";

            DateTime lastBackup = DateTime.Parse(lastBackupDate);

            if (DBAObject.GetSchedule().Enabled)
            {
                if (DBAObject.GetSchedule().Monthly)
                {
                    // In monthly mode, a run in the same month as the last backup uses the base or
                    // day folder. The first run in a new month gets a folder named after the month
                    // in the current culture (MonthNames starts with January at 0).
                    if (lastBackup.Month == currDate.Month)
                    {
                        if (site.FolderLayout == 0)
                            backupFolder = backup_Folder;
                        else
                            backupFolder = backup_Folder + @"/" + currentDay.Substring(0, 3);
                    }
                    else
                    {
                        string monthName = Thread.CurrentThread.
                            CurrentCulture.DateTimeFormat.
                            MonthNames[currDate.Month - 1];
                        backupFolder = backup_Folder + @"/" + monthName;
                    }
                }
                else
                {
                    if (site.FolderLayout == 0)
                        backupFolder += @"\" + backup_Folder;
                    else
                        backupFolder = backup_Folder + @"/" + currentDay.Substring(0, 3);
                }
            }
            else
            {
                if (site.FolderLayout == 0)
                    backupFolder += @"\" + backup_Folder;
                else
                    backupFolder = backup_Folder + @"/" + currentDay.Substring(0, 3);
            }

            // Every result gets a leading backslash. For layout 0 this follows the one already
            // added, which gives the double backslash.
            backupFolder = @"\" + backupFolder;
            return backupFolder;
        }

        /// <summary>
        /// Every call site sits in an interactive-only branch, so ftpProgress needs a handler only
        /// when IsService is false.
        /// </summary>
        private void FtpfileProgress(long iValue, long iTotal)
        {
            FileSizeObject fso = new FileSizeObject();
            // The size is kept whole; the value is narrowed to int like the other progress values.
            fso.FileSize = iTotal;
            fso.Value = (int)iValue;

            ftpProgress.Invoke(fso, null);

            fso = null;
        }

        /// <summary>
        /// Converts the current folder's listing into RemoteFile entries. Items that are neither
        /// file nor folder keep the default FileType. Any error returns null instead of a partial
        /// array.
        /// </summary>
        private RemoteFile[] GetFileList()
        {
            RemoteFile[] files = null;

            try
            {
                if (FtpClientObject == null)
                    Connect();

                FtpItemInfoList ftpList = FtpClientObject.GetFolderContents();
                files = new RemoteFile[ftpList.Count];

                int i = 0;

                foreach (FtpItemInfo fii in ftpList)
                {
                    RemoteFile rf = new RemoteFile();
                    rf.FileName = fii.Name;

                    if (fii.Type == FtpItemType.Folder) rf.FileType = RemoteFile.RemoteFileType.Dir;
                    else if (fii.Type == FtpItemType.File) rf.FileType = RemoteFile.RemoteFileType.File;

                    files[i] = rf;
                    i++;

                    rf = null;
                }
            }
            catch
            {
                return null;
            }

            return files;
        }

        /// <summary>
        /// Every read fetches a new listing from the server, and null is returned on any error.
        /// </summary>
        private FtpItemInfoList GetDirListing
        {
            get
            {
                try
                {
                    return FtpClientObject.GetFolderContents();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates the folder part of a path. For C:\Data\a.txt, C:\Data is kept, passes through
        /// ConvertRemotePath unchanged because of its colon, and is created if missing.
        /// </summary>
        private void MKLocalPath(String localpath)
        {
            DirectoryInfo di;
            String slocalpath = String.Empty;
            int rlength = localpath.Length;
            int apos = localpath.LastIndexOf("\\");

            if (rlength == apos)
                slocalpath = localpath;
            else
                slocalpath = localpath.Substring(0, apos);

            try
            {
                di = new DirectoryInfo(ConvertRemotePath(slocalpath));

                if (!di.Exists)
                    di.Create();
            }
            catch
            {
                LogFile.WriteLn("File Restore", "The path is too long.");
            }
            finally
            {
                di = null;
            }
        }

        /// <summary>
        /// Walks path one character at a time, dropping colons and creating the folder on each
        /// backslash. C:\Data\ under root \PC1 creates /PC1/C/ and then /PC1/C/Data/, and returns
        /// /PC1/C/Data/.
        /// </summary>
        private String MKRemoteDir(String path, String strRootFtp)
        {
            //* local vars
            String sRemoteFolder = String.Empty;
            String dofolder = String.Empty;
            String sTmp = String.Empty;
            String c = String.Empty;
            int pos = path.Length;

            //* get the remote root folder
            sRemoteFolder = strRootFtp.Replace(@"\", "/") + "/";

            //* start creating all of the directories we would like to
            for (int i = 0; i < pos; i++)
            {
                //* get the current char
                c = path.Substring(i, 1);

                if (c == @"\")
                {
                    sRemoteFolder += "/";
                    try
                    {
                        if (!alFolders.Contains(sRemoteFolder))
                        {
                            FtpClientObject.CreateFolder(sRemoteFolder);
                            alFolders.Add(sRemoteFolder);
                        }
                    }
                    catch (FtpReplyException fRE)
                    {
                        alFolders.Add(sRemoteFolder);
                        if (Verbose)
                            LogFile.WriteLn(fRE.Source, fRE.Message);
                    }
                    catch (Exception Ex)
                    {
                        if (Verbose)
                            LogFile.WriteLn(Ex.Source, Ex.Message);
                    }

                    dofolder = sRemoteFolder;
                }
                else
                {
                    if ((c != ":"))
                    {
                        sTmp = sTmp + path.Substring(i, 1);
                        sRemoteFolder = sRemoteFolder + path.Substring(i, 1);
                    }
                }
            }

            pos = sRemoteFolder.Length;
            // A path ending in a backslash returns the full folder. Otherwise the trailing name is
            // dropped and the last folder created is returned.
            if (sRemoteFolder.Substring(pos - 1, 1) == "/")
                return sRemoteFolder;

            LogFile.WriteLn("Created Remote Folder", dofolder);
            return dofolder;
        }

        /// <summary>
        /// Maps a stored remote path back to a local drive path, or returns an empty string when no
        /// rule matches.
        /// </summary>
        private String ConvertRemotePath(String remotePath)
        {
            String path = "";
            String remoteFile = remotePath.Replace("/", @"\");

            if (remoteFile.StartsWith(@"\"))
            {
                // remote unc path, converted to a local drive path
                remoteFile = remoteFile.Substring(5);
                path = remoteFile.Insert(1, ":");
            }
            else
                if (remoteFile.StartsWith(@"[ORG_LOCATION]"))
                {
                    // 19 skips the 14 characters of [ORG_LOCATION] plus five more, so
                    // [ORG_LOCATION]\Mon\C\Data becomes C:\Data.
                    remoteFile = remoteFile.Substring(19);
                    path = remoteFile.Insert(1, ":");
                }
                else
                    if (remoteFile.LastIndexOf(":") > 0)
                    {
                        path = remoteFile;
                    }

            if (path.EndsWith(@"\"))
                path = path.Substring(0, path.Length - 1);

            return path;
        }

        private Boolean RemoteFileExists(String localFile)
        {
            RemoteFile[] rfList = GetFileList();

            // Names are compared exactly and case-sensitively, against the client's current folder
            // only.
            int rf = (from f in rfList where (f.FileName == localFile) select f).Count();

            if (rf > 0)
                return true;

            return false;
        }

        /// <summary>
        /// A SIZE reply of 213 1024 has code 213, so the text after the first space is parsed and
        /// 1024 is returned. A 550 reply or any error returns 0.
        /// </summary>
        private long GetRemoteFileSize(String remoteFile)
        {
            long fileSize = 0;
            Connect();

            try
            {
                String rSize = FtpClientObject.SendCustomCommand("SIZE " + remoteFile);

                if (ConvertServerReply(rSize) != "550")
                {
                    int pos = rSize.IndexOf(" ");
                    String sizeString = rSize.Substring(pos + 1);

                    fileSize = long.Parse(sizeString);
                }
            }
            catch (Exception Ex)
            {
                if (Verbose)
                    Debug.WriteLine(Ex.ToString());
            }

            return fileSize;
        }

        private DateTime GetRemoteFileDateTime(String remoteFile)
        {
            String dTime = "0";
            Connect();

            try
            {
                String rDTime = FtpClientObject.SendCustomCommand(
                    "MDTM " + remoteFile);

                if (ConvertServerReply(rDTime) != "550")
                {
                    int pos = rDTime.IndexOf(" ");
                    dTime = rDTime.Substring(pos + 1);
                }
            }
            catch (Exception Ex)
            {
                if (Verbose)
                    Debug.WriteLine(Ex.ToString());
            }

            DateTime retDT = new DateTime(0);

            if (!String.IsNullOrEmpty(dTime))
                retDT = ConvertToDateTime(dTime);

            return retDT;
        }

        /// <summary>
        /// Rearranges a 14-digit YYYYMMDDhhmmss value into DD/MM/YYYY hh:mm:ss and parses it in the
        /// current culture. Substring throws for shorter input.
        /// </summary>
        private DateTime ConvertToDateTime(String dateTime)
        {
            DateTime dt;
            String dDateTime;

            //* en-au
            try
            {

                dDateTime = dateTime.Substring(6, 2) + "/" +
                            dateTime.Substring(4, 2) + "/" +
                            dateTime.Substring(0, 4) +
                            " " + dateTime.Substring(8, 2) + ":" +
                            dateTime.Substring(10, 2) + ":" +
                            dateTime.Substring(12, 2);
            }

            //* en-us
            catch
            {
                dDateTime = dateTime.Substring(4, 2) + "/" +
                     dateTime.Substring(6, 2) + "/" +
                     dateTime.Substring(0, 4) +
                     " " + dateTime.Substring(8, 2) + ":" +
                     dateTime.Substring(10, 2) + ":" +
                     dateTime.Substring(12, 2);

            }

            dt = Convert.ToDateTime(dDateTime);

            // ToLocalTime treats a parsed value of unspecified kind as UTC, so the server time is
            // shifted to local time.
            return dt.ToLocalTime();
        }

        /// <summary>
        /// Returns the reply code before the first space, so 550 No such file gives 550. A reply
        /// without a space makes Substring throw, and the callers catch that.
        /// </summary>
        private String ConvertServerReply(String reply)
        {
            return reply.Substring(0, reply.IndexOf(" ", 0));
        }

        /// <summary>
        /// Matches names exactly and case-sensitively, so thumbs.db is not skipped.
        /// </summary>
        private Boolean SystemFile(String filename)
        {
            Boolean retFlag = false;
            String[] systemFileList = { "Thumbs.db" };

            for (int i = 0; i < systemFileList.Length; i++)
            {
                if (filename == systemFileList[i])
                    retFlag = true;
            }
            return retFlag;
        }

        #endregion

        /// <summary>
        /// AutoStartStop passes a bool as its sender, and the cast depends on that.
        /// </summary>
        private void ats_HasCompleted(object sender, EventArgs e)
        {
            if ((bool)sender)
                Debug.WriteLine("External file has completed.");
        }

        /// <summary>
        /// Lets FileHandler's scan stop through the same cancelRequest handler that the backup loop
        /// polls.
        /// </summary>
        private bool fh_cancelRequest()
        {
            return cancelRequest.Invoke();
        }
    }
}
