/*
 * A WPF dialog window that closes itself from its cancel handler or when disposed, so a using
 * block also ends the dialog.
 */
using System;
using System.Windows;
using AlviRia.Sigma.Integrations.Revit2026.Properties;

namespace AlviRia.Sigma.Integrations.Revit2026.Grouping;

public partial class Advanced : Window, IDisposable
{
    internal Advanced()
    {
        // Loads the layout and controls defined in the XAML.
        InitializeComponent();
    }

    #region Control-Handlers

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

    #endregion

    #region IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            Close();
        }

        #endregion
}
