using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using GdsStandIn;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using MimeKit;

namespace GdsAttachments.Tests
{
	/// <summary>What the tests share: a clean state, mail stores, the add-in's start and a message pump.</summary>
	static class Fixture
	{
		public const string PlugInKey = @"Software\Google\Google Desktop\Plugins\{28940BE1-FCAD-4de5-BC48-6019D6DFAC6E}";
		public const string ButtonName = "Gds Attachments Search...";
		private static SearchService s_gds;

		/// <summary>Clears the settings, the add-in's files and the GDS index, then sets name, value pairs.</summary>
		public static void Reset(params string[] settings)
		{
			foreach (Form form in new System.Collections.ArrayList(System.Windows.Forms.Application.OpenForms))
				form.Close();
			// GdsDataRetrieve keeps the search URL for the process: one service for the run.
			if (s_gds == null)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				s_gds = new SearchService();
				s_gds.Start(port);
			}
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\GdsAttachements", false);
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\GdsAttachements");
			for (int i = 0; i < settings.Length; i += 2)
				key.SetValue(settings[i], settings[i + 1]);
			key.Flush();
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			File.Delete(Path.Combine(appData, "GdsAttachmentIndex.xml"));
			File.Delete(Path.Combine(appData, "GdsAttachmentSearchResultFoldersIndex.xml"));
			Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GdsAttachmentIndexes"));
			ClearGds();
		}

		/// <summary>Empties the GDS stand-in's index.</summary>
		public static void ClearGds()
		{
			Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GdsStandIn"));
		}

		private static void Delete(string dir)
		{
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		public static string NewRoot()
		{
			string root = Path.Combine(Path.GetTempPath(), "gds-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			return root;
		}

		/// <summary>Writes a mail into root/folder with attachments given as name, content (text or bytes) pairs.</summary>
		public static string Mail(string root, string folder, string file, string subject, params object[] attachments)
		{
			string dir = Path.Combine(root, folder);
			Directory.CreateDirectory(dir);
			BodyBuilder body = new BodyBuilder();
			body.TextBody = "Body of " + subject;
			for (int i = 0; i < attachments.Length; i += 2)
			{
				byte[] data = attachments[i + 1] as byte[];
				body.Attachments.Add((string)attachments[i], data != null ? data : Encoding.UTF8.GetBytes((string)attachments[i + 1]));
			}
			MimeMessage message = new MimeMessage();
			message.From.Add(new MailboxAddress("Alice Smith", "alice@example.com"));
			message.To.Add(new MailboxAddress("Bob Jones", "bob@example.com"));
			message.Subject = subject;
			message.Date = new DateTimeOffset(2026, 12, 1, 9, 30, 0, TimeSpan.Zero);
			message.Body = body.ToMessageBody();
			string path = Path.Combine(dir, file);
			message.WriteTo(path);
			return path;
		}

		public static MAPIFolder Folder(Microsoft.Office.Interop.Outlook.Application app, string folderPath)
		{
			foreach (MAPIFolder folder in Indexer.GetAllFolders(app.GetNamespace("MAPI")))
			{
				if (folder.FolderPath == folderPath)
					return folder;
			}
			throw new ArgumentException(folderPath);
		}

		public static IndexFolder Index(MAPIFolder folder)
		{
			IndexFolder index = new IndexFolder(folder);
			index.Load();
			return index;
		}

		/// <summary>Starts the add-in as the host does.</summary>
		public static Connect Start(Microsoft.Office.Interop.Outlook.Application app)
		{
			Connect addIn = new Connect();
			Array custom = new object[0];
			addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			addIn.OnStartupComplete(ref custom);
			return addIn;
		}

		public static void Shutdown(Connect addIn)
		{
			Array custom = new object[0];
			addIn.OnBeginShutdown(ref custom);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}

		/// <summary>Runs the message loop until done gives true; false on time-out.</summary>
		public static bool Pump(Func<bool> done, int milliseconds = 30000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
					return false;
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static void Pump(int milliseconds)
		{
			Pump(() => false, milliseconds);
		}

		/// <summary>A private member: the tray icon and the indexer's state are shown by no public one.</summary>
		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>Runs code where the add-in's statics start afresh.</summary>
		public static void RunInNewDomain(CrossAppDomainDelegate code)
		{
			AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.DoCallBack(code);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>What the GDS service answers to a query, as the search window reads it.</summary>
		public static FileItem[] QueryGds(string query)
		{
			GdsDataRetrieve gds = new GdsDataRetrieve();
			Xunit.Assert.True(gds.InitQuery(query));
			int read, max;
			while (!gds.Query(out read, out max))
			{
			}
			return gds.Retrieve();
		}
	}
}
