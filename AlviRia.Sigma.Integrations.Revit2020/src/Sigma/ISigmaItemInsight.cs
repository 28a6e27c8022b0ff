/*
 * COM interface deriving from ISigmaItem that redeclares Items with new, again at dispatch ID 0,
 * and names Items as its default member.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [DefaultMember("Items")]
   [ComImport()]
   [Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089")]
   public interface ISigmaItemInsight : ISigmaItem
   {
      [DispId(0)]
      new ISigmaItemCollection Items
      {
         [DispId(0)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }
   }
}
