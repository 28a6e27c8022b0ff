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
    public interface ISigmaItem
    {
        /// <summary>
        /// DispId 0 makes Items the default property for late-bound COM callers; for .NET the
        /// indexer below is the default member.
        /// </summary>
        [DispId(0)]
        ISigmaItemCollection Items
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Holds the custom values attached to this item.
        /// </summary>
        [DispId(203)]
        ISigmaValueCollection CustomValues
        {
            [DispId(203)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The index and the value travel as VARIANTs, so the index can be a name or a number. Keep
        /// the getter and setter DispIds equal. The value is seen as dynamic, as in an embedded
        /// interop type, so callers use it as the string or number it holds.
        /// </summary>
        [IndexerName("Value")]
        [DispId(201)]
        dynamic this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(201)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(201)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// Collects the external IDs of the leaf items under the given name.
        /// </summary>
        [DispId(205)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaStrings GetLeafExternalIDs([In][MarshalAs(UnmanagedType.BStr)] string Name);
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

        /// <summary>
        /// Returns a SAFEARRAY, which reaches .NET as a System.Array.
        /// </summary>
        [DispId(203)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Array EvaluateProjectKeyfigures([In][MarshalAs(UnmanagedType.Interface)] ISigmaItem Context);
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

        // The members below are called by the add-ins; their DispIds are not known here.

        /// <summary>
        /// The item last activated in the project, the one its window works on.
        /// </summary>
        ISigmaItem ActiveItem { get; }

        /// <summary>
        /// The id of the external data source whose name is ModelName (a model's guid), or an
        /// empty string when the project holds no data of that model.
        /// </summary>
        string FindExternalID(string ModelName);

        ISigmaItem FindItemByExternalID(string ModelName, string ExternalID);

        ISigmaItem FindItemByPosition(string Position);

        /// <summary>
        /// The first item whose field (as read through the item's indexer) equals Value.
        /// </summary>
        ISigmaItem FindItemByValue(string Field, string Value);

        ISigmaItem FindItemByCustomValue(string CustomFieldId, string Value);

        ISigmaInsightViewList InsightViews { get; }

        bool Save();

        /// <summary>
        /// Takes the text, unit and unit cost of the items linked to a library's items. Config
        /// names the library and the link field: &lt;ComponentUpdater Library="file.sli"
        /// LinkField="Number" CustomFieldId="" /&gt;
        /// </summary>
        void UpdateFromLibrary(string Config);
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

        ISigmaProject FindProjectByFilename(string Filename, bool CaseSensitive);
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

    // ---------------------------------------------------------------
    // ISigmaCustomField - a custom field definition of a project
    // ---------------------------------------------------------------
    public interface ISigmaCustomField
    {
        string Id { get; }

        string DisplayName { get; }
    }

    // ---------------------------------------------------------------
    // ISigmaApplication - the Sigma application
    // Its interface id and DispIds are not known here, so it is declared as a plain interface.
    // ---------------------------------------------------------------
    public interface ISigmaApplication
    {
        /// <summary>
        /// The version as four 16-bit words, most significant first: Major, Minor, Build, Revision.
        /// </summary>
        long GetApplicationVersion();

        ISigmaProject ActiveProject { get; }

        ISigmaProjectCollection Projects { get; }

        /// <summary>
        /// Brings the application to the front.
        /// </summary>
        void Activate();
    }
}
