// Stand-in for the interop assembly of the system's COM+ services library (comsvcs.dll), which can't
// be had here: its IStream, with the one member that Sigma's stand-in writes through.
using System;
using System.Runtime.InteropServices;

namespace COMSVCSLib
{
    [ComImport]
    [Guid("0000000C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
        /// <summary>
        /// Writes the first cb bytes of pv; the count written goes to pcbWritten unless it is zero.
        /// </summary>
        void Write(byte[] pv, int cb, IntPtr pcbWritten);
    }
}
