/*
 * Imports a Sigma file back into the active Revit model. Settings come from the document's
 * extensible storage and are shown in ImportConfigurationForm. On OK they are written back, and
 * then SigmaFileImporter updates elements inside one manual transaction while a progress bar is
 * shown. Type coding is disabled for the whole command, and any unhandled exception is turned into
 * a Result by RevitUtilities.ExternalCommandExceptionHandler.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using System;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using System.IO;
using Exception = System.Exception;

// ReSharper disable once CheckNamespace
namespace AlviRia.Sigma.Integrations.Revit2023
{
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ImportFromSigmaCommand : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData,
        ref string message, ElementSet elements)
    {
      try
      {
        // Type coding is turned back on both on the success path and in the exception
        // handler.
        RevitUtilities.DisableTypeCoding(commandData.Application);

        Document doc = commandData.Application.ActiveUIDocument.Document;

        ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
        // Try to retrieve the settings from the Revit project
        Guid dummyguid = Guid.Empty;
        // dummyguid starts as Guid.Empty because the call takes it by reference; the same variable
        // is passed again when saving below.
        ExtensibleStorage es = SigmaRevitToolsApplication.ExtensibleStorage(ref dummyguid, doc);
        // Load Config from extensible storage
        es.LoadConfig(config);

        // A file name is only suggested when storage held none, e.g. a document at model.rvt
        // suggests model.sig; Replace swaps every ".rvt" in the path.
        if ((doc.Title != null) && (string.IsNullOrEmpty(config.SigmaFileName)))
        {
          // Suggest config file name - same path as doc, but different extension
          config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");
        }

        // Load project info
        RevitUtilities.RetrieveProjectParameters(doc);

        DialogResult dr;
        using (var form = new ImportConfigurationForm(config, commandData))
        {
          dr = form.ShowDialog();
          if (dr == DialogResult.OK)
          {
            // The configuration is copied out of the form only on OK; on cancel config stays as
            // loaded, and nothing is saved or imported.
            form.UpdateConfigurationFromForm();
          }
          form.Close();
        }

        if (dr == DialogResult.OK)
        {
          // Save selections in extensible storage
          SigmaRevitToolsApplication.ExtensibleStorage(ref dummyguid, doc).SaveConfig(config);

          // Start Revit transaction after dialog has been closed
          Transaction exportTransaction = new Transaction(doc, "Update Revit model");
          exportTransaction.Start();
          try
          {
            SigmaFileImporter sfi = new SigmaFileImporter(config);
            int updated = 0;
            bool finishedWithoutProblems = true;
            using (ProgressBarForm pbf = new ProgressBarForm("Updating Revit model from Sigma file..."))
            {
              try
              {
                updated = sfi.Import(commandData, pbf, doc);
              }
              catch (FileNotFoundException)
              {
                // A missing file or a source from another model is reported here, and the
                // transaction is still committed below; only the success message is suppressed.
                finishedWithoutProblems = false;
                MessageBox.Show(string.Format("Sigma file not found. Please check the path."
                  , updated), "Import Error",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
              catch (InvalidDataSourceException)
              {
                finishedWithoutProblems = false;
                MessageBox.Show(string.Format("The Sigma file does not seem to have been exported from this model. Please export first."
                  , updated), "Import Error",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
              catch (Exception)
              {
                // Any other error is marked as a failure and rethrown, so it reaches the outer
                // catch that rolls back the transaction.
                finishedWithoutProblems = false;
                throw;
              }
              pbf.Close();
            }
            // The commit also runs after the handled errors above, keeping whatever changes Import
            // made before it threw.
            exportTransaction.Commit();
            if (finishedWithoutProblems)
            {
              MessageBox.Show(string.Format("{0} elements updated.", updated), "Import result",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
          }
          catch (Exception)
          {
            exportTransaction.RollBack();
            throw;
          }
        }
        RevitUtilities.EnableTypeCoding(commandData.Application);
        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        RevitUtilities.EnableTypeCoding(commandData.Application);
        return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
      }
    }
  }

  /// <summary>
  /// Execute catches this to tell the user that the chosen Sigma file was not exported from this
  /// model.
  /// </summary>
  public class InvalidDataSourceException : Exception
  {
  }
}
