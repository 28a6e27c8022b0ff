/*
 * Setup of an insight view; CreateTree hands back a tree interface that can then be built from
 * items.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport, TypeIdentifier, Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
    public interface ISigmaInsightViewSetup
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(202)][return: MarshalAs(UnmanagedType.Interface)]
        ISigmaInsightViewTree CreateTree();
    }
}
