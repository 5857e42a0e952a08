/*
 * Appends timestamped lines to a per-day log under the application's logs folder, and can compress
 * that day's log into a BZip2 file with Xceed.Compression. WriteLn and ReadLogFile build the same
 * daily file name, so ReadLogFile finds what WriteLn wrote on the same day.
 */
using System;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Permissions;
using Xceed.Compression;

namespace RBackup.Classes
{
    public class LogFile
    {
        private const string COMPRESSION_LICENSE_KEY = @"YOUR_COMPRESSION_LICENSE_KEY";
        private const Int64 CONST_KEY = 18399456;
		private const int BUFFER_SIZE = 32768;
        private string LOG_PATH = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\logs";

        public LogFile()
        {
        }

        /// <summary>
        /// Asserts write access to the logs folder for this call and reverts it in the finally
        /// block; an IOException while writing is swallowed so logging does not end the caller,
        /// while other exceptions pass up.
        /// </summary>
        public static void WriteLn(string title, string message)
        {
            try
            {
                try
                {
                    FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.Write, AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\logs");

                    //Assert the identity.
                    f.Assert();

                    string sLogPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\logs";

                    if (!Directory.Exists(sLogPath))
                    {
                        Directory.CreateDirectory(sLogPath);
                    }
                    // Slashes in the culture-dependent short date are removed so it fits in a file
                    // name, giving one log file per day.
                    string logFile = sLogPath + @"\rback" + DateTime.Today.ToShortDateString().Replace(@"/", "") + ".log";

                    // Append mode creates the file if it is missing, and FileShare.ReadWrite lets
                    // ReadLogFile read it while it is open here.
                    using (TextWriter text = new StreamWriter(new System.IO.FileStream(logFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite)))
                    {
                        // Each line is the current timestamp, title and message joined by commas.
                        text.WriteLine(DateTime.Now + "," + title + "," + message);
                    }
                }
                catch (IOException) { }
            }
            finally
            {
                try
                {
                    // Revert the identity.
                    CodeAccessPermission.RevertAssert();
                }
                catch (Exception)
                {
                }
            }
        }
    

        /// <summary>
        /// Callers must hold unrestricted file access; the method compresses today's log into
        /// rbacklog.cmp and returns true, or returns false on any exception, such as when no log
        /// exists yet today.
        /// </summary>
        [FileIOPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
        public static bool ReadLogFile()
        {
            try
            {
                string[] fileArray = new string[2];

                fileArray[0] = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\logs\rback" + System.DateTime.Today.ToShortDateString().Replace(@"/", "") + ".log";
                fileArray[1] = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\logs\rbacklog.cmp";

                Licenser.LicenseKey = RBackLicenser.ZIPLicenseKey; ;

                using (FileStream fsInput = new System.IO.FileStream(fileArray[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // FileMode.Create overwrites any earlier rbacklog.cmp, so only the latest
                    // compressed copy is kept.
                    using (CompressedStream csOut = new CompressedStream(new System.IO.FileStream(fileArray[1], FileMode.Create), CompressionMethod.BZip2, CompressionLevel.Normal))
                    {
                        int numBytesRead;
                        // Copies in BUFFER_SIZE chunks until Read returns 0; only numBytesRead
                        // bytes are written, so a short last chunk is handled.
                        byte[] bytes = new byte[BUFFER_SIZE];

                        // Loop to read through the input FileStream and write to the CompressedStream. 
                        while ((numBytesRead = fsInput.Read(bytes, 0, bytes.Length)) > 0)
                            csOut.Write(bytes, 0, numBytesRead);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }

        }
    }
}
