/*
 * Handler signature for events carrying a PropertySpecEventArgs, following the sender-plus-args
 * pattern.
 */
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Ralvavan.Windows.Forms
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
