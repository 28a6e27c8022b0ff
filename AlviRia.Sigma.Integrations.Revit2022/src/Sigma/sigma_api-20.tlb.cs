/*
 * Declares COM interfaces for the Sigma library; each is a dual interface marked ComImport and
 * TypeIdentifier, so the runtime matches it to the COM type by its Guid rather than by assembly,
 * and late-bound calls go by the listed DispIds. Calls chain through them: a view list gives views
 * by index, a view exposes its setup, setup creates a tree, and the tree is built from a root item
 * and saved to a stream. Items carry child collections, indexed values and custom values, and the
 * keyfigures interface evaluates against an item given as context.
 */
namespace Sigma {
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImport()]
    [Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaInsightViewTree {
        
        /// <summary>
        /// Takes the root ISigmaItem; the tree itself comes from ISigmaInsightViewSetup.CreateTree.
        /// </summary>
        [DispId(201)]
        void Build([In] [MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);
        
        /// <summary>
        /// The parameter is the COM IStream type from the COMSVCSLib namespace, not
        /// System.IO.Stream, so a .NET stream cannot be passed directly.
        /// </summary>
        [DispId(203)]
        void SaveToStream([In] [MarshalAs(UnmanagedType.Interface)] COMSVCSLib.IStream Stream);
    }
    
    [ComImport()]
    [Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaInsightView {
        
        /// <summary>
        /// Marshalled as a BSTR, so it arrives as a .NET string.
        /// </summary>
        [DispId(301)]
        string Name { 
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(301)]
            get;
        }
        
        [DispId(303)]
        ISigmaInsightViewSetup Setup { 
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(303)]
            get;
        }
    }
    
    [ComImport()]
    [Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaInsightViewSetup {
        
        [DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaInsightViewTree CreateTree();
    }
    
    [ComImport()]
    [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaItem {
        
        /// <summary>
        /// DispId 0 makes Items the default member for late-bound callers.
        /// </summary>
        [DispId(0)]
        ISigmaItemCollection Items { 
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
        
        /// <summary>
        /// Index and result are VARIANTs (UnmanagedType.Struct), so any value the COM side accepts
        /// can serve as key or value; IndexerName gives the indexer the property name Value.
        /// </summary>
        [DispId(201)]
        [IndexerName("Value")]
        object this[[In] [MarshalAs(UnmanagedType.Struct)] object Index] {
            [DispId(201)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(201)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
        
        [DispId(203)]
        ISigmaValueCollection CustomValues { 
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(203)]
            get;
        }
        
        [DispId(205)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaStrings GetLeafExternalIDs([In] [MarshalAs(UnmanagedType.BStr)] string Name);
    }
    
    [ComImport()]
    [Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaKeyfigures {
        
        /// <summary>
        /// Returns a SAFEARRAY marshalled as System.Array; this declaration fixes neither its
        /// element type nor its rank.
        /// </summary>
        [DispId(203)]
        System.Array EvaluateProjectKeyfigures([In] [MarshalAs(UnmanagedType.Interface)] ISigmaItem Context);
    }
    
    [ComImport()]
    [Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigmaInsightViewList {
        
        [DispId(1)]
        int Count { 
            [DispId(1)]
            get;
        }
        
        /// <summary>
        /// Index is a plain int; which base it counts from is decided by the COM side.
        /// </summary>
        [DispId(0)]
        [IndexerName("Items")]
        ISigmaInsightView this[[In] int Index] {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }
    
    [ComImport()]
    [Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [DefaultMember("Items")]
    public interface ISigmaItemInsight : ISigmaItem {
        
        /// <summary>
        /// Redeclared with the same DispId 0; it hides the inherited ISigmaItem.Items, so calls
        /// through this type bind here.
        /// </summary>
        [DispId(0)]
        ISigmaItemCollection Items { 
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
    }
    
    [ComImport()]
    [Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [DefaultMember("Items")]
    public interface ISigmaItemCollection : System.Collections.IEnumerable {
        
        /// <summary>
        /// DispId -4 is the standard new-enum id; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, so foreach works over the collection.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
