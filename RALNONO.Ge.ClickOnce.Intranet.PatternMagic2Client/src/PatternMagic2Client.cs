/*
 * Configures the shared intranet client for one application by overriding its pipe name, loader
 * and main executable names, icon and `.pd2` registration. It also adds three methods that place
 * shortcuts to helper executables under the startup folder. Each shortcut goes into the folder
 * holding `ApplicationProperties.Current.MenuApprefPath`, and only when the target executable
 * exists.
 */
using System.Drawing;
using System.IO;
using RALNONO.Ge.ClickOnce.Core;
using RALNONO.Ge.ClickOnce.Core.Properties;
using RALNONO.Ge.ClickOnce.Intranet.Client;

namespace RALNONO.Ge.ClickOnce.Intranet.PatternMagic2Client
{
	class PatternMagic2Client : IntranetClient
	{
		protected override string ArgumentPipeName
		{
			get
			{
				return "PatternMagicII.dorlatix-ralnono";
			}
		}

		/// <summary>
		/// Passes the icon file name, the localized description resource and the caller's `appId`
		/// and `url` straight through to `ExtensionSettings`.
		/// </summary>
		protected override void AttachExtention(string appId, string url)
		{
			ExtensionSettings.AttachExtension(".pd2", "CREACOMPOII_PM", Resources.PatternMagic2Client_cs_001, "file_Pattern.ico", appId, url);
		}

		protected override string LoaderExeName
		{
			get
			{
				return "PatternMagicIILoader.exe";
			}
		}

		protected override string MainExeName
		{
			get
			{
				return "PatternMagicII.exe";
			}
		}

		protected override Icon MainIcon
		{
			get
			{
				return Properties.Resources.Pattern;
			}
		}

		/// <summary>
		/// When `PM2DBPartitionBuilder.exe` is missing from the startup folder, nothing is created
		/// and no existing shortcut is removed.
		/// </summary>
		internal void CreatePartitionBuilderShortCut()
		{
			string applicationFullPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PM2DBPartitionBuilder.exe");
			if (File.Exists(applicationFullPath))
			{
				string shortcutFullPath = Path.Combine(Path.GetDirectoryName(ApplicationProperties.Current.MenuApprefPath), "PM2DBPartitionBuilder.lnk");
				string workingDirectory = Path.GetDirectoryName(applicationFullPath);
				// The icon location uses the path,index form, so `,0` picks the first icon
				// embedded in the executable itself.
				Utilities.CreateShortcut(applicationFullPath, shortcutFullPath, workingDirectory, Resources.PM2DBPartitionBuilderDescription, applicationFullPath + ",0");
			}
		}

		/// <summary>
		/// Unlike the other two shortcut methods, this one also removes an existing
		/// `PlotServer.lnk` when `PLOT\PlotServer.exe` is absent.
		/// </summary>
		internal void CreatePlotServerShortCut()
		{
			var applicationFullPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PLOT\\PlotServer.exe");
			var shortcutFullPath = Path.Combine(Path.GetDirectoryName(ApplicationProperties.Current.MenuApprefPath), "PlotServer.lnk");

			if (File.Exists(applicationFullPath))
			{
				var workingDirectory = Path.GetDirectoryName(applicationFullPath);
				Utilities.CreateShortcut(applicationFullPath, shortcutFullPath, workingDirectory, Resources.PlotServerDescription, applicationFullPath + ",0");
			}
			else
			{
				if (File.Exists(shortcutFullPath))
				{
					try
					{
						// Deletion failures are swallowed, so a locked or read-only shortcut is
						// left in place without error.
						File.Delete(shortcutFullPath);
					}
					catch
					{
					}
				}
			}
		}

		internal void CreateDigiServerShortCut()
		{
			var applicationFullPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "DIGI\\DLL\\DigiServer.exe");
			if (File.Exists(applicationFullPath))
			{
				var shortcutFullPath = Path.Combine(Path.GetDirectoryName(ApplicationProperties.Current.MenuApprefPath), "DigiServer.lnk");
				// The working directory is the `DIGI\DLL` subfolder, not the startup folder.
				var workingDirectory = Path.GetDirectoryName(applicationFullPath);
				Utilities.CreateShortcut(applicationFullPath, shortcutFullPath, workingDirectory, Resources.DigiServerDiscription, applicationFullPath + ",0");
			}
		}
	}
}
