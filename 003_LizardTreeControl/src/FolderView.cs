/*
 * Shows drives and their folders as a tree inside a user control and raises onPathChangedHandler
 * with the chosen path. On load, the folder list from a FileSystemSearcher fills the root nodes,
 * each tagged with its FolderObject, and only local disks get their folders filled at once. Later,
 * selecting a childless node fills it through the same searcher, and expanding a node that has
 * children reloads them through LoadSubFolder. After each load, selection events are ignored until
 * the tree is clicked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using RBackup;

namespace LizardTreeControl
{
	public class FolderView : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView treeViewer;
		private System.Windows.Forms.ImageList imageList1;
		private bool showCheckBoxes;
		private FileSystemSearcher fs;
		private bool isFirstRun = true;

		//define events
		public delegate void PathChangedEventHandler(object sender, System.EventArgs e);
		public event PathChangedEventHandler onPathChangedHandler;

		//device type constants
		const uint Unknown   = 0; 
		const uint NoRootDrive = 1;
		const uint Removable = 2; 
		const uint LocalDisk = 3; 
		const uint Network   = 4;
		const uint CD        = 5;
		const uint RAMDrive  = 6;
		public FolderView()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Created after InitializeComponent because the searcher is given the tree view, which
			// exists only from that call on.
			fs = new FileSystemSearcher(treeViewer);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FolderView));
			this.treeViewer = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// treeViewer
			// 
			this.treeViewer.FullRowSelect = true;
			this.treeViewer.ImageList = this.imageList1;
			this.treeViewer.Location = new System.Drawing.Point(0, 0);
			this.treeViewer.Name = "treeViewer";
			this.treeViewer.Size = new System.Drawing.Size(144, 168);
			this.treeViewer.TabIndex = 0;
			this.treeViewer.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewer_AfterExpand);
			this.treeViewer.Click += new System.EventHandler(this.treeViewer_Click);
			this.treeViewer.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewer_AfterCollapse);
			this.treeViewer.Layout += new System.Windows.Forms.LayoutEventHandler(this.treeViewer_Layout);
			this.treeViewer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewer_AfterSelect);
			this.treeViewer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewer_BeforeExpand);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// FolderView
			// 
			this.Controls.Add(this.treeViewer);
			this.Name = "FolderView";
			this.Size = new System.Drawing.Size(216, 249);
			this.Resize += new System.EventHandler(this.FolderView_Resize);
			this.Load += new System.EventHandler(this.FolderView_Load);
			this.Enter += new System.EventHandler(this.FolderView_Enter);
			this.ResumeLayout(false);

		}
		#endregion

		private void FolderView_Load(object sender, System.EventArgs e)
		{
			LoadFolderView();
		}

		private void LoadFolderView()
		{
			this.Cursor = Cursors.WaitCursor;

			ArrayList folders = this.fs.GetFolderView();

			treeViewer.Nodes.Clear();
			treeViewer.BeginUpdate();

			foreach (FolderObject fo in folders)
			{
				if (fo != null)
				{
					DirectoryInfo di = null;
					TreeNode theNode = null;

					// Only local disks get a DirectoryInfo, so only they have their folders filled
					// now. Other drive types are added empty, with image 4, 5 or 6 from the image
					// list.
					if (fo.Type.Equals(LocalDisk))
					{
						di = new DirectoryInfo(fo.RelativePath);
						theNode = new TreeNode(fo.Name, 4, 4);
					}
					else if (fo.Type.Equals(Removable))
						theNode = new TreeNode(fo.Name, 6, 6);
					else if (fo.Type.Equals(CD))
						theNode = new TreeNode(fo.Name, 5, 5);
					else if (fo.Type.Equals(Network))
						theNode = new TreeNode(fo.Name, 4, 4);
					else
						theNode = new TreeNode(fo.Name, 4, 4);

					// AfterSelect and BeforeExpand read this tag back as a FolderObject.
					theNode.Tag = fo;
					treeViewer.Nodes.Add(theNode);

					if (di != null)
						this.fs.Folders(di, theNode, fo);
				}
			}

			treeViewer.EndUpdate();

			this.Cursor = Cursors.Default;

			// Set again after every load, so selections made during or right after loading raise
			// no path event until the user clicks the tree.
			isFirstRun = true;
		}

		private void FolderView_Resize(object sender, System.EventArgs e)
		{
			// Keeps the tree filling the whole control; the Enter handler repeats this.
			treeViewer.Width = this.Width;
			treeViewer.Height = this.Height;
		}

		private void FolderView_Enter(object sender, System.EventArgs e)
		{
			treeViewer.Width = this.Width;
			treeViewer.Height = this.Height;
		}

		private void treeViewer_Click(object sender, System.EventArgs e)
		{
			isFirstRun = false;
		}

		private void treeViewer_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (!isFirstRun)
			{				
				try
				{
					//Workout the path:
					string newPath = "";
					FolderObject theNodeTag = (FolderObject)e.Node.Tag;

					if (theNodeTag != null)
					{
						// Network nodes use their stored path. All others build it from the node's
						// FullPath text through GeneralMethods.ConvertPath.
						if (theNodeTag.Type.Equals(Network))
							newPath = theNodeTag.RelativePath;
						else
							newPath = GeneralMethods.ConvertPath(e.Node.FullPath);
					}
					else
						newPath = GeneralMethods.ConvertPath(e.Node.FullPath);

					// A node with no child nodes that is not expanded has not been filled yet, so
					// its folders are loaded before the event is raised.
					if (treeViewer.SelectedNode.GetNodeCount(false) == 0 && !treeViewer.SelectedNode.IsExpanded)
					{
						this.Cursor = Cursors.WaitCursor;

						DirectoryInfo di = new DirectoryInfo(newPath);
						fs.Folders(di, 
							treeViewer.SelectedNode, (FolderObject)treeViewer.SelectedNode.Tag);
						this.Cursor = Cursors.Default;

						// Subscribers get the path string as sender, not this control. Any
						// exception in this block ends in the empty catch, and then no event is
						// raised.
						onPathChangedHandler(GeneralMethods.ConvertPath(newPath), e);
					}
					else
					{
                        // Only mouse selections toggle the node. Selections set in AfterExpand or
                        // AfterCollapse arrive with a different action, so they do not toggle the
                        // node back.
                        if (e.Action == TreeViewAction.ByMouse)
                        {
                            if (treeViewer.SelectedNode.IsExpanded)
                                treeViewer.SelectedNode.Collapse();
                            else
                                treeViewer.SelectedNode.Expand();
                        }

                        onPathChangedHandler(newPath, e);
					}
				}
				catch { }
			}
		}

		private void treeViewer_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// REFRESHING DIRECTORIES
			if (e.Node.Nodes.Count > 0)
			{
				this.Cursor = Cursors.WaitCursor;

				//load this node's sub folders 
				fs.LoadSubFolder(e.Node, (FolderObject)e.Node.Tag);

				this.Cursor = Cursors.Default;
			}
		}

		private void treeViewer_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			//update selected node
			if (e.Action == TreeViewAction.Expand)
				treeViewer.SelectedNode = e.Node;		
		}

		private void treeViewer_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			//update selected node
			if (e.Action == TreeViewAction.Collapse)
				treeViewer.SelectedNode = e.Node;			
		}

		private void treeViewer_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			// The CheckBoxes property only stores the flag. It reaches the tree view at the next
			// layout pass.
			this.treeViewer.CheckBoxes = showCheckBoxes;
		}

		//property declaration
		[Category("Behavior"), 
		Description("Enables checkboxes."),
		DefaultValue(false)]  
		public bool CheckBoxes
		{
			set { showCheckBoxes = value;					}
			get { return showCheckBoxes;					}
		}
	}
}
