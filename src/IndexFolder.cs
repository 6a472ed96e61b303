using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments
{
	/// <summary>
	/// Encapsulate the date structure containing the Index this folder
	/// </summary>
	public class IndexFolder
	{
		// Constructor
		/// <param name="folder">The Ouklook folder we are monitoring</param>
		public IndexFolder( Outlook.MAPIFolder folder )
		{
			// Only the folder is kept here; the index stays empty until Load is called.
			m_folder     = folder;
		}

		/// <summary>
		/// This index is completed or not
		/// </summary>
		public bool UpdateComplete
		{
			get { return m_updateCompleted; }
			// Setting true records the folder's current item and unread counts as the snapshot
			// that IsChanged compares against. Setting false leaves the stored counts as they
			// were.
			set {
				m_updateCompleted = value;
				if( m_updateCompleted )
				{
					m_nItemStored   = m_folder.Items.Count;
					m_nUnreadStored = m_folder.UnReadItemCount;
				}
			}
		}

		/// <summary>Tell us if the folder has changed since last snapshot</summary>
		public bool IsChanged
		{
			get
			{
				bool flag = false;

				// Only the item count and unread count are compared, so a change that leaves both
				// counts equal is not reported.
				try {	flag = !m_updateCompleted || m_nItemStored != m_folder.Items.Count || 
							   m_nUnreadStored != m_folder.UnReadItemCount;
				}
				catch( System.Exception  ex)
				{
					Log.LogInfoH("WARNING: unable to access folder in IsChanged because of " + ex.Message);
					// Returning false on an access error makes the caller skip the folder instead
					// of trying to scan it.
					flag = false; // If we can not access it,  do not go further it is useless
				}
				return flag;
			}
		}

		/// <summary>The item for this mail ID, can be null if not indexed</summary>
		public IndexItem this[string entryID]
		{
			// SortedList returns null for a missing key, so an unknown ID gives null rather than
			// an exception.
			get { return (IndexItem)m_items[entryID]; }
		}

		/// <summary>Return all the IndexItem that are in this index</summary>
		public IndexItem[] Items
		{
			get
			{
				IndexItem[] indexItems = new IndexItem[m_items.Count];

				for( int i = 0 ; i < indexItems.Length ; i++ )
				{
					indexItems[i] = (IndexItem)m_items.GetByIndex( i );
				}

				return indexItems;
			}
		}

		/// <summary>Return the number of attachments for the folder</summary>
		public int NumAttachments
		{
			get
			{
				int n = 0;

				foreach( IndexItem index in m_items.Values )
				{
					n += index.Attachments.Length;
				}

				return n;
			}
		}

		/// <summary>Get the Outlook folder associated with this index</summary>
		public Outlook.MAPIFolder Folder
		{
			get { return m_folder; }
		}

		/// <summary>Tell us if this item mail ID is already indexed, 
		/// if it is so then the ID is flag as visited</summary>
		/// <param name="itemID">The ID of the mail to look for</param>
		/// <returns></returns>
		public bool Contain( string itemID)
		{
			// Marking the item visited here is what keeps it alive when RemoveNotVisited runs
			// after the scan.
			IndexItem itemFind = (IndexItem)m_items[itemID];
			bool      flag     = (itemFind != null);

			if( flag )
			{
				itemFind.Visited = true;
			}

			return flag;
		}

		/// <summary>
		///  Retrive the index for this folder from the XML file
		/// </summary>
		public void Load()
		{
			LoadObject();
		}

		/// <summary>
		///  Save the index to the XML file
		/// </summary>
		public void Save()
		{
			SaveObject();
		}

		/// <summary>Add the attachment from this mail to the index</summary>
		/// <param name="mail">The Mail to add</param>
		public void Add( Outlook.MailItem mail )
		{
			Outlook.Attachment[] atts = Attachments( mail );

			// A mail whose attachments are all ignored is not recorded, so Contain stays false for
			// it and it is examined again on every scan.
			if( atts.Length > 0 ) // There is at least one Attachement 
			{
				string[]  indexAtt = new string[atts.Length];

				for( int i = 0 ; i < atts.Length ; i++ )
				{
					// Names are stored with a listed extension stripped. For example, if ".TMP"
					// were listed, "a.doc.tmp" would be stored as "a.doc".
					indexAtt[i] = RemoveExtension( atts[i].FileName );
				}

				IndexItem index = new IndexItem( mail, indexAtt );

				index.Visited = true;
				// SortedList.Add throws on a duplicate key, so callers must check Contain before
				// adding a mail.
				m_items.Add( index.ID, index );

				// The entry is already in the index before sending, so an exception from sending
				// still leaves the mail recorded.
				SendToGDS( mail, atts );
			}
		}

		/// <summary>Remove all the item that have been tag has not visited </summary>
		public void RemoveNotVisited()
		{
			// The keys are copied first because removing from the SortedList while enumerating it
			// would throw.
			ArrayList keyToRemove = new ArrayList( m_items.Keys );
			IndexItem removeItem;

			foreach( string key in keyToRemove )
			{
				removeItem = (IndexItem)m_items[key];

				if( !removeItem.Visited )
				{
					m_items.Remove( removeItem.ID );
				}
			}
		}

		/// <summary> Delete a directory with all it content</summary>
		/// <param name="dir"> The directory name</param>
		public static bool RemoveDir(string dir)
		{
			bool flag = true;

			if(System.IO.Directory.Exists(dir))
			{
				try
				{
					// First remove all the files of the directory
					DeleteAllFiles(dir);

					// Loop via the  sub directories
					string[] dirs = System.IO.Directory.GetDirectories(dir);

					// A failing subdirectory clears the flag, but the loop still goes on to the
					// remaining ones.
					foreach( string strDir in dirs)
					{
						// remove all the file from the subdir
						DeleteAllFiles(strDir);

						// Then perform a recursive remove of the subdir
						flag &= RemoveDir(strDir);
					}
				
					// Remove the directory
					System.IO.Directory.Delete(dir);
				}
				catch
				{
					// Any exception returns false and may leave the directory partly deleted. A
					// directory that does not exist returns true.
					flag = false;
					Log.LogInfoH("Can not remove Directory " + dir);
				}
			}

			return flag;
		}

		/// <summary>Generate a directory name to support an Outlook folder</summary>
		/// <param name="folder"> The folder we are processing</param>
		public static string GetFolderKey( Outlook.MAPIFolder folder)
		{
			// Keeps every 2nd character of EntryID and every 14th of StoreID to shorten the key.
			// For example, an EntryID of "ABCDEF" gives "ACE", and a 28-character StoreID adds 2
			// characters.
			return Hash(folder.EntryID, 2) + Hash( folder.StoreID, 14 ) ;
		}

		/// <summary>Decompose a directory name to get the foler key and the mail ID</summary>
		/// <param name="vDir"> directory we want to decompse</param>
		/// <param name="folderKey"> the founded folder key</param>
		/// <param name="emailID"> the founded email ID</param>
		public static void GetIDFromGDS( string vDir , out string folderKey , out string emailID  )
		{
			// Replace the prefix  by ""
			string strDir = vDir.Replace("\\\\" + Resource.GdsKeyEntry + "\\" , "" );

			char[] delimiter = {'\\'};

			string[] dirs = strDir.Split(delimiter);

			// Fewer than two segments makes these indexes throw IndexOutOfRangeException.
			folderKey = dirs[0];
			emailID   = dirs[1];

		}

		// Privates ---------------------------------------------------
		/// <summary>Get the File name for this folder indexes</summary>
		private string FileName
		{
			get
			{
				string fileName = null;

				// With no folder, null is returned, and Save writes nothing.
				if( m_folder != null )
				{
					// Build a full path name (max path 256)
					// Front directory +  FolderName + Storage Store GUID.xml
					string strPath = m_folder.FolderPath;

					// Backslashes become "_" first, so they never reach the escaping step below.
					strPath = strPath.Replace("\\" , "_" );

					ArrayList invalidChars = new ArrayList(Path.InvalidPathChars);
					invalidChars.AddRange(":/*?\\".ToCharArray() );

					string fname = "";

					for( int i = 0 ;i < strPath.Length ; i++ )
					{
						if( invalidChars.Contains( strPath[i]) )
						{
							// Each invalid character becomes "_<code>_". For example, ':' becomes
							// "_58_".
							fname += "_" + (int)strPath[i] + "_";
						}
						else	
						{
							fname += strPath[i];
						}
					}

					// The 4 accounts for ".xml". When the name is too long, its leading characters
					// are dropped and the tail is kept. For example, with a 100-character
					// directory and a 200-character name: deltaMax is 160, startIndex is 45, and
					// the path is 100 + 155 + 4 = 259.
					int deltaMax = MaxPathLen - Directory.Length;

					if( deltaMax <= fname.Length + 4 )
					{
						int startIndex =  fname.Length + 4 - deltaMax + 1;
						fname = fname.Substring( startIndex );
					}

					fileName = Directory + fname + ".xml";
				}
				

				return fileName;
			}
		}

		/// <summary> The Directory where index are stored</summary>
		private static string Directory
		{
			get
			{
				string dir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

				// XmlDirectory ends with a backslash, so FileName can be appended directly.
				return dir + @"\"+XmlDirectory;
			}
		}

		/// <summary>Save the index data to an XML file</summary>
		private void SaveObject()
		{
			if(!System.IO.Directory.Exists(Directory) )
			{
				System.IO.Directory.CreateDirectory(Directory);
			}

			if( FileName != null )
			{
				XmlTextWriter xmlWriter = new XmlTextWriter(FileName , Encoding.ASCII  );

				try {
					// First build the header
					xmlWriter.WriteStartElement(RootElement );

					// These are the live folder counts at save time, not the stored snapshot.
					// LoadObject reads them back as the snapshot.
					xmlWriter.WriteAttributeString( "NumItem", m_folder.Items.Count.ToString() );
					xmlWriter.WriteAttributeString("NumUnread" , m_folder.UnReadItemCount.ToString() );
					xmlWriter.WriteAttributeString("UpdateComplete" , m_updateCompleted.ToString() );

					foreach( IndexItem item in m_items.Values )
					{
						item.WriteXml( xmlWriter );
					}

					xmlWriter.WriteEndElement();
					xmlWriter.Close();

				}
				catch( Exception ex)
				{
					// The partial file is deleted so that the next Load starts from an empty index
					// instead of parsing truncated XML.
					Log.LogInfoH("indexFolder.SaveObject :" + ex.Message);
					xmlWriter.BaseStream.Close();
					if( FileName != null && System.IO.File.Exists(FileName) )
					{
						System.IO.File.Delete( FileName );
					}
				}
			}
		}

		/// <summary>Load the index data from an XML file</summary>
		private void LoadObject()
		{
			// Without a file, m_updateCompleted stays false, so IsChanged reports the folder as
			// changed.
			if( System.IO.File.Exists(FileName) )
			{
				try {
					// Read the File
					XmlDocument doc = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while loading.
					doc.XmlResolver = null;
					doc.Load(FileName );

					// Decode the element
					XmlElement  docElt =(XmlElement)doc.GetElementsByTagName(RootElement)[0];

					m_nItemStored   = Convert.ToInt32(docElt.Attributes["NumItem"].Value );
					m_nUnreadStored = Convert.ToInt32(docElt.Attributes["NumUnread"].Value );
					m_updateCompleted = bool.Parse( docElt.Attributes["UpdateComplete"].Value );

					foreach(XmlElement  node in docElt.ChildNodes  )
					{
						// Build the index item from this node
						IndexItem index = new IndexItem( node );

						// Add to index
						m_items.Add( index.ID , index );
					}
				}
				catch( Exception ex)
				{
					Log.LogInfoH("indexFolder.LoadObject :" + ex.Message);
					// Any read error discards all loaded items, so every mail is treated as new on
					// the next scan, and the folder counts as changed.
					m_items = new SortedList( );
					m_updateCompleted = false;
					return;
				}
			}
		}

		/// <summary>The Attachement for this mail</summary>
		/// <param name="mail">the Mail to decode</param>
		private Outlook.Attachment[] Attachments(Outlook.MailItem mail )
		{
			ArrayList listAtt   = new ArrayList( mail.Attachments.Count );
			
			// An attachment whose FileName cannot be read is skipped silently.
			foreach( Outlook.Attachment at in mail.Attachments )
			{
				try
				{
					string name = at.FileName;
	
					if( !Ignore( name ) )
					{
						listAtt.Add( at );
					}
				}
				catch{}
			}
			
			Outlook.Attachment[]  atts = new Outlook.Attachment[ listAtt.Count];
			for( int at = 0 ; at < listAtt.Count ; at++)
				atts[at] = (Outlook.Attachment)listAtt[at];
			
			return atts;
		}
		
		/// <summary>Remove the X.ext from the file name if ext is in the list of remove ext</summary>
		/// <param name="inFilename">the strin we remove the extension</param>
		/// <returns></returns>
		private string RemoveExtension( string inFilename )
		{
			string newFilename = inFilename;
			string ext         = Path.GetExtension( inFilename );
			
			// Path.GetExtension includes the leading dot and returns "" when there is no
			// extension, so list entries must contain the dot. Both sides are upper case.
			if( ExtensionToRemove.Contains( ext.ToUpper() ) ) // The extension is to remove
			{
				// Remove the ext from the filename
				newFilename = newFilename.Substring(0 , newFilename.Length - ext.Length );
			}

			return newFilename;
		}

		/// <summary>Tell us if this file  is one the file that GdsAttachment has to scan</summary>
		/// <param name="inFilename">the file name we want to know</param>
		/// <returns></returns>
		private bool IsForGDS( string inFilename)
		{
			// Called with the name after RemoveExtension, so the inner extension decides.
			string ext = Path.GetExtension( inFilename ).ToUpper() ;

			return ExtensionToUse.Contains( ext );
		}

		/// <summary>Test if the extension is one we will not send to GDS</summary>
		/// <param name="inFilename">the File name</param>
		/// <returns></returns>
		private bool Ignore( string inFilename ) 
		{
			string ext = Path.GetExtension( inFilename ).ToUpper() ;

			return ExtensionToIgnore.Contains( ext );
		}

		/// <summary> Array list of all the ext to ignore</summary>
		private ArrayList ExtensionToIgnore
		{
			get 
			{
				// Each list is built once per IndexFolder, on first use.
				if( m_extToIgnore == null )
				{
					m_extToIgnore = GenerateArrayList( Resource.ExtensionToIgnore );
				}

				return m_extToIgnore;
			}
		}

		/// <summary> Array list of all the ext to remove</summary>
		private ArrayList ExtensionToRemove
		{
			get 
			{
				if( m_extToRemove == null )
				{
					m_extToRemove = GenerateArrayList( Resource.ExtensionToRemove );
				}

				return m_extToRemove;
			}
		}

		/// <summary> Array list of all the ext to use</summary>
		private ArrayList ExtensionToUse
		{
			get 
			{
				if( m_extToUse == null )
				{
					m_extToUse = GenerateArrayList( Resource.ExtensionToUse );
				}

				return m_extToUse;
			}
		}

		/// <summary>Create an arraylist from inString</summary>
		/// <param name="inString">inString</param>
		/// <returns></returns>
		private ArrayList GenerateArrayList( string inString )
		{
			// Entries are separated by spaces and empty entries are dropped. For example, ".zip
			// .exe" gives ".ZIP", ".EXE".
			ArrayList outList = new ArrayList( inString.Length / 3 );
			string[] table = inString.ToUpper().Split(" ".ToCharArray());

			foreach( string key in table )
			{
				if( key != "" )
				{
					outList.Add( key );
				}
			}

			return outList;
		}


		/// <summary>Send the attachements to GDS for indexing</summary>
		/// <param name="mail">The mail</param>
		/// <param name="atts">The attachements</param>
		private void SendToGDS(Outlook.MailItem mail, Outlook.Attachment[] atts )
		{
			GdsDataSender gdsAtt = new GdsDataSender();
			int num = 0;

			foreach( Outlook.Attachment at in atts )
			{
				// The attachment is dumped under its stripped name. DumpDirectory is concatenated
				// directly, so it must end with a separator.
				string fileName = RemoveExtension( at.FileName );

				if( IsForGDS( fileName ) )
				{
					fileName = Resource.DumpDirectory + fileName;

					if( SaveAttachments( at , fileName ) )
					{
						Log.LogInfoV("Dumping :" + fileName );
						// num counts only attachments that were dumped, so numbering has no gaps
						// even when attachments are skipped.
						string strDir = GetDir(mail, num) + @"\" + Path.GetFileName(fileName); 

						gdsAtt.SendFile( fileName , strDir , mail , m_folder.FullFolderPath);

						// The dump file is removed after sending, whether or not the send used it.
						try{ DeleteFile( fileName ); }
						catch( Exception ex ) { Log.LogInfoH("Can not delete file " + fileName + " because of " + ex.Message ) ;}
					
						num++; // Increase the number of attachment dumped
					}
				}
			}
		}

		/// <summary>Save the attachemen to the file filename</summary>
		/// <param name="at">The attachment we want to save</param>
		/// <param name="filename">the name of the file to the attachment</param>
		private bool SaveAttachments( Outlook.Attachment at , string filename )
		{
			bool OK = false;
			try
			{
				at.SaveAsFile( filename );
				OK = true;
			}
			catch(Exception ex )
			{
				Log.LogInfoH("WARNING dumping " + filename + " raised execption " + ex.Message );
			}

			return OK;
		}

		/// <summary>Delete a file</summary>
		/// <param name="filename">the file to delete</param>
		private void DeleteFile( string filename )
		{
			try { File.Delete( filename ); }
			catch( Exception ex ) { Log.LogInfoV("Delete Failed for " + filename + " because of " + ex.Message ) ;}
		}

		/// <summary>Create a tribble with the folder and the email ID for GDS</summary>
		/// <param name="mail">The current mail</param>
		/// <param name="num"> the index of the current attachment</param>
		/// <returns></returns>
		private string  GetDir( Outlook.MailItem  mail , int num)
		{
			// Format is "\\<GdsKeyEntry>\<folderKey>\<EntryID>\<num>", which GetIDFromGDS splits
			// back apart.
			return @"\\" + Resource.GdsKeyEntry + @"\" + GetFolderKey( m_folder ) + @"\" + mail.EntryID + @"\" + num.ToString();
		}

		/// <summary>Return a slightly reduce vertion of a string</summary>
		/// <param name="inStr">the string to select character from</param>
		/// <param name="step">the stp to retrieve character</param>
		/// <returns></returns>
		private static string Hash(string inStr , int step )
		{
			string outStr = "";

			// Takes the characters at 0, step, 2*step and so on. Empty input gives "". step must
			// be positive or the loop never ends.
			for( int i = 0 ; i < inStr.Length ; i += step )
			{
				outStr += inStr[i];
			}

			return outStr;
		}

		/// <summary>Delete all the file of the input dir</summary>
		/// <param name="dir">the directory to delete the file</param>
		private static void DeleteAllFiles(string dir)
		{
			// Only top-level files are deleted here. Exceptions propagate to RemoveDir's catch.
			string[] files = System.IO.Directory.GetFiles(dir);

			foreach( string file in files )
			{
				File.Delete( file );
			}
		}

		/// <summary> XML directory to store the index</summary>
		private const string XmlDirectory = @"GdsAttachmentIndexes\";
		/// <summary>Maximun length of the file path</summary>
		private const int MaxPathLen = 260 ;
		/// <summary>the Root element for a list</summary>
		private const string RootElement = "GdsAttachmentsIndex";

		/// <summary>The folder we are indexing</summary>
		Outlook.MAPIFolder m_folder;
		/// <summary> The stored number of item for verification </summary>
		private int m_nItemStored;
		/// <summary> The stored number of Unread item for verification </summary>
		private int m_nUnreadStored;
		/// <summary>The Index asssociated to the entryId</summary>
		private SortedList m_items = new SortedList();
		/// <summary>Indicate that the object is not corrupted</summary>
		private bool m_updateCompleted = false;
		/// <summary> Condition of the file means "to remove"</summary>
		private ArrayList m_extToRemove = null;
		/// <summary> Condition of the file means "to index"</summary>
		private ArrayList m_extToUse = null;
		/// <summary> Condition of the file means "to ignore"</summary>
		private ArrayList  m_extToIgnore = null;
}
}
