/*
 * COM collection of items that .NET code can walk with foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace Sigma
{
    [ComImport]
    [DefaultMember("Items")]
    [Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC")]
    [TypeIdentifier]
    public interface ISigmaItemCollection : IEnumerable
    {
        /// <summary>
        /// Hides IEnumerable.GetEnumerator so the call goes to COM. The custom marshaler wraps the
        /// COM enumerator as a .NET IEnumerator, so items come back as object and need casting.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}
