/*
 * Shows the mail folders of Outlook's MAPI namespace as a clickable selection tree inside a given
 * TreeView. Search builds the tree recursively. Each added folder's node is recorded in m_nodeMap
 * under its EntryID+StoreID key, and the node is reported through OnNewFolder. A node's selection
 * state lives in its image index (1 selected, 0 not). Clicks toggle that state and raise
 * OnSelectionChanged, while FolderSelected reads or writes it for a whole set of folders.
 * m_ignoreNextClick keeps expand/collapse clicks from also toggling a node.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Drawing;


namespace GdsAttachments
{
	public class FolderTree
	{
		#region delegate def
		public delegate void NewFolder(MAPIFolder folder) ;
		public delegate void SelectionChanged(MAPIFolder folder) ;
		#endregion
		#region private members
		private Microsoft.Office.Interop.Outlook.Application m_app ;
		private TreeView  m_tree = null ;
		private NewFolder m_onNewFolder ;
		private SelectionChanged m_onSelectionChanged ;
		#endregion
		#region ctor
		public FolderTree(Microsoft.Office.Interop.Outlook.Application app, TreeView tView)
		{
			m_app = app ;
			m_tree = tView ;
			m_tree.Click +=new EventHandler(m_tree_Click);
			m_tree.BeforeCollapse +=new TreeViewCancelEventHandler(m_tree_BeforeCollapse);
			m_tree.BeforeExpand +=new TreeViewCancelEventHandler(m_tree_BeforeExpand);
		}
		#endregion
		#region Properties
		/// <summary>
		/// Both accessors walk the tree from Nodes[0], so Search must have built it first. The
		/// setter selects the listed folders and deselects every other folder node.
		/// </summary>
		public Microsoft.Office.Interop.Outlook.MAPIFolder[] FolderSelected 
		{
			get 
			{
				return GetFoldersSelected () ;
			}
			set
			{ 
				SetFolderSelected (value) ;
			}
		 }
		 /// <summary>
		 /// Built from m_nodeMap, so it holds only the mail folders added by the last Search, in
		 /// sorted key order rather than tree order.
		 /// </summary>
		 public Microsoft.Office.Interop.Outlook.MAPIFolder[] AllFolders
		 {
			 get 
			 {
				 MAPIFolder[] folders = new MAPIFolder[m_nodeMap.Keys.Count];
				 for (int i = 0 ; i < m_nodeMap.Keys.Count ; i++)
				 {
					TreeNode node = (TreeNode ) m_nodeMap.GetByIndex(i) ;
					folders[i] = (MAPIFolder) node.Tag ;
				 }
				 return folders ;
			 }
		 }
		 public NewFolder OnNewFolder
		 {
			 get 
			 {
				 return m_onNewFolder ;
			 }
			 set
			 {
				 m_onNewFolder = value ;
			 }
		 }
		 public SelectionChanged OnSelectionChanged
		 {
			 get 
			 {
				 return m_onSelectionChanged ;
			 }
			 set
			 {
				 m_onSelectionChanged = value ;
			 }
		 }
		 public Microsoft.Office.Interop.Outlook.Application Application
		 {
			 get 
			 {
				 return m_app ;
			 }
		 }
		 public TreeView Tree
		 {
			 get 
			 {
				 return m_tree ;
			 }
		 }
		 /// <summary>
		 /// Lets callers append a suffix to a folder's label. For a folder named "Inbox" whose
		 /// label is "Inbox (12)", the getter returns " (12)". The getter returns null for an
		 /// unmapped folder and ignores highlight. The setter rewrites the label as name plus
		 /// value, in red when highlighted and black otherwise.
		 /// </summary>
		 public string this [MAPIFolder folder, bool highlight]
		 {
			 get 
			 {
				 TreeNode node = (TreeNode ) m_nodeMap[FolderKey(folder)] ;
				 string sResult = null ;
				 if (node != null)
				 {
					 sResult = node.Text.Substring(folder.Name.Length) ;
				 }
				 return sResult ;
			 }
			 set
			 {
				 TreeNode node = (TreeNode) m_nodeMap[FolderKey(folder)] ;
				 if (node != null)
				 {
					 if (highlight)
						node.ForeColor = Color.Red ;
					 else
						node.ForeColor = Color.Black ;
			
					 node.Text = folder.Name + value ;
				 }
			 }
		 }
		#endregion
		#region public methods
		public void Search ()
		{
			NameSpace ns = m_app.GetNamespace("MAPI") ;
			CreateFolderTree(m_tree, ns) ;
		}
		#endregion
		#region private methods
		private void CreateFolderTree (TreeView fTree, NameSpace ns) 
		{
			// Replacing the map means lookups and AllFolders reflect only this build.
			m_nodeMap = new SortedList () ;
			TreeNode root = new TreeNode ("Outlook Folders") ;
			// The root has no folder, so selection reads and writes skip it.
			root.Tag = null ;
			fTree.Nodes.Add(root) ;
			TreeNode treeNode ;
			foreach (MAPIFolder folder in ns.Folders)
			{
				treeNode = AddNode(root, folder );
				// Children are scanned only under added nodes. A non-mail folder, or one that
				// threw, hides its whole subtree, including any mail folders beneath it.
				if (treeNode != null)
					AddChildren(treeNode, folder) ;
			}
			fTree.ExpandAll() ;
			// ExpandAll raises BeforeExpand, which sets the flag. Resetting it here keeps the
			// user's first click from being ignored.
			m_ignoreNextClick = false ;
		}
		private void AddChildren(TreeNode node, MAPIFolder folder)
		{
			TreeNode treeNode ;
			foreach (MAPIFolder  child in folder.Folders)
			{
				treeNode = AddNode(node, child);
				if (treeNode != null)
					AddChildren(treeNode, child) ;
			}
		}
		private TreeNode AddNode (TreeNode node, MAPIFolder folder)
		{
			TreeNode newNode = null ;
			try
			{
				// Only folders whose default item type is mail get a node. Any exception here is
				// logged and the folder is skipped, leaving the result null.
				if (folder.DefaultItemType == OlItemType.olMailItem)
				{
					newNode = new TreeNode(folder.Name) ;
					newNode.Tag = folder ;
					// The node is entered in the map before the OnNewFolder callback runs, so the
					// callback can already use the label indexer for this folder.
					m_nodeMap.Add (FolderKey(folder), newNode) ;
					node.Nodes.Add(newNode) ;
					if (m_onNewFolder != null)
						m_onNewFolder(folder) ;
					Log.LogInfoL("Folder Found " + folder.FullFolderPath );
				}
			}
			catch (System.Exception ex)
			{
				Log.LogInfoM("WARNING Folder skept since raised " + ex.Message );
			}
			return newNode ;
		}
		private MAPIFolder[] GetFoldersSelected () 
		{
			ArrayList sFolders = new ArrayList() ;
			GetFolders(m_tree.Nodes[0] , sFolders);
			MAPIFolder[] folders = new MAPIFolder[sFolders.Count] ;
			for (int i = 0 ; i < sFolders.Count ; i++)
				folders[i] = (MAPIFolder) sFolders[i] ;
			return folders ;
		}
		/// <summary>
		/// Depth-first, with a parent added before its children. A node counts as selected when its
		/// image index is 1, and tagless nodes are never returned.
		/// </summary>
		private void GetFolders (TreeNode node, ArrayList sFolders)
		{
			if (node != null)
			{
				if (IsSelected(node))
				{
					MAPIFolder folder = (MAPIFolder ) node.Tag ;
					if (folder != null)
					{
						sFolders.Add(folder);
						Log.LogInfoL("Folder Selected " + folder.FullFolderPath );
					}
				}
			}
			if (node != null)
			{
				foreach (TreeNode child in node.Nodes)
				{
					GetFolders(child , sFolders);
				}
			}
		}
		private void SetFolderSelected (MAPIFolder[] folders)
		{
			ArrayList folderList = new ArrayList (folders.Length) ;
			foreach (MAPIFolder folder in folders)
				folderList.Add(folder.EntryID+folder.StoreID) ;
			SetFolders(m_tree.Nodes[0], folderList) ;
		}
		private void SetFolders(TreeNode node, ArrayList folderList) 
		{
			if (node != null)
			{
				MAPIFolder folder = node.Tag as MAPIFolder ;
				if (folder != null)
				{
					bool bFound = folderList.Contains(folder.EntryID + folder.StoreID) ;
					Set(node, bFound) ;
				}
				foreach (TreeNode child in node.Nodes)
				{
					SetFolders(child, folderList) ;
				}
			}
		}

		private string FolderKey (MAPIFolder folder)
		{
			return folder.EntryID + folder.StoreID ;
		}
		#endregion
		#region events
		#region private members
		private SortedList m_nodeMap = null;
		private bool m_ignoreNextClick = false;
		#endregion
		private void m_tree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			// Clicking a node's expander also raises Click. The flag lets m_tree_Click skip
			// toggling for that click.
			m_ignoreNextClick = true;
		}

		private void m_tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			m_ignoreNextClick = true;
		}
		private void m_tree_Click(object sender, EventArgs e)
		{
			Point pt = m_tree.PointToClient( Cursor.Position) ;
			TreeNode node = m_tree.GetNodeAt(pt) ;
			if (node != null)
			{
				// A leaf has nothing to expand, so it is toggled even when the flag is set.
				if (!m_ignoreNextClick || 
					node.Nodes.Count == 0 )// Selected node is a leaf
				{
					// Change check box state
					InvertSelection(node) ;
					MAPIFolder folder = (MAPIFolder ) node.Tag ;
					if (m_onSelectionChanged != null &&
                        folder != null)
						m_onSelectionChanged(folder);
				}
			}
			// The flag covers only one click, so it is reset whatever the branch taken.
			m_ignoreNextClick = false ;
		}
		private bool IsSelected(TreeNode node)
		{
			return (node.ImageIndex == 1) ;
		}
		private void InvertSelection(TreeNode node )
		{
			if (IsSelected(node))
			{
				Deselect(node) ;
			}
			else
			{
				Select(node ) ;
			}
		}
		private void Set(TreeNode node, bool selected)
		{
			if (selected)
			{
				Select(node) ;
			}
			else
			{
				Deselect(node) ;
			}
		}

		/// <summary>
		/// Both indexes are set so the node's image does not change when it is the tree's selected
		/// node.
		/// </summary>
		private void Select(TreeNode node)
		{
			node.ImageIndex     = 1;
			node.SelectedImageIndex = 1;
		}

		private void Deselect(TreeNode node)
		{
			node.ImageIndex     = 0;
			node.SelectedImageIndex = 0;
		}
		#endregion
	}
}
