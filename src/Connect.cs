/*
 * Connects the add-in to Outlook through IDTExtensibility2 and drives its lifetime. OnConnection
 * creates the Indexer, runs Init and hooks the options-pages event. OnStartupComplete then adds a
 * temporary button to the Tools command bar, and each click of it opens the search form.
 * OnBeginShutdown stops the indexer and removes that button again. Init's result is kept in
 * m_fatalError, which decides whether the "Gds Indexing" options page is offered.
 */
using System;
using Microsoft.Office.Core;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;

namespace GdsAttachments
{
	[ProgId("GdsAttachments.Connect")]
	[Guid("9CA7CD5D-B670-4E84-AA77-127CA757D0F2")]
	public partial class Connect : IDTExtensibility2
	{				
		private const string ButtonName = "Gds Attachments Search...";
		private Microsoft.Office.Interop.Outlook.Application applicationObject;
		private Object addInInstance;
		private Microsoft.Office.Core.CommandBarButton attachmentsButton;
		private Indexer m_indexer = null;		
		/// <summary>
		/// True when Init reported a fatal error. The indexer object still exists, but the options
		/// page that would configure it is not added.
		/// </summary>
		private bool m_fatalError = false;

		public Connect()
		{	
		}

		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			applicationObject = (Microsoft.Office.Interop.Outlook.Application) application;
			addInInstance = addInInst;
			m_indexer = new Indexer(applicationObject) ;
			m_fatalError = Init() ;
			applicationObject.OptionsPagesAdd += new ApplicationEvents_11_OptionsPagesAddEventHandler(applicationObject_OptionsPagesAdd);

			// Connected after the host's start-up, the host does not call OnStartupComplete.
			if (connectMode != ext_ConnectMode.ext_cm_Startup)
			{
				OnStartupComplete(ref custom);
			}
		}

		public void OnStartupComplete(ref System.Array custom)
		{
			object missing = System.Reflection.Missing.Value;
			Microsoft.Office.Core.CommandBar commandBar = applicationObject.ActiveExplorer().CommandBars["Tools"] ;
			// The three Missing values leave Id, Parameter and Before at their defaults, and the
			// final true makes the control temporary.
			attachmentsButton = (Microsoft.Office.Core.CommandBarButton) commandBar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
			attachmentsButton.Caption = ButtonName;
			attachmentsButton.Click += new _CommandBarButtonEvents_ClickEventHandler(gdsAttachmentsButton_Click);
		}
		
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// The host itself calls OnBeginShutdown on a normal shutdown, so it is called here
			// only for other disconnects. This still stops the indexer and removes the button.
			if (disconnectMode != ext_DisconnectMode.ext_dm_HostShutdown)
			{
				OnBeginShutdown(ref custom);
			}

			applicationObject = null;
		}
		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}		
		
		public void OnBeginShutdown(ref System.Array custom)
		{
			if (m_indexer != null)
			{
				m_indexer.End();
			}

			Explorer expl = applicationObject.ActiveExplorer() ;
			if (expl != null)
			{
				Microsoft.Office.Core.CommandBar commandBar = expl.CommandBars["Tools"]  ;
				try
				{	
					// The button is found by its caption. A failure is shown to the user and does
					// not stop the rest of the shutdown.
					commandBar.Controls[ButtonName].Delete(System.Reflection.Missing.Value) ;
				}
				catch (System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message) ;
				}
			}
		}
		
		private void gdsAttachmentsButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
		{
			// Each click creates a new modeless form, so several search windows can be open at
			// once.
			GdsAttachmentSearch form = new GdsAttachmentSearch(applicationObject.GetNamespace("MAPI")) ;
			form.Show() ;
		}

		private void applicationObject_OptionsPagesAdd(PropertyPages Pages)
		{
			if (! m_fatalError)
			{
				PropertyPg page = new PropertyPg(applicationObject, m_indexer) ;
				Pages.Add(page,"Gds Indexing") ;
			}
		}

		/// <summary>
		/// Returns true on a fatal error and false on success. Pending unregistration and
		/// registration run first. The dump directory is then emptied and recreated, and the
		/// indexer starts only after all of this succeeds.
		/// </summary>
		private bool Init ()
		{
			bool bResult;
			if (Resource.UnregisterPlugIn)
			{
				bResult = GdsDataSender.Unregister() ;
				Log.LogInfoH ("Unregister Plug in returned " + bResult.ToString() ) ;

				// Cleared whatever Unregister returned, so unregistration is attempted only once.
				Resource.UnregisterPlugIn = false ;
			}
			if (Resource.RegisterPlugIn)
			{
				bResult = GdsDataSender.Register() ;
				Log.LogInfoH ("Register Plug in returned " + bResult.ToString() ) ;
				if (! bResult)
				{
					MessageBox.Show("Fatal Error : Gds Attachment Indexer Plug in can not be registered" , "fatal error", MessageBoxButtons.OK , MessageBoxIcon.Error) ;
					return true;
				}

				// Reached only after a successful Register. A failure returns before this line, so
				// the flag stays set and registration is retried on the next load.
				Resource.RegisterPlugIn = false ;
			}

			// Removing the directory and then recreating it gives each session an empty dump
			// directory. If the removal fails, the indexer is not started.
			bResult = IndexFolder.RemoveDir(Resource.DumpDirectory);
			if (! bResult)
			{
				MessageBox.Show("Fatal Error : can not clean temporary directory" , "Fatal Error", MessageBoxButtons.OK , MessageBoxIcon.Error) ;
				return true ;
			}

			System.IO.Directory.CreateDirectory(Resource.DumpDirectory) ;
					
			if (Resource.IsEnabled)
				m_indexer.Start() ;

			return false;
		}
	}
}
