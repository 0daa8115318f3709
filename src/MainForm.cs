/*
 * Asks the user to pick a folder when the form loads, then walks that folder and fills the tree
 * view with its subfolders and files, each labelled with its size. TraverseDirectories adds a node
 * for each folder down to level 3 and for each file. It sums sizes from the bottom up and sorts
 * each folder's children by size, smallest first. Below level 3, ComputeDirectorySize only totals
 * bytes. Both walkers read folders through ListDirectory. Every node's Tag holds a TreeNodeData,
 * which Sorter casts and reads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace DiskUsage
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView MainTreeView;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.MainTreeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// MainTreeView
			// 
			this.MainTreeView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.MainTreeView.ImageIndex = -1;
			this.MainTreeView.Location = new System.Drawing.Point(0, 0);
			this.MainTreeView.Name = "MainTreeView";
			this.MainTreeView.SelectedImageIndex = -1;
			this.MainTreeView.Size = new System.Drawing.Size(472, 280);
			this.MainTreeView.TabIndex = 0;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 278);
			this.Controls.Add(this.MainTreeView);
			this.Name = "MainForm";
			this.Text = "Disk Usage";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);

		}
		#region Main Function
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}
		#endregion
		#region LibraryCode
		/// <summary>
		/// Payload kept in each node's Tag; for a folder, size is the total of everything beneath
		/// it.
		/// </summary>
		public class TreeNodeData
		{
			public long size;
			public string name;
		}
		static string basename(string filename)
		{
			int last_slash =  filename.LastIndexOf (Path.DirectorySeparatorChar);

			// A path ending in the platform's separator, such as a root like "C:\" or "/", is
			// returned whole instead of as an empty string.
			if ( last_slash == filename.Length - 1)
				return filename;
			else
				return filename.Substring (last_slash + 1);
		}

		/// <summary>
		/// Uses decimal thousands, so 1,500,000 gives 1500000/1000/1000 = 1.5, shown as "1.50M",
		/// and 512 gives "512.00".
		/// </summary>
		static string FormatSize (long size)
		{
			string format = "{0:F2}";
			if (size < 1000)
				return string.Format (format, size);
			else if (size < 1000*1000)
				return string.Format (format, size/1000.0) + "K";
			else if (size<1000*1000*1000)
				return string.Format (format, size/1000.0/1000.0) + "M";
			else
				return string.Format (format, size/1000.0/1000.0/1000.0) + "G";
		}

		/// <summary>
		/// Type 0 orders by name, type 1 by size ascending, and any other value treats all nodes as
		/// equal; each node's Tag must be a TreeNodeData or the casts throw.
		/// </summary>
		public class Sorter : IComparer
		{
			int type;

			public Sorter (int type)
			{
				this.type = type;
			}

			public int Compare (object x, object y)
			{
				TreeNode node1 = (TreeNode) x;
				TreeNode node2 = (TreeNode) y;
				TreeNodeData data1 = (TreeNodeData) node1.Tag;
				TreeNodeData data2 = (TreeNodeData) node2.Tag;

				if (type == 0)	// name
					return  string.Compare (data1.name, data2.name);
				else if (type == 1) // size
				{
					// The long difference is reduced to -1, 0 or 1 rather than cast to int, which
					// would lose the sign for gaps such as 5,000,000,000 bytes.
					long ret = data1.size - data2.size;
					if (ret < 0)
						return -1;
					else if (ret > 0)
						return 1;
					else
						return 0;
				}
				else
					return 0;
			}
		}

		/// <summary>
		/// Sorts a copy of the nodes in an array, then replaces the collection's contents with them
		/// in the new order.
		/// </summary>
		void SortBySize (TreeNodeCollection inputs)
		{
			TreeNode[] nodes = new TreeNode[inputs.Count];
			inputs.CopyTo (nodes, 0);
			Array.Sort (nodes, new Sorter(1));
			inputs.Clear();
			inputs.AddRange (nodes);
		}

		/// <summary>
		/// Lists the subfolders and files of dirname; a folder the user may not read counts as
		/// empty.
		/// </summary>
		static void ListDirectory (string dirname, out string[] directories, out string[] files)
		{
			try
			{
				directories = Directory.GetDirectories (dirname);
				files = Directory.GetFiles (dirname);
			}
			catch (UnauthorizedAccessException)
			{
				// If GetFiles fails after GetDirectories succeeded, the subfolder list is dropped
				// too.
				directories = files = new string[0];
			}
		}

		/// <summary>
		/// Returns the folder's total bytes; at level 0 the node goes to the tree view's root and
		/// parent is ignored, so callers pass null there.
		/// </summary>
		long TraverseDirectories (string dirname, int level, TreeNode parent)
		{
			// Folders deeper than level 3 are not shown, but their contents still count towards
			// the totals above them.
			if (level > 3)
				return ComputeDirectorySize (dirname, level);

			// Echoes the folder name to the console, indented one tab per level.
			for (int i=0; i<level; i++)
				Console.Write ("\t");
			Console.WriteLine (basename(dirname));

			TreeNode parent_node = new TreeNode (basename (dirname));
			TreeNodeData data = new TreeNodeData();
			data.name = basename (dirname);
			parent_node.Tag = data;
			if (level == 0)
				MainTreeView.Nodes.Add (parent_node);
			else
				parent.Nodes.Add (parent_node);

			long size = 0;
			string[] directories;
			string[] files;
			// A folder the user may not read is still shown, but counts as empty.
			ListDirectory (dirname, out directories, out files);
			foreach (string directory in directories)
				size += TraverseDirectories (directory, level + 1, parent_node);
			foreach (string file in files)
			{
				FileInfo fi = new FileInfo (file);
				TreeNode node = new TreeNode (fi.Name);
				size += fi.Length;
				parent_node.Nodes.Add (node);
				TreeNodeData data2 = new TreeNodeData();
				data2.name = fi.Name;
				data2.size = fi.Length;
				node.Tag = data2;
				node.Text = "(" + FormatSize (fi.Length) + ") " + fi.Name;
			}
			// The size is known only after all children are counted, so the label is set last.
			data.size=size;
			parent_node.Text = "(" + FormatSize (data.size) + ") " + data.name;
			SortBySize (parent_node.Nodes);
			return size;
		}

		long ComputeDirectorySize (string dirname, int level)
		{
			string[] directories;
			string[] files;
			ListDirectory (dirname, out directories, out files);
			long total_size = 0;

			foreach (string file in files)
			{
				FileInfo fi = new FileInfo (file);
				total_size += fi.Length;
			}

			foreach (string directory in directories)
				total_size += ComputeDirectorySize (directory, level + 1);
			return total_size;
		}
		#endregion
		#region Eventhandlers

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			FolderBrowserDialog MyDialog = new FolderBrowserDialog ();

			// If the dialog is cancelled, the tree stays empty.
			if (MyDialog.ShowDialog() == DialogResult.OK)
				TraverseDirectories (MyDialog.SelectedPath, 0, null);
		}

		#endregion
	}
}
