using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Diagnostics;

namespace GdsAttachments
{
	/// <summary>
	/// Summary description for GdsAttachmentSearch.
	/// </summary>
	public partial class GdsAttachmentSearch : System.Windows.Forms.Form
	{
        private NameSpace m_ns;
        private FolderTree m_fTree;
        private System.Windows.Forms.TreeView FoldersView;
        private System.Windows.Forms.ToolTip tip;
        private System.Windows.Forms.TextBox Search;
        private System.Windows.Forms.Button DoSearch;
        private System.Windows.Forms.DataGrid Table;
        private System.Windows.Forms.Button SelectAll;
        private System.Windows.Forms.Button SelectNone;
        private System.Windows.Forms.Label ResultLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ImageList FolderImages;
        private LinkLabel HelpLabel;
        /// <summary>
        /// Records whether the table shows every attachment or only those returned by GDS. Query
        /// and QueryToGDS set it, and UpdateResultLabel reads it to choose the label text.
        /// </summary>
        private FilterStatus m_fStatus = FilterStatus.Unfilter;
        private IndexFolder[] m_iFolders = null;
        /// <summary>
        /// A null value means no filter is active. Otherwise it maps each folder key from
        /// IndexFolder.GetFolderKey to a SortedList whose keys are the entry ID followed directly
        /// by the file name, and whose values are the entry ID.
        /// </summary>
        private SortedList m_fData = null;
        private enum FilterStatus
        {
            Unfilter,
            PartialFiltered,
            Filtered
        }

		public GdsAttachmentSearch(NameSpace ns)
		{
			InitializeComponent();
            m_ns = ns;
            InitializeUI();
        }

        #region UI Functions
        /// <summary>
        /// Initialize all UI components
        /// </summary>
        private void InitializeUI()
        {
            // Repaints the form before the folder scan and index loading below, which can take a
            // while.
            Refresh();
            m_fTree = new FolderTree(m_ns.Application, FoldersView);
            m_fTree.Search();

            m_fTree.FolderSelected = Resource.GetSearchResultFolders(m_ns);
            m_fTree.OnSelectionChanged = new FolderTree.SelectionChanged(FoldersView_SelectionChanged);

            // Order matters here. The folder view and the table both read m_iFolders, and
            // UpdateTable casts Table.DataSource to the DataTable that InitializeTable sets.
            InitializeFolderIndexes();
            InitializeFolderView();
            InitializeTable();

            // The form is shown before the first fill so that the "Preparing View" text is visible
            // while the rows are built.
            Show();
            UpdateTable();
        }

        /// <summary>
        /// Initialize index for all folders
        /// </summary>
        private void InitializeFolderIndexes()
        {
            MAPIFolder[] folders = m_fTree.AllFolders;
            // Holds one IndexFolder per folder, in the same order as AllFolders. Load reads the
            // item data that the counts and rows are built from.
            m_iFolders = new IndexFolder[folders.Length];
            for (int i = 0; i < folders.Length; i++)
            {
                m_iFolders[i] = new IndexFolder(folders[i]);
                m_iFolders[i].Load();
            }
        }

        /// <summary>
        /// Initialize TreeView as UI to view and select Outlook folders
        /// </summary>
        private void InitializeFolderView()
        {
            for (int i = 0; i < m_iFolders.Length; i++)
            {
                 // Labels every folder with its total attachment count, e.g. " (12 items )". This
                 // is also called to restore those labels when a filter is cleared.
                 m_fTree[m_iFolders[i].Folder, false] = " (" + m_iFolders[i].NumAttachments.ToString() + " items )";
            }
       }

        /// <summary>
        /// Initialize Table to contain all attachments items 
        /// </summary>
        private void InitializeTable()
        {
            DataTable table = new DataTable("Results");
            table.Columns.Add("Date", typeof(DateTime));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Extension", typeof(string));
            // EntryID and Folder must stay the last two columns. Table_DoubleClick reads them by
            // position (nCol - 2 and nCol - 1), and UpdateTable fills rows by index in this order.
            table.Columns.Add("EntryID", typeof(string));
            table.Columns.Add("Folder", typeof(MAPIFolder));

            // Hidden keeps the entry ID out of view while it stays in each row for opening the
            // mail.
            table.Columns["EntryID"].ColumnMapping = MappingType.Hidden;
            table.Columns["Folder"].ColumnMapping = MappingType.Element;
            
            Table.DataSource = table;
        }

