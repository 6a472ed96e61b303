/*
 * Exercises the attachment search window against stores indexed by hand, without starting the
 * add-in. IndexedStore fills and saves an IndexFolder for each folder, and the window is then
 * driven through its named controls. The tests check folder node counts, grid rows and columns,
 * GDS narrowing and restore, paging of GDS results, and the case where the registry has no search
 * URL.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Org.ManasTungare.Google.Desktop;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments.Tests
{
	public class SearchWindowTests
	{
		/// <summary>Indexes the store's mails as the indexer does, and gives its namespace.</summary>
		private static Outlook.NameSpace IndexedStore(string root)
		{
			Outlook.Application app = new Outlook.Application(root);
			GdsDataSender.Register();
			System.IO.Directory.CreateDirectory(Resource.DumpDirectory);
			foreach (Outlook.MAPIFolder folder in Indexer.GetAllFolders(app.GetNamespace("MAPI")))
			{
				IndexFolder index = Fixture.Index(folder);
				Outlook.Items items = folder.Items;
				for (object mail = items.GetFirst(); mail != null; mail = items.GetNext())
					index.Add((Outlook.MailItem)mail);
				// UpdateComplete is set and the index is saved by hand, standing in for the end of
				// an indexer pass.
				index.UpdateComplete = true;
				index.Save();
			}
			return app.GetNamespace("MAPI");
		}

		private static DataRow[] Rows(Form window)
		{
			return ((DataTable)Fixture.Find<DataGrid>(window, "Table").DataSource).Rows.Cast<DataRow>().ToArray();
		}

		private static TreeNode Node(Form window, string name)
		{
			// Steps down to the store's folder nodes and matches by prefix, because node text
			// carries a count suffix such as "Inbox (2 items )".
			return Fixture.Find<TreeView>(window, "FoldersView").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().First(node => node.Text.StartsWith(name));
		}

		[Fact]
		public void WindowListsTheTickedFoldersAttachmentsAndSavesTheTickedFolders()
		{
			// Text indexing is off, yet report.txt still appears in the grid, so the grid lists
			// attachments regardless of that flag.
			Fixture.Reset("Text", "False");
			string root = Fixture.NewRoot();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Report", "report.txt", "a", "Budget.XLS", "b");
			Fixture.Mail(root, @"Personal Folders/Sent Items", "1.eml", "Plan", "plan.doc", "c");
			Outlook.NameSpace ns = IndexedStore(root);

			GdsAttachmentSearch window = new GdsAttachmentSearch(ns);
			Assert.Equal("Inbox (2 items )", Node(window, "Inbox").Text);
			Fixture.Find<Button>(window, "SelectAll").PerformClick();
			DataRow[] rows = Rows(window);
			// Rows follow folder order, then attachment order within a mail, and names keep their
			// original case.
			Assert.Equal(new[] { "report.txt", "Budget.XLS", "plan.doc" }, rows.Select(row => (string)row["Name"]));
			// The Extension column is lower-cased: Budget.XLS gives .xls.
			Assert.Equal(new[] { ".txt", ".xls", ".doc" }, rows.Select(row => (string)row["Extension"]));
			// The mail's UTC send time is shown in local time.
			Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc).ToLocalTime(), (DateTime)rows[0]["Date"]);
			Assert.Equal(@"\\Personal Folders\Sent Items", rows[2]["Folder"].ToString());

			Fixture.Find<Button>(window, "SelectNone").PerformClick();
			Assert.Empty(Rows(window));
			// A double-click on the empty grid opens nothing and throws nothing.
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Fixture.Find<DataGrid>(window, "Table"), new object[] { EventArgs.Empty });
			// Ticking all folders again before closing means closing saves all three.
			Fixture.Find<Button>(window, "SelectAll").PerformClick();
			window.Close();

			// Closing the window stores the ticked folders, which read back as three.
			Assert.Equal(3, Resource.GetSearchResultFolders(ns).Length);
		}

		[Fact]
		public void GdsSearchNarrowsTheGridAndEmptyTextRestoresIt()
		{
			Fixture.Reset();
			string root = Fixture.NewRoot();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Animals", "wombat~1.txt", "All about the wombat", "emu.txt", "All about the emu");
			GdsAttachmentSearch window = new GdsAttachmentSearch(IndexedStore(root));
			Fixture.Find<Button>(window, "SelectAll").PerformClick();

			Fixture.Find<TextBox>(window, "Search").Text = "wombat";
			Fixture.Find<Button>(window, "DoSearch").PerformClick();
			// Only the wombat attachment matches, and its folder node switches to a match count
			// shown in red.
			Assert.Equal(new[] { "wombat~1.txt" }, Rows(window).Select(row => (string)row["Name"]));
			Assert.Equal("Inbox (1 matches )", Node(window, "Inbox").Text);
			Assert.Equal(Color.Red, Node(window, "Inbox").ForeColor);

			// Text that is only whitespace counts as empty, restoring every row and the item
			// count.
			Fixture.Find<TextBox>(window, "Search").Text = " ";
			Fixture.Find<Button>(window, "DoSearch").PerformClick();
			Assert.Equal(2, Rows(window).Length);
			Assert.Equal("Inbox (2 items )", Node(window, "Inbox").Text);
			window.Close();
		}

		[Fact]
		public void GdsResultsArePagedThrough()
		{
			Fixture.Reset();
			GdsDataSender.Register();
			// Sends 25 files directly under the add-in's plug-in identity, each with its own URI
			// and all containing numbat.
			Plugin plugin = new Plugin("Gds Attachments Indexer", "", "{28940BE1-FCAD-4de5-BC48-6019D6DFAC6E}");
			for (int i = 0; i < 25; i++)
			{
				Org.ManasTungare.Google.Desktop.Schemas.File file = new Org.ManasTungare.Google.Desktop.Schemas.File(plugin);
				file.URI = @"\\GdsAttachmentsIndexerPlugIn\key\ID" + i + @"\0\numbat" + i + ".txt";
				file.Title = "numbat" + i + ".txt";
				file.Content = "numbat";
				file.Send(default(Indexable.EventFlags));
			}

			GdsDataRetrieve gds = new GdsDataRetrieve();
			Assert.True(gds.InitQuery("numbat"));
			int read, max, pages = 1;
			// Query returns false while pages remain; counting from one, 25 results take two
			// pages.
			while (!gds.Query(out read, out max))
				pages++;
			Assert.Equal(2, pages);
			Assert.Equal(25, max);
			// Across both pages, Retrieve returns each of the 25 URLs once.
			Assert.Equal(25, gds.Retrieve().Select(file => file.url).Distinct().Count());
		}

		[Fact]
		public void NoSearchUrlMeansGdsIsNotAvailable()
		{
			// A fresh domain keeps GdsDataRetrieve from reusing the search URL cached by earlier
			// tests in this process.
			Fixture.RunInNewDomain(QueryWithoutSearchUrl);
		}

		private static void QueryWithoutSearchUrl()
		{
			Microsoft.Win32.RegistryKey api = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Google\Google Desktop\API");
			object url = api.GetValue("search_url");
			api.DeleteValue("search_url", false);
			try
			{
				if (new GdsDataRetrieve().InitQuery("anything"))
					throw new Exception("InitQuery found GDS with no search URL");
			}
			finally
			{
				api.SetValue("search_url", url);
				api.Flush();
			}
		}
	}
}
