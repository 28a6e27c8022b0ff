/*
 * Declares COM interfaces of an external Sigma component, imported with ComImport so that calls go
 * to its COM objects. A view list is indexed to reach a view, and the view's Setup creates a tree.
 * The tree is built from a root item and can be written to a COM stream. Items expose child
 * collections, custom values, a VARIANT-keyed value indexer and leaf external IDs, and key figures
 * are evaluated with an item as context. These interfaces are dual by default, so member order
 * fixes their vtable slots and members must not be reordered or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using Ralvavan.Windows.Forms;

namespace Sigma
{
    /// <summary>
    /// A view isn't really a view, more just a representation of some cost data
    /// </summary>
    [ComImport, Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA")]
    public interface ISigmaInsightView
    {
        /// <summary>
        /// Name comes back as a BSTR and is marshalled into a managed string.
        /// </summary>
        [DispId(0x12d)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12d)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x12f)]
        ISigmaInsightViewSetup Setup { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12f)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A collection of views
    /// </summary>
    [ComImport, Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA")]
    public interface ISigmaInsightViewList
    {
        /// <summary>
        /// DispId 0 makes this indexer the default member, and IndexerName only sets its managed
        /// name to Items.
        /// </summary>
        [IndexerName("Items"), DispId(0)]
        ISigmaInsightView this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
    }

    /// <summary>
    /// A setup used to create trees which can be populated with data from elements in a model related to their links
    /// </summary>
    [ComImport, Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
    public interface ISigmaInsightViewSetup
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xca)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaInsightViewTree CreateTree();
    }

    /// <summary>
    /// A tree, contains a heirarchal structure of links, and associated data
    /// </summary>
    [ComImport, Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05")]
    public interface ISigmaInsightViewTree
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc9)]
        void Build([In, MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);

        /// <summary>
        /// SaveToStream takes a COM IStream from the COMSVCSLib interop types, not a .NET Stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xcb)]
        void SaveToStream([In, MarshalAs(UnmanagedType.Interface)] COMSVCSLib.IStream Stream);
    }

    [ComImport, Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
        public interface ISigmaItem
        {
            [DispId(0)]
            ISigmaItemCollection Items { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

            [DispId(0xcb)]
            ISigmaValueCollection CustomValues { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xcb)] [return: MarshalAs(UnmanagedType.Interface)] get; }

            /// <summary>
            /// Both the index and the result are marshalled as VARIANTs, so any key type the COM
            /// side accepts can be passed, and the result must be cast.
            /// </summary>
            [IndexerName("Value"), DispId(0xc9)]
            object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc9)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc9)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
            
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0xCD)]
            [return: MarshalAs(UnmanagedType.Interface)]
            ISigmaStrings GetLeafExternalIDs([In, MarshalAs(UnmanagedType.BStr)] string Name);
        }

    
    [Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC"), ComImport, DefaultMember(@"Items")]
    public interface ISigmaItemCollection : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard new-enum id, and the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator so that foreach works over the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089"), DefaultMember("Items")]
    public interface ISigmaItemInsight : ISigmaItem
    {
        /// <summary>
        /// Redeclared with new, which hides the inherited Items, so calls made through this
        /// interface bind to this declaration.
        /// </summary>
        [DispId(0)]
        new ISigmaItemCollection Items { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
    public interface ISigmaKeyfigures
    {
        /// <summary>
        /// Returns a plain Array whose element type and length come from the COM side, with the
        /// item passed in setting the context that is evaluated.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xcb)]
        Array EvaluateProjectKeyfigures([In, MarshalAs(UnmanagedType.Interface)] ISigmaItem Context);
    }
}
