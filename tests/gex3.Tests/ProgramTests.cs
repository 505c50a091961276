/*
 * Runs the built gex3.exe under mono in a fresh temporary folder holding the named data files. It
 * waits for the log to say loading is done, runs a check while the program runs, then presses
 * Escape through xdotool and returns the log. Keys and screen counts go to the real display, so
 * these tests rely on running one at a time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The in-process tests share the program's static state, the display and one window.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gex3.Tests
{
	/// <summary> gex3.exe, as built, in its own process from a folder of the test's own. </summary>
	public class ProgramTests
	{
		static string Run(string args, Action whileRunning, params string[] files)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(folder, "data", "sub"));
			string built = AppDomain.CurrentDomain.BaseDirectory;
			foreach(string f in new[] { "gex3.exe", "gex3.exe.config", "Microsoft.DirectX.dll", "libKernel32.so" })
				File.Copy(Path.Combine(built, f), Path.Combine(folder, f));
			// files holds name and content pairs, each written under data; an odd count throws
			// IndexOutOfRangeException.
			for(int i = 0; i < files.Length; i += 2)
				File.WriteAllText(Path.Combine(folder, "data", files[i]), files[i + 1]);

			ProcessStartInfo start = new ProcessStartInfo("mono", "gex3.exe " + args) { WorkingDirectory = folder, UseShellExecute = false };
			// MONO_IOMAP=all lets mono resolve the Windows-style backslash paths that the program
			// uses and that the log checks expect.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using(Process program = Process.Start(start))
			{
				string log = Path.Combine(folder, "log.txt");
				// This polls up to 300 times at 100 ms, so 30 s in all, then carries on even if
				// the log never says so.
				for(int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains("Loading complete")); i++)
					Thread.Sleep(100);
				Thread.Sleep(500);
				whileRunning();
				Thread.Sleep(1000);
				Xdotool("key Escape");
				bool exited = program.WaitForExit(20000);
				// The program is killed so that a hung run does not outlive the test; the assert
				// below still fails it.
				if(!exited) program.Kill();
				Assert.True(exited, "gex3.exe did not exit on Escape");
				string text = File.ReadAllText(log);
				Directory.Delete(folder, true);
				return text;
			}
		}

		static void Keys(string keys) { Xdotool("key --delay 300 " + keys); }

		static void Xdotool(string args)
		{
			using(Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
				p.WaitForExit();
		}

		/// <summary>
		/// Regex.Escape makes the text match literally, so a dot counts only as a dot.
		/// </summary>
		static int Count(string log, string text) { return Regex.Matches(log, Regex.Escape(text)).Count; }

		const string Points = "1.5,2.5,3.5,0.5\n4.5,5.5,6.5,0.1\n7.5,8.5,9.5,0.9\n";

		[Fact]
		public void StartsLoadsTheNamedFileAndExitsOnEscape()
		{
			string log = Run("debug start.csv", () => { }, "start.csv", Points);
			Assert.Contains("data\\start.csv", log);
			Assert.Contains("Found 3 objects", log);
			Assert.Contains("Beginning cleanup", log);
			Assert.EndsWith("Exiting...\n", log);
		}

		[Fact]
		public void OptionsSetTheOverlayColourSizeAndFile()
		{
			int status = 0, white = 0, purple = 0;
			string log = Run("debug nocolor alpha 40 resolution 800 opts.csv", () =>
			{
				status = Display.Count(new Rectangle(0, 0, 400, 20), Display.Yellow);
				white = Display.Count(new Rectangle(0, 0, 1024, 768), Display.White);
				purple = Display.Count(new Rectangle(0, 0, 1024, 768), Display.Purple);
			}, "opts.csv", "1.5,2.5,3.5,0\n51.5,12.5,8.5,0\n26.5,7.5,6,0\n", "other.csv", Points);
			// The requested 800 is not taken: the test expects the program to fall back to its
			// default and report 1024x768.
			Assert.Contains("Using default resolution.\n", log);
			Assert.Contains("Screen resolution: 1024x768\n", log);
			Assert.Contains("Found 3 objects", log);
			Assert.True(status > 100, "no debug overlay");
			// nocolor should make every point white, even though each line's colour value is 0.
			Assert.True(white > 0 && purple == 0, "points not white");
		}

		[Fact]
		public void FileListLoadsTheSelectedFile()
		{
			string log = Run("first.csv", () => Keys("l l Return BackSpace Return"), "first.csv", Points, "second.csv", "1.5,2.5,3.5\n4.5,5.5,6.5\n");
			// One read is for first.csv at start and one is for the file picked by the keys.
			Assert.Equal(2, Count(log, "Begin read of "));
			Assert.Matches(@"data\\second\.csv\n(.*\n)*Found 2 objects", log);
		}

		[Fact]
		public void TooManyBadLinesBringBackThePreviousDataSet()
		{
			// The file has one good line followed by 1005 unparsable ones.
			string bad = "1.5,2.5,3.5\n" + string.Concat(Enumerable.Repeat("x,y,z\n", 1005));
			string log = Run("good.csv", () => Keys("l l Return"), "good.csv", Points, "bad.csv", bad);
			Assert.Contains("Too many errors, bad filetype. Reverting to previous data set.", log);
			// The log should show good.csv read again right after the revert message.
			Assert.Matches(@"Reverting to previous data set\.\nBegin read of .*data\\good\.csv\n(.*\n)*Found 3 objects", log);

			// A data set in a folder under data; quoted, as mono splits the arguments as a shell does.
			log = Run(@"'sub\good.csv'", () => Keys("l l Return"), "sub/good.csv", Points, "bad.csv", bad);
			Assert.Matches(@"Reverting to previous data set\.\nBegin read of .*data\\sub\\good\.csv\n(.*\n)*Found 3 objects", log);
		}
	}
}
