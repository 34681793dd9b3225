// Stand-in for the Windows Script Host's shell links (COM, "Windows Script Host Object Model"),
// which this machine lacks. Save writes the shortcut's fields as plain text lines to its path.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string TargetPath { get; set; }

		string WorkingDirectory { get; set; }

		string Description { get; set; }

		string IconLocation { get; set; }

		void Save();
	}

	public class WshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new WshShortcut(pathLink);
		}

		private class WshShortcut : IWshShortcut
		{
			private readonly string fullName;

			public WshShortcut(string fullName)
			{
				this.fullName = fullName;
			}

			public string TargetPath { get; set; }

			public string WorkingDirectory { get; set; }

			public string Description { get; set; }

			public string IconLocation { get; set; }

			public void Save()
			{
				File.WriteAllLines(this.fullName, new[] { this.TargetPath, this.WorkingDirectory, this.Description, this.IconLocation });
			}
		}
	}
}
