/*
 * Evaluates project key figures for an ISigmaItem context and returns an untyped System.Array, so
 * callers must check its element type and rank themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [ComImport]
    [Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
    [TypeIdentifier]
    public interface ISigmaKeyfigures
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(203)]
        System.Array EvaluateProjectKeyfigures([In, MarshalAs(UnmanagedType.Interface)] ISigmaItem Context);
    }
}
