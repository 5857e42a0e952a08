using System;
using System.Collections;
using System.IO;
using Mono.Data.Sqlite;
using RBackup.Classes;
using RBackup.Text;

namespace RBackup.DataAccess
{
    /// <summary>
    /// The program's local database (RBackup.db in the folder given): the site settings, the
    /// backup schedule, the list of files to back up and a record of every uploaded file. The
    /// schema (RBackup.sql) is created on first open.
    /// </summary>
    public class DBAccess : IDisposable
    {
        private const string DATABASE_FILE = "RBackup.db";

        private SqliteConnection m_Connection;
        private int m_SiteID;

        /// <param name="folder">Folder that holds the database file</param>
        /// <param name="siteID">Site whose settings and schedule are read and written</param>
        public DBAccess(string folder, int siteID)
        {
            m_SiteID = siteID;
            m_Connection = new SqliteConnection("Data Source=" + Path.Combine(folder, DATABASE_FILE));
            m_Connection.Open();

            using (StreamReader schema = new StreamReader(typeof(DBAccess).Assembly.
                GetManifestResourceStream("RBackup.DataAccess.RBackup.sql")))
            using (SqliteCommand cmd = Command(schema.ReadToEnd()))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A command on this connection; the values follow as name, value pairs, and @ID is
        /// always the site's.
        /// </summary>
        private SqliteCommand Command(string sql, params object[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand(sql, m_Connection);
            cmd.Parameters.AddWithValue("@ID", m_SiteID);
            for (int i = 0; i < parameters.Length; i += 2)
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            return cmd;
        }

        private int Execute(string sql, params object[] parameters)
        {
            using (SqliteCommand cmd = Command(sql, parameters))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Remote paths are compared in Formatting.FormatPath form, so "/PC1/Mon/C/Data\a.txt"
        /// from an upload and "\\PC1\Mon\C\Data\a.txt" from a backup check are the same file.
        /// </summary>
        private static string RemoteKey(string remotePath)
        {
            return Formatting.FormatPath(remotePath);
        }

        public SiteSettingsItem SiteSettings()
        {
            SiteSettingsItem site = new SiteSettingsItem();
            using (SqliteCommand cmd = Command("SELECT * FROM SiteSettings WHERE ID = @ID"))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.Read())
                {
                    site.Host = r["Host"] as string;
                    site.UserName = (string)r["UserName"];
                    site.Password = (string)r["Password"];
                    site.Port = Convert.ToInt32(r["Port"]);
                    site.AutoStart = (string)r["AutoStart"];
                    site.AutoStop = (string)r["AutoStop"];
                    site.SpecialFolder = (string)r["SpecialFolder"];
                    site.Passive = Convert.ToBoolean(r["Passive"]);
                    site.FolderLayout = Convert.ToInt32(r["FolderLayout"]);
                    site.BasicFolderName = (string)r["BasicFolderName"];
                    site.ssl = Convert.ToBoolean(r["SSL"]);
                }
            }
            return site;
        }

        /// <summary>
        /// Date and time of the last complete backup, as RBNet wrote it; null before the first.
        /// </summary>
        public string LastBackupDate
        {
            get
            {
                using (SqliteCommand cmd = Command("SELECT LastBackupDate FROM SiteSettings WHERE ID = @ID"))
                    return cmd.ExecuteScalar() as string;
            }
            set
            {
                Execute("UPDATE SiteSettings SET LastBackupDate = @Date WHERE ID = @ID", "@Date", value);
            }
        }

        public ScheduleItem GetSchedule()
        {
            ScheduleItem item = new ScheduleItem();
            using (SqliteCommand cmd = Command("SELECT * FROM Schedule WHERE ID = @ID"))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.Read())
                {
                    item.ScheduleTime = (string)r["ScheduleTime"];
                    item.Enabled = Convert.ToBoolean(r["Enabled"]);
                    item.Daily = Convert.ToBoolean(r["Daily"]);
                    item.Weekly = Convert.ToBoolean(r["Weekly"]);
                    item.Monthly = Convert.ToBoolean(r["Monthly"]);
                    item.Mon = Convert.ToBoolean(r["Mon"]);
                    item.Tue = Convert.ToBoolean(r["Tue"]);
                    item.Wed = Convert.ToBoolean(r["Wed"]);
                    item.Thu = Convert.ToBoolean(r["Thu"]);
                    item.Fri = Convert.ToBoolean(r["Fri"]);
                    item.Sat = Convert.ToBoolean(r["Sat"]);
                    item.Sun = Convert.ToBoolean(r["Sun"]);
                }
            }
            return item;
        }

