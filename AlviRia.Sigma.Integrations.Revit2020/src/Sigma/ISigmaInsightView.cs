/*
 * COM interface, bound by its GUID, for a named view exposing a setup object; both properties are
 * read-only, with Name marshalled from a BSTR and Setup as an interface.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA")]
   public interface ISigmaInsightView
   {
      [DispId(301)]
      string Name
      {
         [DispId(301)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }

      [DispId(303)]
      ISigmaInsightViewSetup Setup
      {
         [DispId(303)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
}