        /// <summary>
        /// Updates Table with new set of records.
        /// These new set of records contains attachments' information from selcted folders.
        /// Depending on the value of filtered data, only GDS filtered attachments will be displayed 
        /// </summary>
        private void UpdateTable()
        {
            UpdateResultLabel();
            DataTable table = (DataTable)Table.DataSource;
            // The source is detached while rows are cleared and refilled, then reattached at the
            // end, so the grid does not redraw for every added row.
            Table.DataSource = null;

            ArrayList alFolder = new ArrayList(m_fTree.FolderSelected);
            table.Rows.Clear();
            foreach (IndexFolder iFolder in m_iFolders)
            {
                if (alFolder.Contains(iFolder.Folder))  
                {
                    SortedList fData = null;
                    if (m_fData != null)
                    {
                        fData = (SortedList)m_fData[IndexFolder.GetFolderKey(iFolder.Folder)];
                    }
                    // With a filter active, selected folders that have no entry in m_fData
                    // contribute nothing. Without a filter, every selected folder contributes all
                    // of its attachments.
                    if (m_fData == null ||
                        (m_fData != null && fData != null))
                    {
                        IndexItem[] items = iFolder.Items;
                        foreach (IndexItem item in items)
                        {
                            foreach (string file in item.Attachments)
                            {
                                bool addThis = true;
                                if (fData != null)
                                {
                                    // Uses the same key form that AddItems builds: entry ID
                                    // followed directly by file name, e.g. "ABC" + "a.pdf" gives
                                    // "ABCa.pdf".
                                    string key = item.ID + file;
                                    addThis = fData.ContainsKey(key);
                                }
                                if (addThis)
                                {
                                    object[] row = new object[table.Columns.Count];
                                    // item.Date has to be text that DateTime.Parse accepts under
                                    // the current culture.
                                    row[0] = DateTime.Parse(item.Date);
                                    row[1] = file;
                                    // The extension is lower-cased, so ".PDF" and ".pdf" sort
                                    // together. It is empty when the file has no extension.
                                    row[2] = Path.GetExtension(file).ToLower();
                                    row[3] = item.ID;
                                    row[4] = iFolder.Folder;
                                    table.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }
            UpdateResultLabel(table.Rows.Count);
            Table.DataSource = table;
        }

        /// <summary>
        /// Update dummy value to UI. Usually this takes a while and used only for indication
        /// </summary>
        private void UpdateResultLabel()
        {
            // Refresh forces the label to paint now, because the rebuild that follows does not
            // return to the message loop.
            ResultLabel.Text = "Preparing View ...";
            ResultLabel.Refresh();
        }

        /// <summary>
        /// Update value based on query count and return data
        /// </summary>
        /// <param name="nItems">count of attachments</param>
        private void UpdateResultLabel(int nItems)
        {
            switch (m_fStatus)
            {
            case FilterStatus.Unfilter:
                ResultLabel.Text = nItems.ToString() + " Attachments found in selected folders";
                break;
            case FilterStatus.Filtered:
                ResultLabel.Text = nItems.ToString() + " Attachments displayed from selected folders and filtered by GDS";
                break;
            case FilterStatus.PartialFiltered:
                ResultLabel.Text = nItems.ToString() + " Attachments displayed from selected folder and filtered by GDS's partial search";
                break;
            default:
                break;
            }
        }
        #endregion

        #region Events
        private void FoldersView_SelectionChanged(MAPIFolder folder)
        {
            UpdateTable();
        }

        private void Table_DoubleClick(object sender, System.EventArgs e)
        {
            DataTable table = (DataTable)Table.DataSource;
            int nCol = table.Columns.Count;
            // An empty grid, or the line after the last row, holds no mail to open.
            if (Table.CurrentRowIndex < 0 || Table.CurrentRowIndex >= table.DefaultView.Count)
                return;
            // Reads through DefaultView with CurrentRowIndex so that the row taken is the one
            // shown, even after the grid has been sorted.
            string ID = (string)table.DefaultView[Table.CurrentRowIndex][nCol - 2];
            MAPIFolder folder = (MAPIFolder)table.DefaultView[Table.CurrentRowIndex][nCol - 1];
            try
            {
                MailItem mItem = folder.Application.GetNamespace("MAPI").
                    GetItemFromID(ID,folder.StoreID) as MailItem;
                mItem.Display(0);
            }
            catch
            {
                MessageBox.Show("E-Mail can not be opened. It might be moved or removed", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void SelectNone_Click(object sender, System.EventArgs e)
        {
            // An empty array rather than null, because UpdateTable passes the selection to the
            // ArrayList constructor, which rejects null.
            m_fTree.FolderSelected = new MAPIFolder[0];
            UpdateTable();
        }

        private void SelectAll_Click(object sender, System.EventArgs e)
        {
            m_fTree.FolderSelected = m_fTree.AllFolders;
            UpdateTable();
        }

        private void GdsAttachmentSearch_Closed(object sender, System.EventArgs e)
        {
            // Stores the selection so the next window opens with it.
            Resource.SetSearchResultFolders(m_fTree.FolderSelected);
        }

        private void DoSearch_Click(object sender, System.EventArgs e)
        {
            Query();
        }

        private void Search_KeyPress(object sender, KeyPressEventArgs e)
        {
            // check for return key. Filter the results if so
            if (e.KeyChar == '\r')
            {
                Query();
            }
        }

        private void HelpLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(Resource.WebSearchPanelHelp);
        }
        #endregion

        #region Query Functions

        /// <summary>
        /// If search Term length is greater than 0, then issue query to GDS to retreive attachment attributes.
        /// Otherwise remove all data that are result of the last query
        /// </summary>
        private void Query()
        {
            string str = Search.Text.Trim();
            // Text that is only whitespace counts as empty and clears the filter.
            if (str.Length > 0)
            {
                QueryToGDS();
            }
            else
            {
                m_fData = null;
                m_fStatus = FilterStatus.Unfilter;
                // Restores the " (n items )" labels that UpdateTree replaced with match counts.
                InitializeFolderView();
                UpdateTable();
            }
        }


        /// <summary>
        /// With the help of GdsDataRetrieve class, data from GDS are retrieved. Since cached data are queried, 
        /// the processing delay would be negligible. However, if index is being updated, the processing will take much longer
        /// In order to control UI, UI ProgressInfo class is shown and the form is disabled during the query 
        /// </summary>
        private void QueryToGDS()
        {
            GdsDataRetrieve gds = new GdsDataRetrieve();
            bool ok = gds.InitQuery(GetQueryString());
            if (ok)
            {
                // The form stays disabled during the loop because DoEvents lets user input
                // through. Otherwise clicks could start another query or change the selection
                // mid-query.
                Enabled = false;
                UpdateResultLabel();
                ProgressInfo status = new ProgressInfo();
                status.Show();
                status.Refresh();
                bool nextQuery = false;
                int nItemRead, nMaxItems;
                do
                {
                    // Each call fetches one more page. The loop ends when the results are
                    // exhausted, when too many empty pages arrive in a row, or when the user stops
                    // it.
                    nextQuery = gds.Query(out nItemRead, out nMaxItems);
                    System.Windows.Forms.Application.DoEvents();
                    nextQuery |= status.IsStopped;
                    status.Max = nMaxItems;
                    status.Val = nItemRead;
                } while (!nextQuery);
                
                status.Close();

                FileItem[] files = gds.Retrieve();
                GenerateFilterData(files);
                // A stopped search keeps the pages received so far and is reported as partial.
                m_fStatus = status.IsStopped ? FilterStatus.PartialFiltered : FilterStatus.Filtered;
                
                Enabled = true;
                UpdateTable();
            }
            else
            {
                // InitQuery fails only when no search URL was found in the registry.
                Log.LogInfoH("GDS Not available to retrieve the data");
                MessageBox.Show("GDS Not available","Error",MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prepare query string so that extra data(that is used to identify item) are concatanated.
        /// </summary>
        private string GetQueryString()
        {
            string str = Search.Text;
            // GdsKeyEntry is appended as a required term.
            str += " +" + Resource.GdsKeyEntry;
            // Escaping runs before spaces become '+'. This way every '+', including the one added
            // above, turns into %2B, and only word separators become a literal '+'. For example,
            // "a -b" gives "a+%2Db+%2B" followed by the key.
            str = str.Replace("\"","%22");
            str = str.Replace("-","%2D");
            str = str.Replace("+","%2B");
            str = str.Trim();
            str = str.Replace(" ","+");
            return str;
        }
        #endregion

        #region FilterData Generator
        /// <summary>
        /// Initialize and fill the sorted list with all data retrieved from GDS. These data are used to
        /// reconstruct the structure of the data content of the table. When the data is generated, call UpdateTable()
        /// </summary>
        private void GenerateFilterData(FileItem[] items)
        {
            // The lists are rebuilt on every query, so earlier results never carry over. Every
            // known folder gets a list, even if empty, so a folder with no hits shows no rows
            // rather than all of them.
            m_fData = GenerateFoldersKeys();
            AddItems(items);
            UpdateTree();
        }

        /// <summary>
        /// Set the UI treeView counte msg(this is the additional data that appear in front of 
        /// the folder name).
        /// </summary>
        private void UpdateTree()
        {
            for (int i = 0; i < m_iFolders.Length; i++)
            {
                string key = IndexFolder.GetFolderKey(m_iFolders[i].Folder);
                SortedList fData = (SortedList)m_fData[key];
                int count = CountItems(m_iFolders[i], fData);
                // The second argument is true only when the folder has at least one match.
                m_fTree[m_iFolders[i].Folder,(count > 0)] = " (" + count.ToString() + " matches )";
            }
        }

        /// <summary>
        /// The return value is the number of matching attachments from actual items persistent.
        /// In otherwords this is the return value after matching the cached items with GDS's selection
        /// </summary>
        /// <param name="iFolder">This is the actual folder to count the attachments</param>
        /// <param name="items">The attachment keys selected by GDS for this folder</param>
        /// <returns>The count of filtered attachments</returns>
        private int CountItems(IndexFolder iFolder, SortedList items)
        {
            int count = 0;
            if (items != null)
            {
                foreach (string ID in items.Keys)
                {
                    string Url = (string)items[ID];
                    if (Url != null)
                    {
                        IndexItem iItem = iFolder[Url];
                        if (iItem != null)
                        {
                            // Url holds the entry ID stored by AddItems. Cutting its length from
                            // the key leaves the file name.
                            string file = ID.Substring(Url.Length);
                            foreach (string attach in iItem.Attachments)
                            {
                                if (file == attach)
                                {
                                    count++; 
                                    // The break counts each key once, even if the item lists the
                                    // same file name twice.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Retrieve all the file items and parse the data to see whether they are included in sorted list
        /// for the folders
        /// </summary>
        private void AddItems(FileItem[] items)
        {
            foreach (FileItem item in items)
            {
                string folderKey;
                string entryID;
                // Results whose folder key is not one of the known folders are dropped.
                IndexFolder.GetIDFromGDS(item.url, out folderKey, out entryID);
                SortedList fileList = (SortedList)m_fData[folderKey];
                if (fileList != null)
                {
                    // GDS wraps matched text in <b> tags. These are removed so the name matches
                    // the stored attachment name.
                    string fileName = item.fileName.Replace("<b>","");
                    fileName = fileName.Replace("</b>","");
                    string key = entryID + fileName;
                    // Guards against duplicates, since SortedList.Add throws on an existing key.
                    if (!fileList.ContainsKey(key))
                    {
                        fileList.Add(key, entryID);
                    }
                }
            }
        }

        private SortedList GenerateFoldersKeys()
        {
            SortedList Folders = new SortedList(m_iFolders.Length);
            foreach (IndexFolder folder in m_iFolders)
            {
                string key = IndexFolder.GetFolderKey(folder.Folder);
                // Folders that share a key share a single list.
                if (!Folders.ContainsKey(key))
                {
                    Folders.Add(key,new SortedList());
                }
            }
            return Folders;
        }
        #endregion

	}
}
