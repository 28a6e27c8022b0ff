/*
 * COM key-figure evaluator: EvaluateProjectKeyfigures takes an ISigmaItem as context and returns a
 * plain Array, whose element type the signature leaves open.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sigma
{
    [TypeIdentifier("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3", "Sigma.ISigmaKeyfigures")]
    [CompilerGenerated]
    [ComImport]
    [Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
    public interface ISigmaKeyfigures
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(203)]
        Array EvaluateProjectKeyfigures([In][MarshalAs(UnmanagedType.Interface)] ISigmaItem Context);
    }
}
