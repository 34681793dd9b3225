/*
 * Hosts a native MFC view inside WPF as an HwndHost, in two variants that drive different native
 * helpers. The constructor validates a license and allocates the native helper. BuildWindowCore
 * then attaches the view to the parent window using the plain settings properties. From then on,
 * Zoom changes, focus, keyboard accelerators, command routing and dispatcher idle time are
 * forwarded to the view or to the MfcAppAdapter found for its module state. m_IsViewDetached
 * guards the detach, zoom and menu calls: it is true until attach, and true again once the main
 * window starts closing or the host is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;

namespace AS.MfcHost {
	/// <summary>
	/// This variant's attach call also receives a window class style, chosen from Focusable. Its
	/// window procedure moves WPF focus onto the host.
	/// </summary>
	public class ViewFrameworkElement : HwndHost, IKeyboardInputSink
    {

        /// <summary>
        /// Defaults to 0.0. Changes reach the view through the OnPropertyChanged override rather
        /// than the Zoom setter, so any change to the effective value is forwarded.
        /// </summary>
        static public DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(ViewFrameworkElement), new PropertyMetadata(0.0));
        /// <summary>
        /// Native helper allocated in the constructor and freed in ReleaseResources; each Module1
        /// view call goes through it.
        /// </summary>
        unsafe CUnmanageHelper* m_CUnmanageHelper;
        unsafe AFX_MODULE_STATE* m_MfcModuleState;
        MfcAppAdapter m_MfcAppAdapter;
        unsafe HWND__* m_hMfcViewWnd;
        /// <summary>
        /// Last zoom sent to the view. It starts at 0.0, matching the property default, so an
        /// unchanged Zoom is never sent.
        /// </summary>
        double m_LastZoom;
        bool m_IsRecoveredError;
        /// <summary>
        /// True from construction until BuildWindowCore, and again after MainWindowClosing or
        /// ReleaseResources.
        /// </summary>
        bool m_IsViewDetached;
        /// <summary>
        /// These settings are read only by BuildWindowCore, so changing them after the window is
        /// built does not reach the attached view.
        /// </summary>
        string _SourceDocument;
        int _CreateWndCmd;
        string _MfcAssemblyName;
        string _MfcRootNamespace;
        int _TemplatePosition;
        bool _AutoSize;

        /// <summary>
        /// Obtained from LicenseManager.Validate in the constructor and disposed in
        /// ReleaseResources.
        /// </summary>
        private License m_License;

        private void Destroy()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Detaches the view only if it is still attached, then frees the helper and disposes the
        /// license. The flag is set before the detach call, so a repeated call does not detach
        /// again.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            if (!m_IsViewDetached)
            {
                m_IsViewDetached = true;
                Module1.MY_DETACH_HOSTED_VIEW(m_CUnmanageHelper);
            }
            // Runs whether or not this call detached, because MainWindowClosing may already have
            // detached the view while the helper stayed allocated.
            Module1.delete(m_CUnmanageHelper);
            m_CUnmanageHelper = null;
            if (m_License != null)
            {
                m_License.Dispose();
            }
        }

        /// <summary>
        /// Detaches the view as soon as the application's main window starts closing, ahead of
        /// disposal. When the native detach returns true, the adapter for this view's module state
        /// is cleared. The flag set here makes ReleaseResources skip a second detach.
        /// </summary>
        private unsafe void MainWindowClosing(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
            if (!m_IsViewDetached)
            {
                m_IsViewDetached = true;
                if (Module1.MY_DETACH_HOSTED_VIEW(m_CUnmanageHelper))
                {
                    MfcAppAdapter.ClearMfcAppAdapter(m_MfcAppAdapter.GetModuleState());
                }
            }
        }


		/// <summary>
		/// Forwards the message id and wParam to the native helper; the bool result tells WPF
		/// whether the key was handled. Modifiers are not passed on.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
        public virtual bool TranslateAccelerator(ref MSG msg, ModifierKeys modifiers)
        {
            unsafe
            {
                return Module1.TranslateAccelerator(m_CUnmanageHelper, (uint)msg.message, msg.wParam.ToPointer());
            }
        }

		/// <summary>
		/// m_MfcAppAdapter is assigned only in BuildWindowCore, so command routing needs the window
		/// built first.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
        public bool OnCmdMsg(int nID)
        {
            return m_MfcAppAdapter.OnCmdMsg(nID);
        }

		[return: MarshalAs(UnmanagedType.U1)]
        public bool OnUpdateCmdMsg(int nID, CanExecuteRoutedEventArgs e)
        {
            // Wrapping e lets native update handlers set e.CanExecute through
            // RoutedEventCmdUI.Enabled.
            return m_MfcAppAdapter.OnUpdateCmdMsg(nID, new RoutedEventCmdUI(e));
        }

        /// <summary>
        /// Runs on every ComponentDispatcher.ThreadIdle once the window is built, giving the
        /// adapter an idle pass with this host as sender.
        /// </summary>
        private void OnIdle()
        {
            m_MfcAppAdapter.OnIdle(this, null);
        }

        /// <summary>
        /// Does nothing; teardown of the view goes through the native detach in ReleaseResources or
        /// MainWindowClosing.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }

        /// <summary>
        /// Attaches the native view to the parent window with the control's settings, then hooks the
        /// main window's closing and the dispatcher's idle time to the view.
        /// </summary>
        protected unsafe override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // Filled by the attach call with the view's module state, which is then used to look
            // up the MfcAppAdapter.
            AFX_MODULE_STATE* moduleState;
            m_hMfcViewWnd = Module1.MY_ATTACH_HOSTED_VIEW(m_CUnmanageHelper, (HWND__*)hwndParent.Handle.ToPointer(), _SourceDocument, _CreateWndCmd, _TemplatePosition,
                _MfcAssemblyName, _MfcRootNamespace, _AutoSize, DefaultClassStyle, &moduleState);
            m_MfcModuleState = moduleState;
            m_MfcAppAdapter = MfcAppAdapter.GetMfcAppAdapter(moduleState);
            // Cleared before UpdateZoom so the first zoom can reach the view. For example, if Zoom
            // was set to 1.5 before the build, that change was skipped while detached; here 1.5
            // differs from m_LastZoom 0.0 and is sent.
            m_IsViewDetached = false;
            // Requires Application.Current and its MainWindow to exist when the host is built. One
            // subscription is added per BuildWindowCore call.
            global::System.Windows.Application.Current.MainWindow.Closing += MainWindowClosing;
            ComponentDispatcher.ThreadIdle += delegate { OnIdle(); };
            UpdateZoom();
            // The native view window becomes the child window handed back to WPF.
            return new HandleRef(this, (IntPtr)m_hMfcViewWnd);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ZoomProperty)
            {
                UpdateZoom();
            }
        }

        /// <summary>
        /// Hands Zoom on to an attached view when it differs from the last value handed on.
        /// </summary>
        private unsafe void UpdateZoom()
        {
            // With the default Zoom of 0.0 and m_LastZoom of 0.0, no native call is made until
            // Zoom takes another value.
            if (!m_IsViewDetached && Zoom != m_LastZoom)
            {
                m_LastZoom = Zoom;
                Module1.MY_SET_ZOOM(m_CUnmanageHelper, m_LastZoom);
            }
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // For these two messages the host becomes the focused element of its WPF focus scope,
            // so WPF focus follows the native window. The message still goes on to the base window
            // procedure.
            if (msg == 0x07 || msg == 0x21)
            {
                DependencyObject focusScope = FocusManager.GetFocusScope(this);
                if (focusScope != null)
                {
                    FocusManager.SetFocusedElement(focusScope, this);
                }
            }
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

		protected virtual int DefaultClassStyle
        {
            get
            {
                // Focusable picks one of two style values passed to the attach call. The
                // constructor sets Focusable to true, so the first value applies unless Focusable
                // changes before the build.
                return this.Focusable ? 1342177280 : 1476395008;
            }
        }

        /// <summary>
        /// While a view is attached, gaining focus refreshes the native menu and activates the main
        /// window before normal WPF focus handling.
        /// </summary>
        protected unsafe override void OnGotFocus(RoutedEventArgs e)
        {
            if (!m_IsViewDetached)
            {
                Module1.MY_REFRESH_MENU(m_CUnmanageHelper);
                global::System.Windows.Application.Current.MainWindow.Activate();
            }
            base.OnGotFocus(e);
        }

        public unsafe ViewFrameworkElement()
        {
            // Stays false if license validation or helper allocation throws, in which case the
            // finally disposes the base host.
            bool FlagSucceeded = false;
            try
            {
                // Runs first, so an invalid license throws before any native memory is allocated.
                m_License = LicenseManager.Validate(typeof(ViewFrameworkElement), this);
                m_MfcModuleState = null;
                m_IsRecoveredError = false;
                m_IsViewDetached = true;
                // Raw allocation of the native helper, of the native type's size.
                CUnmanageHelper* allocation = (CUnmanageHelper*)Module1.@new(sizeof(CUnmanageHelper));
                // The helper is constructed in place in the raw block. If that throws, constructed
                // stays false and the finally frees the block. A null allocation leaves the helper
                // null without throwing.
                bool constructed = false;
                CUnmanageHelper* helper;
                try
                {
                    if (allocation != null)
                    {
                        helper = Module1.NEW_MY_CUNMANAGE_HELPER(allocation);
                    }
                    else
                    {
                        helper = null;
                    }
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.delete(allocation);
                    }
                }

                m_CUnmanageHelper = helper;
                // DefaultClassStyle reads this at build time.
                this.Focusable = true;
                FlagSucceeded = true;
            }
            finally
            {
                if (!FlagSucceeded)
                    base.Dispose(true);
            }
        }

        public int CreateWndCmd
        {
            get { return _CreateWndCmd; }
            set { _CreateWndCmd = value; }
        }

        public string SourceDocument
        {
            get { return _SourceDocument; }
            set { _SourceDocument = value; }
        }

        public int TemplatePosition
        {
            get { return _TemplatePosition; }
            set { _TemplatePosition = value; }
        }

        public string MfcAssemblyName
        {
            get { return _MfcAssemblyName; }
            set { _MfcAssemblyName = value; }
        }

        public string MfcRootNamespace
        {
            get { return _MfcRootNamespace; }
            set { _MfcRootNamespace = value; }
        }

        public double Zoom
        {
            // The effective dependency-property value, which UpdateZoom compares with m_LastZoom.
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

		public bool AutoSize
		{
			// Marshalled as a one-byte bool, as is the setter's value.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._AutoSize;
			}

			[param:MarshalAs(UnmanagedType.U1)]
			set
			{
				this._AutoSize = value;
			}
		}

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]  bool disposing)
        {
            // On explicit disposal, Destroy releases the native resources and base.Dispose(true)
            // still runs in the finally if Destroy throws. The return skips the finalizer path
            // below.
            if (disposing)
            {
                try
                {
                    Destroy();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            // Finalizer path: the same release runs, followed by base.Dispose(false).
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }

	/// <summary>
	/// This variant uses the Ex native helper. Its attach call takes no class style, and it leaves
	/// the window procedure to HwndHost.
	/// </summary>
	public class ViewFrameworkElementEx : HwndHost, IKeyboardInputSink
    {

        /// <summary>
        /// Registered separately for this type with the same 0.0 default.
        /// </summary>
        static public DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(ViewFrameworkElementEx), new PropertyMetadata(0.0));
        /// <summary>
        /// Ex helper allocated in the constructor and freed in ReleaseResources.
        /// </summary>
        unsafe CUnmanageHelperEx* m_CUnmanageHelperEx;
        unsafe AFX_MODULE_STATE* m_MfcModuleState;
        MfcAppAdapter m_MfcAppAdapter;
        unsafe HWND__* m_hMfcViewWnd;
        double m_LastZoom;
        bool m_IsRecoveredError;
        /// <summary>
        /// True until BuildWindowCore attaches the view, and again after main-window closing or
        /// ReleaseResources.
        /// </summary>
        bool m_IsViewDetached;
        /// <summary>
        /// These settings are read only at build time.
        /// </summary>
        string _SourceDocument;
        int _CreateWndCmd;
        string _MfcAssemblyName;
        string _MfcRootNamespace;
        int _TemplatePosition;
        bool _AutoSize;

        private License m_License;

        private void Destroy()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Same order as the other variant: detach once if still attached, free the helper, then
        /// dispose the license.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            if (!m_IsViewDetached)
            {
                m_IsViewDetached = true;
                Module1.MY_DETACH_HOSTED_VIEWEX(m_CUnmanageHelperEx);
            }
            Module1.delete(m_CUnmanageHelperEx);
            m_CUnmanageHelperEx = null;
            if (m_License != null)
            {
                m_License.Dispose();
            }
        }

        /// <summary>
        /// Detaches early when the main window closes. A true result from the native detach clears
        /// the adapter for this view's module state.
        /// </summary>
        private unsafe void MainWindowClosing(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
            if (!m_IsViewDetached)
            {
                m_IsViewDetached = true;
                if (Module1.MY_DETACH_HOSTED_VIEWEX(m_CUnmanageHelperEx))
                {
                    MfcAppAdapter.ClearMfcAppAdapter(m_MfcAppAdapter.GetModuleState());
                }
            }
        }


        /// <summary>
        /// Runs on each ComponentDispatcher idle once the window is built.
        /// </summary>
        private void OnIdle()
        {
            m_MfcAppAdapter.OnIdle(this, null);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }

        /// <summary>
        /// Attaches the native view to the parent window with the control's settings, then hooks the
        /// main window's closing and the dispatcher's idle time to the view.
        /// </summary>
        protected unsafe override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            AFX_MODULE_STATE* moduleState;
            m_hMfcViewWnd = Module1.MY_ATTACH_HOSTED_VIEWEX(m_CUnmanageHelperEx, (HWND__*)hwndParent.Handle.ToPointer(), _SourceDocument, _CreateWndCmd, _TemplatePosition,
                _MfcAssemblyName, _MfcRootNamespace, _AutoSize, &moduleState);
            m_MfcModuleState = moduleState;
            // Looks up the adapter for the returned module state; command routing and idle
            // handling use it.
            m_MfcAppAdapter = MfcAppAdapter.GetMfcAppAdapter(moduleState);
            // Must come before UpdateZoom, which skips detached views, so a Zoom set before the
            // build is sent here.
            m_IsViewDetached = false;
            global::System.Windows.Application.Current.MainWindow.Closing += MainWindowClosing;
            ComponentDispatcher.ThreadIdle += delegate { OnIdle(); };
            UpdateZoom();
            return new HandleRef(this, (IntPtr)m_hMfcViewWnd);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ZoomProperty)
            {
                UpdateZoom();
            }
        }

        /// <summary>
        /// Hands Zoom on to an attached view when it differs from the last value handed on.
        /// </summary>
        private unsafe void UpdateZoom()
        {
            // Sends only changes against the last value sent, so setting 2.0 twice makes a single
            // native call.
            if (!m_IsViewDetached && Zoom != m_LastZoom)
            {
                m_LastZoom = Zoom;
                Module1.MY_SET_ZOOMEX(m_CUnmanageHelperEx, m_LastZoom);
            }
        }

        /// <summary>
        /// Refreshes the Ex helper's menu and activates the main window while a view is attached.
        /// </summary>
        protected unsafe override void OnGotFocus(RoutedEventArgs e)
        {
            if (!m_IsViewDetached)
            {
                Module1.MY_REFRESH_MENUEX(m_CUnmanageHelperEx);
                global::System.Windows.Application.Current.MainWindow.Activate();
            }
            base.OnGotFocus(e);
        }

        public unsafe ViewFrameworkElementEx()
        {
            bool FlagSucceeded = false;
            try
            {
                // The license is checked before any native allocation; a throw here ends in
                // base.Dispose(true) through the finally.
                m_License = LicenseManager.Validate(typeof(ViewFrameworkElementEx), this);
                m_MfcModuleState = null;
                m_IsRecoveredError = false;
                m_IsViewDetached = true;
                // The Ex helper's native size differs from the non-Ex helper's.
                CUnmanageHelperEx* allocation = (CUnmanageHelperEx*)Module1.@new(sizeof(CUnmanageHelperEx));
                // Construction happens in place in the raw block; the finally frees the block only
                // when construction throws.
                bool constructed = false;
                CUnmanageHelperEx* helper;
                try
                {
                    if (allocation != null)
                    {
                        helper = Module1.NEW_MY_CUNMANAGE_HELPEREX(allocation);
                    }
                    else
                    {
                        helper = null;
                    }
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.delete(allocation);
                    }
                }

                m_CUnmanageHelperEx = helper;
                // Set true as in the other host.
                this.Focusable = true;
                FlagSucceeded = true;
            }
            finally
            {
                if (!FlagSucceeded)
                    base.Dispose(true);
            }
        }


		/// <summary>
		/// Forwards the message id and wParam to the Ex helper; the bool result tells WPF whether
		/// the key was handled.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
        public virtual bool TranslateAccelerator(ref MSG msg, ModifierKeys modifiers)
        {
            unsafe
            {
                return Module1.TranslateAccelerator(m_CUnmanageHelperEx, (uint)msg.message, msg.wParam.ToPointer());
            }
        }

		/// <summary>
		/// Needs the adapter assigned by BuildWindowCore.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
        public bool OnCmdMsg(int nID)
        {
            return m_MfcAppAdapter.OnCmdMsg(nID);
        }

		[return: MarshalAs(UnmanagedType.U1)]
        public bool OnUpdateCmdMsg(int nID, CanExecuteRoutedEventArgs e)
        {
            // RoutedEventCmdUI lets native handlers set e.CanExecute through Enabled.
            return m_MfcAppAdapter.OnUpdateCmdMsg(nID, new RoutedEventCmdUI(e));
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]  bool disposing)
        {
            // Explicit disposal releases native resources, then base.Dispose(true) runs in the
            // finally. The return keeps the finalizer path from also running.
            if (disposing)
            {
                try
                {
                    Destroy();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            // Finalizer path: the same release runs, then base.Dispose(false).
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Read only by BuildWindowCore.
        /// </summary>
        public int CreateWndCmd
        {
            get { return _CreateWndCmd; }
            set { _CreateWndCmd = value; }
        }

        public string SourceDocument
        {
            get { return _SourceDocument; }
            set { _SourceDocument = value; }
        }

        public int TemplatePosition
        {
            get { return _TemplatePosition; }
            set { _TemplatePosition = value; }
        }

        public string MfcAssemblyName
        {
            get { return _MfcAssemblyName; }
            set { _MfcAssemblyName = value; }
        }

        public string MfcRootNamespace
        {
            get { return _MfcRootNamespace; }
            set { _MfcRootNamespace = value; }
        }

        public double Zoom
        {
            // The effective value that UpdateZoom compares with m_LastZoom.
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

		
		public bool AutoSize
		{
			// Marshalled as a one-byte bool.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._AutoSize;
			}

			[param:MarshalAs(UnmanagedType.U1)]
			set
			{
				this._AutoSize = value;
			}
		}
	}
}
