/*
 * Walks Outlook mail folders one timer tick at a time and records mail items that have attachments
 * into a per-folder IndexFolder. The constructor collects every mail-type folder. Start reads the
 * selected folders and starts a Windows Forms timer at the saved folder position. Each tick reads
 * items until one with attachments is indexed or the folder runs out, then finishes that folder
 * and opens the next, wrapping to the first. An InfoForm shows progress and can abort, pause or
 * open the search window, and End stores the position and releases the timer and form.
 */
using System.Collections;
using System.Xml.Serialization;
using System.Diagnostics;
using System;
using Extensibility;
namespace GdsAttachments
{
	using Outlook = Microsoft.Office.Interop.Outlook;
	using Office = Microsoft.Office.Core;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for Indexer.
	/// </summary>
	public class Indexer
	{
		InfoForm m_info;


		Outlook.NameSpace               m_ns;

		/// <summary>
		/// Items of the folder being read. It is null when no folder is open, and a tick then moves
		/// on to the next folder.
		/// </summary>
		Outlook.Items                   m_items;

		/// <summary>
		/// Every mail-type folder found at construction, with each parent before its subfolders.
		/// m_fIndex indexes into this array.
		/// </summary>
		Outlook.MAPIFolder[]            m_oFolders;

		Outlook.MAPIFolder[]            m_sFolders;

		IndexFolder                     m_iFolder;

		private Timer m_timer = null;

		int m_fIndex = 0;

		GdsAttachmentSearch m_gdsSearch = null;

		public Indexer(Outlook.Application applicationObject)
		{
			m_ns = applicationObject.GetNamespace("MAPI");
			m_oFolders = GetAllFolders(m_ns);
			LogFolders("Folder List", m_oFolders);
		}//Indexer

		~Indexer()
		{
			End();
		}

		public void Start()
		{
			// IsRunning only checks the timer, so a second Start while indexing does nothing.
			if(!IsRunning)
			{
				m_sFolders = Resource.GetFolders(m_ns);
				LogFolders("Selected Folders", m_sFolders);				
				StartIndexing();
			}
		}

		public void End()
		{
			EndIndexing();
		}

		public static Outlook.MAPIFolder[] GetAllFolders(Outlook.NameSpace ns)
		{
			ArrayList folders = new ArrayList(ns.Folders.Count*2);
			// add all the folders on personder data and anybody els folders
			foreach(Outlook.MAPIFolder folder in ns.Folders)
			{
				AddFolder(folders, folder);
			}// ns

			// transform the result into an array
			Outlook.MAPIFolder[] result = new Outlook.MAPIFolder[folders.Count];
			for(int n=0; n<result.Length;n++)
			{
				result[n] = (Outlook.MAPIFolder)folders[n];
			}
			return result;
			
		}//GetAllFolders
			
		


		private void StartIndexing()
		{
			Log.LogInfoL("Indexing Started");
			m_timer = new Timer();
			m_timer.Enabled = true;
			m_timer.Interval = Resource.TimerDelay;
			m_timer.Tick += new EventHandler(timer_Tick);
			m_fIndex = Resource.FolderIndex;

			// The form must exist before InitSearchInFolder, because that method sets its Folder.
			m_info = new InfoForm();
				
			InitSearchInFolder();

			m_info.OnAbort = new InfoForm.Abort(EndIndexing);

			m_info.OnPause = new InfoForm.Pause(Pause);
				
			m_info.OnClick = new InfoForm.Click(Click);
				
		}//StartIndexing

		private void EndIndexing()
		{
			// A folder cut off mid-scan is saved with UpdateComplete false, unlike one finished by
			// EndSearchFolder.
			if(m_iFolder != null)
			{
				m_iFolder.UpdateComplete = false;
				m_iFolder.Save();
			}
			// Storing the index lets the next StartIndexing resume at this folder.
			Resource.FolderIndex = m_fIndex;
			if(m_timer != null)
			{
				m_timer.Enabled = false;
				m_timer.Tick -= new EventHandler(timer_Tick);
				m_timer = null;
			}

			m_iFolder = null;
			m_items = null;

			if(m_info != null)
			{
				m_info.Folder = null;
				m_info.OnAbort = null;
				m_info.OnPause = null;
				m_info.OnClick = null;
				m_info.CloseNotifier();
				m_info = null;
			}
			Log.LogInfoL("Indexing Ended");
		}//EndIndexing


