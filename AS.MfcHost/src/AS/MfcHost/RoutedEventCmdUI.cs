/*
 * Adapts a WPF CanExecuteRoutedEventArgs to ICmdUITarget, so a command-update handler that sets
 * Enabled decides whether the routed command can run.
 */
using System.Windows.Input;
using System.Runtime.InteropServices;
namespace AS.MfcHost
{
    public class RoutedEventCmdUI : ICmdUITarget
    {

        CanExecuteRoutedEventArgs m_CanExecuteRoutedEventArgs;
        public RoutedEventCmdUI(CanExecuteRoutedEventArgs e)
        {
            this.m_CanExecuteRoutedEventArgs = e;
        }
		
		public virtual bool Enabled
		{
			// The bool setters marshal as one byte for native callers.
			[param:MarshalAs(UnmanagedType.U1)]
			set
			{
				// The handler's Enabled value becomes the command's CanExecute result.
				this.m_CanExecuteRoutedEventArgs.CanExecute = value;
			}
		}
		
		public virtual string Text
		{
			set
			{
			}
		}
		
		public virtual bool Checked
		{
			[param:MarshalAs(UnmanagedType.U1)]
			set
			{
			}
		}
		
		public virtual bool RadioCheck
		{
			[param:MarshalAs(UnmanagedType.U1)]
			set
			{
			}
		}
	}
}
