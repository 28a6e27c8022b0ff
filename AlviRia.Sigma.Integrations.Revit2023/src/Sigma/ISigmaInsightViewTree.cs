/*
 * Tree of an insight view: Build takes a root item, and SaveToStream writes the tree out to a COM
 * IStream.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport, Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05"), TypeIdentifier]
    public interface ISigmaInsightViewTree
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(201)]
        void Build([In, MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);
        /// <summary>
        /// The stream type comes from the COMSVCSLib interop library, not from
        /// System.Runtime.InteropServices.ComTypes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(203)]
        void SaveToStream([In, MarshalAs(UnmanagedType.Interface)] COMSVCSLib.IStream Stream);
    }
}
