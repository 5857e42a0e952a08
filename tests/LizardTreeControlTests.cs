/*
 * Hosts a FolderView in a shown Form and works its inner TreeView, read by name through UI.Field,
 * to check how drives load, how folders load one level at a time as nodes expand, and which paths
 * onPathChangedHandler reports. The constructor builds a new form for every test and Dispose
 * closes it, so no test sees another's tree or reports. Reports are collected in order from the
 * sender of each handler call. The tests rely on the machine's root folder as it stands, for
 * example "/usr" holding "bin".
 */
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
    /// This machine's drives are mount points such as "/", with no letter: the tree reports
    /// "/tmp/x" for its node "/\tmp\x".
    /// </summary>
    public class FolderViewTests : IDisposable
    {
        readonly Form form = new Form();
        readonly FolderView view = new FolderView { Dock = DockStyle.Fill };
        readonly TreeView tree;
        /// <summary>
        /// Each onPathChangedHandler call adds its sender, a path string, in the order the calls
        /// come.
        /// </summary>
        readonly List<string> reported = new List<string>();

        public FolderViewTests()
        {
            view.onPathChangedHandler += (sender, e) => reported.Add((string)sender);
            form.Controls.Add(view);
            // Showing the form and pumping pending messages lets the view finish starting up
            // before its tree field is read.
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
            // Reporting only starts after the tree has been clicked, so the click is raised by
            // reflection before selecting.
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
            // One top-level node per drive, in DriveInfo's order, with each drive's Name as its
            // text.
            Assert.Equal(DriveInfo.GetDrives().Select(d => d.Name), tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // The root node's children match the folders under "/"; both sides are sorted, so the
            // order in the tree does not matter.
            Assert.Equal(Directory.GetDirectories("/").Select(Path.GetFileName).OrderBy(n => n),
                tree.Nodes.Cast<TreeNode>().First(n => n.Text == "/").Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n));
            ImageList images = UI.Field<ImageList>(view, "imageList1");
            // The image list holds seven images, and UI.AssertBlank checks them.
            Assert.Equal(7, images.Images.Count);
            UI.AssertBlank(images);
        }

        [Fact]
        public void SelectionBeforeTheFirstClickReportsNothing()
        {
            // Clearing the selection first makes the next assignment a real change, which would
            // fire the selection events.
            tree.SelectedNode = null;
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "/");
            Assert.Empty(reported);
        }

        /// <summary>
        /// Expanding a node reads the level below its children: the walk stops above the folder,
        /// so its only subfolder is shown but not yet read.
        /// </summary>
        TreeNode ShowOnlySubfolder(string folder)
        {
            TreeNode node = SelectRoot();
            // Empty pieces from the leading slash are dropped; "/tmp/x" gives "tmp" then "x", each
            // expanded before the next is looked up.
            foreach (string name in folder.Split('/').Where(n => n.Length > 0))
            {
                node.Expand();
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text == name);
            }
            // Single fails unless exactly one child is there, which the tests ensure by creating
            // one subfolder.
            return node.Nodes.Cast<TreeNode>().Single();
        }

        [Fact]
        public void SelectingAFolderLoadsItsFoldersAndReportsAPathThatExists()
        {
            string folder = Temp.Folder();
            Directory.CreateDirectory(Path.Combine(folder, "alpha", "deep"));
            TreeNode alpha = ShowOnlySubfolder(folder);
            // "alpha" is shown but its own subfolder "deep" has not been read yet.
            Assert.Empty(alpha.Nodes);

            // Selecting "alpha" reads it and shows "deep", which can then be selected; the last
            // two reports must be those two paths.
            tree.SelectedNode = alpha;
            tree.SelectedNode = alpha.Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { Path.Combine(folder, "alpha"), Path.Combine(folder, "alpha", "deep") }, reported.Skip(reported.Count - 2));
            // Every report so far, including those made by SelectRoot, names a folder that exists.
            Assert.All(reported, path => Assert.True(Directory.Exists(path), path));
        }

        [Fact]
        public void AFolderThatCannotBeReadIsStillReported()
        {
            string folder = Temp.Folder();
            Directory.CreateDirectory(Path.Combine(folder, "gone"));
            TreeNode gone = ShowOnlySubfolder(folder);
            // The folder is deleted after its node is shown, so reading it on selection fails.
            Directory.Delete(Path.Combine(folder, "gone"));

            tree.SelectedNode = gone;
            // The failed read still reports the path and leaves the cursor at Default.
            Assert.Equal(Path.Combine(folder, "gone"), reported.Last());
            Assert.Equal(Cursors.Default, view.Cursor);
        }

        [Fact]
        public void MouseSelectionTogglesALoadedNode()
        {
            TreeNode root = SelectRoot();
            // A mouse selection of the already loaded root expands it, and the next one collapses
            // it; SelectRoot's report plus these two give three reports of "/".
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
            // A child of the root has no nodes until its parent is expanded.
            Assert.Empty(usr.Nodes);
            // Expanding the selected root reads the level below its children, so "usr" gains
            // "bin".
            tree.SelectedNode.Expand();
            Assert.Contains("bin", usr.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Each node's Tag is a FolderObject holding the path from the root, here "/usr".
            Assert.Equal("/usr", ((FolderObject)usr.Tag).RelativePath);
        }

        [Fact]
        public void CheckBoxesShowAfterTheNextLayout()
        {
            // The setting reaches the inner tree only once the tree lays itself out.
            view.CheckBoxes = true;
            Assert.False(tree.CheckBoxes);
            tree.PerformLayout();
            Assert.True(tree.CheckBoxes);
        }
    }
}
