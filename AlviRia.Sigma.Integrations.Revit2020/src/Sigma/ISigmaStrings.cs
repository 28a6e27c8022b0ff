using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
	/// <summary>
	/// COM type matched to the host's interface by GUID, so the GUID and DispIds must stay
	/// exactly as the host declares them.
	/// </summary>
	[ComImport()]
	[Guid("A20800E9-2DF6-4A77-AC65-3EEFB9CAE061")]
	public interface ISigmaStrings : System.Collections.IEnumerable
	{
	    [System.Runtime.CompilerServices.IndexerName("Values")]
	    [DispId(0)]
		String this[[In] Int32 Index] { [MethodImpl( MethodImplOptions.InternalCall )] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		/// <summary>
		/// Count bounds the indexer, whose valid range is decided by the host.
		/// </summary>
		[DispId(1)]
		Int32 Count {
			[MethodImpl( MethodImplOptions.InternalCall )]
			[DispId(1)]
			get;
			}
	}
}