		private void timer_Tick(object sender, EventArgs e)
		{
			// are we supossed to idnex only while Outlook iz in the background?
			if(Resource.OnlyBackground)
			{	// yep, so wait
				// If the lookup fails, the name is empty, so indexing continues.
				string current =  Indexer.CurrentApplication.Name;
				if(current == "OUTLOOK")
				{
					return;
				}
			}

			object obj = null;
			if(m_items != null)
			{
				bool goon;
				// Non-mail items and mails without attachments are skipped within the same tick. A
				// GetNext exception leaves obj null, which counts as the end of the folder.
				do
				{
					try
					{
						obj = m_items.GetNext();
					}
					catch(Exception exc)
					{
						Log.LogInfoH("Exception on GetNext() for folder number " + m_fIndex + " exception " + exc.Message);
						obj = null;
					}

					goon = AddObject(obj);
					m_info.IncItemsDone();
				}while(!goon);
			}

			// finish with the current folder?
			if(obj == null)
			{			
				// obj is null both when the folder ran out and when no folder was open. Only the
				// first case needs EndSearchFolder.
				if(m_items != null)
				{
					EndSearchFolder();
				}
				 
				m_fIndex++;
				InitSearchInFolder();	
			}

			// A pause lasts one tick. For example, Pause(5) sets 300000 ms, and the tick after it
			// restores Resource.TimerDelay.
			CheckIfPaused();
		}//timer

		private void InitSearchInFolder()
		{
			// reaching the end?
			if(m_fIndex>=m_oFolders.Length)
			{
				m_fIndex = 0;
			}

			Outlook.MAPIFolder folder = m_oFolders[m_fIndex];
			// is this folder asked to be indexed?
			if(IsSelected(folder))
			{
				m_iFolder = new IndexFolder(folder);
				m_iFolder.Load();
				// Only selected folders that report a change get m_items. Otherwise m_items is
				// null and the next tick advances.
				if(m_iFolder.IsChanged)
				{
					try
					{
						m_items = folder.Items;
						object obj = null;
						try
						{
							obj = m_items.GetFirst();
						}
						catch(Exception exc)
						{
							Log.LogInfoH("Exeption on GetFirst() folder number # " + m_fIndex + " exception " + exc.Message);
							obj = null;
						}

						// The first item is indexed here, and later ticks continue with GetNext.
						AddObject(obj);
						m_info.Folder = folder;
						Log.LogInfoL("Start Indexing " + folder.FolderPath);
					}
					catch
					{
						Log.LogInfoL("Exception trying to access " + folder.FolderPath);
						m_items = null;
						m_iFolder = null;
						
					}
				}
				else
				{
					Log.LogInfoL("Unchanged Not Indexing " + folder.FolderPath);
					m_iFolder = null;
					m_items = null;
					// move on to the next
					return;
				}

			}
			else
			{
				Log.LogInfoL("Skipping Indexing " + folder.FolderPath);
			}
		}//SearchInFolder
		
		private void EndSearchFolder()
		{
			// first we remove all the that were not visited in the current index
			m_iFolder.RemoveNotVisited();
			// then we set the index complete
			m_iFolder.UpdateComplete = true;
			m_iFolder.Save();
			m_iFolder = null;
			m_items = null;
			m_info.Folder = null;
			// m_fIndex still points at the finished folder here. timer_Tick increments it
			// afterwards.
			Log.LogInfoL("End Indexing " + m_oFolders[m_fIndex].FolderPath);
			Log.LogInfoL("Workspace :" + (Environment.WorkingSet/(1024*1024)).ToString()+"Mb");
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}//EndSearchInFolder

