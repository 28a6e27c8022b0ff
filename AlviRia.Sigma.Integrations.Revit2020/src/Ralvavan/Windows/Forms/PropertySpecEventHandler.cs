using System;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Ralvavan.Windows.Forms
{
    /// <summary>
    /// Delegate for event handlers used with the PropertySpec class
    /// <seealso cref="PropertySpec"/>
    /// <seealso cref="PropertySpecEventArgs"/>
    /// </summary>
    public delegate void PropertySpecEventHandler(object sender,
        PropertySpecEventArgs e);
}
