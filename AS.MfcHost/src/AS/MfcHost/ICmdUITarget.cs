using System.Runtime.InteropServices;
namespace AS.MfcHost
{
    /// <summary>
    /// What an MFC command-update handler writes to, as CCmdUI's Enable, SetText, SetCheck and
    /// SetRadio.
    /// </summary>
    public interface ICmdUITarget
    {
        bool Enabled { [param: MarshalAs(UnmanagedType.U1)] set; }

        string Text { set; }

        bool Checked { [param: MarshalAs(UnmanagedType.U1)] set; }

        bool RadioCheck { [param: MarshalAs(UnmanagedType.U1)] set; }
    }
}
