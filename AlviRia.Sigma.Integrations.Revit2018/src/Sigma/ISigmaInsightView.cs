/*
 * COM interface for a named insight view whose Setup object creates trees; each member carries its
 * dispatch ID, and Name is marshalled from a BSTR to a string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA", "Sigma.ISigmaInsightView")]
    [CompilerGenerated]
    [Guid("AC261F29-6DB2-49C3-AC22-DB5CE8DF54FA")]
    [ComImport]
    public interface ISigmaInsightView
    {
        [DispId(301)]
        string Name {[MethodImpl(MethodImplOptions.InternalCall), DispId(301)][return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(303)]
        ISigmaInsightViewSetup Setup {[MethodImpl(MethodImplOptions.InternalCall), DispId(303)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
