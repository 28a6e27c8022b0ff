/*
 * COM item in a tree: Items gives the child items, a Value indexer gets and sets values by key,
 * CustomValues gives a value collection, and GetLeafExternalIDs returns strings for a name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("E1B33A49-1628-4C53-8EFE-747D1075DD5F", "Sigma.ISigmaItem")]
    [CompilerGenerated]
    [ComImport]
    [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
    public interface ISigmaItem
    {
        [DispId(0)]
        ISigmaItemCollection Items { [return: MarshalAs(UnmanagedType.Interface)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// Both key and value cross as VARIANTs through object, so the key type is not fixed by
        /// this signature; TypeIdentifier-style naming aside, the indexer is named Value for COM.
        /// </summary>
        [IndexerName("Value")]
        [DispId(201)]
        object this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Struct)][MethodImpl(MethodImplOptions.InternalCall)] [DispId(201)] get; [param: In][param: MarshalAs(UnmanagedType.Struct)][MethodImpl(MethodImplOptions.InternalCall)] [DispId(201)] set; }

        [DispId(203)]
        ISigmaValueCollection CustomValues { [return: MarshalAs(UnmanagedType.Interface)][DispId(203), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(205)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaStrings GetLeafExternalIDs([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
