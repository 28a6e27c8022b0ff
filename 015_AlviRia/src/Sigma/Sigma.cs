using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    // ---------------------------------------------------------------
    // Enums
    // ---------------------------------------------------------------

    [TypeIdentifier("d81b8840-7942-4f7b-a329-709ab149b9f6", "Sigma.SigmaItemNotification")]
    [Guid("1B17DBA4-0323-44C6-B7CF-D52ECF73A400")]
    public enum SigmaItemNotification
    {
        /// <summary>
        /// Each member is passed across COM as its integer value. The numbers must stay equal to
        /// the host's values, so members must not be renumbered or reordered.
        /// </summary>
        sinSelecting = 0,
        sinSelected = 1,
        sinDeleting = 2,
        sinDeleted = 3,
        sinAdded = 4,
        sinRecalc = 5,
        sinCalcsum = 6,
        sinCustomFieldConflict = 7,
        sinRemoving = 8,
        sinMoved = 9,
        sinUpdate = 10,
        sinUpdateTree = 11
    }

    /// <summary>
    /// TypeIdentifier gives this enum the same type identity as any type carrying the same scope
    /// and name in another assembly. The identifier strings must stay exactly as written.
    /// </summary>
    [TypeIdentifier("d81b8840-7942-4f7b-a329-709ab149b9f6", "Sigma.SigmaProjectNotification")]
    [Guid("84754041-9493-454F-A7FB-D819942ABFDF")]
    public enum SigmaProjectNotification
    {
        /// <summary>
        /// As with the item notifications, these integer values are fixed by the host and cross COM
        /// unchanged.
        /// </summary>
        spnInitialized = 0,
        spnShutdown = 1,
        spnLoading = 2,
        spnLoaded = 3,
        spnModified = 4,
        spnSaving = 5,
        spnSaved = 6,
        spnBackup = 7,
        spnRecovered = 8,
        spnReporting = 9,
        spnValidated = 10,
        spnActivate = 11,
        spnDeactivate = 12,
        spnConstantsModified = 13,
        spnNoobIntro = 14,
        spnChildItemActivated = 15,
        spnRecalculate = 16,
        spnProjectType = 17,
        spnModify = 18,
        spnSettingsChanged = 19
    }

    // ---------------------------------------------------------------
    // ISigmaProjectNotification - notification callback interface
    // ---------------------------------------------------------------
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A39A49D7-1DD1-49CA-9FE5-9B869B883961")]
    public interface ISigmaProjectNotification
    {
        /// <summary>
        /// This interface derives from IUnknown only, so the host calls these methods by vtable
        /// slot in declaration order and the DispIds do not route calls. Reordering or inserting
        /// methods shifts every slot after that point.
        /// </summary>
        [DispId(101)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProjectNotifySubscribe([In][MarshalAs(UnmanagedType.Interface)] ISigmaProject Project, [In] bool Subscribed);

        /// <summary>
        /// In COM interop a bool parameter is marshaled as VARIANT_BOOL by default, and the enum
        /// argument is received as its integer value.
        /// </summary>
        [DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProjectNotify([In][MarshalAs(UnmanagedType.Interface)] ISigmaProject Project, [In] SigmaProjectNotification Notification);

        [DispId(103)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProjectNotifyItem([In][MarshalAs(UnmanagedType.Interface)] ISigmaProject Project, [In][MarshalAs(UnmanagedType.Interface)] ISigmaItem Item, [In] SigmaItemNotification Notification);
    }

    // ---------------------------------------------------------------
    // ISigmaItem - an item of a project
    // Default member: Items (dispid 0)
    // ---------------------------------------------------------------
    [ComImport]
    [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
    [DefaultMember("Items")]
    public interface ISigmaItem
    {
        /// <summary>
        /// DispId 0 together with DefaultMember makes Items the default property for late-bound
        /// callers.
        /// </summary>
        [DispId(0)]
        ISigmaItemCollection Items
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    // ---------------------------------------------------------------
    // ISigmaKeyfigures - key figures evaluation
    // ---------------------------------------------------------------
    [ComImport]
    [Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
    public interface ISigmaKeyfigures
    {
        /// <summary>
        /// Evaluate reports a problem through the Error out string rather than by throwing. Callers
        /// should read Error before trusting the returned double.
        /// </summary>
        [DispId(201)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        double Evaluate([In][MarshalAs(UnmanagedType.Interface)] ISigmaItem Context, [In][MarshalAs(UnmanagedType.BStr)] string Expression, [MarshalAs(UnmanagedType.BStr)] out string Error);
    }

    // ---------------------------------------------------------------
    // ISigmaProject - a Sigma project
    // ---------------------------------------------------------------
    [ComImport]
    [Guid("DB7693A5-6B56-406F-9CFD-560C9794DECE")]
    public interface ISigmaProject
    {
        /// <summary>
        /// These interfaces are not marked IUnknown-only, so COM treats them as dual. Member
        /// declaration order defines the vtable layout, and properties and methods must not be
        /// reordered.
        /// </summary>
        [DispId(205)]
        ISigmaItem RootItem
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The getter is declared before the setter because each accessor takes its own vtable slot
        /// in that order.
        /// </summary>
        [DispId(209)]
        string Filename
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(210)]
        ISigmaItem SelectedItem
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// The sink is marshaled as an interface pointer, and the result arrives as a bare IUnknown
        /// typed as object. Nothing here gives that result a more specific type.
        /// </summary>
        [DispId(212)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Subscribe([In][MarshalAs(UnmanagedType.Interface)] ISigmaProjectNotification EventSink);

        [DispId(218)]
        ISigmaKeyfigures KeyFigures
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(227)]
        ISigmaCustomFieldCollection CustomFields
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    // ---------------------------------------------------------------
    // ISigmaProjectCollection - collection of projects
    // Default indexer: Projects (dispid 0)
    // ---------------------------------------------------------------
    [ComImport]
    [Guid("92ADC633-770F-4359-8F57-7562C07D1871")]
    public interface ISigmaProjectCollection : IEnumerable
    {
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// IndexerName only sets the property name seen from COM and reflection. DispId 0 makes
        /// this indexer the default member.
        /// </summary>
        [IndexerName("Projects")]
        [DispId(0)]
        ISigmaProject this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard COM enumerator id. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, which is what lets foreach walk the projects.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        [DispId(206)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] int Index);

        /// <summary>
        /// MergeTemplate defaults to false for COM callers. The BStr attribute marshals Filename as
        /// a COM BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(207)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaProject AddFromFile([In][MarshalAs(UnmanagedType.BStr)] string Filename, [In][DefaultParameterValue(false)] bool MergeTemplate);
    }

    // ---------------------------------------------------------------
    // ISigmaCustomFieldCollection - custom fields
    // Default indexer: Items (dispid 0)
    // ---------------------------------------------------------------
    [ComImport]
    [Guid("8220DD09-487F-4D13-8737-B62690F5F95D")]
    public interface ISigmaCustomFieldCollection
    {
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [IndexerName("Items")]
        [DispId(0)]
        ISigmaCustomField this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
