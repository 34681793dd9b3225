using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows.Forms;
using RALNONO.Ge.ClickOnce.Core;

namespace RALNONO.Ge.ClickOnce.Intranet.Client
{
	/// <summary>
	/// The ClickOnce-deployed start of an application: links its file type to the deployment, then
	/// hands the files to open to the running main program, or starts the loader with them.
	/// </summary>
	public abstract class IntranetClient
	{
		protected abstract string ArgumentPipeName { get; }

		protected abstract void AttachExtention(string appId, string url);

		protected abstract string LoaderExeName { get; }

		protected abstract string MainExeName { get; }

		protected abstract Icon MainIcon { get; }

		public void Run()
		{
			// Only a ClickOnce install makes the Start-menu entry; its text is "deployment url#application identity".
			var apprefPath = ApplicationProperties.Current.MenuApprefPath;
			if (File.Exists(apprefPath))
			{
				var appref = File.ReadAllText(apprefPath).Trim();
				var separator = appref.IndexOf('#');
				this.AttachExtention(appref.Substring(separator + 1), appref.Substring(0, separator));
			}

			// Started through ClickOnce (a linked file opened), the files come as activation data.
			var activation = AppDomain.CurrentDomain.SetupInformation.ActivationArguments;
			var files = (activation != null && activation.ActivationData != null ? activation.ActivationData : Environment.GetCommandLineArgs().Skip(1))
				.Select(Path.GetFullPath).ToArray();

			if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(this.MainExeName)).Length > 0)
			{
				using (var pipe = new NamedPipeClientStream(".", this.ArgumentPipeName, PipeDirection.Out))
				{
					pipe.Connect(10000);
					using (var writer = new StreamWriter(pipe))
					{
						foreach (var file in files)
						{
							writer.WriteLine(file);
						}
					}
				}
			}
			else
			{
				var startInfo = new ProcessStartInfo(Path.Combine(Application.StartupPath, this.LoaderExeName), string.Join(" ", files.Select(file => "\"" + file + "\"")));
				startInfo.WorkingDirectory = Application.StartupPath;
				startInfo.UseShellExecute = false;
				Process.Start(startInfo);
			}
		}
	}
}
