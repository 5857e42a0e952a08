/*
 * Tests the RBackup engine on this machine: DBAccess storing settings, the schedule and file
 * records in a folder, FileHandler scanning the FileList table, RBNet backing up, restoring,
 * uploading and creating folders against the local FtpServer.Instance, the Rijndael helpers, and
 * AutoStartStop, LogFile, Formatting and the system helpers. Most tests reset the database with
 * App.ResetDatabase, seed rows with App.Sql, and read results from events, from the log text
 * App.LogOf returns for an action, or from a new DBAccess. Several tests expect the FTP library to
 * refuse its licence key and check that backup, restore, upload and log reading report this
 * instead of throwing.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CommonLib;
using RBackup;
using RBackup.Classes;
using RBackup.Classes.Net;
using RBackup.Client;
using RBackup.DataAccess;
using RBackup.Text;
using Xceed.Compression;
using Xceed.Ftp;
using Xunit;

namespace Tests
{
    public class DBAccessTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own empty
        /// database folder.
        /// </summary>
        readonly string folder = Temp.Folder();

        [Fact]
        public void FirstOpenCreatesTheDefaultsAndTheScheduleIsKept()
        {
            using (DBAccess db = new DBAccess(folder, 1))
            {
                // A first open creates the defaults: no host, port 21, folder layout 0, active
                // mode and an empty folder name.
                SiteSettingsItem site = db.SiteSettings();
                Assert.Null(site.Host);
                Assert.Equal(21, site.Port);
                Assert.Equal(0, site.FolderLayout);
                Assert.False(site.Passive);
                Assert.Equal("", site.BasicFolderName);
                Assert.Null(db.LastBackupDate);
                Assert.Equal("", db.GetSchedule().ScheduleTime);
                // Ten schedule flags, all false until a schedule is set.
                Assert.Equal(Enumerable.Repeat(false, 10), db.GetScheduleSettings().Cast<bool>());
                Assert.Empty(db.ReadFileListToArray());

                // Written in the first using block and read in the second, after the first
                // DBAccess is disposed, so the values must be stored, not just held in memory.
                db.SetSchedule(new ScheduleItem { ScheduleTime = "07:30", Enabled = true, Daily = true, Sun = true });
                db.LastBackupDate = "01/02/2020 10:00:00";
            }

            using (DBAccess db = new DBAccess(folder, 1))
            {
                ScheduleItem item = db.GetSchedule();
                Assert.Equal("07:30", item.ScheduleTime);
                Assert.True(item.Enabled);
                // Of the three flags set, two show among the ten settings, at the first and last
                // positions.
                Assert.Equal(new[] { true, false, false, false, false, false, false, false, false, true },
                    db.GetScheduleSettings().Cast<bool>());
                Assert.Equal("01/02/2020 10:00:00", db.LastBackupDate);
            }
        }

        [Fact]
        public void UploadedFilesAreFoundByEitherFormOfTheirRemotePath()
        {
            // The write time is fixed, and its ToBinary value is also stored in the column that
            // LastModified and CRCCount are read back from.
            DateTime written = new DateTime(2022, 5, 6, 7, 8, 9);
            using (DBAccess db = new DBAccess(folder, 1))
            {
                // UploadFile stores "/PC1/Mon/C/Data\a.txt"; the backup asks with FormatPath's form.
                db.PutFile(@"C:\Data\a.txt", 5, @"/PC1/Mon/C/Data\a.txt", DateTime.Now, written, written.ToBinary());

                // Found by the share form with the root "\PC1\Mon"; a root one character short or
                // another file name both fail, so the root must match whole.
                Assert.True(db.CheckRemoteFileBackupExists(@"\\PC1\Mon\C\Data\a.txt", @"\PC1\Mon"));
                Assert.False(db.CheckRemoteFileBackupExists(@"\\PC1\Mon\C\Data\a.txt", @"\PC1\Mo"));
                Assert.False(db.CheckRemoteFileBackupExists(@"\\PC1\Mon\C\Data\b.txt", @"\PC1\Mon"));
                // The size lookup takes the backslash form that FormatPath builds from the slash
                // path.
                Assert.Equal(5, db.GetStoredFileSize(Formatting.FormatPath(@"/PC1/Mon/C/Data/a.txt")));

                FileItem local = db.GetLocalFile(@"C:\Data\a.txt");
                Assert.Equal(written, local.LastModified);
                Assert.Equal(written.ToBinary(), local.CRCCount);
                Assert.Equal(5, local.Size);
                // The reverse lookup turns the remote path back into the local file record.
                Assert.Equal(@"C:\Data\a.txt", db.GetLocalFileFromRemotePath(@"\PC1\Mon\C\Data\a.txt").Path);

                // TakeFile removes the record, after which the local lookup returns null and the
                // stored size reads 0.
                db.TakeFile(@"\PC1\Mon\C\Data\a.txt");
                Assert.Null(db.GetLocalFile(@"C:\Data\a.txt"));
                Assert.Equal(0, db.GetStoredFileSize(@"\PC1\Mon\C\Data\a.txt"));
            }
        }
    }

    public class FileHandlerTests
    {
        [Fact]
        public void ListsTheStoredFoldersAndFiles()
        {
            string root = Temp.Folder();
            string a = Temp.File(root, "a.txt", "a");
            string b = Temp.File(root, "sub/b.txt", "bb");
            string c = Temp.File(root, "sub/deeper/c.txt", "ccc");
            string single = Temp.File(Temp.Folder(), "single.txt", "single");
            App.ResetDatabase();
            // Four rows: "*.*" over the folder tree, one named file in another folder, a file that
            // does not exist, and a folder that does not exist.
            App.Sql("INSERT INTO FileList (Path, FileName) VALUES (@p1, '*.*'), (@p2, 'single.txt'), " +
                "(@p1, 'missing.txt'), (@p3, '*.*')",
                "@p1", root, "@p2", Path.GetDirectoryName(single), "@p3", root + "/nofolder");

            FileHandler fh = new FileHandler();
            fh.cancelRequest += () => false;
            string log = App.LogOf(fh.LoadFiles);

            string[][] files = fh.GetFileList().Values.Cast<string[]>().ToArray();
            // "*.*" also lists files in subfolders, and missing.txt is left out; backslashes
            // become slashes before GetFileName, as stored paths may hold either.
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt", "single.txt" },
                files.Select(f => Path.GetFileName(f[(int)RFileListItem.FULL_PATH].Replace('\\', '/'))));
            // Lengths are stored as strings and equal the content sizes: 1, 2, 3 and 6 bytes.
            Assert.Equal(new[] { "1", "2", "3", "6" }, files.Select(f => f[(int)RFileListItem.FILE_LENGTH]));
            // FILE_CRC holds the file's last write time as ToBinary text, not a checksum of its
            // content.
            Assert.Equal(File.GetLastWriteTime(c).ToBinary().ToString(), files[2][(int)RFileListItem.FILE_CRC]);
            // A listed folder that does not exist is logged under "Local folder" followed by its
            // path.
            Assert.Contains("Local folder " + root + "/nofolder", log);
        }

        [Fact]
        public void CancelStopsTheScan()
        {
            string root = Temp.Folder();
            Temp.File(root, "a.txt", "a");
            App.ResetDatabase();
            App.Sql("INSERT INTO FileList (Path, FileName) VALUES (@p, '*.*')", "@p", root);

            FileHandler fh = new FileHandler();
            // The cancel handler answers true at once, so the scan stops and lists nothing.
            fh.cancelRequest += () => true;
            fh.LoadFiles();
            Assert.Empty(fh.GetFileList());
        }
    }

    public class RBNetTests
    {
        readonly FtpServer server = FtpServer.Instance;

        public RBNetTests()
        {
            App.ResetDatabase();
            // Every test starts from a fresh database pointing at the local server, with its port,
            // user, password and passive mode.
            App.Sql("UPDATE SiteSettings SET Host = '127.0.0.1', Port = @port, UserName = @user, Password = @pass, Passive = 1",
                "@port", server.Port, "@user", FtpServer.User, "@pass", FtpServer.Password);
        }

        [Fact]
        public void BackupScansTheFilesThenStopsAtTheLicenceRefusal()
        {
            string marker = Path.Combine(Temp.Folder(), "started");
            // The AutoStart script creates the marker file, so its existence later shows the
            // script ran.
            App.Sql("UPDATE SiteSettings SET AutoStart = @start", "@start", App.Script("touch " + marker));
            string missing = Path.Combine(Temp.Folder(), "gone");
            // A FileList row for a folder that was never created, which the scan must log.
            App.Sql("INSERT INTO FileList (Path, FileName) VALUES (@p, '*.*')", "@p", missing);

            RBNet net = new RBNet();
            var status = new System.Collections.Generic.List<string>();
            string error = null;
            object complete = null;
            net.statusTextEvent += (text, e) => status.Add(text);
            net.errorOccured += (occured, text, e) => error = text;
            net.backupComplete += (sender, e) => complete = sender;
            net.cancelRequest += () => false;

            string log = App.LogOf(() => net.Backup(0, false));

            // One run shows the start status, logs the missing folder and the licence refusal,
            // raises the connection error text, runs AutoStart and completes with true as sender.
            Assert.Contains("Initialising file system, please wait...", status);
            Assert.Contains("Local folder " + missing, log);
            Assert.Contains("The licence key is not valid", log);
            Assert.Equal("Server connection could not be established, see log for details.", error);
            Assert.True(File.Exists(marker));
            Assert.Equal(true, complete);
            // A run that never reached the server keeps no backup date.
            using (DBAccess db = new DBAccess(App.Folder, 1))
                Assert.Null(db.LastBackupDate);

            // The next run on the same instance tries to connect again.
            Assert.Contains("The licence key is not valid", App.LogOf(() => net.Backup(0, false)));
        }

        [Fact]
        public void RestoreStopsAtTheLicenceRefusalAndCompletes()
        {
            RBNet net = new RBNet();
            object complete = null;
            net.restoreComplete += (sender, e) => complete = sender;
            net.cancelRequest += () => false;

            // One remote file is asked for; the run logs the refusal yet still completes.
            string log = App.LogOf(() => net.Restore(
                new ArrayList { new RemoteFile("/PC1/Mon/C/a.txt", RemoteFile.RemoteFileType.File) },
                Temp.Folder(), false, false));

            Assert.Contains("The licence key is not valid", log);
            Assert.Contains("Restore Complete", log);
            Assert.Equal(true, complete);
        }

        [Fact]
        public void DeleteFailsOnTheUnconnectedClient()
        {
            RBNet net = new RBNet();
            net.cancelRequest += () => false;
            // With no connection made, Delete throws FtpInvalidStateException rather than
            // returning false.
            Assert.Throws<FtpInvalidStateException>(() =>
                net.Delete(new RemoteFile("/PC1/Mon/a.txt", RemoteFile.RemoteFileType.File)));
        }

        [Fact]
        public void UploadFileFailsUnderTheLicenceAndLogsIt()
        {
            string file = Temp.File(Temp.Folder(), "up.txt", "upload me");
            RBNet net = new RBNet();
            bool result = true;
            // The failure returns false and logs "File failed to upload," with the local path,
            // next to the licence refusal.
            string log = App.LogOf(() => result = net.UploadFile(file, "/", "secret", false, CompressionLevel.Normal));
            Assert.False(result);
            Assert.Contains("File failed to upload," + file, log);
            Assert.Contains("The licence key is not valid", log);

            // A file that is gone is not uploaded and leaves no record.
            string gone = Path.Combine(Temp.Folder(), "gone.txt");
            Assert.False(net.UploadFile(gone, "/", "secret", false, CompressionLevel.Normal));
            using (DBAccess db = new DBAccess(App.Folder, 1))
                Assert.Null(db.GetLocalFile(gone));
        }

        [Fact]
        public void UploadAsksTheConfiguredPortForTls()
        {
            // Port 0 lets the system choose a free port, which is then stored as the site's port
            // with SSL set.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            App.Sql("UPDATE SiteSettings SET Port = @port, SSL = 1", "@port", ((IPEndPoint)listener.LocalEndpoint).Port);
            string first = null;
            // The peer sends an FTP greeting and keeps the first line the client answers; a
            // SocketException from stopping the listener before any connection is ignored.
            Thread peer = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                    {
                        writer.Write("220 ready\r\n");
                        first = reader.ReadLine();
                    }
                }
                catch (SocketException) { }
            });
            peer.Start();

            string file = Temp.File(Temp.Folder(), "tls.txt", "private");
            // The upload fails either way; the client's first command must be AUTH TLS, so TLS is
            // asked for before anything else is sent.
            Assert.False(new RBNet().UploadFile(file, "/", "secret", false, CompressionLevel.Normal));
            // Waiting at most five seconds keeps the test from hanging if the client never
            // connects.
            peer.Join(5000);
            listener.Stop();
            Assert.Equal("AUTH TLS", first);
        }

        [Fact]
        public void CreateDirectoryMakesEachLevelOnTheServer()
        {
            // A unique top folder keeps this run apart from folders left on the server by earlier
            // runs.
            string top = "r" + Guid.NewGuid().ToString("N");
            RBNet net = new RBNet();
            // Traced: local "C:\Data\Docs\" under root "\top/Mon" gives "/top/Mon/C/Data/Docs";
            // the colon and trailing slash go and backslashes become slashes.
            string made = net.createDirectory(@"C:\Data\Docs\", @"\" + top + "/Mon");
            Assert.Equal("/" + top + "/Mon/C/Data/Docs", made);
            // Each level exists as a real folder under the server's root.
            Assert.True(Directory.Exists(Path.Combine(server.Root, top, "Mon", "C", "Data", "Docs")));
        }

        /// <summary>
        /// Stores the layout, folder name, last backup date (null for none) and the schedule's
        /// Enabled and Monthly flags, then asks a new RBNet for its root folder.
        /// </summary>
        static string RootFolder(int layout, string basicName, bool enabled, bool monthly, DateTime? lastBackup)
        {
            App.Sql("UPDATE SiteSettings SET FolderLayout = @layout, BasicFolderName = @name, LastBackupDate = @last",
                "@layout", layout, "@name", basicName, "@last", lastBackup.HasValue ? lastBackup.ToString() : null);
            App.Sql("UPDATE Schedule SET Enabled = @enabled, Monthly = @monthly", "@enabled", enabled, "@monthly", monthly);
            return new RBNet().GetSiteRootFolder();
        }

        [Fact]
        public void SiteRootFolderFollowsLayoutScheduleAndMonth()
        {
            // The day is the first three letters of the DayOfWeek name, for example "Mon"; the
            // month is the current culture's full month name.
            string day = DateTime.Now.DayOfWeek.ToString().Substring(0, 3);
            string month = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames[DateTime.Now.Month - 1];

            // Layout 0 gives "\\Site"; layouts 1 and 2 add "/" and the day with a single leading
            // backslash; a monthly schedule whose last backup was a month ago adds the month
            // instead; an empty folder name gives the machine name.
            Assert.Equal(@"\\Site", RootFolder(0, "Site", false, false, null));
            Assert.Equal(@"\Site/" + day, RootFolder(1, "Site", false, false, null));
            Assert.Equal(@"\Site/" + day, RootFolder(2, "Site", true, false, null));
            Assert.Equal(@"\Site", RootFolder(0, "Site", true, true, DateTime.Now));
            Assert.Equal(@"\Site/" + day, RootFolder(1, "Site", true, true, DateTime.Now));
            Assert.Equal(@"\Site/" + month, RootFolder(0, "Site", true, true, DateTime.Now.AddMonths(-1)));
            Assert.Equal(@"\\" + Environment.MachineName, RootFolder(0, "", false, false, null));
        }
    }

    public class CommonLibTests
    {
        static byte[] Run(ICryptoTransform transform, CryptoStreamMode mode, byte[] data)
        {
            // Write mode wraps the output stream and Read mode wraps the input; disposing the
            // CryptoStream writes its final block, so ToArray runs only after the using ends.
            MemoryStream output = new MemoryStream();
            if (mode == CryptoStreamMode.Write)
                using (CryptoStream cs = new CryptoStream(output, transform, mode))
                    cs.Write(data, 0, data.Length);
            else
                using (CryptoStream cs = new CryptoStream(new MemoryStream(data), transform, mode))
                    cs.CopyTo(output);
            return output.ToArray();
        }

        [Fact]
        public void WhatTheUploadEncryptsTheRestoreDecrypts()
        {
            byte[] data = Encoding.UTF8.GetBytes("backed-up file contents");
            // Encrypting with the unsignedByte form and decrypting with the signedByte form must
            // give back the same bytes.
            byte[] sealedData = Run(Cryptography.rijndaelCryptor("pw", Cryptography.EncoderType.unsignedByte),
                CryptoStreamMode.Write, data);
            // The encrypted start must differ from the plain bytes.
            Assert.NotEqual(data, sealedData.Take(data.Length));

            Assert.Equal(data, Run(Cryptography.rijndaelCryptor("pw", Cryptography.EncoderType.signedByte),
                CryptoStreamMode.Read, sealedData));
            // Another password fails with a CryptographicException or a subclass of it rather than
            // returning wrong bytes.
            Assert.ThrowsAny<CryptographicException>(() => Run(
                Cryptography.rijndaelCryptor("other", Cryptography.EncoderType.signedByte), CryptoStreamMode.Read, sealedData));
        }
    }

    public class AutoStartStopTests
    {
        [Fact]
        public void RunsTheNamedProgramAndReportsItsExit()
        {
            string marker = Path.Combine(Temp.Folder(), "stopped");
            App.ResetDatabase();
            // The AutoStop script waits one second before creating the marker.
            App.Sql("UPDATE SiteSettings SET AutoStop = @stop", "@stop", App.Script("sleep 1; touch " + marker));

            AutoStartStop ass = new AutoStartStop();
            var completed = new System.Collections.Generic.List<bool>();
            // Each completion records its sender together with whether the marker exists yet, so a
            // true entry means completion came after the script finished.
            ass.HasCompleted += (sender, e) => completed.Add((bool)sender && File.Exists(marker));
            ass.RunAutoStop();
            ass.RunAutoStart();
            ass.Dispose();

            // AutoStart keeps its reset value, and exactly one completion is expected, true, from
            // the stop script.
            Assert.Equal(new[] { true }, completed);
        }
    }

    public class LogFileTests
    {
        [Fact]
        public void WriteLnAddsALineToTodaysLog()
        {
            string message = Guid.NewGuid().ToString();
            string log = App.LogOf(() => LogFile.WriteLn("Title", message));
            // The line ends with ",Title," and the message, then a newline; what comes before the
            // first comma is not checked.
            Assert.EndsWith(",Title," + message + Environment.NewLine, log);
        }

        [Fact]
        public void ReadLogFileFailsUnderTheLicence()
        {
            LogFile.WriteLn("Title", "to compress");
            // Reading the log fails under the library's licence refusal and returns false.
            Assert.False(LogFile.ReadLogFile());
        }
    }

    public class FormattingTests
    {
        [Fact]
        public void QuotesRoundTrip()
        {
            // An apostrophe becomes "[QUOTE]" and back again.
            Assert.Equal("it[QUOTE]s", Formatting.ConvertToQuotedString("it's"));
            Assert.Equal("it's", Formatting.ConvertFromQuotedString("it[QUOTE]s"));
        }

        [Fact]
        public void FormatPathBuildsShareForms()
        {
            // With a server the drive colon is dropped, "[QUOTE]" replaces the apostrophe and "\\"
            // leads; a share path stays as it is; a slash path gets backslashes; a drive path
            // without a server keeps its colon.
            Assert.Equal(@"\\srv\C\Data\it[QUOTE]s", Formatting.FormatPath(@"C:\Data\it's", @"\srv"));
            Assert.Equal(@"\\srv\d", Formatting.FormatPath(@"\\srv\d"));
            Assert.Equal(@"\\PC1\Mon\a.txt", Formatting.FormatPath("/PC1/Mon/a.txt"));
            Assert.Equal(@"\\C:\Data", Formatting.FormatPath(@"C:\Data"));
        }

        [Fact]
        public void ChangeDirStructureCleanLocalPathAndFolderInformation()
        {
            // The host segment is dropped and the next one becomes the drive letter; a host alone
            // gives an empty string.
            Assert.Equal(@"C:\Data", Formatting.ChangeDirStructure("//PC/C/Data"));
            Assert.Equal(@"D:\Data", Formatting.ChangeDirStructure("//Server/D/Data"));
            Assert.Equal("", Formatting.ChangeDirStructure("//PC"));
            // Doubled backslashes collapse to single ones.
            Assert.Equal(@"C:\a\b", Formatting.CleanLocalPath(@"C:\\a\\b"));
            // The path is taken from between the parentheses, and text without them gives an empty
            // string.
            Assert.Equal(@"C:\Data", Formatting.FolderInformation(@"Backup (C:\Data)"));
            Assert.Equal("", Formatting.FolderInformation("no drive"));
        }
    }

    public class SystemTests
    {
        [Fact]
        public void EventLogWritesNothingForAnUnregisteredSource()
        {
            string log = App.LogOf(() =>
            {
                SystemEventLog.SystemEventLogEntry("RBackTestSource", "message");
                SystemEventLog.ApplicationEventLogEntry("RBackTestSource", "message");
            });
            // An unregistered source writes nothing to the log and throws nothing.
            Assert.Equal("", log);
        }

        [Fact]
        public void ServiceControlAnswersWithoutAServiceManager()
        {
            ServiceControl sc = new ServiceControl("RBackSrv");
            // Status 0 is none of the enum's named values, as no service is found.
            Assert.Equal((System.ServiceProcess.ServiceControllerStatus)0, sc.Status);
            Assert.False(sc.ServiceExists());
            // Waiting for a status that never comes returns after the one-second timeout without
            // throwing.
            sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(1));
            // Mono's controller implements no call here, so a start or a close throws.
            Assert.Throws<NotImplementedException>(() => sc.StartService());
            Assert.Throws<NotImplementedException>(() => sc.Dispose());
        }

        [Fact]
        public void CheckInternetConnectionReportsThisMachinesState()
        {
            // The expected answer comes from this machine: any non-loopback interface that is up.
            bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
            Assert.Equal(up, Network.CheckInternetConnection());
        }

        [Fact]
        public void FindServerResolvesNames()
        {
            Assert.True(ServerDiscovery.FindServer("localhost"));
            // The .invalid name is reserved and never resolves.
            Assert.False(ServerDiscovery.FindServer("no-such-host.invalid"));
        }
    }
}
