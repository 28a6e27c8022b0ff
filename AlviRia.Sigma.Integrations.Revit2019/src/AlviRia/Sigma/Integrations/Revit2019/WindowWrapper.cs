/*
 * Wraps a raw window handle so it can be passed wherever WinForms expects an IWin32Window.
 */
using System;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    public class WindowWrapper : IWin32Window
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
