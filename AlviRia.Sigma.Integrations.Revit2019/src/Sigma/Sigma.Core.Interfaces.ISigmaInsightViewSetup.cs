/*
 * COM setup object whose single CreateTree call returns an ISigmaInsightViewTree, linking a view's
 * Setup property to building a tree.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
    [TypeIdentifier]
    public interface ISigmaInsightViewSetup
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISigmaInsightViewTree CreateTree();
    }
}
