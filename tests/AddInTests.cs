using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments.Tests
{
	public class AddInTests
	{
		private static ToolStripMenuItem ToolsItem(Outlook.Application app, string caption)
		{
			foreach (ToolStripMenuItem item in ((ToolStripMenuItem)app.ActiveExplorer().MainMenuStrip.Items[0]).DropDownItems)
			{
				if (item.Text == caption)
					return item;
			}
			return null;
		}

		[Fact]
		public void StartRegistersCleansTheDumpFolderAddsTheToolsItemAndIndexes()
		{
			Fixture.Reset("Timer", "50");
			string root = Fixture.NewRoot();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Report", "report.txt", "text");
			// The file left in the dump folder is what the start must remove, as the later check
			// for an empty folder shows.
			Directory.CreateDirectory(Resource.DumpDirectory);
			File.WriteAllText(Resource.DumpDirectory + "left.txt", "left from the last run");
			Outlook.Application app = new Outlook.Application(root);

			Connect addIn = Fixture.Start(app);
			try
			{
				Assert.NotNull(Registry.CurrentUser.OpenSubKey(Fixture.PlugInKey));
				Assert.False(Resource.RegisterPlugIn);
				Assert.Empty(Directory.GetFileSystemEntries(Resource.DumpDirectory));
				Assert.Equal(Fixture.ButtonName, app.ActiveExplorer().CommandBars["Tools"].Controls[Fixture.ButtonName].Caption);
				Outlook.MAPIFolder inbox = Fixture.Folder(app, @"\\Personal Folders\Inbox");
				// Indexing is waited for through Fixture.Pump instead of being checked at once,
				// since the short timer set above drives it.
				Assert.True(Fixture.Pump(() => Fixture.Index(inbox).UpdateComplete));

				ToolsItem(app, Fixture.ButtonName).PerformClick();
				// Single also proves that the click opened exactly one search window.
				Assert.Single(Application.OpenForms.OfType<GdsAttachmentSearch>());
			}
			finally
			{
				Fixture.Shutdown(addIn);
			}
		}

		[Fact]
		public void StartUnregistersWhenAskedOnce()
		{
			Fixture.Reset("Registered", "False", "Unregister", "True", "Enabled", "False");
			Registry.CurrentUser.CreateSubKey(Fixture.PlugInKey);
			Outlook.Application app = new Outlook.Application(Fixture.NewRoot());

			Connect addIn = Fixture.Start(app);
			Fixture.Shutdown(addIn);

			// The key made before the start must be gone, and the Unregister setting false again,
			// so that a later start does not unregister a second time.
			Assert.Null(Registry.CurrentUser.OpenSubKey(Fixture.PlugInKey));
			Assert.False(Resource.UnregisterPlugIn);
		}

		[Fact]
		public void ShutdownRemovesTheToolsItemAndSavesThePartialIndexAndFolderPosition()
		{
			// Position 7 of 2 folders wraps to the store's own folder, whose first mail is indexed at
			// once; no tick comes before the shutdown.
			Fixture.Reset("Timer", "600000", "FolderIndex", "7");
			string root = Fixture.NewRoot();
			Fixture.Mail(root, "Personal Folders", "1.eml", "First", "first.txt", "text");
			Fixture.Mail(root, @"Personal Folders/Inbox", "2.eml", "Second", "second.txt", "text");
			Outlook.Application app = new Outlook.Application(root);
			Connect addIn = Fixture.Start(app);

			Fixture.Shutdown(addIn);

			// The caption lookup throws ArgumentException once the add-in has deleted its item, so
			// this proves the removal.
			Assert.Throws<ArgumentException>(() => app.ActiveExplorer().CommandBars["Tools"].Controls[Fixture.ButtonName]);
			Assert.Equal(0, Resource.FolderIndex);
			IndexFolder index = Fixture.Index(Fixture.Folder(app, @"\\Personal Folders"));
			// Only the first mail was indexed before the shutdown, so the saved index is
			// incomplete but holds that mail's attachment name.
			Assert.False(index.UpdateComplete);
			Assert.Equal(new[] { "first.txt" }, index.Items[0].Attachments);
		}

		[Fact]
		public void TrayIconStopsPausesOpensTheSearchWindowAndClipsItsText()
		{
			Fixture.Reset("Timer", "600000");
			string root = Fixture.NewRoot();
			string longName = "A folder with a name long enough to pass the tray icon limit on its own";
			Directory.CreateDirectory(Path.Combine(root, "Personal Folders", longName));
			Outlook.Application app = new Outlook.Application(root);
			Connect addIn = Fixture.Start(app);
			try
			{
				Indexer indexer = (Indexer)Fixture.Field(addIn, "m_indexer");
				InfoForm info = (InfoForm)Fixture.Field(indexer, "m_info");
				NotifyIcon icon = (NotifyIcon)Fixture.Field(info, "IconNotifier");
				Timer timer = (Timer)Fixture.Field(indexer, "m_timer");

				info.Folder = Fixture.Folder(app, @"\\Personal Folders\" + longName);
				// The long folder path is clipped at its start, marked by "...", to keep the tray
				// text under 64 characters.
				Assert.True(icon.Text.Length < 64);
				Assert.StartsWith("...", icon.Text);

				MenuItem pause = (MenuItem)Fixture.Field(info, "Pause15");
				pause.PerformClick();
				// The 15-minute pause is 900000 ms; calling timer_Tick directly ends the pause
				// without waiting and brings back the 600000 ms interval set by Reset.
				Assert.Equal(15 * 60 * 1000, timer.Interval);
				Assert.False(pause.Enabled);
				Assert.EndsWith("[Paused]", icon.Text);
				indexer.GetType().GetMethod("timer_Tick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(indexer, new object[] { timer, EventArgs.Empty });
				Assert.True(pause.Enabled);
				Assert.Equal(600000, timer.Interval);

				MethodInvoker doubleClick = () => info.GetType().GetMethod("IconNotifier_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(info, new object[] { icon, EventArgs.Empty });
				// Two activations must leave one search window open, so the second one does not
				// open another.
				doubleClick();
				doubleClick();
				Assert.Single(Application.OpenForms.OfType<GdsAttachmentSearch>());

				((MenuItem)Fixture.Field(info, "StopIndexing")).PerformClick();
				// Stopping drops both the timer and the tray form, which the indexer's fields show
				// as null.
				Assert.Null(Fixture.Field(indexer, "m_timer"));
				Assert.Null(Fixture.Field(indexer, "m_info"));
			}
			finally
			{
				Fixture.Shutdown(addIn);
			}
		}
	}
}
