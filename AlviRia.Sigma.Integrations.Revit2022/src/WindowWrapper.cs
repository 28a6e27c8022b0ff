/*
 * Holds a raw window handle so it can be given to Windows Forms calls that take an IWin32Window.
 */
using System;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
