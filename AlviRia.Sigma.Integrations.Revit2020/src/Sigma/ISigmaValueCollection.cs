/*
 * Describes the host's COM collection, whose indexer hands back ISigmaValue objects for a key
 * passed as a VARIANT.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
	[ComImport()]
	[Guid("10DC5D38-9ABB-41D8-A586-1898ECBFA263")]
	public interface ISigmaValueCollection
	{
	    /// <summary>
	    /// The key crosses as a VARIANT, so any type the host accepts may be passed, and the result
	    /// comes back as an interface pointer.
	    /// </summary>
	    [System.Runtime.CompilerServices.IndexerName("Values")]
	    [DispId(0)]
		ISigmaValue this[[In, MarshalAs(UnmanagedType.Struct)] Object Index] { [MethodImpl( MethodImplOptions.InternalCall )] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
	}
}
