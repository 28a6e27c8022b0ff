/*
 * Window code-behind where the Cancel button and Dispose both just call Close, so a using block
 * closes the window on exit.
 */
using System;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2022.Grouping;

/// <summary>
/// Interaction logic for Advanced.xaml
/// </summary>
public partial class Advanced : IDisposable
{
    internal Advanced()
    {
        InitializeComponent();
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public void Dispose()
    {
        Close();
    }
}
