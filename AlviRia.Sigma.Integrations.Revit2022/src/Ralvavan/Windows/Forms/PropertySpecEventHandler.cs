/*
 * Delegate type for handlers that receive a sender and PropertySpecEventArgs.
 */
namespace Ralvavan.Windows.Forms
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
