/*
 * COM item in a Sigma hierarchy: values read and written by an index key, child items, custom
 * values, and the external IDs of leaves under this item for a given name.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DispIdAttribute = System.Runtime.InteropServices.DispIdAttribute;

namespace Sigma
{
    [ComImport, TypeIdentifier, Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
    public interface ISigmaItem
    {
        /// <summary>
        /// Both the index and the value are marshalled as VARIANTs (UnmanagedType.Struct), so the
        /// key can be any COM-compatible type, such as a string or a number.
        /// </summary>
        [IndexerName("Value"), DispId(201)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Struct)][MethodImpl(MethodImplOptions.InternalCall), DispId(201)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(201)][param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// DispId 0 makes Items the default member of the COM object.
        /// </summary>
        [DispId(0)]
        ISigmaItemCollection Items { [return: MarshalAs(UnmanagedType.Interface)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(203)]
        ISigmaValueCollection CustomValues { [DispId(203), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(205)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaStrings GetLeafExternalIDs([In][MarshalAs(UnmanagedType.BStr)]string Name);
    }
}
