/*
 * Delegate type for events that pass a sender and PropertySpecEventArgs.
 */
using System;

namespace Ralvavan.Windows.Forms
{
    public delegate void PropertySpecEventHandler(Object sender,
        PropertySpecEventArgs e);
}
