using System;

namespace RBackup
{
    /// <summary>
    /// Holder of the licence keys of the compression and FTP components. The keys are not part
    /// of this code, so both are empty and the components refuse them.
    /// </summary>
    public static class RBackLicenser
    {
        public static string FTPLicenseKey
        {
            get { return String.Empty; }
        }

        public static string ZIPLicenseKey
        {
            get { return String.Empty; }
        }
    }
}
