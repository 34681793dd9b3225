using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RALNONO.Ge.ClickOnce.Core
{
	/// <summary>
	/// Links a file type to the running ClickOnce deployment for the current user.
	/// </summary>
	public static class ExtensionSettings
	{
		public static void AttachExtension(string extension, string progId, string description, string iconFileName, string appId, string url)
		{
			using (var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
			{
				using (var extensionKey = classes.CreateSubKey(extension))
				{
					extensionKey.SetValue(string.Empty, progId);
				}
				using (var progIdKey = classes.CreateSubKey(progId))
				{
					progIdKey.SetValue(string.Empty, description);
					// AppId and DeploymentProviderUrl let the shell start the file through ClickOnce.
					progIdKey.SetValue("AppId", appId);
					progIdKey.SetValue("DeploymentProviderUrl", url);
					using (var iconKey = progIdKey.CreateSubKey("DefaultIcon"))
					{
						iconKey.SetValue(string.Empty, Path.Combine(Application.StartupPath, iconFileName));
					}
					using (var commandKey = progIdKey.CreateSubKey(@"shell\open\command"))
					{
						commandKey.SetValue(string.Empty, "\"" + Application.ExecutablePath + "\" \"%1\"");
					}
				}
			}
		}
	}
}
