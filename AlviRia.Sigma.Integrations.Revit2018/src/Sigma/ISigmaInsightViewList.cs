/*
 * COM list of insight views with a Count and an integer indexer, exposed to COM as the default
 * member (dispatch ID 0) under the name Items.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("6A02CF13-1E0A-4B37-B76A-766A694DF4DA", "Sigma.ISigmaInsightViewList")]
    [CompilerGenerated]
    [ComImport]
    [Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA")]
    public interface ISigmaInsightViewList
    {
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(0)]
        [IndexerName("Items")]
        ISigmaInsightView this[[In] int Index] { [return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall)][DispId(0)] get; }
    }
}
