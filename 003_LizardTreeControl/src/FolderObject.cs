namespace LizardTreeControl
{
	/// <summary>
	/// A drive or folder shown by FolderView, kept in its node's Tag.
	/// </summary>
	public class FolderObject
	{
		/// <summary>
		/// The node's text: a drive's letter ("C") or a folder's name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The type of the drive it lies on, with FolderView's (and DriveInfo.DriveType's) values.
		/// </summary>
		public uint Type { get; set; }

		/// <summary>
		/// The full path of the drive or folder; a network drive's node reports it.
		/// </summary>
		public string RelativePath { get; set; }
	}
}
