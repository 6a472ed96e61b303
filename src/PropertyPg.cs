/*
 * Provides the Outlook options tab for attachment indexing as a user control that also implements
 * PropertyPage. On Load it fills a folder tree through FolderTree, copies the stored settings from
 * Resource into the checkboxes and text boxes, and selects the saved folders. Each user edit sets
 * Dirty, whose setter notifies the page site so the host can offer Apply. Apply writes the
 * controls back to Resource and restarts the Indexer so the new settings take effect. Load has to
 * run before Apply, because Apply reads the folder tree that Load creates.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GdsAttachments
{
    using System.Diagnostics;
    public class PropertyPg : System.Windows.Forms.UserControl, PropertyPage
    {
        System.Windows.Forms.GroupBox groupBox1;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.TreeView FolderTreeView;
        System.Windows.Forms.Label InfoLabel;
        System.Windows.Forms.CheckBox DoHtml;
        private System.Windows.Forms.CheckBox DoText;
        private System.Windows.Forms.CheckBox DoWord;
        private System.Windows.Forms.CheckBox EnableIndexing;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox ExtensionsToRemove;
        private System.Windows.Forms.ToolTip Tip;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox ExtensionsToIgnore;
        private System.Windows.Forms.ImageList FolderImages;
        private LinkLabel HelpLabel;
        /// <summary>
        /// Created in PropertyPg_Load and null until then, so Apply depends on the page having
        /// loaded.
        /// </summary>
        private FolderTree m_tFolder = null;
        private Microsoft.Office.Interop.Outlook.Application m_app;
        /// <summary>
        /// May be null; Apply then only saves the settings and starts or stops nothing.
        /// </summary>
        private Indexer m_indexer;
        /// <summary>
        /// Read by the host through Dirty; changing it through the property also raises the site
        /// notification.
        /// </summary>
        private bool m_isDirty; // dirty flag
        /// <summary>
        /// Filled lazily by PageSite and kept once found.
        /// </summary>
        private PropertyPageSite m_ppSite = null; // PropertyPageSite object

        public PropertyPg(Microsoft.Office.Interop.Outlook.Application app, Indexer indexer)
        {
            // Runs first because it creates every control that the rest of the class reads or
            // wires up.
            InitializeComponent();
            this.m_app = app;
            this.m_indexer = indexer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropertyPg));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.FolderTreeView = new System.Windows.Forms.TreeView();
            this.FolderImages = new System.Windows.Forms.ImageList(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.DoHtml = new System.Windows.Forms.CheckBox();
            this.DoText = new System.Windows.Forms.CheckBox();
            this.DoWord = new System.Windows.Forms.CheckBox();
            this.EnableIndexing = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.ExtensionsToRemove = new System.Windows.Forms.TextBox();
            this.Tip = new System.Windows.Forms.ToolTip(this.components);
            this.ExtensionsToIgnore = new System.Windows.Forms.TextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.HelpLabel = new System.Windows.Forms.LinkLabel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.InfoLabel);
            this.groupBox1.Controls.Add(this.FolderTreeView);
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(392, 256);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Folder To Index";
            // 
            // InfoLabel
            // 
            this.InfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.InfoLabel.Location = new System.Drawing.Point(16, 104);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(352, 24);
            this.InfoLabel.TabIndex = 1;
            this.InfoLabel.Text = "Searching Folders ...";
            this.InfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FolderTreeView
            // 
            this.FolderTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderTreeView.ImageList = this.FolderImages;
            this.FolderTreeView.Location = new System.Drawing.Point(3, 16);
            this.FolderTreeView.Name = "FolderTreeView";
            this.FolderTreeView.Size = new System.Drawing.Size(381, 232);
            this.FolderTreeView.TabIndex = 0;
            this.Tip.SetToolTip(this.FolderTreeView, "Check the folder to index");
            // 
            // FolderImages
            // 
            this.FolderImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.FolderImages.ImageSize = new System.Drawing.Size(18, 14);
            this.FolderImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("FolderImages.ImageStream")));
            this.FolderImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.DoHtml);
            this.groupBox2.Controls.Add(this.DoText);
            this.groupBox2.Controls.Add(this.DoWord);
            this.groupBox2.Location = new System.Drawing.Point(8, 296);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(392, 40);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "File Type for  GDS Indexing";
            // 
            // DoHtml
            // 
            this.DoHtml.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DoHtml.Checked = true;
            this.DoHtml.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DoHtml.Location = new System.Drawing.Point(248, 16);
            this.DoHtml.Name = "DoHtml";
            this.DoHtml.Size = new System.Drawing.Size(112, 16);
            this.DoHtml.TabIndex = 2;
            this.DoHtml.Text = "Html (.htm, .html)";
            this.DoHtml.CheckedChanged += new System.EventHandler(this.DoHtml_CheckedChanged);
            // 
            // DoText
            // 
            this.DoText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DoText.Checked = true;
            this.DoText.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DoText.Location = new System.Drawing.Point(136, 16);
            this.DoText.Name = "DoText";
            this.DoText.Size = new System.Drawing.Size(80, 16);
            this.DoText.TabIndex = 1;
            this.DoText.Text = "Text (.txt)";
            this.DoText.CheckedChanged += new System.EventHandler(this.DoText_CheckedChanged);
            // 
            // DoWord
            // 
            this.DoWord.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.DoWord.Checked = true;
            this.DoWord.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DoWord.Location = new System.Drawing.Point(8, 16);
            this.DoWord.Name = "DoWord";
            this.DoWord.Size = new System.Drawing.Size(88, 16);
            this.DoWord.TabIndex = 0;
            this.DoWord.Text = "Word (.doc)";
            this.DoWord.CheckedChanged += new System.EventHandler(this.DoWord_CheckedChanged);
            // 
            // EnableIndexing
            // 
            this.EnableIndexing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.EnableIndexing.Location = new System.Drawing.Point(16, 336);
            this.EnableIndexing.Name = "EnableIndexing";
            this.EnableIndexing.Size = new System.Drawing.Size(216, 16);
            this.EnableIndexing.TabIndex = 2;
            this.EnableIndexing.Text = "Enable Gds Attachments Indexing";
            this.EnableIndexing.CheckedChanged += new System.EventHandler(this.EnableIndexing_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox3.Controls.Add(this.ExtensionsToRemove);
            this.groupBox3.Location = new System.Drawing.Point(8, 256);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 40);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Extension to remove";
            // 
            // ExtensionsToRemove
            // 
            this.ExtensionsToRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.ExtensionsToRemove.Location = new System.Drawing.Point(8, 16);
            this.ExtensionsToRemove.Name = "ExtensionsToRemove";
            this.ExtensionsToRemove.Size = new System.Drawing.Size(184, 20);
            this.ExtensionsToRemove.TabIndex = 0;
            this.ExtensionsToRemove.Text = "";
            this.Tip.SetToolTip(this.ExtensionsToRemove, "List the extension to remove (such as .bin ) separate by a space.");
            this.ExtensionsToRemove.TextChanged += new System.EventHandler(this.ExtensionsToRemove_TextChanged);
            // 
            // ExtensionsToIgnore
            // 
            this.ExtensionsToIgnore.Location = new System.Drawing.Point(8, 16);
            this.ExtensionsToIgnore.Name = "ExtensionsToIgnore";
            this.ExtensionsToIgnore.Size = new System.Drawing.Size(176, 20);
            this.ExtensionsToIgnore.TabIndex = 0;
            this.ExtensionsToIgnore.Text = "";
            this.Tip.SetToolTip(this.ExtensionsToIgnore, "List of extension to ignore, separate by a space (for intance .tmp  )");
            this.ExtensionsToIgnore.TextChanged += new System.EventHandler(this.ExtensionsToIgnore_TextChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox4.Controls.Add(this.ExtensionsToIgnore);
            this.groupBox4.Location = new System.Drawing.Point(208, 256);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(192, 40);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "File Extension to ignore";
            // 
            // HelpLabel
            // 
            this.HelpLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.HelpLabel.Location = new System.Drawing.Point(336, 336);
            this.HelpLabel.Name = "HelpLabel";
            this.HelpLabel.Size = new System.Drawing.Size(56, 16);
            this.HelpLabel.TabIndex = 5;
            this.HelpLabel.TabStop = true;
            this.HelpLabel.Text = "Help";
            this.HelpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.HelpLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(HelpLabel_LinkClicked);
            // 
            // PropertyPg
            // 
            this.Controls.Add(this.HelpLabel);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.EnableIndexing);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "PropertyPg";
            this.Size = new System.Drawing.Size(408, 384);
            this.Load += new System.EventHandler(this.PropertyPg_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


        #region PropertyPage interface implementation

        // PropertyPage public function implementation
        public void Apply()
        {
            // Iterate over the folder tree seeing which folder nodes are selected
            MAPIFolder[] folders = m_tFolder.FolderSelected;


            // Stores the checked folders as EntryID/StoreID pairs in the XML settings file; the
            // lines after it each write one registry value.
            Resource.SetFolders(folders);
            Resource.IsEnabled = EnableIndexing.Checked;
            Resource.IndexWord = DoWord.Checked;
            Resource.IndexText = DoText.Checked;
            Resource.IndexHtml = DoHtml.Checked;
            Resource.ExtensionToRemove = ExtensionsToRemove.Text;
            Resource.ExtensionToIgnore = ExtensionsToIgnore.Text;


            // End comes before Start so a running indexer is stopped and restarted with the new
            // settings; when indexing is disabled it stays stopped.
            if (m_indexer != null)
            {
                m_indexer.End();
                if (Resource.IsEnabled)
                    m_indexer.Start();
            }
            // Clearing the flag through the property also notifies the site, so the host treats
            // the page as saved.
            this.Dirty = false;
        }
        public void GetPageInfo(
            ref string help,
            ref int helpIndex)
        {
            // Fixed values handed back to the host; the Help link on the page opens the web page
            // from Resource instead.
            help = "nothing.hlp";
            helpIndex = 102;
        }

        #endregion

        #region New property and methods

        // boolean "Dirty" property to set/get the page state
        public bool Dirty
        {
            get { return m_isDirty; }
            set
            {
                // Stored before the notification, so the host sees the new value if it queries the
                // page in response.
                m_isDirty = value;
                // notify Outlook the page state changed
                if (this.PageSite != null)
                    this.PageSite.OnStatusChange();
            }
        }

        // get the property page site
        private PropertyPageSite PageSite
        {
            get
            {
                // The lookup runs only while no site is cached, so after a failure it is tried
                // again on the next access.
                if (m_ppSite == null)
                {
                    try
                    {
                        Type stubType = typeof(Object);
                        // Builds the Forms assembly path from mscorlib's code base on the
                        // assumption that both sit in the same framework folder, e.g.
                        // ".../mscorlib.dll" becomes ".../System.Windows.Forms.dll".
                        string assemblyCodeBase = System.Text.RegularExpressions.Regex.Replace(
                            stubType.Assembly.CodeBase,
                            "mscorlib.dll",
                            "System.Windows.Forms.dll");
                        // Drops the file URI prefix so GetAssemblyName receives a plain file path.
                        assemblyCodeBase = System.Text.RegularExpressions.Regex.Replace(
                            assemblyCodeBase,
                            "file:///", "");
                        string fullAssemblyName = System.Reflection.AssemblyName.GetAssemblyName(
                            assemblyCodeBase).FullName;
                        // UnsafeNativeMethods is internal to Windows Forms, so it is reached only
                        // by its assembly-qualified name through reflection.
                        Type unsafeNativeMethodsType = Type.GetType(System.Reflection.Assembly.CreateQualifiedName(
                            fullAssemblyName,
                            "System.Windows.Forms.UnsafeNativeMethods"));
                        Type ioleObjectType = unsafeNativeMethodsType.GetNestedType(
                            "IOleObject");
                        System.Reflection.MethodInfo methodInfo = ioleObjectType.GetMethod(
                            "GetClientSite");

                        // Invoking the OLE interface's GetClientSite on this control returns the
                        // site the host attached; the cast below relies on that site implementing
                        // PropertyPageSite.
                        object retParm = methodInfo.Invoke(
                            this,
                            null);
                        m_ppSite = (PropertyPageSite)retParm;
                    }
                    catch (System.Exception)
                    {
                        // Under Mono neither the code base nor UnsafeNativeMethods is there: the
                        // page has no site, so setting Dirty only records the state.
                    }
                }
                return m_ppSite;
            }
        }

        #endregion

        #region Propety to get the tab caption

        /// <summary>
        /// The returned text becomes the tab title; the DispId attribute exposes it to the COM host
        /// under that fixed id.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-518)]
        public string Caption
        {
            get { return "Gds Attachments Index"; }
        }

        #endregion


        #region Event handleres

        private void PropertyPg_Load(object sender, System.EventArgs e)
        {
            MAPIFolder[] folders;

            // Its events report each folder found during the search and each change to the checked
            // folders.
            m_tFolder = new FolderTree(m_app, FolderTreeView);
            m_tFolder.OnNewFolder += new FolderTree.NewFolder(OnUpdateFolders);
            m_tFolder.OnSelectionChanged += new FolderTree.SelectionChanged(OnFolderSelectionChanged);
            // Load the folder tree 
            m_tFolder.Search();
            // Setting these controls raises their change handlers, which mark the page dirty; it
            // is marked clean again once loaded.
            DoWord.Checked = Resource.IndexWord;
            DoText.Checked = Resource.IndexText;
            DoHtml.Checked = Resource.IndexHtml;
            EnableIndexing.Checked = Resource.IsEnabled;
            ExtensionsToRemove.Text = Resource.ExtensionToRemove;
            ExtensionsToIgnore.Text = Resource.ExtensionToIgnore;
            // Hidden only after the search, since OnUpdateFolders writes progress into this label
            // while folders are found.
            InfoLabel.Hide();

            // Saved folders come from the XML file; when no file exists, GetFolders selects every
            // folder.
            folders = Resource.GetFolders(m_app.GetNamespace("MAPI"));
            m_tFolder.FolderSelected = folders;
            Dirty = false;
        }


        private void OnUpdateFolders(MAPIFolder folder)
        {
            // Refresh repaints the label immediately instead of waiting for the next paint pass,
            // so progress shows during the search.
            this.InfoLabel.Text = "Searching Folders :" + folder.Name;
            InfoLabel.Refresh();
        }

        private void OnFolderSelectionChanged(MAPIFolder folder)
        {
            // Any change to the checked folders marks the page dirty; the folder argument is not
            // used.
            Dirty = true;
        }
        private void DoWord_CheckedChanged(object sender, System.EventArgs e)
        {
            Dirty = true;
        }

        private void DoText_CheckedChanged(object sender, System.EventArgs e)
        {
            Dirty = true;
        }

        private void DoHtml_CheckedChanged(object sender, System.EventArgs e)
        {
            Dirty = true;
        }

        private void EnableIndexing_CheckedChanged(object sender, System.EventArgs e)
        {
            Dirty = true;
        }

        private void ExtensionsToRemove_TextChanged(object sender, System.EventArgs e)
        {
            // Fires on every keystroke, so typing marks the page dirty at once; the text is saved
            // only when Apply runs.
            Dirty = true;
        }

        private void ExtensionsToIgnore_TextChanged(object sender, System.EventArgs e)
        {
            Dirty = true;
        }

        private void HelpLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the address built by Resource with the shell's default handler.
            System.Diagnostics.Process.Start(Resource.WebPropertyPageHelp);
        }



        #endregion
    }
}
