/*
 * COM tree that is built from a root ISigmaItem and written to a COMSVCSLib.IStream. Both calls
 * take interface pointers that are marked as input only.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05")]
    [TypeIdentifier]
    public interface ISigmaInsightViewTree
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(201)]
        void Build([In, MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(203)]
        void SaveToStream([In, MarshalAs(UnmanagedType.Interface)] COMSVCSLib.IStream Stream);
    }
}
