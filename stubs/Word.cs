// Stand-in for Microsoft.Office.Interop.Word: opens a Word document and saves it as HTML by
// handing the conversion on to LibreOffice (soffice --headless --convert-to html).
// Only the members that the add-in calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	public enum WdSaveFormat
	{
		wdFormatFilteredHTML = 10
	}

	public class ApplicationClass
	{
		private Documents m_documents = new Documents();

		public bool Visible;

		public Documents Documents
		{
			get { return m_documents; }
		}

		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
		}
	}

	public class Documents
	{
		/// <summary>Throws, as Word does, for a file that is missing or not a document.</summary>
		public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
			ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
			ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
			ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
			ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
		{
			string file = (string)FileName;
			byte[] head = new byte[8];
			using (FileStream stream = File.OpenRead(file))
				stream.Read(head, 0, head.Length);
			bool compoundFile = BitConverter.ToUInt64(head, 0) == 0xE11AB1A1E011CFD0;
			bool rtf = System.Text.Encoding.ASCII.GetString(head, 0, 5) == "{\\rtf";
			if (!compoundFile && !rtf)
				throw new COMException("The file " + file + " is not a Word document");
			return new Document(file);
		}
	}

	public class Document
	{
		private string m_file;

		internal Document(string file)
		{
			// soffice takes the path as it is, so a Windows separator becomes this system's.
			m_file = file.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>Converts the document with LibreOffice into the file name given.</summary>
		public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments,
			ref object Password, ref object AddToRecentFiles, ref object WritePassword,
			ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat,
			ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
			ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding,
			ref object AddBiDiMarks)
		{
			string outDir = Path.Combine(Path.GetTempPath(), "word-standin-" + Guid.NewGuid().ToString("N"));
			string profile = new Uri(Path.Combine(Path.GetTempPath(), "word-standin-profile")).AbsoluteUri;
			ProcessStartInfo info = new ProcessStartInfo("soffice", "-env:UserInstallation=" + profile +
				" --headless --norestore --convert-to html --outdir \"" + outDir + "\" \"" + m_file + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process soffice = Process.Start(info))
			{
				soffice.StandardOutput.ReadToEnd();
				soffice.StandardError.ReadToEnd();
				soffice.WaitForExit();
			}
			try
			{
				string html = Path.Combine(outDir, Path.GetFileNameWithoutExtension(m_file) + ".html");
				if (!File.Exists(html))
					throw new COMException("The document " + m_file + " could not be saved as HTML");
				File.Copy(html, (string)FileName, true);
			}
			finally
			{
				if (Directory.Exists(outDir))
					Directory.Delete(outDir, true);
			}
		}

		public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
		}
	}
}