        /// <summary>
        /// The schedule's flags by position: Daily, Weekly, Monthly, then Monday to Sunday.
        /// </summary>
        public ArrayList GetScheduleSettings()
        {
            ScheduleItem s = GetSchedule();
            return new ArrayList(new bool[] { s.Daily, s.Weekly, s.Monthly,
                s.Mon, s.Tue, s.Wed, s.Thu, s.Fri, s.Sat, s.Sun });
        }

        public void SetSchedule(ScheduleItem item)
        {
            Execute("UPDATE Schedule SET ScheduleTime = @ScheduleTime, Enabled = @Enabled, " +
                "Daily = @Daily, Weekly = @Weekly, Monthly = @Monthly, Mon = @Mon, Tue = @Tue, " +
                "Wed = @Wed, Thu = @Thu, Fri = @Fri, Sat = @Sat, Sun = @Sun WHERE ID = @ID",
                "@ScheduleTime", item.ScheduleTime, "@Enabled", item.Enabled,
                "@Daily", item.Daily, "@Weekly", item.Weekly, "@Monthly", item.Monthly,
                "@Mon", item.Mon, "@Tue", item.Tue, "@Wed", item.Wed, "@Thu", item.Thu,
                "@Fri", item.Fri, "@Sat", item.Sat, "@Sun", item.Sun);
        }

        /// <summary>
        /// The folders and files to back up, as FileItems with Path and FileName.
        /// </summary>
        public ArrayList ReadFileListToArray()
        {
            ArrayList list = new ArrayList();
            using (SqliteCommand cmd = Command("SELECT ItemID, Path, FileName FROM FileList ORDER BY ItemID"))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    FileItem item = new FileItem();
                    item.ItemID = Convert.ToInt32(r["ItemID"]);
                    item.Path = (string)r["Path"];
                    item.FileName = (string)r["FileName"];
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Records an uploaded copy. A copy already recorded at the same remote path is replaced.
        /// </summary>
        public void PutFile(string localPath, long size, string remotePath,
            DateTime uploaded, DateTime lastModified, long lastWriteBinary)
        {
            Execute("INSERT OR REPLACE INTO Files (RemotePath, LocalPath, Size, Uploaded, " +
                "LastModified, CRCCount) VALUES (@Remote, @Local, @Size, @Uploaded, @Modified, @CRC)",
                "@Remote", RemoteKey(remotePath), "@Local", localPath, "@Size", size,
                "@Uploaded", uploaded.Ticks, "@Modified", lastModified.Ticks, "@CRC", lastWriteBinary);
        }

        public void TakeFile(string remotePath)
        {
            Execute("DELETE FROM Files WHERE RemotePath = @Remote", "@Remote", RemoteKey(remotePath));
        }

        /// <summary>
        /// True when a copy is recorded at remotePath under rootFolder.
        /// </summary>
        public bool CheckRemoteFileBackupExists(string remotePath, string rootFolder)
        {
            string remote = RemoteKey(remotePath);
            if (!remote.StartsWith(RemoteKey(rootFolder + @"\")))
                return false;

            using (SqliteCommand cmd = Command("SELECT COUNT(*) FROM Files WHERE RemotePath = @Remote",
                "@Remote", remote))
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        public long GetStoredFileSize(string remotePath)
        {
            using (SqliteCommand cmd = Command("SELECT Size FROM Files WHERE RemotePath = @Remote",
                "@Remote", RemoteKey(remotePath)))
                return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// The newest uploaded copy of a local file, or null when it was never uploaded.
        /// </summary>
        public FileItem GetLocalFile(string localPath)
        {
            return ReadFile("SELECT * FROM Files WHERE LocalPath = @Local ORDER BY Uploaded DESC LIMIT 1",
                "@Local", localPath);
        }

        /// <summary>
        /// The local file that was uploaded to remotePath, or null when none was.
        /// </summary>
        public FileItem GetLocalFileFromRemotePath(string remotePath)
        {
            return ReadFile("SELECT * FROM Files WHERE RemotePath = @Remote",
                "@Remote", RemoteKey(remotePath));
        }

        private FileItem ReadFile(string sql, string name, string value)
        {
            using (SqliteCommand cmd = Command(sql, name, value))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read())
                    return null;

                FileItem item = new FileItem();
                item.Path = (string)r["LocalPath"];
                item.Size = Convert.ToInt64(r["Size"]);
                item.LastModified = new DateTime(Convert.ToInt64(r["LastModified"]));
                item.CRCCount = Convert.ToInt64(r["CRCCount"]);
                return item;
            }
        }

        public void Dispose()
        {
            m_Connection.Dispose();
        }
    }
}