		private bool AddObject(object item)
		{
			// true means stop reading for this tick: the folder ended or a mail with attachments
			// was handled. false means read the next item.
			bool goon = item == null;
			Outlook.MailItem mail = item as Outlook.MailItem;
			if(mail!=null && mail.Attachments != null && mail.Attachments.Count>0)
			{
				// Checking EntryID first keeps an already indexed mail from being added twice.
				if(!m_iFolder.Contain(mail.EntryID))
				{
					m_iFolder.Add(mail);
				}
				goon = true;
			}
			return goon;
		}//AddObject
				

		private void Pause(int nMinutes)
		{
			m_timer.Interval = nMinutes * 60 * 1000;
			m_info.IsPaused = true;
		}//Pause

		private void CheckIfPaused()
		{
			if(m_info.IsPaused)
			{
				m_info.IsPaused = false;
				m_timer.Interval = Resource.TimerDelay;
			}
		}
		
		/// <summary>
		/// Recurses depth first. Subfolders are only searched when their parent was added, so those
		/// under a non-mail folder are never reached.
		/// </summary>
		private static void AddFolder(ArrayList folders, Outlook.MAPIFolder folder)
		{
			bool added = Add(folders, folder);
			if(added)
			{// add all the subfolders
				foreach(Outlook.MAPIFolder f in folder.Folders)
				{
					AddFolder(folders, f);
				}
			}
			
		}//AddFolder

		private static bool Add(ArrayList folders,Outlook.MAPIFolder folder)
		{
			bool added = false;
			try
			{
				// A folder whose DefaultItemType throws is logged and left out.
				if(folder.DefaultItemType == Outlook.OlItemType.olMailItem)
				{
					folders.Add(folder);
					added = true;
				}
			}
			catch(Exception exc)
			{
				Log.LogInfoM("WARNING Folder skept since raised "+ exc.Message)	;
			}
			return added;
		}//Add
			
		bool IsSelected(Outlook.MAPIFolder folder)
		{
			foreach(Outlook.MAPIFolder f in m_sFolders)
			{
				// Both ids must match, since EntryID alone is compared within one store.
				if(folder.EntryID == f.EntryID && folder.StoreID == f.StoreID)
				{
					return true;
				}
			}
			return false;
		}//IsSelected

		bool IsRunning
		{
			get
			{
				return m_timer != null;
			}
		}
		
		void LogFolders(string Title, Outlook.MAPIFolder[] folders)
		{
			Log.LogInfoL(Title);
			for(int n=0 ; n<folders.Length; n++)
			{
				try
				{
				Log.LogInfoL(n.ToString() +" "+ folders[n].FullFolderPath);
				}
				catch
				{
					Log.LogInfoL(n.ToString() +" EXCEPTION !");
				}
		}
	}//LogFolders



		void Click()
		{
			// A closed (disposed) search window is replaced. An open one is reused and brought to
			// the front.
			if(m_gdsSearch == null || m_gdsSearch.IsDisposed)
			{
				m_gdsSearch = new GdsAttachmentSearch(m_ns);
				m_gdsSearch.Show();
			}
			m_gdsSearch.Activate();
			m_gdsSearch.BringToFront();
		}

		class CurrentApplication
		{
			public static string Name
			{
				get
				{
					string name = "";
					try
					{
						// Goes from the foreground window handle to its process ID and then to the
						// process name.
						int hwnd = (int)GetForegroundWindow();
						int processID = win32.GetWindowProcessID(hwnd);
						Process p = Process.GetProcessById(processID);
						name = p.ProcessName;
					}
					catch
					{
						Log.LogInfoV("Process Disappeared " );
					}
					return name;
				}
			}

		}//CurrentApplication

		[System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="GetForegroundWindow")]
		static extern IntPtr GetForegroundWindow();
		

		class win32
		{
			[System.Runtime.InteropServices.DllImport("user32")]
			private static extern uint GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);
			public static int GetWindowProcessID(int hwnd)
			{
				int pid = 1;
				GetWindowThreadProcessId(hwnd, out pid );
				return pid;
			}
		}//win32
		
	}//Indexer
}
