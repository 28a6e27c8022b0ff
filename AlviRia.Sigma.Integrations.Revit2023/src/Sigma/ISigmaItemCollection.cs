/*
 * Enumerable collection of Sigma items reached over COM.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport, Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC"), TypeIdentifier, DefaultMember("Items")]
    public interface ISigmaItemCollection : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM _NewEnum member; the EnumeratorToEnumVariantMarshaler
        /// turns the returned IEnumVARIANT into a .NET IEnumerator, so foreach works on the
        /// collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)][return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie = "", MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
