using IWshRuntimeLibrary;

namespace RALNONO.Ge.ClickOnce.Core
{
	public static class Utilities
	{
		/// <summary>
		/// Makes (or overwrites) one shell link through the Windows Script Host.
		/// </summary>
		public static void CreateShortcut(string targetPath, string shortcutPath, string workingDirectory, string description, string iconLocation)
		{
			var shell = new WshShell();
			var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
			shortcut.TargetPath = targetPath;
			shortcut.WorkingDirectory = workingDirectory;
			shortcut.Description = description;
			shortcut.IconLocation = iconLocation;
			shortcut.Save();
		}
	}
}
