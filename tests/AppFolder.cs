using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// The program's database and log in the application folder, where RBNet, FileHandler and
    /// LogFile keep them. Nothing in the program writes the site settings or the file list: a
    /// user does, as the README shows, and so do the tests.
    /// </summary>
    static class App
    {
        public static readonly string Folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        public static void ResetDatabase(string folder = null)
        {
            folder = folder ?? Folder;
            File.Delete(Path.Combine(folder, "RBackup.db"));
            new RBackup.DataAccess.DBAccess(folder, 1).Dispose();
        }

        public static void Sql(string sql, params object[] parameters)
        {
            SqlIn(Folder, sql, parameters);
        }

        public static void SqlIn(string folder, string sql, params object[] parameters)
        {
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(folder, "RBackup.db")))
            {
                connection.Open();
                using (var command = new Mono.Data.Sqlite.SqliteCommand(sql, connection))
                {
                    for (int i = 0; i < parameters.Length; i += 2)
                        command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                    command.ExecuteNonQuery();
                }
            }
        }

        static string LogText()
        {
            string log = Folder + @"\logs\rback" + DateTime.Today.ToShortDateString().Replace(@"/", "") + ".log";
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>What the program logs while action runs.</summary>
        public static string LogOf(Action action)
        {
            int before = LogText().Length;
            action();
            return LogText().Substring(before);
        }

        public static string Script(string body)
        {
            string path = Temp.File(Temp.Folder(), "run.sh", "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }
    }
}
