using System;
using System.Collections.Generic;
namespace AS.MfcHost
{
    /// <summary>
    /// The managed side of one MFC module: one adapter per module state, so all views of a module
    /// route commands, command updates and idle time into that module.
    /// </summary>
    internal unsafe class MfcAppAdapter
    {
        static readonly Dictionary<IntPtr, MfcAppAdapter> s_MfcAppAdapters = new Dictionary<IntPtr, MfcAppAdapter>();
        readonly AFX_MODULE_STATE* m_MfcModuleState;

        private MfcAppAdapter(AFX_MODULE_STATE* moduleState)
        {
            m_MfcModuleState = moduleState;
        }

        public static MfcAppAdapter GetMfcAppAdapter(AFX_MODULE_STATE* moduleState)
        {
            MfcAppAdapter adapter;
            if (!s_MfcAppAdapters.TryGetValue((IntPtr)moduleState, out adapter))
            {
                adapter = new MfcAppAdapter(moduleState);
                s_MfcAppAdapters.Add((IntPtr)moduleState, adapter);
            }
            return adapter;
        }

        public static void ClearMfcAppAdapter(AFX_MODULE_STATE* moduleState)
        {
            s_MfcAppAdapters.Remove((IntPtr)moduleState);
        }

        public AFX_MODULE_STATE* GetModuleState()
        {
            return m_MfcModuleState;
        }

        public bool OnCmdMsg(int nID)
        {
            return Module1.MFC_ON_CMD_MSG(m_MfcModuleState, nID);
        }

        /// <summary>
        /// The module's update handler calls back once for each CCmdUI member it sets.
        /// </summary>
        public bool OnUpdateCmdMsg(int nID, ICmdUITarget target)
        {
            Module1.CmdUISetter setter = (member, state, text) =>
            {
                switch (member)
                {
                    case Module1.CMDUI_ENABLE: target.Enabled = state; break;
                    case Module1.CMDUI_SETCHECK: target.Checked = state; break;
                    case Module1.CMDUI_SETRADIO: target.RadioCheck = state; break;
                    case Module1.CMDUI_SETTEXT: target.Text = text; break;
                }
            };
            return Module1.MFC_ON_UPDATE_CMD_MSG(m_MfcModuleState, nID, setter);
        }

        public void OnIdle(object sender, EventArgs e)
        {
            Module1.MFC_ON_IDLE(m_MfcModuleState);
        }
    }
}
