/*
 * Watches Excel's cell-editor window by attaching to its handle as a NativeWindow. Focus, position
 * and style messages are turned into EditModeOn and EditModeOff events. The window class to find
 * depends on the "edit directly in cell" setting, which is read once at construction. An event is
 * raised only when the tracked state flips, and IsExcelInEditMode reports that state. A failing
 * subscriber is swallowed so other handlers still run. Dispose and the finalizer share one
 * lock-guarded release of the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelEditorModeEventPublisher : NativeWindow, IDisposable
    {
        /// <summary>
        /// A copy of Excel's EditDirectlyInCell taken at construction. Later changes to the setting
        /// are not seen.
        /// </summary>
        private bool _EditDirectlyInCell;

        protected event EventHandler _editModeOn;

        protected event EventHandler _editModeOff;

        private volatile bool _isDisposed;
        /// <summary>
        /// Holds the last state reported, so repeated messages do not raise the same event twice.
        /// </summary>
        private bool _isEditorWindowActive;
        private object _lock = new object();

        /// <summary>
        /// A zero handle attaches to nothing, so no events are raised and IsExcelInEditMode stays
        /// false.
        /// </summary>
        internal ExcelEditorModeEventPublisher(IntPtr editorWindow)
        {
            if (editorWindow == IntPtr.Zero)
                return;

            InitObservation(editorWindow);
        }

        /// <summary>
        /// With in-cell editing off, the editor is looked up as an "EXCEL&lt;" child of the main
        /// window. With it on, the lookup goes through an "XLDESK" child to an "EXCEL6" child. If
        /// neither search finds a window, the constructor throws.
        /// </summary>
        internal ExcelEditorModeEventPublisher(Microsoft.Office.Interop.Excel.Application excelApp)
        {
            if (excelApp == null)
                throw new ArgumentNullException("excelApp");

            var designEditWindow = IntPtr.Zero;

            _EditDirectlyInCell = excelApp.EditDirectlyInCell;

            if (!_EditDirectlyInCell)
            {
                //(edit in cell is Off)
                designEditWindow = Win32.FindWindowEx(new IntPtr(excelApp.Hwnd), IntPtr.Zero, "EXCEL<", string.Empty);
                if (designEditWindow != IntPtr.Zero)
                {
                    InitObservation(designEditWindow);
                    return;
                }
            }
            else
            {
                //(edit in cell is On)
                designEditWindow = FindEditorHandle(excelApp.Hwnd, "XLDESK", "EXCEL6");
                if (designEditWindow != IntPtr.Zero)
                {
                    InitObservation(designEditWindow);
                    return;
                }
            }

            throw new Exception("Unfortunatelly, Excel editor window cannot be detected!");
        }

        /// <summary>
        /// Returns IntPtr.Zero when either the intermediate window or its editor child is not
        /// found.
        /// </summary>
        private IntPtr FindEditorHandle(int excelAppHwnd, string mainWindowName, string editorWindow)
        {
            var mainWin = Win32.FindWindowEx(new IntPtr(excelAppHwnd), IntPtr.Zero, mainWindowName, string.Empty);
            var editorWin = IntPtr.Zero;
            if (mainWin != IntPtr.Zero)
            {
                editorWin = Win32.FindWindowEx(mainWin, IntPtr.Zero, editorWindow, string.Empty);
            }
            return editorWin;
        }

        /// <summary>
        /// The current state is checked right away, so an editor that is already visible and
        /// enabled raises EditModeOn during construction.
        /// </summary>
        private void InitObservation(IntPtr editorWindow)
        {
            AssignHandle(editorWindow);
            CheckWindowState();
        }

        ~ExcelEditorModeEventPublisher()
        {
            Disposing();
        }

        /// <summary>
        /// The lock and the flag make sure the handle is released once, whether Dispose or the
        /// finalizer gets there first.
        /// </summary>
        protected void Disposing()
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    ReleaseHandle();
                    _isDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Disposing();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every message is passed on to the base, so Excel's own handling is unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case (int)Win32.WM.WM_SETFOCUS:
                {
                    //(window was already visible)
                    CheckWindowState(true);

                    break;
                }

                case (int)Win32.WM.WM_KILLFOCUS:
                {
                    CheckWindowState();

                    break;
                }

                case (int)Win32.WM.WM_WINDOWPOSCHANGED:
                {
                    CheckWindowState();

                    break;
                }

                case (int)Win32.WM.WM_STYLECHANGED:
                {
                    CheckWindowState();

                    break;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// With in-cell editing off, a focus gain (isEnabled true) starts an edit. Any other
        /// watched message ends it. With in-cell editing on, the editor counts as active only while
        /// it is both visible and enabled. For example, a WM_KILLFOCUS that leaves the window
        /// hidden raises EditModeOff once.
        /// </summary>
        private void CheckWindowState(bool isEnabled = false)
        {
            try
            {
                if (!_EditDirectlyInCell & isEnabled)
                {
                    //(we know the window is about to be enabled, so goes to edit mode if there is not already be in EDIT mode)
                    if (!_isEditorWindowActive)
                    {
                        //(start of edit)
                        _isEditorWindowActive = true;
                        OnRaiseSafetyEvent(_editModeOn, this, EventArgs.Empty);
                    }
                }
                else if (!_EditDirectlyInCell && !isEnabled)
                {
                    if (_isEditorWindowActive)
                    {
                        //(abort of edit)
                        _isEditorWindowActive = false;
                        OnRaiseSafetyEvent(_editModeOff, this, EventArgs.Empty);
                    }
                }
                else
                {
                    //(here we don't know if the window is in use or not, so get this info from its window settings)
                    if (Win32.IsWindowVisible(Handle)
                        && Win32.IsWindowEnabled(Handle)
                    )
                    {
                        if (!_isEditorWindowActive)
                        {
                            //(start of edit)
                            _isEditorWindowActive = true;
                            OnRaiseSafetyEvent(_editModeOn, this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        if (_isEditorWindowActive)
                        {
                            //(abort of edit)
                            _isEditorWindowActive = false;
                            OnRaiseSafetyEvent(_editModeOff, this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //(eating exception: this is just a client)
                Console.WriteLine("Eating exception: : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each handler is called separately through DynamicInvoke, so one that throws does not
        /// stop the rest. The args passed here are the sender and EventArgs.Empty.
        /// </summary>
        protected static void OnRaiseSafetyEvent(Delegate eventHandler, params object[] args)
        {
            if (eventHandler == null)
                return;

            Delegate[] delegates = eventHandler.GetInvocationList();

            if (delegates != null)
            {
                //(call the event handlers that are attached)
                foreach (Delegate handler in delegates)
                {
                    try
                    {
                        //(call the handler)
                        handler.DynamicInvoke(args);
                    }
                    catch
                    {
                        //(just eat the exceptions of the subscribers...)
                    }
                }
            }
        }

        public event EventHandler EditModeOn
        {
            add { _editModeOn += value; }
            remove { _editModeOn -= value; }
        }

        public event EventHandler EditModeOff
        {
            add { _editModeOff += value; }
            remove { _editModeOff -= value; }
        }

        public bool IsExcelInEditMode
        {
            get { return _isEditorWindowActive; }
        }

        private class Win32
        {
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr FindWindowEx(
                IntPtr hWnd,
                IntPtr hChild,
                string strClassName,
                string strName);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool IsWindowVisible(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool IsWindowEnabled(IntPtr hWnd);

            public enum WM
            {
                WM_WINDOWPOSCHANGED = 0x0047, // really arrives on window show/hide   //(not on create)
                WM_STYLECHANGED = 0x007d,     //(not on create)
                WM_SETFOCUS = 0x0007,         // really arrives on window show        //(also on create)
                WM_KILLFOCUS = 0x0008,        // really arrives on window show/hide   //(not on create)
            }
        }
    }
}
