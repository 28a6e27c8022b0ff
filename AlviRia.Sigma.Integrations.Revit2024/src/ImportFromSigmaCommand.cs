/*
 * Runs the Sigma import as a Revit external command. It loads the stored configuration, lets the
 * user edit it in a dialog and, on OK, saves it back to extensible storage and applies the Sigma
 * file to the model inside one manual transaction. File-not-found and data-source errors from the
 * importer are reported in message boxes, and the transaction still commits. Any other exception
 * rolls the transaction back and is turned into a command result by the outer handler.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2024;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ImportFromSigmaCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            // Disable rocker switch for types when modifying elements
            RevitUtilities.DisableTypeCoding(commandData.Application);

            // Get current document
            var doc = commandData.Application.ActiveUIDocument.Document;

            // Load configuration from Extensible storage
            var config = new ExportConfiguration.ExportConfiguration();

            // Passed by reference to both ExtensibleStorage calls, so the save below receives
            // whatever value the load call left in it.
            var schemaGuid = Guid.Empty;
            SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(config);

            // Specify SIGMA file name default to same as document
            if (doc.Title != null && string.IsNullOrEmpty(config.SigmaFileName))
            {
                // Only set when no file name is stored; for example, a path ending in House.rvt
                // becomes the same path ending in House.sig.
                config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");
            }

            // Retrieve and store project parameters in Extensible storage
            RevitUtilities.RetrieveProjectParameters(doc);

            // Show dialog
            DialogResult result;
            using (var dlg = new ImportConfigurationForm(config, commandData))
            {
                result = dlg.ShowDialog();
                // The form is read before it is disposed, and the result is kept so the save and
                // import below can run after the using block.
                if (result == DialogResult.OK)
                {
                    // Read settings from dialogue
                    dlg.UpdateConfigurationFromForm();
                }

                dlg.Close();
            }

            if (result == DialogResult.OK)
            {
                // Store configuration in Extensible Storage
                SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).SaveConfig(config);

                // Update elements in model based on SIGMA file
                Transaction trans = new Transaction(doc, "Update Revit model");
                trans.Start();
                try
                {
                    // Import from SIGMA file
                    var exporter =
                        new SigmaFileImporter(config);
                    var count = 0;
                    // Cleared by either handled error, so the count message is skipped while the
                    // commit still happens.
                    var success = true;
                    using (var progress = new ProgressBarForm("Updating Revit model from Sigma file..."))
                    {
                        try
                        {
                            count = exporter.Import(commandData, progress, doc);
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                            success = false;
                            MessageBox.Show(
                                "Sigma file not found. Please check the path.",
                                "Import Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                        }
                        catch (InvalidDataSourceException)
                        {
                            success = false;
                            MessageBox.Show(
                                "The Sigma file does not seem to have been exported from this model. Please export first.",
                                "Import Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                        }
                        catch
                        {
                            success = false;
                            // Rethrowing disposes the progress form and reaches the catch below,
                            // which rolls back.
                            throw;
                        }

                        progress.Close();
                    }

                    trans.Commit();

                    if (success) MessageBox.Show($"{count} elements updated.", "Import result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch
                {
                    trans.RollBack();
                    throw;
                }
            }

            RevitUtilities.EnableTypeCoding(commandData.Application);
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            // Any failure, including one rethrown after rollback, is converted by this handler
            // into the command's Result; message is passed to it by reference.
            return RevitUtilities.ExternalCommandExceptionHandler(exception, ref message);
        }
    }
}

/// <summary>
/// Carries no data; the catch above matches its type alone to show the not-exported-from-this-model
/// message.
/// </summary>
public class InvalidDataSourceException : Exception
{
}
