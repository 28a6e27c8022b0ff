/*
 * Runs a Revit external command that loads the saved export settings from the model, lets the user
 * confirm them in a dialog and then updates the model from a Sigma file inside one manual
 * transaction. The configuration goes from extensible storage into the form, back into storage and
 * then into the importer, which returns how many elements it updated. Type coding stays off for
 * the whole run. A missing file or a file from another model shows a message and still commits the
 * transaction, while any other error rolls it back and goes to the shared exception handler.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2025;
using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;

using System;
using System.IO;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2025;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ImportFromSigmaCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Result result;
        try
        {
            // Type coding is switched back on after the run, and also by the catch below when
            // the command fails.
            RevitUtilities.DisableTypeCoding(commandData.Application);
            var doc = commandData.Application.ActiveUIDocument.Document;

            var config = new ExportConfiguration.ExportConfiguration();
            // The guid starts empty and is passed by ref to both storage calls, so any value the
            // load call leaves in it is reused when the settings are saved.
            var guid = Guid.Empty;
            SigmaRevitToolsApplication.ExtensibleStorage(ref guid, doc).LoadConfig(config);

            if (doc.Title != null)
            {
                if (string.IsNullOrEmpty(config.SigmaFileName))
                {
                    // A title is treated as a saved model, whose path gives a sibling .sig name,
                    // e.g. C:\p\a.rvt gives C:\p\a.sig.
                    config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");
                }
            }

            RevitUtilities.RetrieveProjectParameters(doc);

            DialogResult res;
            using (var configurationForm = new ImportConfigurationForm(config, commandData))
            {
                res = configurationForm.ShowDialog();
                // Form values are copied into the config only on OK. A cancel leaves the config
                // unchanged and skips the import, but type coding is still re-enabled below.
                if (res == DialogResult.OK)
                {
                    configurationForm.UpdateConfigurationFromForm();
                }
                configurationForm.Close();
            }

            if (res == DialogResult.OK)
            {
                // Settings are written to the model before the transaction starts, so they stay
                // saved even if the import is rolled back.
                SigmaRevitToolsApplication.ExtensibleStorage(ref guid, doc).SaveConfig(config);
                var transaction = new Transaction(doc, "Update Revit model");
                transaction.Start();
                try
                {
                    var importer = new SigmaFileImporter(config);
                    // The count stays 0 when a handled import error occurs, and showFinal then
                    // suppresses the result message so that a misleading count is not shown.
                    int nbr = 0;
                    bool showFinal = true;

                    using (var bar = new ProgressBarForm("Updating Revit model from Sigma file..."))
                    {
                        try
                            {
                                nbr = importer.Import(commandData, bar, doc);
                            }
                        catch (FileNotFoundException)
                            {
                                showFinal = false;
                                MessageBox.Show($"Sigma file not found. Please check the path.", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        catch (InvalidDataSourceException)
                            {
                                showFinal = false;
                                MessageBox.Show($"The Sigma file does not seem to have been exported from this model. Please export first.", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        catch (Exception)
                            {
                                showFinal = false;
                                // Any other error leaves the progress form, rolls the transaction
                                // back in the outer catch and goes to the command's exception
                                // handler.
                                throw;
                            }
                        bar.Close();
                    }
                    // This commit also runs after the two handled import errors, so any changes
                    // the importer made before it threw are kept in the model.
                    transaction.Commit();
                    if (showFinal)
                    MessageBox.Show($"{nbr} elements updated.", "Import result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception)
                {
                    transaction.RollBack();
                    throw;
                }
            }
            RevitUtilities.EnableTypeCoding(commandData.Application);
            result = Result.Succeeded;
        }
        catch (Exception ex)
        {
            RevitUtilities.EnableTypeCoding(commandData.Application);
            // The handler's return value becomes the command result, and message is passed by ref
            // so it can carry error text back to Revit.
            result = RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
        }
        return result;
    }
}
