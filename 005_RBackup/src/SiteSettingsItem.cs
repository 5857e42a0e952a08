using System;

namespace RBackup
{
    /// <summary>
    /// Holds the connection and layout settings for one FTP site.
    /// </summary>
    public class SiteSettingsItem
    {
        /// <summary>
        /// Gets or sets host computer name
        /// </summary>
        public string Host
        {
            get;
            // Host is not set by the constructor, so it stays null until it is assigned.
            set;
        }

        /// <summary>
        /// Gets or sets user name
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets password
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets port number
        /// </summary>
        public int Port
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets auto Start
        /// </summary>
        public string AutoStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Auto Stop
        /// </summary>
        public string AutoStop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets special folder
        /// </summary>
        public string SpecialFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Passive mode
        /// </summary>
        public bool Passive
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets folder layout
        /// </summary>
        public int FolderLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets basic folder name
        /// </summary>
        public string BasicFolderName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ssl or TLS security
        /// </summary>
        public Boolean ssl
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor for Site Settings Item class
        /// </summary>
        public SiteSettingsItem()
        {
            UserName = "";
            Password = "";
            // 21 is the standard FTP control port, used unless it is overridden.
            Port = 21;
            AutoStart = "";
            AutoStop = "";
            SpecialFolder = "";
            // Active mode is the default. Set Passive when the client sits behind NAT or a
            // firewall.
            Passive = false;
            FolderLayout = 0;
            BasicFolderName = "";
            // Plain FTP is the default; ssl must be enabled explicitly.
            ssl = false;
        }

    }
}
