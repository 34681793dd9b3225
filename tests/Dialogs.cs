using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
	static class Dialogs
	{
		// Runs a program's Main on this thread, noting the title of every window it shows ("box:" for
		// a message box, which is answered) and telling onSeen. With mutexName, another thread holds that
		// mutex meanwhile.
		public static List<string> Run(string program, string mutexName = null, System.Action<string> onSeen = null)
		{
			var seen = new List<string>();
			var entry = Assembly.Load(program).EntryPoint;
			Thread holder = null;
			var release = new ManualResetEventSlim();
			if (mutexName != null)
			{
				var held = new ManualResetEventSlim();
				holder = new Thread(() =>
				{
					using (var mutex = new Mutex(true, mutexName))
					{
						held.Set();
						release.Wait();
						mutex.ReleaseMutex();
					}
				});
				holder.Start();
				held.Wait();
			}
			System.EventHandler idle = (sender, e) =>
			{
				foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
				{
					var title = (form.GetType().Name == "MessageBoxForm" ? "box:" : "") + form.Text;
					if (!seen.Contains(title))
					{
						seen.Add(title);
						onSeen?.Invoke(title);
					}
					if (title.StartsWith("box:"))
					{
						form.Close();
					}
				}
			};
			Application.Idle += idle;
			try
			{
				entry.Invoke(null, entry.GetParameters().Length == 0 ? null : new object[] { new string[0] });
			}
			finally
			{
				Application.Idle -= idle;
				release.Set();
				holder?.Join();
			}
			return seen;
		}
	}
}
