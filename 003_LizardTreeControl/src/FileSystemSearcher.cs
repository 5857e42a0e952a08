using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace LizardTreeControl
{
	/// <summary>
	/// Reads the machine's drives and folders for FolderView's tree.
	/// </summary>
	public class FileSystemSearcher
	{
		private TreeView treeViewer;

		public FileSystemSearcher(TreeView treeViewer)
		{
			this.treeViewer = treeViewer;
		}

		/// <summary>
		/// One FolderObject for each drive of the machine. "C:\" is named "C"; a root with no
		/// letter, such as "/", keeps its name.
		/// </summary>
		public ArrayList GetFolderView()
		{
			ArrayList drives = new ArrayList();

			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				FolderObject fo = new FolderObject();
				fo.Name = drive.Name.TrimEnd('\\').TrimEnd(':');
				fo.Type = (uint)drive.DriveType;
				fo.RelativePath = drive.Name;
				drives.Add(fo);
			}

			return drives;
		}

		/// <summary>
		/// Adds the folder's subfolders to the node, each tagged with its own FolderObject on the
		/// same drive type. A folder that cannot be read adds no nodes.
		/// </summary>
		public void Folders(DirectoryInfo di, TreeNode node, FolderObject fo)
		{
			DirectoryInfo[] subFolders;

			try
			{
				subFolders = di.GetDirectories();
			}
			catch
			{
				return;
			}

			foreach (DirectoryInfo sub in subFolders)
			{
				FolderObject subObject = new FolderObject();
				subObject.Name = sub.Name;
				subObject.Type = fo.Type;
				subObject.RelativePath = sub.FullName;

				TreeNode subNode = new TreeNode(sub.Name, 0, 1);
				subNode.Tag = subObject;
				node.Nodes.Add(subNode);
			}
		}

		/// <summary>
		/// Loads the next level under each child of the node that has not been read yet, so that
		/// the children show whether they can expand.
		/// </summary>
		public void LoadSubFolder(TreeNode node, FolderObject fo)
		{
			treeViewer.BeginUpdate();

			foreach (TreeNode child in node.Nodes)
			{
				if (child.Nodes.Count == 0)
					Folders(new DirectoryInfo(((FolderObject)child.Tag).RelativePath), child, fo);
			}

			treeViewer.EndUpdate();
		}
	}
}
