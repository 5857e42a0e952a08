using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LizardTreeControl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// This machine's drives are mount points such as "/", with no letter: a drive's folders
    /// load when its node is first selected.
    /// </summary>
    public class FolderViewTests : IDisposable
    {
        readonly Form form = new Form();
        readonly FolderView view = new FolderView { Dock = DockStyle.Fill };
        readonly TreeView tree;
        readonly List<string> reported = new List<string>();

        public FolderViewTests()
        {
            view.onPathChangedHandler += (sender, e) => reported.Add((string)sender);
            form.Controls.Add(view);
            form.Show();
            Application.DoEvents();
            tree = UI.Field<TreeView>(view, "treeViewer");
        }

        public void Dispose()
        {
            form.Dispose();
        }

        TreeNode SelectRoot()
        {
            UI.Raise(tree, "OnClick", EventArgs.Empty);
            TreeNode root = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "/");
            // The tree starts with its first node selected; selecting it again raises nothing.
            tree.SelectedNode = null;
            tree.SelectedNode = root;
            return root;
        }

        [Fact]
        public void LoadsOneNodeForEachDrive()
        {
            Assert.Equal(DriveInfo.GetDrives().Select(d => d.Name), tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(7, UI.Field<ImageList>(view, "imageList1").Images.Count);
        }

        [Fact]
        public void SelectionBeforeTheFirstClickReportsNothing()
        {
            tree.SelectedNode = null;
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "/");
            Assert.Empty(reported);
            Assert.Empty(tree.SelectedNode.Nodes);
        }

        [Fact]
        public void SelectingANodeLoadsItsFoldersAndReportsItsPath()
        {
            TreeNode root = SelectRoot();
            Assert.Equal(new[] { "/" }, reported);
            Assert.Equal(Directory.GetDirectories("/").Select(Path.GetFileName).OrderBy(n => n),
                root.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n));
        }

        [Fact]
        public void MouseSelectionTogglesALoadedNode()
        {
            TreeNode root = SelectRoot();
            UI.Raise(tree, "OnAfterSelect", new TreeViewEventArgs(root, TreeViewAction.ByMouse));
            Assert.True(root.IsExpanded);
            UI.Raise(tree, "OnAfterSelect", new TreeViewEventArgs(root, TreeViewAction.ByMouse));
            Assert.False(root.IsExpanded);
            Assert.Equal(new[] { "/", "/", "/" }, reported);
        }

        [Fact]
        public void ExpandingLoadsTheNextLevel()
        {
            TreeNode usr = SelectRoot().Nodes.Cast<TreeNode>().First(n => n.Text == "usr");
            Assert.Empty(usr.Nodes);
            tree.SelectedNode.Expand();
            Assert.Contains("bin", usr.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("/usr", ((FolderObject)usr.Tag).RelativePath);
        }

        [Fact]
        public void CheckBoxesShowAfterTheNextLayout()
        {
            view.CheckBoxes = true;
            Assert.False(tree.CheckBoxes);
            tree.PerformLayout();
            Assert.True(tree.CheckBoxes);
        }
    }
}
