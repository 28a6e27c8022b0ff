/*
 * Read-only COM list of views, offering a Count and an integer-indexed getter that returns
 * ISigmaInsightView.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA")]
    [TypeIdentifier]
    public interface ISigmaInsightViewList
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        /// <summary>
        /// The indexer is exposed to COM under the name Items with dispatch id 0, which makes it
        /// the default member.
        /// </summary>
        [IndexerName("Items")]
        [DispId(0)]
        ISigmaInsightView this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
