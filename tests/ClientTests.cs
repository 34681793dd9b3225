/*
 * Runs the built client under mono as a separate process, each test in a fresh temporary folder
 * that serves as its working folder, and checks what it leaves behind: the file-type link in the
 * registry, shortcuts to helper programs, the loader's printed paths, a deleted broken config, and
 * the paths handed to a running main program through a named pipe. The helper executables are
 * written next to the client and removed again in a finally block. The last test instead runs the
 * client's Main in this process while another thread holds a mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class ClientTests
	{
		const string Url = "http://clickonce.example/Home/Application/PatternMagic2/PatternMagic II.application";
		const string Identity = "PatternMagic II.application, Culture=neutral, PublicKeyToken=";
		static readonly string Folder = Path.GetDirectoryName(typeof(ClientTests).Assembly.Location);
		/// <summary>
		/// The client sits in this same folder, so Folder is also its startup path, where it looks
		/// for the helper programs and its icon.
		/// </summary>
		static readonly string Client = Path.Combine(Folder, "PatternMagic2Client.exe");

		// A new working folder; with the Start-menu entry ClickOnce makes, "Programs" being "" here. The
		// folder's name ends the identity, so a link left by an earlier run does not count.
		static string WorkFolder(bool installed)
		{
			var work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// With Programs empty, the appref path is the relative RALNONO\PatternMagic
			// II.appref-ms, resolved against the working folder.
			Directory.CreateDirectory(Path.Combine(work, "RALNONO"));
			if (installed)
			{
				// The client splits this text at the first '#': the part before becomes
				// DeploymentProviderUrl and the part after becomes AppId.
				File.WriteAllText(Path.Combine(work, "RALNONO", "PatternMagic II.appref-ms"), Url + "#" + Identity + Path.GetFileName(work));
			}
			return work;
		}

		// Starts the client as a user would, with the per-user data kept in the working folder; returns
		// what it and the loader printed.
		static string Start(string work, string file)
		{
			// The file argument is not quoted, so "a.pd2 b.pd2" reaches the client as two
			// arguments, each made absolute against the working folder.
			var start = new ProcessStartInfo("mono", "\"" + Client + "\" " + file) { WorkingDirectory = work, UseShellExecute = false, RedirectStandardOutput = true };
			// The client's paths use backslashes, which Mono's IO mapping lets resolve on this
			// file system.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["XDG_DATA_HOME"] = work;
			using (var process = Process.Start(start))
			{
				// Reading all output before waiting keeps a full output pipe from blocking the
				// child.
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void LinksPd2ToTheDeploymentStartsTheLoaderAndMakesTheShortcuts()
		{
			var work = WorkFolder(true);
			// The files are left empty because only whether each one exists is checked.
			var helpers = new[] { "PM2DBPartitionBuilder.exe", Path.Combine("PLOT", "PlotServer.exe"), Path.Combine("DIGI", "DLL", "DigiServer.exe") };
			try
			{
				foreach (var helper in helpers)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, helper)));
					File.WriteAllText(Path.Combine(Folder, helper), "");
				}
				// The main program is not running, so the client starts the loader, which prints
				// each absolute path it gets on its own line.
				Assert.Equal(Path.Combine(work, "a.pd2") + "\n", Start(work, "a.pd2"));
				using (var classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes"))
				{
					Assert.Equal("CREACOMPOII_PM", classes.OpenSubKey(".pd2").GetValue(""));
					var progId = classes.OpenSubKey("CREACOMPOII_PM");
					Assert.Equal(Url, progId.GetValue("DeploymentProviderUrl"));
					Assert.Equal(Identity + Path.GetFileName(work), progId.GetValue("AppId"));
					Assert.Equal(Path.Combine(Folder, "file_Pattern.ico"), progId.OpenSubKey("DefaultIcon").GetValue(""));
					Assert.Equal("\"" + Client + "\" \"%1\"", progId.OpenSubKey(@"shell\open\command").GetValue(""));
				}
				foreach (var shortcut in new[] { "PM2DBPartitionBuilder", "PlotServer", "DigiServer" })
				{
					Assert.True(File.Exists(Path.Combine(work, "RALNONO", shortcut + ".lnk")), shortcut);
				}

				// Without the plot server its stale shortcut goes.
				File.Delete(Path.Combine(Folder, helpers[1]));
				// An empty argument means no files, so this run only refreshes the link and the
				// shortcuts.
				Start(work, "");
				Assert.False(File.Exists(Path.Combine(work, "RALNONO", "PlotServer.lnk")));
			}
			finally
			{
				foreach (var helper in helpers)
				{
					// File.Delete does not throw for a file that is already gone, such as the plot
					// server deleted above.
					File.Delete(Path.Combine(Folder, helper));
				}
			}
		}

		[Fact]
		public void WithoutStartMenuEntryStartsTheLoaderAfterDeletingABrokenConfig()
		{
			var work = WorkFolder(false);
			// Where Mono keeps the per-user config: local data \ product_evidencehere \ version.
			var config = Path.Combine(work, "PatternMagic II_evidencehere", "1.0.0.0", "user.config");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			// The truncated XML makes the stored config fail to load.
			File.WriteAllText(config, "<configuration><broken");
			Assert.Equal(Path.Combine(work, "a.pd2") + "\n", Start(work, "a.pd2"));
			Assert.False(File.Exists(config));
		}

		[Fact]
		public async Task HandsTheFilesToTheRunningMainProgramThroughThePipe()
		{
			var work = WorkFolder(false);
			// Only a native process is listed under its own name here.
			var main = Path.Combine(work, "PatternMagicII");
			File.Copy("/bin/sleep", main);
			using (var running = Process.Start(main, "60"))
			using (var pipe = new NamedPipeServerStream("PatternMagicII.dorlatix-ralnono", PipeDirection.In))
			{
				// Waiting starts before the client runs, so its 10-second Connect finds the
				// server.
				var connected = pipe.WaitForConnectionAsync();
				// Nothing is printed because no loader is started when the main program is found.
				Assert.Equal("", Start(work, "a.pd2 b.pd2"));
				Assert.Same(connected, await Task.WhenAny(connected, Task.Delay(10000)));
				// The client writes each path on its own line and then closes the pipe, so
				// ReadToEnd finishes.
				Assert.Equal(Path.Combine(work, "a.pd2") + "\n" + Path.Combine(work, "b.pd2") + "\n", new StreamReader(pipe).ReadToEnd());
				running.Kill();
			}
		}

		[Fact]
		public void RefusesASecondCopy()
		{
			var entry = Assembly.GetEntryAssembly().GetName().Name;
			// With a mutex named after the entry assembly held by another thread, the client is
			// expected to show only one message box, titled with that name.
			Assert.Equal(new[] { "box:" + entry }, Dialogs.Run("PatternMagic2Client", entry));
		}
	}
}
