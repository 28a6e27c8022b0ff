/*
 * COM collection that C# can foreach over: GetEnumerator maps to the COM enumerator at dispatch ID
 * -4, and EnumeratorToEnumVariantMarshaler turns the returned IEnumVARIANT into an IEnumerator.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace Sigma
{
    [TypeIdentifier("6A76DD74-AF1E-458E-B312-C63E66C82EBC", "Sigma.ISigmaItemCollection")]
    [CompilerGenerated]
    [Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC")]
    [DefaultMember("Items")]
    [ComImport]
    public interface ISigmaItemCollection : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
    }
}
