// The host example: does Outlook's part and no more. It starts the GDS search stand-in on
// loopback, opens the Outlook stand-in over the mail folder given on the command line, loads the
// add-in as Outlook does at its start, runs the host's window, and shuts the add-in down when the
// window closes.
using System;
using Extensibility;
using GdsAttachments;
using GdsStandIn;

namespace GdsHost
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string port = Environment.GetEnvironmentVariable("GDS_PORT");
			SearchService gds = new SearchService();
			gds.Start(port == null ? 4664 : Convert.ToInt32(port));

			Microsoft.Office.Interop.Outlook.Application outlook =
				new Microsoft.Office.Interop.Outlook.Application(args.Length > 0 ? args[0] : "mail");
			Connect addIn = new Connect();
			Array custom = new object[0];
			addIn.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			addIn.OnStartupComplete(ref custom);

			// As WinForms does on Windows, an error in a window's event is shown and the host goes on.
			System.Windows.Forms.Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
			{
				System.Windows.Forms.MessageBox.Show(e.Exception.Message, "Error");
			};
			System.Windows.Forms.Application.Run(outlook.ActiveExplorer());

			addIn.OnBeginShutdown(ref custom);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			gds.Stop();
		}
	}
}
