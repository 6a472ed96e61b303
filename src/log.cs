using System;
using System.IO;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments
{
	/// <summary>
	/// Just a statc class use to generate the INFO/DEBUG file used by the management interface
	/// </summary>
	public class Log
	{
		/// <summary>Log constructor, just take care about the log file size</summary>
		static Log()
		{
			// Logging is switched on or off once, here. Files are written only if DebugLevel was
			// above 0 when the class was first used.
			m_log   = false;
			if( Resource.DebugLevel > 0 )
			{
				m_log = true;
				
				try {
					// Delete the log file if it  is too large
					if( System.IO.File.Exists( Resource.LogFile)  )
					{
						// LogFileMaxSize is in megabytes. For example, 5 gives 5,242,880 bytes.
						int MaxSize = Resource.LogFileMaxSize * 1024 * 1024;

						System.IO.FileInfo finfo = new System.IO.FileInfo(Resource.LogFile );

						if( finfo.Length > MaxSize )
						{
							// The whole file is deleted rather than trimmed. The next write
							// creates a new one.
							System.IO.File.Delete( Resource.LogFile );
						}
					}
				
					// Log the input list Arguments
					Resource.LogInfo();
				}
				catch{}
			}	
		}

		/// <summary>Log the information for INFO LEVEL LOW </summary>
		/// <param name="info"></param>
		public static void LogInfoL( string info)
		{
			if( Resource.DebugLevel > 2 )
			{
				LogInfo( info );
			}
		}

		/// <summary>Log the information for INFO LEVEL MEDIUM </summary>
		/// <param name="info"></param>
		public static void LogInfoM( string info)
		{
			if( Resource.DebugLevel > 1 )
			{
				LogInfo( info );
			}
		}

		/// <summary>Log the information for INFO LEVEL HIGH </summary>
		/// <param name="info"></param>
		public static void LogInfoH( string info)
		{
			if( Resource.DebugLevel > 0 )
			{
				LogInfo( info );
			}
		}

		/// <summary>Log the information for INFO LEVEL VERY HIGH </summary>
		/// <param name="info"></param>
		public static void LogInfoV( string info)
		{
			// Levels are cumulative. For example, level 3 writes L, M and H messages, but V needs
			// level 5 or higher.
			if( Resource.DebugLevel > 4 )
			{
				LogInfo( info );
			}
		}

		/// <summary>Really log the information in the log file</summary>
		/// <param name="info">the info to log</param>
		private static void LogInfo( string info)
		{
			// Log in a file
			if( m_log )
			{ 
				// The file is opened and closed for each message, and AppendText creates it if
				// missing. Errors are not caught here, but the file is closed all the same.
				TextWriter writer = File.AppendText( Resource.LogFile ); 
				try
				{
					writer.Write( System.DateTime.Now.ToString() +" ");
					writer.WriteLine( info );
				}
				finally
				{
					writer.Close();
				}
			}
		}

		/// <summary>Actual state of the log fucntionality (Activated || Deactivated)</summary>
		static private bool m_log;
	}
}
