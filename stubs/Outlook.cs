// Stand-in for Microsoft.Office.Interop.Outlook: a mail store read from a folder of .eml files
// (parsed with MimeKit) and the host's main window with its Tools menu and Options dialog.
// Each sub-folder of the given folder is a store, its sub-folders nest as mail folders, and each
// *.eml file is one mail. Only the members that the add-in and the host example call.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlItemType
	{
		olMailItem = 0
	}

	public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);

	public class Application
	{
		private NameSpace m_ns;
		private Explorer m_explorer;
		/// <summary>EntryIDs of the mails displayed in this run: the others are unread.</summary>
		internal Hashtable ReadMails = new Hashtable();
		internal readonly string Root;

		public Application(string folder)
		{
			Root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
			m_ns = new NameSpace(this);
		}

		public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

		public NameSpace GetNamespace(string Type)
		{
			return m_ns;
		}

		public Explorer ActiveExplorer()
		{
			if (m_explorer == null)
				m_explorer = new Explorer(this);
			return m_explorer;
		}

		/// <summary>Tools > Options: the add-ins add their pages to the dialog.</summary>
		public Form OptionsDialog()
		{
			PropertyPages pages = new PropertyPages();
			if (OptionsPagesAdd != null)
				OptionsPagesAdd(pages);
			return pages.CreateDialog();
		}

		/// <summary>IDs are hex hashes of the paths relative to the mail folder.</summary>
		internal string Id(string path)
		{
			// These IDs change whenever a file or folder is renamed or moved, unlike Outlook's
			// EntryIDs, which a rename leaves as they were.
			string relative = path.Substring(Root.Length).Replace('\\', '/');
			using (SHA1 sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(relative))).Replace("-", "");
		}
	}

	/// <summary>The host's main window; its Tools menu is the "Tools" command bar.</summary>
	public class Explorer : Form
	{
		private Core.CommandBars m_bars;

		internal Explorer(Application app)
		{
			MenuStrip menu = new MenuStrip();
			m_bars = new Core.CommandBars(menu, "Tools");
			Controls.Add(menu);
			MainMenuStrip = menu;
			Text = "Mail - " + app.Root;
			Size = new System.Drawing.Size(640, 480);

			Core.CommandBarButton options = (Core.CommandBarButton)m_bars["Tools"].Controls.Add(
				Core.MsoControlType.msoControlButton, null, null, null, false);
			options.Caption = "Options...";
			options.Click += delegate(Core.CommandBarButton Ctrl, ref bool CancelDefault)
			{
				using (Form dialog = app.OptionsDialog())
					dialog.ShowDialog(this);
			};
		}

		public Core.CommandBars CommandBars
		{
			get { return m_bars; }
		}
	}

	public class NameSpace
	{
		private Application m_app;

		internal NameSpace(Application app)
		{
			m_app = app;
		}

		public Application Application
		{
			get { return m_app; }
		}

		/// <summary>The stores: one top-level folder for each sub-folder of the mail folder.</summary>
		public Folders Folders
		{
			get { return new Folders(m_app, m_app.Root, null); }
		}

		public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
		{
			foreach (MAPIFolder folder in Folders)
			{
				if (folder.StoreID == (string)EntryIDStore)
				{
					MAPIFolder found = Find(folder, EntryIDFolder);
					if (found != null)
						return found;
				}
			}
			throw new COMException("The folder " + EntryIDFolder + " can not be found");
		}

		public object GetItemFromID(string EntryIDItem, object EntryIDStore)
		{
			foreach (MAPIFolder store in Folders)
			{
				if (store.StoreID == (string)EntryIDStore)
				{
					foreach (string file in Directory.GetFiles(store.Path, "*.eml", SearchOption.AllDirectories))
					{
						if (m_app.Id(file) == EntryIDItem)
							return new MailItem(m_app, file);
					}
				}
			}
			throw new COMException("The item " + EntryIDItem + " can not be found");
		}

		private MAPIFolder Find(MAPIFolder folder, string entryID)
		{
			if (folder.EntryID == entryID)
				return folder;
			foreach (MAPIFolder child in folder.Folders)
			{
				MAPIFolder found = Find(child, entryID);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public class Folders : IEnumerable
	{
		private ArrayList m_folders = new ArrayList();

		internal Folders(Application app, string dir, MAPIFolder parent)
		{
			string[] dirs = Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0];
			Array.Sort(dirs, StringComparer.Ordinal);
			foreach (string child in dirs)
				m_folders.Add(new MAPIFolder(app, child, parent));
		}

		public int Count
		{
			get { return m_folders.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_folders.GetEnumerator();
		}
	}

	public class MAPIFolder
	{
		private Application m_app;
		internal readonly string Path;
		private string m_storePath;

		internal MAPIFolder(Application app, string path, MAPIFolder parent)
		{
			m_app = app;
			Path = path;
			m_storePath = parent == null ? path : parent.m_storePath;
		}

		public string Name
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		/// <summary>Outlook's form, for example "\\Personal Folders\Inbox".</summary>
		public string FolderPath
		{
			get { return @"\\" + Path.Substring(m_app.Root.Length + 1).Replace('/', '\\'); }
		}

		public string FullFolderPath
		{
			get { return FolderPath; }
		}

		public string EntryID
		{
			get { return m_app.Id(Path); }
		}

		public string StoreID
		{
			get { return m_app.Id(m_storePath); }
		}

		public OlItemType DefaultItemType
		{
			get { return OlItemType.olMailItem; }
		}

		public Folders Folders
		{
			get { return new Folders(m_app, Path, this); }
		}

		public Items Items
		{
			get { return new Items(m_app, Path); }
		}

		public int UnReadItemCount
		{
			get
			{
				int n = 0;
				foreach (string file in Directory.GetFiles(Path, "*.eml"))
				{
					if (!m_app.ReadMails.Contains(m_app.Id(file)))
						n++;
				}
				return n;
			}
		}

		public Application Application
		{
			get { return m_app; }
		}

		/// <summary>The search window's grid shows the folder by this text.</summary>
		public override string ToString()
		{
			return FolderPath;
		}
	}

	/// <summary>The mails of a folder in file-name order, read one by one.</summary>
	public class Items
	{
		private Application m_app;
		private string[] m_files;
		private int m_next;

		internal Items(Application app, string dir)
		{
			m_app = app;
			m_files = Directory.GetFiles(dir, "*.eml");
			Array.Sort(m_files, StringComparer.Ordinal);
		}

		public int Count
		{
			get { return m_files.Length; }
		}

		public object GetFirst()
		{
			m_next = 0;
			return GetNext();
		}

		public object GetNext()
		{
			if (m_next >= m_files.Length)
				return null;
			return new MailItem(m_app, m_files[m_next++]);
		}
	}

	public class MailItem
	{
		private Application m_app;
		private MimeMessage m_message;
		private string m_entryID;

		internal MailItem(Application app, string file)
		{
			m_app = app;
			m_entryID = app.Id(file);
			m_message = MimeMessage.Load(file);
		}

		public string EntryID
		{
			get { return m_entryID; }
		}

		public string Subject
		{
			get { return m_message.Subject; }
		}

		public string SenderName
		{
			get
			{
				foreach (MailboxAddress from in m_message.From.Mailboxes)
					return string.IsNullOrEmpty(from.Name) ? from.Address : from.Name;
				return null;
			}
		}

		public Recipients Recipients
		{
			get
			{
				Recipients recipients = new Recipients();
				foreach (MailboxAddress to in m_message.To.Mailboxes)
					recipients.Add(to);
				foreach (MailboxAddress cc in m_message.Cc.Mailboxes)
					recipients.Add(cc);
				return recipients;
			}
		}

		public DateTime SentOn
		{
			get { return m_message.Date.LocalDateTime; }
		}

		public DateTime ReceivedTime
		{
			// This and SentOn both give the Date header, unlike Outlook, where the received time
			// is when the mail reached the store.
			get { return m_message.Date.LocalDateTime; }
		}

		public string HTMLBody
		{
			get { return m_message.HtmlBody != null ? m_message.HtmlBody : m_message.TextBody; }
		}

		public bool UnRead
		{
			// Read state lives only in this run's table, so every mail is unread again at each
			// start, unlike Outlook, which keeps it in the store.
			get { return !m_app.ReadMails.Contains(m_entryID); }
			set
			{
				if (value)
					m_app.ReadMails.Remove(m_entryID);
				else
					m_app.ReadMails[m_entryID] = true;
			}
		}

		public Attachments Attachments
		{
			get { return new Attachments(m_message); }
		}

		/// <summary>Shows the mail in a plain window; it is read from then on.</summary>
		public void Display(object Modal)
		{
			UnRead = false;
			StringBuilder text = new StringBuilder();
			text.AppendLine("From: " + m_message.From);
			text.AppendLine("To: " + m_message.To);
			text.AppendLine("Cc: " + m_message.Cc);
			text.AppendLine("Date: " + m_message.Date);
			text.AppendLine("Subject: " + Subject);
			foreach (Attachment att in Attachments)
				text.AppendLine("Attachment: " + att.FileName);
			text.AppendLine();
			text.Append(m_message.TextBody != null ? m_message.TextBody : m_message.HtmlBody);

			Form form = new Form();
			form.Text = Subject;
			form.Size = new System.Drawing.Size(600, 400);
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.ScrollBars = ScrollBars.Both;
			box.Dock = DockStyle.Fill;
			box.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
			form.Controls.Add(box);
			if (Convert.ToBoolean(Modal))
				form.ShowDialog();
			else
				form.Show();
		}
	}

	public class Recipients : IEnumerable
	{
		private ArrayList m_list = new ArrayList();

		internal void Add(MailboxAddress address)
		{
			m_list.Add(new Recipient(string.IsNullOrEmpty(address.Name) ? address.Address : address.Name));
		}

		public IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}

	public class Recipient
	{
		private string m_name;

		internal Recipient(string name)
		{
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}
	}

	public class Attachments : IEnumerable
	{
		private ArrayList m_list = new ArrayList();

		internal Attachments(MimeMessage message)
		{
			foreach (MimeEntity entity in message.Attachments)
			{
				MimePart part = entity as MimePart;
				if (part != null)
					m_list.Add(new Attachment(part));
			}
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}

	public class Attachment
	{
		private MimePart m_part;

		internal Attachment(MimePart part)
		{
			m_part = part;
		}

		public string FileName
		{
			get { return m_part.FileName; }
		}

		/// <summary>Writes the decoded content.</summary>
		public void SaveAsFile(string Path)
		{
			using (FileStream stream = File.Create(Path))
				m_part.Content.DecodeTo(stream);
		}
	}

	public interface PropertyPage
	{
		void Apply();
		bool Dirty { get; }
		void GetPageInfo(ref string HelpFile, ref int HelpContext);
	}

	public interface PropertyPageSite
	{
		void OnStatusChange();
	}

	/// <summary>The pages that the add-ins add, shown as the tabs of the Options dialog.</summary>
	public class PropertyPages
	{
		private ArrayList m_pages = new ArrayList();
		private ArrayList m_titles = new ArrayList();

		public void Add(object Page, string Title)
		{
			m_pages.Add(Page);
			m_titles.Add(Title);
		}

		/// <summary>The dialog: OK applies each page that is dirty, Cancel closes it.</summary>
		internal Form CreateDialog()
		{
			Form dialog = new Form();
			dialog.Text = "Options";
			dialog.ClientSize = new System.Drawing.Size(440, 460);
			TabControl tabs = new TabControl();
			tabs.Name = "Tabs";
			tabs.SetBounds(4, 4, 432, 416);
			for (int i = 0; i < m_pages.Count; i++)
			{
				TabPage tab = new TabPage((string)m_titles[i]);
				Control page = (Control)m_pages[i];
				tab.Controls.Add(page);
				tabs.TabPages.Add(tab);
			}
			Button ok = new Button();
			ok.Name = "OK";
			ok.Text = "OK";
			ok.SetBounds(276, 428, 75, 24);
			ok.Click += delegate
			{
				foreach (PropertyPage page in m_pages)
				{
					if (page.Dirty)
						page.Apply();
				}
				dialog.Close();
			};
			Button cancel = new Button();
			cancel.Name = "Cancel";
			cancel.Text = "Cancel";
			cancel.SetBounds(358, 428, 75, 24);
			cancel.Click += delegate { dialog.Close(); };
			dialog.Controls.AddRange(new Control[] { tabs, ok, cancel });
			return dialog;
		}
	}
}
