/*
 * COM setup object for an insight view; CreateTree returns an ISigmaInsightViewTree, which offers
 * Build from a root item and SaveToStream.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("2203D3D9-B7CA-48BF-84EA-310654D4B676", "Sigma.ISigmaInsightViewSetup")]
    [CompilerGenerated]
    [Guid("2203D3D9-B7CA-48BF-84EA-310654D4B676")]
    [ComImport]
    public interface ISigmaInsightViewSetup
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(202)]
        ISigmaInsightViewTree CreateTree();
    }
}
