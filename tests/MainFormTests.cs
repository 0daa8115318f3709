using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace DiskUsage
{
	public class MainFormTests
	{
		[DllImport ("libc")]
		static extern int chmod (string path, int mode);

		[DllImport ("libc")]
		static extern int seteuid (int euid);

		static object CallPrivate (object target, string name, params object[] args)
		{
			Type type = typeof (MainForm);
			// Static is included so FormatSize can be invoked with a null target.
			MethodInfo method = type.GetMethod (name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			return method.Invoke (target, args);
		}

		[Fact]
		public void ScanBuildsSortedTreeWithTotals()
		{
			string temp = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ());
			string root = Path.Combine (temp, "x");
			string deep = Path.Combine (root, "a", "b", "c", "d");
			Directory.CreateDirectory (deep);
			File.WriteAllBytes (Path.Combine (root, "f1"), new byte[1500]);
			File.WriteAllBytes (Path.Combine (root, "a", "f2"), new byte[2500]);
			File.WriteAllBytes (Path.Combine (deep, "f3"), new byte[7000]);
			// One unreadable folder within the shown levels and one below them.
			string[] locked = { Path.Combine (root, "a", "locked"), Path.Combine (deep, "locked") };
			foreach (string folder in locked)
			{
				Directory.CreateDirectory (folder);
				chmod (folder, 0);
			}
			try
			{
				using (MainForm form = new MainForm ())
				{
					// root reads every folder, so it scans as nobody; for any other user both
					// seteuid calls fail and change nothing.
					seteuid (65534);
					long total;
					try
					{
						total = (long) CallPrivate (form, "TraverseDirectories", root, 0, null);
					}
					finally
					{
						// Restore the effective user before the assertions and cleanup, because
						// nobody may not change the permissions of folders that root created.
						seteuid (0);
					}
					// 1500 + 2500 + 7000: f3, four levels below a, still counts.
					Assert.Equal (11000, total);

					TreeView tree = (TreeView) form.Controls[0];
					TreeNode top = tree.Nodes[0];
					Assert.Equal ("(11.00K) x", top.Text);
					// Children are ordered by ascending size, so f1 (1500) comes before a (9500),
					// and under a the unreadable folder (0) comes first.
					Assert.Equal ("(1.50K) f1", top.Nodes[0].Text);
					Assert.Equal ("(9.50K) a", top.Nodes[1].Text);
					Assert.Equal ("(0.00) locked", top.Nodes[1].Nodes[0].Text);
				}
			}
			finally
			{
				foreach (string folder in locked)
					chmod (folder, Convert.ToInt32 ("700", 8));
				Directory.Delete (temp, true);
			}
		}

		[Fact]
		public void FormatSizeUsesDecimalUnits()
		{
			// Units step by 1000, so 999 stays unscaled and 1500 becomes 1.50K.
			Assert.Equal ("999.00", CallPrivate (null, "FormatSize", 999L));
			Assert.Equal ("1.50K", CallPrivate (null, "FormatSize", 1500L));
			Assert.Equal ("2.50M", CallPrivate (null, "FormatSize", 2500000L));
			Assert.Equal ("3.00G", CallPrivate (null, "FormatSize", 3000000000L));
		}
	}
}
