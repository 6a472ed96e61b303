using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;

using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments
{
	/// <summary>Form that allow the the progression of the indexing the Outlook folders
	/// It is also the object that drive the menu associated with this task</summary>
	public class InfoForm : System.Windows.Forms.Form
	{
		public delegate void  Click();
		public delegate void  Abort();
		public delegate void  Pause( int nMin);
		// Delegate call for the info form

		/// <summary>Constructor</summary>
		public InfoForm()
		{
			InitializeComponent();
		}

		// Destructor
		~InfoForm() {	IconNotifier.Visible = false; }

		/// <summary>Update the Abort delegate</summary>
		public Abort OnAbort
		{
			set { m_onAbort = value;}
		}

		/// <summary>Update the Pause delegate</summary>
		public Pause OnPause
		{
			set { m_onPause = value;}
		}

		/// <summary>Update the click delegate</summary>
		public Click OnClick
		{
			set { m_onClick = value;}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InfoForm));
			this.IconNotifier = new System.Windows.Forms.NotifyIcon(this.components);
			this.Menu = new System.Windows.Forms.ContextMenu();
			this.StopIndexing = new System.Windows.Forms.MenuItem();
			this.Pause15 = new System.Windows.Forms.MenuItem();
			this.HelpButton = new System.Windows.Forms.MenuItem();
			// 
			// IconNotifier
			// 
			this.IconNotifier.ContextMenu = this.Menu;
			this.IconNotifier.Icon = ((System.Drawing.Icon)(resources.GetObject("IconNotifier.Icon")));
			this.IconNotifier.Text = "Monitoring";
			this.IconNotifier.Visible = true;
			this.IconNotifier.DoubleClick += new System.EventHandler(this.IconNotifier_Click);
			// 
			// Menu
			// 
			this.Menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.StopIndexing,
																				 this.Pause15,
																				 this.HelpButton});
			// 
			// StopIndexing
			// 
			this.StopIndexing.Index = 0;
			this.StopIndexing.Text = "Stop Indexing";
			this.StopIndexing.Click += new System.EventHandler(this.StopIndexing_Click);
			// 
			// Pause15
			// 
			this.Pause15.Index = 1;
			this.Pause15.Text = "Pause Indexing for 15 min";
			this.Pause15.Click += new System.EventHandler(this.Pause15_Click);
			// 
			// HelpButton
			// 
			this.HelpButton.Index = 2;
			this.HelpButton.Text = "Help";
			this.HelpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// InfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(138, 36);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "InfoForm";
			this.Text = "Gds  Attchments Indexing Progress Status";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

		}
        #endregion

		/// <summary>The folder processing in progress</summary>
		public Outlook.MAPIFolder Folder
		{
			set
			{
				if( value != null )
				{
					m_fName = value.FullFolderPath;
					// The +1 avoids dividing by zero for an empty folder. For example, with 9
					// items, 9 done shows 90%.
					m_numItems = value.Items.Count + 1;
				}
				else
				{
					m_fName = null;
				}

				// The counter resets whenever the folder changes, including to null, before the
				// text is built from it.
				m_itemsDone = 0;
				IconNotifier.Text = IconNotifierText;
			}

		}

		/// <summary>Pause the execution</summary>
		public bool IsPaused
		{
			set 
			{
				m_isPaused = value;

				IconNotifier.Text = IconNotifierText;

				// If we are in pause mode , disable the Pause button
				Pause15.Enabled = !value;
			}
			get { return m_isPaused; }
		}

		/// <summary>Increase the value of number of Item preocessed</summary>
		public void IncItemsDone() 
		{
			m_itemsDone += 1;
			IconNotifier.Text = IconNotifierText;
		}

		/// <summary>Close the icon notifier</summary>
		public void CloseNotifier()
		{
			IconNotifier.Visible = false;
		}


	/// <summary> Stop indexing is requested from the tray menu</summary>
	private void StopIndexing_Click(object sender, System.EventArgs e)
	{
		// While no handler is set, the menu item does nothing.
		if( m_onAbort != null )
		{
			m_onAbort();
		}
	}
		
	/// <summary> Pause for 15 minutes is requested from the tray menu</summary>
	private void Pause15_Click(object sender, System.EventArgs e)
	{
		// We want to enter in pause mode, read the delay
		if(  m_onPause != null )
		{
			// The pause length is fixed at 15 minutes to match the menu label.
			m_onPause( 15  );
		}
	}

	/// <summary> Help HTML page is requested </summary>
	private void HelpButton_Click(object sender, System.EventArgs e)
	{
		Process.Start( Resource.WebTrayIconHelp );
	}

	/// <summary> Double Click on the system tray icon</summary>
	private void IconNotifier_Click(object sender, System.EventArgs e)
	{
		if( m_onClick != null )
		{
			m_onClick();
		}
	}


		/// <summary>The text dispplayed in front of the System tray
		/// Text is clipped to avoid too large string</summary>
		private string IconNotifierText
		{
			get
			{
				string str = "Monitoring";

				if( m_fName != null ) {	str = m_fName; }

				if( m_isPaused )
				{
					str += " [Paused]";
				}
				else if( m_numItems > 0 && m_fName != null )
				{
					// Integer division is used, and the result is capped at 100 in case more items
					// are done than were counted.
					int percentDone = (m_itemsDone * 100) / m_numItems;

					if( percentDone > 100 ) percentDone = 100;

					str = str + " (" + percentDone.ToString() + "%)";
				}

				// NotifyIcon.Text must be shorter than 64 characters, otherwise setting it throws.
				return Clip( str );
			}

		}

		/// <summary>Limit the length of the file name to the MaxTextLen value</summary>
		/// <param name="text">the text to clip</param>
		/// <returns></returns>
		private string Clip( string text )
		{
			string outText = text;
		
			if( text.Length >= MaxTextLen )
			{
				// Clip the file name to the increase the tooltip
				string trail = "...";
				// The result is at most 63 characters. For example, 70 characters gives startIndex
				// 10, keeping 60 characters plus "...".
				int startIndex = trail.Length + text.Length - MaxTextLen + 1;

				outText = trail + text.Substring( startIndex );
			}

			return outText;
		}

		/// <summary>Maximum length fo the file name</summary>
		private const int MaxTextLen = 64;

		/// <summary>Status of the pause request</summary>
		private bool m_isPaused = false;

		/// <summary>The Number of item done</summary>
		private int  m_itemsDone;
		/// <summary>The File name in progress</summary>
		private string m_fName=null;
		/// <summary>The total number of item to process</summary>
		private int m_numItems;
		/// <summary>Action associated with the menu</summary>
		private Abort m_onAbort;
		/// <summary>Action associated with the menu</summary>
		private Click m_onClick;
		/// <summary>Action associated with the menu</summary>
		private Pause m_onPause;

		/// <summary> Required designer variable.</summary>
		private System.ComponentModel.IContainer components;

		/// <summary>The system notifier </summary>
		private System.Windows.Forms.NotifyIcon IconNotifier;
		/// <summary>The tray menu</summary>
		private System.Windows.Forms.ContextMenu Menu;
		/// <summary>Menu Item</summary>
		private System.Windows.Forms.MenuItem StopIndexing;
		/// <summary>Menu Item</summary>
		private System.Windows.Forms.MenuItem Pause15;
		/// <summary>Menu Item</summary>
		private System.Windows.Forms.MenuItem HelpButton;
	}
}
