using System;
using System.Deployment.Application;
using System.Drawing;
using System.Windows.Forms;
using RALNONO.Ge.ClickOnce.Core.Properties;

namespace RALNONO.Ge.ClickOnce.Intranet.Setup
{
	/// <summary>
	/// Installs a ClickOnce application from the intranet server: a small window shows progress while
	/// ClickOnce reads the manifest and downloads, then the user is told where to start it.
	/// </summary>
	public abstract class IntranetSetup
	{
		protected abstract string ApplicationName { get; }

		protected abstract string DisplayName { get; }

		protected abstract Icon Icon { get; }

		protected abstract string InstallUri { get; }

		protected abstract string SetupName { get; }

		public void Run()
		{
			// Stays set if the window is closed before ClickOnce is done.
			Exception error = new OperationCanceledException();
			using (var form = new Form())
			{
				form.Text = this.SetupName;
				form.Icon = this.Icon;
				form.ClientSize = new Size(360, 72);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.Controls.Add(new Label { Text = string.Format(Resources.IntranetSetup_cs_001, this.DisplayName), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
				form.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom });

				// Created after the form, so its events come back on this (the UI) thread.
				var manager = new InPlaceHostingManager(new Uri(this.InstallUri), false);
				manager.GetManifestCompleted += (sender, e) =>
				{
					var failure = e.Error;
					if (failure == null)
					{
						try
						{
							manager.AssertApplicationRequirements(true);
							manager.DownloadApplicationAsync();
							return;
						}
						catch (Exception exception)
						{
							failure = exception;
						}
					}
					error = failure;
					form.Close();
				};
				manager.DownloadApplicationCompleted += (sender, e) =>
				{
					error = e.Error;
					form.Close();
				};
				form.Shown += (sender, e) => manager.GetManifestAsync();
				Application.Run(form);
			}
			if (error != null)
			{
				throw error;
			}
			MessageBox.Show(string.Format(Resources.IntranetSetup_cs_002, this.ApplicationName), this.SetupName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
