/*
 * Checks Resource against the registry values that Fixture.Reset writes. It covers the extension
 * list built from the type flags and the folder list, which holds every folder until some are
 * saved.
 */
using System.IO;
using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments.Tests
{
	public class ResourceTests
	{
		[Fact]
		public void ExtensionsToUseFollowTheTypeFlags()
		{
			Fixture.Reset();
			Assert.Equal(".doc .html .htm .txt", Resource.ExtensionToUse);
			Fixture.Reset("Word", "False", "Html", "False", "Text", "False", "Xls", "True");
			Assert.Equal(".xls", Resource.ExtensionToUse);
		}

		[Fact]
		public void FoldersAreAllUntilSavedThenAsSaved()
		{
			Fixture.Reset();
			string root = Fixture.NewRoot();
			Directory.CreateDirectory(Path.Combine(root, "Personal Folders", "Inbox"));
			Directory.CreateDirectory(Path.Combine(root, "Personal Folders", "Sent Items"));
			Outlook.NameSpace ns = new Outlook.Application(root).GetNamespace("MAPI");

			// With nothing saved, all three folders are returned: the store plus its two
			// subfolders.
			Assert.Equal(3, Resource.GetFolders(ns).Length);
			Outlook.MAPIFolder sent = Indexer.GetAllFolders(ns)[2];
			// Saving one folder replaces the default of all folders.
			Resource.SetFolders(new[] { sent });
			Assert.Equal(new[] { sent.EntryID }, Resource.GetFolders(ns).Select(folder => folder.EntryID));
		}
	}
}
