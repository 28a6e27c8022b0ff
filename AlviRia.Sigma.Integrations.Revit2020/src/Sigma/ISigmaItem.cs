/*
 * COM interface for an item whose Items property returns its child collection; TypeIdentifier
 * marks it as an embedded interop type matched by GUID.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
   [TypeIdentifier()]
   public interface ISigmaItem
   {
      [DispId(0)]
      ISigmaItemCollection Items
      {
         [DispId(0)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
}
