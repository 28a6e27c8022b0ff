/*
 * COM item that extends ISigmaItem and redeclares Items at the same dispatch ID 0, making Items
 * the default member of this interface.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089", "Sigma.ISigmaItemInsight")]
    [CompilerGenerated]
    [Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089")]
    [DefaultMember("Items")]
    [ComImport]
    public interface ISigmaItemInsight : ISigmaItem
    {
        [DispId(0)]
        new ISigmaItemCollection Items { [return: MarshalAs(UnmanagedType.Interface)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
