/*
 * Declares the handler delegate for events that carry a PropertySpecEventArgs.
 */
using Sigma;
using System.Windows.Forms;

namespace Ralvavan.Windows.Forms
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
