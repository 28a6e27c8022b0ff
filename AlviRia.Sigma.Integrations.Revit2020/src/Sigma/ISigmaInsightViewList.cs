/*
 * COM interface for a read-only list of insight views: Count gives its size and the indexer, named
 * Items with dispatch ID 0 as COM default member, returns one view.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA")]
   public interface ISigmaInsightViewList
   {
      [DispId(1)]
      int Count
      {
         [DispId(1)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         get;
      }

      [IndexerName("Items")]
      [DispId(0)]
      ISigmaInsightView this[[In] int Index]
      {
         [DispId(0)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
}
