/*
 * Read-only, indexed list of insight views reached over COM, with a count.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DispIdAttribute = System.Runtime.InteropServices.DispIdAttribute;

namespace Sigma
{
    [ComImport, Guid("6A02CF13-1E0A-4B37-B76A-766A694DF4DA"), TypeIdentifier]
    public interface ISigmaInsightViewList
    {
        /// <summary>
        /// DispId 0 makes the indexer the COM default member; IndexerName gives it the name Items
        /// in metadata instead of the usual Item.
        /// </summary>
        [IndexerName("Items"), DispId(0)]
        ISigmaInsightView this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
    }
}
