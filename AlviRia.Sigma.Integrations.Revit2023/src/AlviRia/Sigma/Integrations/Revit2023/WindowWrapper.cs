using System;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    /// <summary>
    /// (for UI utility)Provides a wrapper class to reference a WindowHandle.  BuildingCode.net doesn't have a constructor for the UIApplication
    /// that takes a windowhandle.  So this wrapper class can be used to set the owner of UIApplication.
    /// IWin32Window only allows a getter for a Handle property - it has no setter or constructor to create create a new Handle.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// The handle is stored as given and is never checked or released here.
        /// </summary>
        readonly IntPtr _hwnd;

        /// <summary>
        /// Constructor sets the initialize handle to a Window.
        /// </summary>
        /// <param name="handle"></param>
        public WindowWrapper(IntPtr handle)
        {
            this._hwnd = handle;
        }
        /// <summary>
        /// Property referencing _hWnd.
        /// </summary>
        public IntPtr Handle
        {
            // Returning the stored handle lets the wrapper be passed wherever a dialog owner is
            // expected.
            get { return this._hwnd; }
        }

    }
}
