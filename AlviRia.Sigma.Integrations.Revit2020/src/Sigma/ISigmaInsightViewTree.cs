/*
 * COM interface for an insight view tree with two calls: Build takes a root ISigmaItem and
 * SaveToStream takes an IStream, each passed in as a COM interface.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("61AD9EE7-CED8-498B-85AC-11A3C9A2DA05")]
   public interface ISigmaInsightViewTree
   {
      [DispId(201)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      void Build([In][MarshalAs(UnmanagedType.Interface)] ISigmaItem RootItem);

      [DispId(203)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      void SaveToStream([In] [MarshalAs(UnmanagedType.Interface)] COMSVCSLib.IStream Stream);
   }
}
