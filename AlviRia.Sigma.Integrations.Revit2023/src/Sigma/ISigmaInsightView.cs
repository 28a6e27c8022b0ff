/*
 * COM interop view of an insight view, giving a read-only name and its setup object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DispIdAttribute = System.Runtime.InteropServices.DispIdAttribute;

namespace Sigma
{
    /// <summary>
    /// TypeIdentifier makes this an embedded interop type matched to the COM interface by its GUID,
    /// so member DispIds and order must match the COM side.
    /// </summary>
    [ComImport, Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA"), TypeIdentifier]
    public interface ISigmaInsightView
    {
        [DispId(301)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall), DispId(301)] get; }
        [DispId(303)]
        ISigmaInsightViewSetup Setup { [MethodImpl(MethodImplOptions.InternalCall), DispId(303)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
