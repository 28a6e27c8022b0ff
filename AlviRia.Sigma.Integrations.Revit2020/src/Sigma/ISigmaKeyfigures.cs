/*
 * Empty COM interface, matched by GUID as an embedded interop type; it declares no members.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace Sigma
{
   [ComImport()]
   [Guid("4EDA2D67-99CE-4F2B-AF75-F109D2F286F3")]
   [TypeIdentifier()]
   public interface ISigmaKeyfigures
   {
   }
}
