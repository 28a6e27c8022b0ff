/*
 * Embedded COM interface for a view with a read-only name, marshaled as a BSTR, and a Setup object
 * whose CreateTree call produces an ISigmaInsightViewTree.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA")]
    [TypeIdentifier]
    public interface ISigmaInsightView
    {
        [DispId(301)]string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(301)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(303)]
        ISigmaInsightViewSetup Setup { [MethodImpl(MethodImplOptions.InternalCall), DispId(303)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
