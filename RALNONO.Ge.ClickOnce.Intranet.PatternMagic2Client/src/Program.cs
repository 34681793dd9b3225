/*
 * Starts the client as a single instance. It first deletes a per-user configuration file that
 * fails to load, then takes a named mutex so that a second copy shows an error and exits. After
 * the client runs, it creates the helper shortcuts. Any exception escaping this sequence is shown
 * in a message box, and the `finally` block forces a collection and flushes the trace output.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALNONO.Ge.ClickOnce.Core.Properties;

namespace RALNONO.Ge.ClickOnce.Intranet.PatternMagic2Client
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// Registered before anything else so that unhandled exceptions on any thread reach the
			// message box handler.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			try
			{
				// Any failure here, including a failed delete, is ignored so startup continues.
				DeleteErrorConfig();
			}
			catch { }
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				// The mutex is named after the entry assembly, so copies of the same executable
				// share it. `WaitOne(0)` returns false at once when another copy already holds it.
				using (Mutex mutex = new Mutex(false, Assembly.GetEntryAssembly().GetName().Name))
				{
					// 重複起動のチェック
					if (!mutex.WaitOne(0, false))
					{
						mutex.Close();
						MessageBox.Show(String.Format(Resources.Program_cs_001, Path.GetFileName(Assembly.GetEntryAssembly().Location)), Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					var intranetClient = new PatternMagic2Client();
					intranetClient.Run();
					try
					{
						// Each shortcut call has its own `try`, so one failure is traced and the
						// remaining shortcuts are still attempted.
						intranetClient.CreatePartitionBuilderShortCut();
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.ToString());
					}
					try
					{
						intranetClient.CreatePlotServerShortCut();
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.ToString());
					}
					try
					{
						intranetClient.CreateDigiServerShortCut();
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Trace.WriteLine(String.Format(Resources.Program_cs_002, Assembly.GetEntryAssembly().GetName().Name));
				Trace.Flush();
			}
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Trace.WriteLine("CurrentDomain_UnhandledException");
			var ex = e.ExceptionObject as Exception;
			if (ex != null)
			{
				Trace.WriteLine(ex.ToString());
				var msg = ex.Message;
				// Appends the inner exception's message on a new line when there is one; an
				// exception object that is not an `Exception` produces no message box.
				msg += ex.InnerException != null ? "\n" + ex.InnerException.Message : string.Empty;
				MessageBox.Show(msg, Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private static void DeleteErrorConfig()
		{
			try
			{
				// The configuration is opened only to make it throw when the per-user file is
				// malformed; the result itself is discarded.
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			}
			catch (ConfigurationException ex)
			{
				var configPath = ex.Filename;
				// When the outer exception carries no file name, the name is taken from an inner
				// `ConfigurationErrorsException` instead.
				if (configPath == null && ex.InnerException != null && ex.InnerException is ConfigurationErrorsException)
				{
					configPath = (ex.InnerException as ConfigurationErrorsException).Filename;
				}
				if (!string.IsNullOrEmpty(configPath))
				{
					if (File.Exists(configPath))
					{
						File.Delete(configPath);
					}
				}
			}
		}
	}
}
