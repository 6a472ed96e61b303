/*
 * Keeps the add-in's settings: scalar options are string values under one registry key in
 * HKEY_CURRENT_USER, and folder lists are XML files in the user's application data folder. Each
 * static property goes to the registry on every access through GetString and SetString, falling
 * back to its default when the key or value is absent, while GetBool and GetInt parse the stored
 * text. Folder lists are saved as EntryID/StoreID pairs and turned back into MAPIFolder objects
 * through the Outlook namespace, dropping any that fail to open. Nothing is cached between calls,
 * so a value written by SetString is seen by the next read.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Office.Interop.Outlook;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace GdsAttachments
{
	public class Resource
	{
  /// <summary>
  /// Every value shares this subkey; changing it leaves previously stored settings unread.
  /// </summary>
  const string RegRoot = @"Software\GdsAttachements";
  public Resource()
		{
		}
		#region Registry interface

		/// <summary>
		/// Name of the outer element written to and expected in both folder XML files.
		/// </summary>
		const string RootElement  = "GdsAttchmentsIndex";
		#region -----------User options --------------------

        public static bool IncludeEMailBody
        {
            get {
                return  GetBool("IncludeEMailBody" ,false );
            }
        }
    public static string ExtensionToUse
    {
      get {
        // Builds a space-separated list from the type flags, e.g. Word and Text on, Html and Excel
        // off gives " .doc .txt", trimmed to ".doc .txt"; with all flags off the result is empty.
        string ext = "";
        if ( IndexWord )
          ext += " .doc";
        if ( IndexHtml )
          ext += " .html .htm";
        if ( IndexText)
          ext += " .txt";
        if ( IndexExcel )
          ext += " .xls";
        ext = ext.Trim();
        return ext;
      }
    }
    public static bool OnlyBackground
    {
      get {
        return GetBool("OnlyBackground", true );
      }
    }
    public static string ExtensionToRemove
		{
			get { return GetString("ExtensionToRemove", "" ); }
			set { SetString("ExtensionToRemove", value ); }
		}
		public static string ExtensionToIgnore
		{
			get { return GetString("ExtensionToIgnore", "" ); }
			set { SetString("ExtensionToIgnore", value ); }
		}
		public static int LogFileMaxSize
		{
			// Defaults to 2 when no value is stored.
			get { return GetInt("LogFileMaxSize", 2 ); }
		}
		public static int MaxGdsText
		{
			// Defaults to int.MaxValue when no value is stored.
			get { return GetInt("MaxGdsText", int.MaxValue ); }
		}
		public static bool RegisterPlugIn
		{
			// The registry value name differs from the property name, as with several below
			// ("Enabled", "Word", "Xls", "Timer", "LogLevel", "Log", "DumpDir"); those stored
			// names must stay unchanged for existing settings to be found.
			get { return GetBool("Registered", true ) ; }
			set { SetBool( "Registered", value ); }
		}
		public static bool UnregisterPlugIn 
		{
			get { return GetBool("Unregister", false ) ; }
			set { SetBool( "Unregister", value ); }
		}

		public static string DumpDirectory
		{
			get 
			{ 
				// The default lies under the user's application data folder and ends with a
				// separator, so a file name can be appended directly.
				return GetString("DumpDir", Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) + @"\GdsAttachmentIndexes\GdsAttachementIndexerTempDir\" ); 
			}
		}

		public static string GdsKeyEntry
		{
			get {
                return GetString("GdsKeyEntry", "GdsAttachmentsIndexerPlugIn" );
			}
		}
		public static string LogFile
		{
			get 
			{
				return  GetString("Log", @"c:\GdsAttachments.txt") ; 
			}
		}
		public static int DebugLevel
		{

			get {
				return GetInt("LogLevel", 0 ) ;
			}

		}
		public static int TimerDelay 
		{
			get {
				// Defaults to 6000 when no value is stored.
				return GetInt("Timer", 6000 ) ;
			}
		}

		public static bool IsEnabled
		{
			get { return  GetBool("Enabled", true ); }
			set { SetBool( "Enabled", value ); }
		}

        public static int FolderIndex
        {
            get { return GetInt("FolderIndex", 0 ); }
            set { SetInt("FolderIndex", value); }
        }
		public static bool IndexWord
		{
			get { return  GetBool("Word" , true ); }
			set { SetBool("Word", value ); }
		}
		public static bool IndexText 
		{
			get { return  GetBool( "Text", true ); }
			set { SetBool( "Text", value ); }
		}
		public static bool IndexHtml
		{
			get { return GetBool( "Html", true ); }
			set { SetBool( "Html", value ); }
		}
		public static bool IndexExcel
		{
			// Off by default, unlike the other file types, and the options page has no checkbox
			// for it.
			get { return GetBool("Xls", false ); }
			set { SetBool( "Xls", value ); }
		}
		public static bool ShowExcelApp
		{
			get { return GetBool("ShowExcelApp", false ); }
		}

		public static string WebHelpRoot 
		{
			get {
                    return GetString( "WebHelpRoot", "http://help.example/GdsAttachmentPlugIn/" );
                }

        }

        public static string WebPropertyPageHelp
        {
            get {
                // The default root ends with a slash, so the page name is appended with no
                // separator; a stored root without a trailing slash would run the two together.
                return WebHelpRoot + GetString("WebPropertyPageHelp", "OptionPanelHelp.html" );
            }
        }
        public static string WebSearchPanelHelp
        {
            get {

                return WebHelpRoot + GetString("WebSearchPanelHelp", "SearchPanelHelp.html" );
            }
        }
        public static string WebTrayIconHelp
        {
            get
            {
                return WebHelpRoot + GetString("WebTrayIconHelp", "TrayIconHelp.html");
            }
        }


		public static  void LogInfo() 
		{
			
			// Writes the current debug level and timer setting to the log, each read fresh from
			// the registry.
			Log.LogInfoH( "Debug " + DebugLevel.ToString() );
			Log.LogInfoH( "Timer " + TimerDelay.ToString() );
		}
		
		#region  GET Outlook Objects from xml file 

        // return the index outlook folders
		public static MAPIFolder[] GetFolders(NameSpace ns )
		{		
			MAPIFolder[] folders = LoadFolders( XmlSettingsPath, ns );
			// LoadFolders returns null only when the XML file does not exist; an existing file
			// listing no folders yields an empty array and skips this fallback.
			if ( folders == null )
			{
				folders = Indexer.GetAllFolders(ns);
			}
			return folders;
		}
        // Save the index folders
		public static void SetFolders( MAPIFolder[] folders )
		{
            SaveFolders(XmlSettingsPath, folders);
		}
        // return the search result folders
        public static MAPIFolder[] GetSearchResultFolders(NameSpace ns)
        {
            MAPIFolder[] folders = LoadFolders(XmlSearchResultFoldersPath, ns);
            if (folders == null)
            {
                MAPIFolder[] allFoldersIn = Indexer.GetAllFolders(ns);
                // With no saved file, the first quarter of all folders is used, rounding down: 10
                // folders give quarter 2 and folders 0 and 1, and fewer than 4 folders give an
                // empty array.
                int quarter = allFoldersIn.Length / 4;
                folders = new MAPIFolder[quarter];
                for (int i = 0; i < quarter; i++)
                    folders[i] = allFoldersIn[i];
            }
            return folders;
        }
        // Save the search result folders
        public static void SetSearchResultFolders(MAPIFolder[] folders)
        {
            SaveFolders(XmlSearchResultFoldersPath, folders);
        }
		#endregion
		#region  ------------ Low level interface ------------------------

		private static bool GetBool( string resName, bool resDefault )
		{
			// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back; any
			// other stored text throws a FormatException.
			return Convert.ToBoolean( GetString( resName, resDefault.ToString() ) );
		}
		private static void SetBool( string resName, bool val )
		{
			SetString( resName, val.ToString() );
		}
		private static int GetInt( string resName, int resDefault )
		{
            string intStr = GetString(resName, resDefault.ToString());
			// Non-numeric or out-of-range stored text throws from Convert.ToInt32.
			return Convert.ToInt32( intStr );
		}
		private static void SetInt( string resName, int val )
		{
			SetString( resName, val.ToString() );
		}

		private  static string GetString( string resName, string resDefault  )
		{
			string retVal = resDefault;
			// Opened writable although only read; while the key does not exist, every getter
			// returns its default.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( RegRoot, true );
			if ( key != null )
			{
				// The cast expects a string value, so a value stored under another registry type
				// throws here.
				string val = (string) key.GetValue( resName );
				if ( val != null )
					retVal = val;
				key.Close();
			}
			return retVal;
		}
		private static void SetString( string resName, string resValue   )
		{
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( RegRoot, true );
			// Creates the key on the first write, so the defaults apply until some setting is
			// saved.
			if ( key == null )
				key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey( RegRoot );
			if ( key != null )
			{
				key.SetValue( resName, resValue );
				key.Close();
			}
		}
		#endregion
		#region Xml Folder file interface 

		/// <summary>
		/// The pair that NameSpace.GetFolderFromID needs to reopen a folder in a later session.
		/// </summary>
		struct FolderID
		{
			public string entryID;
			public string storeID;
			public FolderID( string entryID, string storeID )
			{
				this.entryID = entryID;
				this.storeID = storeID;
			}
		}

        // Xml file where the indexed folder are saved and retrieved
        static string XmlSettingsPath
		{
			get 
			{ 
				string dir = Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData );
				return dir + @"\GdsAttachmentIndex.xml";
			}
		}
        // Xml file where the search result folder are saved and retrieved
        static string XmlSearchResultFoldersPath
        {
            get
            {
                string dir = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                return dir + @"\GdsAttachmentSearchResultFoldersIndex.xml";
            }
        }
         
         // well save it 
		private static void SaveFolders( string filename, MAPIFolder[] folders )
		{
			FolderID[] ids  = MapFolders( folders );
			SetXmlSettings( filename, ids );
		}
        // well load it
		private static MAPIFolder[] LoadFolders( string filename, NameSpace ns )
		{
			MAPIFolder[] ofolders = null;
			FolderID[] folders = GetXmlSettings(filename );
			if ( folders != null )
			{		
				ofolders = MapFolders( folders, ns );
			}
			return ofolders;
		}

        //  XML OPERATION TO GET/SAVE FOLDER ID -------------------------------------------------
		private static FolderID[] GetXmlSettings( string filename )
		{
			FolderID[] result = null;	
			if ( File.Exists ( filename ) )
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading fetches no external DTDs or entities referenced by the
				// file.
				doc.XmlResolver = null;
				doc.Load( filename );
				XmlNode root = doc.GetElementsByTagName(RootElement)[0];
				// Only the first Folders element is read; a file without it, or a Folder element
				// missing either attribute, throws a NullReferenceException.
				XmlNode folders = doc.GetElementsByTagName( "Folders" )[0];	
				ArrayList a = new ArrayList( 20 );
				foreach( XmlNode f in folders.ChildNodes )
				{
					string entryID   =   f.Attributes[ "EntryId" ].Value;
					string storeId   =   f.Attributes[ "StoreId" ].Value;
					FolderID id	 =  new FolderID( entryID, storeId );
					a.Add( id );
				}
				result = (FolderID[]) a.ToArray( typeof( FolderID ) );				
			}
			return result;
		}

		private static bool GetAttribute( string name, XmlNode node )
		{
			// An absent attribute counts as true; a present value must parse as a boolean or Parse
			// throws.
			bool result = true;
			if ( node.Attributes[ name ] != null )
			{
				result =  Boolean.Parse( node.Attributes[ name ].Value );
			}
			return result;
		}

		private static void SetXmlSettings( string filename, FolderID[] folderIDs )
		{
			// Creates or overwrites the file, declaring ASCII encoding for the whole document.
			XmlWriter writer = new XmlTextWriter( filename, System.Text.Encoding.ASCII );
			writer.WriteStartElement( RootElement );
            // save onlt the specified objetc, nothing more
			writer.WriteStartElement( "Folders" );
			foreach( FolderID f in folderIDs  )
			{
				writer.WriteStartElement( "Folder");
				writer.WriteAttributeString( "EntryId", f.entryID );
				writer.WriteAttributeString( "StoreId" ,  f.storeID );
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			// Close also writes out the pending end tags and flushes them to disk.
			writer.Close();     // flush all
        }


        //-----------------------------------------------------------------

        static MAPIFolder[] MapFolders(FolderID[] folders, NameSpace ns)
		{
			ArrayList l = new ArrayList( folders.Length );
            // this can fail
			for( int i = 0; i < folders.Length; i ++ )
			{
				
                // get the folder via the name space object ( we should cache this, but) 
				try
				{
				    // When GetFolderFromID throws, the entry is logged and skipped, so one bad ID
				    // does not stop the others.
				    MAPIFolder folder = ns.GetFolderFromID( folders[i].entryID, folders[i].storeID );
				    if ( folder != null )
					    l.Add( folder );
				}
				catch( System.Exception e )
				{
				    Log.LogInfoH( "WARNING: a folder can not be mapped with GetFolderFromID :"  + e.Message );	
				}
			}

            // squeeze out the empty holes
			MAPIFolder[] result = new MAPIFolder[l.Count];
			// Copies the surviving folders in their original order, e.g. three IDs with the second
			// failing give a two-element array holding the first and third.
			for( int i = 0; i < result.Length; i ++ )
			{
				result[i] = (MAPIFolder) l[i];
			}
			return result;
		}

        static FolderID[] MapFolders(MAPIFolder[] oFolders )
		{
            ArrayList arrayList = new ArrayList(oFolders.Length);
            for (int i = 0; i < oFolders.Length; i++)
            {
                // Null entries are dropped, so the saved file lists only actual folders.
                if (oFolders[i] != null)
                    arrayList.Add(new FolderID(oFolders[i].EntryID, oFolders[i].StoreID));             
            }
            return (FolderID[])arrayList.ToArray(typeof(FolderID));

        }
		#endregion
		#endregion
		#endregion
	}
}
