using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   /// <summary>
   /// This is a COM estimate item. Its Guid and DispIds are fixed by the estimating program.
   /// </summary>
   [ComImport()]
   [Guid("E1B33A49-1628-4C53-8EFE-747D1075DD5F")]
   [TypeIdentifier()]
   public interface ISigmaItem
   {
      /// <summary>
      /// DispId 0 makes Items the default member.
      /// </summary>
      [DispId(0)]
      ISigmaItemCollection Items
      {
         [DispId(0)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }

      /// <summary>
      /// Holds the custom values attached to this item.
      /// </summary>
      [DispId(203)]
      ISigmaValueCollection CustomValues
      {
         [DispId(203)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Interface)]
         get;
      }

      /// <summary>
      /// The index and the value travel as VARIANTs, so the index can be a name or a number. Keep
      /// the getter and setter DispIds equal.
      /// </summary>
      [IndexerName("Value")]
      [DispId(201)]
      object this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
      {
         [DispId(201)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.Struct)]
         get;
         [DispId(201)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [param: In]
         [param: MarshalAs(UnmanagedType.Struct)]
         set;
      }

      /// <summary>
      /// Collects the external IDs of the leaf items under the given name.
      /// </summary>
      [DispId(205)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      ISigmaStrings GetLeafExternalIDs([In][MarshalAs(UnmanagedType.BStr)] string Name);
   }
}
