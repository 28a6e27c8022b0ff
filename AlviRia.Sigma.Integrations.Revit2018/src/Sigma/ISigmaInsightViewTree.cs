/*
 * COM tree for an insight view: Build takes a root ISigmaItem and SaveToStream takes an IStream
 * from COMSVCSLib; both arguments are passed as interfaces and neither call returns a value.
 */
using COMSVCSLib;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05", "Sigma.ISigmaInsightViewTree")]
    [CompilerGenerated]
    [Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05")]
    [ComImport]
    public interface ISigmaInsightViewTree
    {
        [DispId(201)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Build([In][MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);

        [DispId(203)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SaveToStream([In][MarshalAs(UnmanagedType.Interface)] IStream Stream);
    }
}
