/*
 * COM item node exposing child items as an ISigmaItemCollection, a collection of custom values, a
 * read-write indexer and a name-based lookup that returns ISigmaStrings. ISigmaItemInsight extends
 * it, and tree building and key-figure evaluation take it as input.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
    [TypeIdentifier]
    public interface ISigmaItem
    {
        [DispId(0)]
        ISigmaItemCollection Items { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(203)]
        ISigmaValueCollection CustomValues { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(203)] get; }

        /// <summary>
        /// Exposed as Value. Both key and result are marshaled as VARIANTs, so any boxed value can
        /// be passed and callers must cast the returned object.
        /// </summary>
        [IndexerName("Value")]
        [DispId(201)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall), DispId(201)]
            get;
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall), DispId(201)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(205)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaStrings GetLeafExternalIDs([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
