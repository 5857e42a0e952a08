namespace RBackup
{
    /// <summary>
    /// Captions the backup program shows in its status window.
    /// </summary>
    public class RBackStrings
    {
        public const string Service_Restart = "Restarting RBack service, please wait...";
    }
}
