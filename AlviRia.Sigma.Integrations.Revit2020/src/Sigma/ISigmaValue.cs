using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
	[ComImport()]
	[Guid("37A491E4-8508-45EB-9ACD-F89D62005A37")]
	public interface ISigmaValue
	{
		/// <summary>
		/// Value crosses as a VARIANT, so any type the host stores may come back, including null.
		/// It is seen as dynamic, as in an embedded interop type.
		/// </summary>
		[DispId(202)]
		dynamic Value {
			[MethodImpl( MethodImplOptions.InternalCall )]
			[DispId(202)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl( MethodImplOptions.InternalCall )]
			[DispId(202)]
			[param: In, MarshalAs(UnmanagedType.Struct)]
			set;
			}
	}
}
