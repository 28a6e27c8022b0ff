/*
 * Wraps a raw window handle as a WinForms IWin32Window, so that handle can be passed wherever an
 * owner window is expected. The handle is stored without any check.
 */
using System;
using System.Deployment.Internal;

using System.Windows.Interop;
using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2018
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
