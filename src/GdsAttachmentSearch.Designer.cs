namespace GdsAttachments
{
    partial class GdsAttachmentSearch
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GdsAttachmentSearch));
            this.FoldersView = new System.Windows.Forms.TreeView();
            this.FolderImages = new System.Windows.Forms.ImageList(this.components);
            this.tip = new System.Windows.Forms.ToolTip(this.components);
            this.Table = new System.Windows.Forms.DataGrid();
            this.Search = new System.Windows.Forms.TextBox();
            this.DoSearch = new System.Windows.Forms.Button();
            this.SelectAll = new System.Windows.Forms.Button();
            this.SelectNone = new System.Windows.Forms.Button();
            this.ResultLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.HelpLabel = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.Table)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // FoldersView
            // 
            this.FoldersView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.FoldersView.ImageList = this.FolderImages;
            this.FoldersView.Location = new System.Drawing.Point(16, 24);
            this.FoldersView.Name = "FoldersView";
            this.FoldersView.Size = new System.Drawing.Size(280, 464);
            this.FoldersView.TabIndex = 1;
            this.tip.SetToolTip(this.FoldersView, "Select folders to display the result for");
            // 
            // FolderImages
            // 
            this.FolderImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.FolderImages.ImageSize = new System.Drawing.Size(18, 14);
            this.FolderImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("FolderImages.ImageStream")));
            this.FolderImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tip
            // 
            this.tip.AutoPopDelay = 5000;
            this.tip.InitialDelay = 50;
            this.tip.ReshowDelay = 100;
            // 
            // Table
            // 
            this.Table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Table.DataMember = "";
            this.Table.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.Table.Location = new System.Drawing.Point(312, 64);
            this.Table.Name = "Table";
            this.Table.ReadOnly = true;
            this.Table.Size = new System.Drawing.Size(424, 432);
            this.Table.TabIndex = 4;
            this.tip.SetToolTip(this.Table, "Double Click to open the item");
            this.Table.DoubleClick += new System.EventHandler(this.Table_DoubleClick);
            // 
            // Search
            // 
            this.Search.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Search.Location = new System.Drawing.Point(320, 24);
            this.Search.Name = "Search";
            this.Search.Size = new System.Drawing.Size(368, 20);
            this.Search.TabIndex = 2;
            this.Search.Text = "";
            this.Search.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Search_KeyPress);
            // 
            // DoSearch
            // 
            this.DoSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DoSearch.BackColor = System.Drawing.Color.White;
            this.DoSearch.Image = ((System.Drawing.Image)(resources.GetObject("DoSearch.Image")));
            this.DoSearch.Location = new System.Drawing.Point(696, 24);
            this.DoSearch.Name = "DoSearch";
            this.DoSearch.Size = new System.Drawing.Size(32, 24);
            this.DoSearch.TabIndex = 3;
            this.DoSearch.Click += new System.EventHandler(this.DoSearch_Click);
            // 
            // SelectAll
            // 
            this.SelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SelectAll.Location = new System.Drawing.Point(48, 488);
            this.SelectAll.Name = "SelectAll";
            this.SelectAll.Size = new System.Drawing.Size(72, 24);
            this.SelectAll.TabIndex = 7;
            this.SelectAll.Text = "Select All";
            this.SelectAll.Click += new System.EventHandler(this.SelectAll_Click);
            // 
            // SelectNone
            // 
            this.SelectNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SelectNone.Location = new System.Drawing.Point(144, 496);
            this.SelectNone.Name = "SelectNone";
            this.SelectNone.Size = new System.Drawing.Size(80, 24);
            this.SelectNone.TabIndex = 8;
            this.SelectNone.Text = "Select None";
            this.SelectNone.Click += new System.EventHandler(this.SelectNone_Click);
            // 
            // ResultLabel
            // 
            this.ResultLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ResultLabel.Location = new System.Drawing.Point(320, 496);
            this.ResultLabel.Name = "ResultLabel";
            this.ResultLabel.Size = new System.Drawing.Size(360, 32);
            this.ResultLabel.TabIndex = 10;
            this.ResultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.SelectAll});
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 520);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Folders Selection";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Location = new System.Drawing.Point(312, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(424, 48);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "GDS Search";
            // 
            // HelpLabel
            // 
            this.HelpLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.HelpLabel.Location = new System.Drawing.Point(680, 504);
            this.HelpLabel.Name = "HelpLabel";
            this.HelpLabel.Size = new System.Drawing.Size(56, 16);
            this.HelpLabel.TabIndex = 8;
            this.HelpLabel.TabStop = true;
            this.HelpLabel.Text = "Help";
            this.HelpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.HelpLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HelpLabel_LinkClicked);
            // 
            // GdsAttachmentSearch
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(744, 534);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.ResultLabel,
            this.SelectNone,
            this.DoSearch,
            this.Search,
            this.FoldersView,
            this.Table,
            this.groupBox1,
            this.groupBox2,
            this.HelpLabel});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GdsAttachmentSearch";
            this.Text = "Gds Attachment Search";
            this.Closed += new System.EventHandler(this.GdsAttachmentSearch_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.Table)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
