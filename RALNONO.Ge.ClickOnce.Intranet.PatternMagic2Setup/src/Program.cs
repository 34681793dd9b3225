/*
 * Entry point that lets only one instance run at a time, using a named mutex keyed by the assembly
 * name, and then runs the setup. Failures are shown in a message box and turned into exit code 1,
 * while success gives 0. Once the mutex is held, every exit path forces a garbage collection and
 * flushes tracing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALNONO.Ge.ClickOnce.Core;

namespace RALNONO.Ge.ClickOnce.Intranet.PatternMagic2Setup
{
    internal class Program
    {
        [STAThread]
        private static void Main()
        {
            using (var mutex = new Mutex(false, Assembly.GetExecutingAssembly().GetName().Name))
            {
                // A zero timeout tests ownership without blocking, so a second instance reports
                // the error at once and exits before any setup work starts.
                if (!mutex.WaitOne(0, false))
                {
                    mutex.Close();
                    MessageBox.Show(
                        string.Format(Core.Properties.Resources.Program_cs_001, System.IO.Path.GetFileName(Assembly.GetEntryAssembly().Location)), 
                        Assembly.GetEntryAssembly().GetName().Name, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                    return;
                }

                // Registered only after the mutex is held, so it covers exceptions raised outside
                // the try below, such as those on other threads.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    var setup = new PatternMagic2Setup();
                    setup.Run();

                    Environment.ExitCode = 0;
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.ToString(), 
                        Assembly.GetEntryAssembly().GetName().Name, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);

                    Environment.ExitCode = 1;
                }
                finally
                {
                    // ClickOnce setup files retain a lock on the executable until we force garbage colletion.
                    GC.Collect();
                    // Waiting lets the finalizers queued by the collection run before the trace
                    // line is written and Main returns.
                    GC.WaitForPendingFinalizers();

                    Trace.WriteLine(string.Format(Core.Properties.Resources.Program_cs_002,
                        Assembly.GetEntryAssembly().GetName().Name));
                    Trace.Flush();
                }
            }
        }

        /// <summary>
        /// Logs the full exception, then shows only its message plus the inner message on a new
        /// line, e.g. "Setup failed\nAccess denied". An ExceptionObject that is not an Exception is
        /// logged by name only.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine("CurrentDomain_UnhandledException");

            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                Trace.WriteLine (exception.ToString ());

                var message = exception.Message;
                message += exception.InnerException != null ? '\n' + exception.InnerException.Message : string.Empty;

                MessageBox.Show(message, Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
