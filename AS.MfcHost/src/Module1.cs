/*
 * Declares the native types of the MFC hosting library as opaque blocks, and the entry points that
 * create a view helper, attach and detach a hosted view, refresh its menu, zoom and translate
 * accelerators, plus the module-state calls MfcAppAdapter uses for commands, command updates and
 * idle time. Each helper operation comes in two forms, one taking CUnmanageHelper and one taking
 * CUnmanageHelperEx, so a caller must stay with the form whose helper it created. A helper block
 * comes from @new, goes to NEW_MY_CUNMANAGE_HELPER or its Ex form, and is released with delete.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The module's native side. The view-hosting entry points are exported by the native MFC hosting
// library, a Windows host that is not rebuilt here; the native types are opaque blocks of their size.
[StructLayout(LayoutKind.Sequential, Size = 28), NativeCppClass]
internal struct CUnmanageHelper
{
}

[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct CUnmanageHelperEx
{
}

/// <summary>
/// No size is given because this type is only reached through pointers; its address is the key
/// MfcAppAdapter uses to find one adapter per module.
/// </summary>
[NativeCppClass]
internal struct AFX_MODULE_STATE
{
}

[NativeCppClass]
internal struct HWND__
{
}

internal static unsafe class Module1
{
    /// <summary>
    /// DllImport loads this library on the first call into it, not when the class loads.
    /// </summary>
    const string MfcHostLibrary = "AS.MfcHost.Native.dll";

    /// <summary>
    /// These values must equal the member numbers the native side passes to CmdUISetter;
    /// OnUpdateCmdMsg ignores any other value.
    /// </summary>
    internal const int CMDUI_ENABLE = 0;
    internal const int CMDUI_SETCHECK = 1;
    internal const int CMDUI_SETRADIO = 2;
    internal const int CMDUI_SETTEXT = 3;

    /// <summary>
    /// Called back by the module's command-update handler with the CCmdUI member it sets.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal delegate void CmdUISetter(int member, [MarshalAs(UnmanagedType.U1)] bool state, string text);

    // operator new and delete: a raw native block, constructed and destroyed by the native side.
    internal static void* @new(int size)
    {
        // The block is not zeroed, and a failed allocation throws OutOfMemoryException rather than
        // giving null.
        return Marshal.AllocHGlobal(size).ToPointer();
    }

    internal static void delete(void* block)
    {
        // Only blocks from @new may be passed; a null pointer is accepted and frees nothing.
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>
    /// Returns the helper built in the given block.
    /// </summary>
    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern CUnmanageHelper* NEW_MY_CUNMANAGE_HELPER(CUnmanageHelper* block);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern CUnmanageHelperEx* NEW_MY_CUNMANAGE_HELPEREX(CUnmanageHelperEx* block);

    /// <summary>
    /// Strings go as UTF-16 and autoSize as one byte; the module state is written through the last
    /// pointer, and only this form takes a class style.
    /// </summary>
    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern HWND__* MY_ATTACH_HOSTED_VIEW(CUnmanageHelper* helper, HWND__* parent, string sourceDocument, int createWndCmd, int templatePosition,
        string mfcAssemblyName, string mfcRootNamespace, [MarshalAs(UnmanagedType.U1)] bool autoSize, int classStyle, AFX_MODULE_STATE** moduleState);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern HWND__* MY_ATTACH_HOSTED_VIEWEX(CUnmanageHelperEx* helper, HWND__* parent, string sourceDocument, int createWndCmd, int templatePosition,
        string mfcAssemblyName, string mfcRootNamespace, [MarshalAs(UnmanagedType.U1)] bool autoSize, AFX_MODULE_STATE** moduleState);

    /// <summary>
    /// The result is read as a one-byte bool, matching a native bool.
    /// </summary>
    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MY_DETACH_HOSTED_VIEW(CUnmanageHelper* helper);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MY_DETACH_HOSTED_VIEWEX(CUnmanageHelperEx* helper);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void MY_REFRESH_MENU(CUnmanageHelper* helper);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void MY_REFRESH_MENUEX(CUnmanageHelperEx* helper);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void MY_SET_ZOOM(CUnmanageHelper* helper, double zoom);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void MY_SET_ZOOMEX(CUnmanageHelperEx* helper, double zoom);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool TranslateAccelerator(CUnmanageHelper* helper, uint message, void* wParam);

    /// <summary>
    /// Both C# overloads share one name; EntryPoint binds this one to the separate export for the
    /// Ex helper.
    /// </summary>
    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TranslateAcceleratorEx")]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool TranslateAccelerator(CUnmanageHelperEx* helper, uint message, void* wParam);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MFC_ON_CMD_MSG(AFX_MODULE_STATE* moduleState, int nID);

    /// <summary>
    /// The delegate is kept alive only while this call runs, so the native side may call the setter
    /// only before it returns.
    /// </summary>
    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool MFC_ON_UPDATE_CMD_MSG(AFX_MODULE_STATE* moduleState, int nID, CmdUISetter setter);

    [DllImport(MfcHostLibrary, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void MFC_ON_IDLE(AFX_MODULE_STATE* moduleState);
}
