/*
 * Summary page of the wizard: on each load it clears its bullet grid and rebuilds one bullet row
 * per setting from the WizardData bound as DataContext. It then asks the parent WizardDialogBox to
 * resize, first from an estimate based on the row count and later, on a render-size change, from
 * the rows' measured heights. Finish sets the parent's DialogResult to true and closes it.
 */
#pragma warning disable CS1591

using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using AlviRia.Sigma.Common.TransferDataModels;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
  public partial class WizardPage5 : Page
  {
    /// <summary>
    /// Zero means not yet measured; it is never reset, so the measured resize happens at most once
    /// per page instance, even after the summary is rebuilt.
    /// </summary>
    private double _bulletHeight;

    public WizardPage5(WizardData wizardData)
    {
      InitializeComponent();

      DataContext = wizardData;
      var assemblyPath = Assembly.GetExecutingAssembly().Location;

      imgCorrect.Source = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\Correct.png", UriKind.Absolute));
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      // Clearing first keeps repeated Loaded events from stacking duplicate bullets.
      RemovePreviousSummary();
      AddSummary();
    }

    private void RemovePreviousSummary()
    {
      // Any exception while removing the rows is swallowed and the rebuild goes ahead.
      if (gridBullets.RowDefinitions.Count > 0)
      {
        try
        {
          gridBullets.Children.RemoveRange(0, gridBullets.Children.Count);
          gridBullets.RowDefinitions.Clear();
        }
        catch (Exception)
        {
          //nothing to do here
        }
      }
    }

    private void AddSummary()
    {
      var data = (WizardData)DataContext;
      if (data.Scope == WizardScope.AllElements)
      {
        AddRow(string.Format("All elements in model are selected"));
      }
      else
      {
        AddRow(string.Format("Selected elements: {0}", data.CategoriesStructureToString));
      }

      if (data.UseTemplate)
      {
        AddRow(string.Format("Use Sigma template file: {0}", data.Config.TemplateFileName));
      }

      // The "Use this CBS: " prefix goes only before the first entry and commas before the rest,
      // e.g. a shared parameter "Cost" followed by another type gives "Use this CBS: Cost, <type
      // name>". If every entry is None the text stays empty, but a bullet row is still added.
      var cbsstring = new System.Text.StringBuilder();

      foreach (var parameter in data.Config.CostBreakdownStructure)
      {
        switch (parameter.ParameterType)
        {
          case ExportConfiguration.GroupByParameterType.None:
            continue;

          // Parameter entries show the parameter's Value, while the other types show the enum name
          // itself.
          case ExportConfiguration.GroupByParameterType.SharedParameter:
          case ExportConfiguration.GroupByParameterType.ProjectParameter:
            if (cbsstring.Length == 0)
            {
              cbsstring.Append(string.Format("Use this CBS: "));
            }
            else
            {
              cbsstring.Append(", ");
            }
            cbsstring.Append(parameter.Value);
            break;

          default:
            if (cbsstring.Length == 0)
            {
              cbsstring.Append(string.Format("Use this CBS: "));
            }
            else
            {
              cbsstring.Append(", ");
            }
            cbsstring.Append(parameter.ParameterType);
            break;
        }
      }

      AddRow(cbsstring.ToString());

      AddCostReferenceParam("5D Reference Type parameter", data.Config.ObjectTypeCostReferenceParameter);
      AddCostReferenceParam("5D Reference Instance parameter", data.Config.ElementCostReferenceParameter);

      if (!string.IsNullOrEmpty(data.Config.LibraryFileName))
      {
        AddRow(string.Format("Project library: {0}", data.Config.LibraryFileName));
      }

      var assembly = Parent as WizardDialogBox;
      // The estimate is 272 plus 32 per row, so 5 rows give 432; nothing is resized when the
      // parent is not a WizardDialogBox.
      assembly?.AdjustHeight(272 + (gridBullets.RowDefinitions.Count * 32), assembly.MinHeight - 400);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      // Runs only after more than one row exists and rendering has produced real row heights.
      if (_bulletHeight == 0 && gridBullets.RowDefinitions.Count > 1)
      {
        var assembly = Parent as WizardDialogBox;
        if (assembly != null)
        {
          foreach (var rowDef in gridBullets.RowDefinitions)
          {
            // Each row counts its height plus 6/26 of it, rounded, so a 26-pixel row contributes
            // 32, the same figure the row-count estimate uses.
            _bulletHeight += Math.Round(rowDef.ActualHeight + rowDef.ActualHeight / 26 * 6);
          }

          assembly.AdjustHeight(272 + _bulletHeight, assembly.MinHeight - 400);
        }
      }
    }

    private void AddCostReferenceParam(string name, ExportConfiguration.GroupByParameter param)
    {
      // A null parameter or an empty Value adds no row.
      if (param != null && !string.IsNullOrEmpty(param.Value))
      {
        AddRow(string.Format("{0}: {1}", name, param.Value));
      }
    }

    private void AddRow(string text)
    {
      // Auto height lets wrapped text grow the row, and the new row's index is Count - 1, which
      // places the bullet in it.
      var row = new RowDefinition { Height = GridLength.Auto };
      gridBullets.RowDefinitions.Add(row);
      var index = gridBullets.RowDefinitions.Count - 1;

      var decorator = new BulletDecorator { Margin = new Thickness(0, 5, 0, 5) };
      decorator.Bullet = new System.Windows.Shapes.Ellipse { Margin = new Thickness(5, 0, 5, 0), Height = 4, Width = 4, Fill = System.Windows.Media.Brushes.Black };

      var textblock = new TextBlock { Text = text, Margin = new Thickness(10, 0, 0, 0), TextWrapping = TextWrapping.Wrap };
      decorator.Child = textblock;

      decorator.SetValue(Grid.RowProperty, index);
      gridBullets.Children.Add(decorator);
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
      // If the page is not hosted directly in a WizardDialogBox, the click does nothing.
      var assembly = Parent as WizardDialogBox;

      if (assembly != null)
      {
        assembly.DialogResult = true;
        assembly.Close();
      }
    }
  }
}
