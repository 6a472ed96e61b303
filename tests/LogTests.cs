using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GdsAttachments.Tests
{
	public class LogTests
	{
		private const string Settings = @"HKEY_CURRENT_USER\Software\GdsAttachements";
		private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "gds-tests", "log.txt");

		[Fact]
		public void EachLevelWritesOnlyItsLinesAndAnOversizedFileIsDeletedAtStart()
		{
			Fixture.Reset("LogLevel", "3", "Log", LogFile, "LogFileMaxSize", "1");
			Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
			File.WriteAllBytes(LogFile, new byte[1024 * 1024 + 1]);

			// Logging starts once for each process: in a fresh domain it starts at this level.
			Fixture.RunInNewDomain(WriteAtEachLevel);

			string[] lines = File.ReadAllLines(LogFile);
			Assert.DoesNotContain('\0', File.ReadAllText(LogFile));
			Assert.Contains(lines, line => line.EndsWith(" H at 3"));
			Assert.Contains(lines, line => line.EndsWith(" M at 3"));
			Assert.Contains(lines, line => line.EndsWith(" L at 3"));
			Assert.DoesNotContain(lines, line => line.Contains("V at 3"));
			Assert.Contains(lines, line => line.EndsWith(" H at 1"));
			Assert.DoesNotContain(lines, line => line.Contains("M at 1"));
		}

		private static void WriteAtEachLevel()
		{
			Log.LogInfoH("H at 3");
			Log.LogInfoM("M at 3");
			Log.LogInfoL("L at 3");
			Log.LogInfoV("V at 3");
			// Each write opens and closes the key, as Resource does: under Mono, closing a key ends
			// every other handle to it.
			Registry.SetValue(Settings, "LogLevel", "1");
			Log.LogInfoH("H at 1");
			Log.LogInfoM("M at 1");
			Registry.SetValue(Settings, "LogLevel", "0");
		}
	}
}
