/*
 * WPF window code-behind whose cancel button and Dispose both just close the window.
 */
using System;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2025.Grouping;

public partial class Advanced : Window, IDisposable
{
    internal Advanced()
    {
        InitializeComponent();
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Closing on disposal lets a using block shut the window when it exits.
    /// </summary>
    public void Dispose()
    {
        Close();
    }
}
