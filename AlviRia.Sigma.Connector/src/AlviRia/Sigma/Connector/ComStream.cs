using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AlviRia.Sigma.Connector
{
    /// <summary>
    /// A stream that Sigma writes to through its COM face, UnderlyingStream, and that is then read
    /// as a .NET stream.
    /// </summary>
    public class ComStream : MemoryStream, COMSVCSLib.IStream
    {
        /// <summary>
        /// The COM stream to hand to Sigma.
        /// </summary>
        public COMSVCSLib.IStream UnderlyingStream => this;

        void COMSVCSLib.IStream.Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }
    }
}
