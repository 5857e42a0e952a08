using System;
using System.Diagnostics;
using RBackup;
using RBackup.DataAccess;

namespace CommonLib
{
    /// <summary>
    /// Runs the programs named by the site settings: AutoStop before a backup (to stop what
    /// holds files open) and AutoStart after it. An empty setting runs nothing.
    /// </summary>
    public class AutoStartStop
    {
        /// <summary>
        /// The sender is a bool: true when the program has exited.
        /// </summary>
        public delegate void Exited(object sender, EventArgs e);
        public event Exited HasCompleted;

        private SiteSettingsItem m_Site;
        private Process m_Process;

        public AutoStartStop()
        {
            using (DBAccess dba = new DBAccess(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, 1))
                m_Site = dba.SiteSettings();
        }

        public void RunAutoStop()
        {
            Run(m_Site.AutoStop);
        }

        public void RunAutoStart()
        {
            Run(m_Site.AutoStart);
        }

        /// <summary>
        /// Starts the program and waits for it to exit before HasCompleted is raised.
        /// </summary>
        private void Run(string program)
        {
            if (String.IsNullOrEmpty(program))
                return;

            Dispose();
            m_Process = Process.Start(new ProcessStartInfo(program) { UseShellExecute = false });
            m_Process.WaitForExit();

            if (HasCompleted != null)
                HasCompleted(true, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (m_Process != null)
            {
                m_Process.Dispose();
                m_Process = null;
            }
        }
    }
}
