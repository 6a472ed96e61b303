using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments.Tests
{
	public class IndexingTests
	{
		[Fact]
		public void IndexerRecordsNamesSendsTextSkipsUnchangedFoldersAndDropsGoneMails()
		{
			// Timer 20 keeps indexing passes short enough for Pump to see. Attachments ending in
			// .tmp are skipped, and .bin is stripped from names, so plan.txt.bin is recorded as
			// plan.txt.
			Fixture.Reset("Timer", "20", "ExtensionToIgnore", ".tmp", "ExtensionToRemove", ".bin");
			string root = Fixture.NewRoot();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Quarterly report",
				"report.txt", "The quokka <census> of this year", "scratch.tmp", "ignored", "plan.txt.bin", "A plan");
			string gone = Fixture.Mail(root, @"Personal Folders/Inbox", "2.eml", "Other", "other.txt", "Another quokka");
			Outlook.Application app = new Outlook.Application(root);
			Outlook.MAPIFolder inbox = Fixture.Folder(app, @"\\Personal Folders\Inbox");
			Outlook.MailItem mail = (Outlook.MailItem)inbox.Items.GetFirst();
			Connect addIn = Fixture.Start(app);
			try
			{
				// Each poll builds and loads a new IndexFolder, so the check sees the latest
				// loaded state rather than one stale object.
				Assert.True(Fixture.Pump(() => Fixture.Index(inbox).UpdateComplete));

				IndexItem item = Fixture.Index(inbox)[mail.EntryID];
				// scratch.tmp is absent, and plan.txt.bin has lost its .bin suffix.
				Assert.Equal(new[] { "report.txt", "plan.txt" }, item.Attachments);
				FileItem[] sent = Fixture.QueryGds("census");
				Assert.Single(sent);
				// The URL joins the plug-in prefix, the folder key, the mail's EntryID, a 0
				// segment and the attachment name.
				Assert.Equal(@"\\GdsAttachmentsIndexerPlugIn\" + IndexFolder.GetFolderKey(inbox) + @"\" + mail.EntryID + @"\0\report.txt", sent[0].url);
				string content = new WebClient().DownloadString(sent[0].textUrl);
				Assert.Contains("Alice Smith", content);
				Assert.Contains("Quarterly report", content);
				Assert.Contains("is unread", content);
				// The text is HTML-escaped, so the attachment's angle brackets arrive as entities.
				Assert.Contains("The quokka &lt;census&gt; of this year", content);

				// Unchanged folders are skipped: nothing is sent again.
				Fixture.ClearGds();
				// Unchanged folders are not resent, so the emptied GDS stays empty after further
				// timer passes.
				Fixture.Pump(1000);
				Assert.Empty(Fixture.QueryGds("quokka"));

				File.Delete(gone);
				// Deleting the second mail's file must drop it from the index, leaving one item.
				Assert.True(Fixture.Pump(() => Fixture.Index(inbox).Items.Length == 1));
				Assert.Empty(Fixture.QueryGds("quokka"));
			}
			finally
			{
				Fixture.Shutdown(addIn);
			}
		}

		[Fact]
		public void WordDocumentsAreSentAsHtmlAndBrokenOnesAreNot()
		{
			Fixture.Reset("Timer", "20");
			string root = Fixture.NewRoot();
			File.WriteAllText(Path.Combine(root, "minutes.txt"), "Minutes of the platypus committee");
			// Produces a real .doc with a headless converter run as a separate process, and waits
			// for it to exit before minutes.doc is read.
			Process.Start(new ProcessStartInfo("soffice", "--headless --convert-to doc --outdir \"" + root + "\" \"" + Path.Combine(root, "minutes.txt") + "\"") { UseShellExecute = false }).WaitForExit();
			Fixture.Mail(root, @"Personal Folders/Inbox", "1.eml", "Minutes",
				"minutes.doc", File.ReadAllBytes(Path.Combine(root, "minutes.doc")), "broken.doc", "platypus, but no document");
			Outlook.Application app = new Outlook.Application(root);
			Connect addIn = Fixture.Start(app);
			try
			{
				// Word handling is slow, so the wait is two minutes instead of the default thirty
				// seconds.
				Assert.True(Fixture.Pump(() => Fixture.Index(Fixture.Folder(app, @"\\Personal Folders\Inbox")).UpdateComplete, 120000));

				FileItem[] sent = Fixture.QueryGds("platypus committee");
				Assert.Equal(new[] { "minutes.doc" }, sent.Select(file => file.fileName));
				// The dump directory must be left empty after the pass.
				Assert.Empty(Directory.GetFileSystemEntries(Resource.DumpDirectory));
			}
			finally
			{
				Fixture.Shutdown(addIn);
			}
		}
	}
}
