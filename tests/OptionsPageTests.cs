/*
 * Opens the options dialog on a started add-in. It checks that the Gds Indexing page shows the
 * stored settings and reports Dirty only after a control changes. It also checks that OK writes
 * the values back to Resource and restarts indexing.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments.Tests
{
	public class OptionsPageTests
	{
		[Fact]
		public void PageLoadsTheSettingsMarksChangesAndAppliesThem()
		{
			// Indexing and Word start off, so that ticking them later is a visible change.
			Fixture.Reset("Enabled", "False", "Word", "False", "ExtensionToIgnore", ".tmp", "Timer", "20");
			string root = Fixture.NewRoot();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Report", "report.txt", "text");
			Outlook.Application app = new Outlook.Application(root);
			Outlook.MAPIFolder inbox = Fixture.Folder(app, @"\\Personal Folders\Inbox");
			// Saving only the inbox makes it the sole saved folder shown in the tree.
			Resource.SetFolders(new[] { inbox });
			Connect addIn = Fixture.Start(app);
			try
			{
				Form dialog = app.OptionsDialog();
				dialog.Show();
				TabPage tab = Fixture.Find<TabControl>(dialog, "Tabs").TabPages[0];
				PropertyPg page = (PropertyPg)tab.Controls[0];
				Assert.Equal("Gds Indexing", tab.Text);
				Assert.False(Fixture.Find<CheckBox>(page, "DoWord").Checked);
				Assert.False(Fixture.Find<CheckBox>(page, "EnableIndexing").Checked);
				Assert.Equal(".tmp", Fixture.Find<TextBox>(page, "ExtensionsToIgnore").Text);
				TreeNode store = Fixture.Find<TreeView>(page, "FolderTreeView").Nodes[0].Nodes[0];
				Assert.Equal(new[] { 0, 1 }, new[] { store.ImageIndex, store.Nodes[0].ImageIndex });

				// Applying first clears Dirty, so the next assertion proves that a single checkbox
				// change sets it.
				page.Apply();
				Assert.False(page.Dirty);
				Fixture.Find<CheckBox>(page, "EnableIndexing").Checked = true;
				Assert.True(page.Dirty);
				Fixture.Find<CheckBox>(page, "DoWord").Checked = true;
				Fixture.Find<TextBox>(page, "ExtensionsToRemove").Text = ".bin";
				Fixture.Find<Button>(dialog, "OK").PerformClick();

				Assert.True(Resource.IsEnabled);
				Assert.True(Resource.IndexWord);
				Assert.Equal(".bin", Resource.ExtensionToRemove);
				// OK leaves the folder list as saved: the inbox is still the only one.
				Assert.Equal(new[] { inbox.EntryID }, Resource.GetFolders(app.GetNamespace("MAPI")).Select(folder => folder.EntryID));
				// The indexer restarted.
				Assert.True(Fixture.Pump(() => Fixture.Index(inbox).UpdateComplete));
			}
			finally
			{
				// Shutdown runs in finally, so a failed assertion does not leave the add-in
				// running into the next test.
				Fixture.Shutdown(addIn);
			}
		}
	}
}
