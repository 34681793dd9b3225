/*
 * Runs the setup program's Main in this process through Dialogs.Run, while a one-shot HTTP server
 * on loopback, reached through the default web proxy, answers the manifest request with a given
 * status and body. The tests check the windows seen, the requested manifest name, the exit code
 * and the last trace line, or that a second copy is refused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RALNONO.Ge.ClickOnce.Core.Properties;
using Xunit;

namespace Tests
{
	public class SetupTests
	{
		static readonly string Entry = Assembly.GetEntryAssembly().GetName().Name;

		// Runs the setup with the install URI's server answered on loopback through the proxy setting;
		// it answers once the setup window is seen. Returns the windows seen, the request line the
		// server got and the exit code.
		static (List<string> Seen, string Request, int ExitCode) Install(string status, string body)
		{
			// Port 0 lets the system choose a free port.
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			// Going through a proxy puts the absolute URI in the request line, which the first
			// test then searches for the manifest name.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
			var shown = new ManualResetEventSlim();
			var request = Task.Run(() =>
			{
				using (var client = server.AcceptTcpClient())
				using (var reader = new StreamReader(client.GetStream()))
				using (var writer = new StreamWriter(client.GetStream()))
				{
					var line = reader.ReadLine();
					// Reads and discards the headers, up to the blank line that ends them.
					while (reader.ReadLine() != "")
					{
					}
					shown.Wait(10000);
					// Content-Length counts characters, which equals bytes only for the ASCII
					// bodies used here.
					writer.Write("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
					return line;
				}
			});
			try
			{
				var seen = Dialogs.Run("PatternMagic2Setup", onSeen: title => shown.Set());
				// Result blocks until the server task has replied and returned the request line.
				return (seen, request.Result, Environment.ExitCode);
			}
			finally
			{
				server.Stop();
				// ExitCode belongs to the whole process, so it is reset to keep later tests from
				// seeing it.
				Environment.ExitCode = 0;
			}
		}

		[Fact]
		public void InstallsTheManifestThatFitsTheProcess()
		{
			var trace = new StringWriter();
			Trace.Listeners.Add(new TextWriterTraceListener(trace));
			var install = Install("200 OK", "<assembly/>");
			Assert.Equal(new[] { "PatternMagic II Setup", "box:PatternMagic II Setup" }, install.Seen);
			Assert.Contains("PatternMagic%20II(x64).application", install.Request);
			Assert.Equal(0, install.ExitCode);
			Assert.EndsWith(string.Format(Resources.Program_cs_002, Entry) + Environment.NewLine, trace.ToString());
		}

		[Fact]
		public void ShowsTheServersErrorAndExitsWithOne()
		{
			var install = Install("404 Not Found", "");
			// On failure a message box titled with the entry assembly's name follows the setup
			// window.
			Assert.Equal(new[] { "PatternMagic II Setup", "box:" + Entry }, install.Seen);
			Assert.Equal(1, install.ExitCode);
		}

		[Fact]
		public void RefusesASecondCopy()
		{
			Assert.Equal(new[] { "box:" + Entry }, Dialogs.Run("PatternMagic2Setup", "PatternMagic2Setup"));
		}
	}
}
