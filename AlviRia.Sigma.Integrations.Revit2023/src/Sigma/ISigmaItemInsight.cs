/*
 * Insight item that extends ISigmaItem and redeclares Items with new, keeping DispId 0 so it stays
 * the default member on this interface too.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport, Guid("3A03AC32-9C5D-4109-85AF-2FE3ACEA6089"), TypeIdentifier, DefaultMember("Items")]
    public interface ISigmaItemInsight : ISigmaItem
    {
        [DispId(0)]
        new ISigmaItemCollection Items { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
