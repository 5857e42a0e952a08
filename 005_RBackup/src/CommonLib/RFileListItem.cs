namespace CommonLib
{
    /// <summary>
    /// Positions in the string arrays of FileHandler's file list.
    /// </summary>
    public enum RFileListItem
    {
        FULL_PATH = 0,
        FILE_LENGTH = 1,
        FILE_CRC = 2,
        LAST_WRITE_TIME = 3
    }
}
