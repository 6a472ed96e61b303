// Stand-in for Google Desktop Search (GDS): the plug-in API that the add-in sends documents
// through (Org.ManasTungare.Google.Desktop and .Schemas) and the local search service that it
// queries over HTTP (GdsStandIn.SearchService, on 127.0.0.1). The documents sent are kept in a
// folder that both share, one file for each URI, so what is sent while the service is down is
// found later. Only the members that the add-in and the host example call.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace Org.ManasTungare.Google.Desktop
{
	public class Plugin
	{
		/// <summary>Present only where GDS is installed: the search service creates it.</summary>
		internal const string GdsKey = @"Software\Google\Google Desktop";
		private string m_title;
		private string m_description;
		private string m_guid;

		public Plugin(string title, string description, string guid)
		{
			m_title = title;
			m_description = description;
			m_guid = guid;
		}

		/// <summary>Records the plug-in; false where GDS is not installed.</summary>
		public bool Register()
		{
			RegistryKey gds = Registry.CurrentUser.OpenSubKey(GdsKey, true);
			if (gds == null)
				return false;
			RegistryKey plugin = gds.CreateSubKey(@"Plugins\" + m_guid);
			plugin.SetValue("Title", m_title);
			plugin.SetValue("Description", m_description);
			return true;
		}

		public bool Unregister()
		{
			RegistryKey plugins = Registry.CurrentUser.OpenSubKey(GdsKey + @"\Plugins", true);
			if (plugins == null || plugins.OpenSubKey(m_guid) == null)
				return false;
			plugins.DeleteSubKeyTree(m_guid);
			return true;
		}

		internal bool IsRegistered
		{
			get { return Registry.CurrentUser.OpenSubKey(GdsKey + @"\Plugins\" + m_guid) != null; }
		}
	}

	public class Indexable
	{
		public class ContentTypes
		{
			public const string ContentTypeHTML = "text/html";
		}

		public enum EventFlags
		{
			None = 0
		}
	}

	/// <summary>The index: a file for each URI holding the URI, the title and the content.</summary>
	internal static class DocumentStore
	{
		internal static string Folder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GdsStandIn"); }
		}

		internal static string Key(string uri)
		{
			using (SHA1 sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(uri))).Replace("-", "");
		}

		internal static void Write(string uri, string title, string content)
		{
			Directory.CreateDirectory(Folder);
			System.IO.File.WriteAllText(Path.Combine(Folder, Key(uri)), uri + "\n" + title + "\n" + content, Encoding.UTF8);
		}

		/// <summary>The documents, each as { uri, title, content, key }, in URI order.</summary>
		internal static ArrayList ReadAll()
		{
			SortedList docs = new SortedList(StringComparer.Ordinal);
			if (Directory.Exists(Folder))
			{
				foreach (string file in Directory.GetFiles(Folder))
				{
					string[] doc = System.IO.File.ReadAllText(file, Encoding.UTF8).Split(new char[] { '\n' }, 3);
					docs[doc[0]] = new string[] { doc[0], doc[1], doc[2], Path.GetFileName(file) };
				}
			}
			return new ArrayList(docs.Values);
		}
	}
}

namespace Org.ManasTungare.Google.Desktop.Schemas
{
	public class File
	{
		private Plugin m_plugin;

		public File(Plugin plugin)
		{
			m_plugin = plugin;
		}

		public string Author;
		public string Content;
		public string ContentType;
		public string URI;
		public string Title;
		public DateTime LastModified;
		public long NativeSize;

		/// <summary>Indexes the document; a later send of the same URI replaces it.</summary>
		public void Send(Indexable.EventFlags flags)
		{
			if (!m_plugin.IsRegistered)
				throw new InvalidOperationException("The plug-in is not registered");
			DocumentStore.Write(URI, Title, Content);
		}
	}
}

namespace GdsStandIn
{
	using Org.ManasTungare.Google.Desktop;

	/// <summary>
	/// The search service: GET /search?q=..&amp;start=..&amp;num=.. answers in GDS's XML form, and
	/// /cache?id=.. serves a document's stored content.
	/// </summary>
	public class SearchService
	{
		private HttpListener m_listener;
		private string m_root;

		/// <summary>Serves on 127.0.0.1 and writes the search URL where the add-in reads it.</summary>
		public void Start(int port)
		{
			m_root = "http://127.0.0.1:" + port + "/";
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(m_root);
			m_listener.Start();
			Thread thread = new Thread(new ThreadStart(Serve));
			thread.IsBackground = true;
			thread.Start();

			RegistryKey api = Registry.CurrentUser.CreateSubKey(Plugin.GdsKey + @"\API");
			api.SetValue("search_url", m_root + "search?q=");
			api.Flush();
		}

		public void Stop()
		{
			m_listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;		// closed
				}
				try
				{
					Answer(context);
				}
				catch (Exception)
				{
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		private void Answer(HttpListenerContext context)
		{
			NameValueCollection query = context.Request.QueryString;
			string page = null;
			string type = "text/xml";
			if (context.Request.Url.AbsolutePath == "/search")
			{
				page = Search(query["q"], Number(query["start"], 0), Number(query["num"], 10));
			}
			else if (context.Request.Url.AbsolutePath == "/cache")
			{
				type = "text/html";
				foreach (string[] doc in DocumentStore.ReadAll())
				{
					if (doc[3] == query["id"])
						page = doc[2];
				}
			}
			if (page == null)
			{
				context.Response.StatusCode = 404;
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(page);
			context.Response.ContentType = type + "; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		private static int Number(string value, int defaultValue)
		{
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		/// <summary>
		/// All terms are required, a leading - excludes, "quoted words" are a phrase; matched without
		/// case against the title, the URI and the content without its tags.
		/// </summary>
		private string Search(string q, int start, int num)
		{
			ArrayList required = new ArrayList();
			ArrayList excluded = new ArrayList();
			foreach (Match term in Regex.Matches(q == null ? "" : q, "([+-]?)(\"[^\"]*\"?|[^\\s\"]+)"))
			{
				string words = Words(term.Groups[2].Value);
				if (words.Trim().Length > 0)
					(term.Groups[1].Value == "-" ? excluded : required).Add(words);
			}

			ArrayList hits = new ArrayList();
			foreach (string[] doc in DocumentStore.ReadAll())
			{
				string text = Words(doc[1] + " " + doc[0] + " " + WebUtility.HtmlDecode(Regex.Replace(doc[2], "<[^>]*>", " ")));
				bool match = required.Count > 0;
				foreach (string words in required)
					match &= text.Contains(words);
				foreach (string words in excluded)
					match &= !text.Contains(words);
				if (match)
					hits.Add(doc);
			}

			StringBuilder xml = new StringBuilder("<results count=\"" + hits.Count + "\">");
			for (int i = start; i < hits.Count && i < start + num; i++)
			{
				string[] doc = (string[])hits[i];
				xml.Append("<result><category>file</category><title>" + SecurityElement.Escape(doc[1]) +
					"</title><url>" + SecurityElement.Escape(doc[0]) + "</url><cache_url>" + m_root +
					"cache?id=" + doc[3] + "</cache_url></result>");
			}
			return xml.Append("</results>").ToString();
		}

		/// <summary>The words of a text in lower case, each between spaces.</summary>
		private static string Words(string text)
		{
			return " " + Regex.Replace(text.ToLowerInvariant(), "[^\\p{L}\\p{Nd}]+", " ").Trim() + " ";
		}
	}
}
