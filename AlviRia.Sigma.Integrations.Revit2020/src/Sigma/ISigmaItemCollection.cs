/*
 * COM collection of items that C# can enumerate with foreach: GetEnumerator uses dispatch ID -4,
 * the COM new-enum slot, and a custom marshaler turns the returned IEnumVARIANT into an
 * IEnumerator.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("6A76DD74-AF1E-458E-B312-C63E66C82EBC")]
   [DefaultMember("Items")]
   public interface ISigmaItemCollection : IEnumerable
   {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(-4)]
      [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
      new IEnumerator GetEnumerator();
   }
}
