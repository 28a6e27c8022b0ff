/*
 * ISigmaItem variant that redeclares Items with new, hiding the inherited property. Calls made
 * through this type use this declaration, which has the same dispatch id.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [DefaultMember("Items")]
    [Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089")]
    [TypeIdentifier]
    public interface ISigmaItemInsight : ISigmaItem
    {
        [DispId(0)]
        new ISigmaItemCollection Items { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
