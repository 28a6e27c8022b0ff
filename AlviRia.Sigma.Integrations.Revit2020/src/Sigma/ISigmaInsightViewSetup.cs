/*
 * COM interface for a view's setup; its single method, CreateTree, returns an
 * ISigmaInsightViewTree marshalled as a COM interface.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
   public interface ISigmaInsightViewSetup
   {
      [DispId(202)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      ISigmaInsightViewTree CreateTree();
   }
}
