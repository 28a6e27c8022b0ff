using System;
using System.IO;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Revit external command to update the Revit model from a Sigma file
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ImportFromSigmaCommand : IExternalCommand
    {
        /// <summary>
        /// Method to update the Revit model from a Sigma file.
        /// </summary>
        /// <param name="commandData">Revit application data.</param>
        /// <param name="message">Message returned if an error occurs.</param>
        /// <param name="elements">Unused elements.</param>
        /// <returns>Success result or failure result.</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                // The dialog result, the config save and the model update all depend on the config
                // loaded from the document's extensible storage.
                var revitApp = commandData.Application;


        // disable the more control in the type browser to
        // prevent crashing while editing Mark keys!
        RevitUtilities.DisableTypeCoding(commandData.Application);


                Document doc = revitApp.ActiveUIDocument.Document;
                var config = new ExportConfiguration.ExportConfiguration();
                var id = System.Guid.Empty;

                // read config from extensible storage and load into config
                SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).LoadConfig(config);

                // if there is a project filename, use the Sigma file with the same name as the project for the export file
                if (doc.Title != null && string.IsNullOrEmpty(config.SigmaFileName))
                    config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");

                // load project parameters
                RevitUtilities.RetrieveProjectParameters(doc);

                DialogResult result;
                using (ImportConfigurationForm f = new ImportConfigurationForm(config, commandData))
                {
                    result = f.ShowDialog();

                    // update Export Configuration if user pressed OK
                    if (result == DialogResult.OK)
                        f.UpdateConfigurationFromForm();

                    f.Close();
                }

                if (result == DialogResult.OK)
                {
                    // save config to extensible storage
                    SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).SaveConfig(config);

                    // update Revit model from Sigma file
                    Transaction t = new Transaction(doc, "Update Revit model");
                    t.Start();
                    try
                    {
                        var importer = new SigmaFileImporter(config);
                        var count = 0;
                        var success = true;
                        using (var progform = new ProgressBarForm("Updating Revit model from Sigma file..."))
                        {
                        // Missing-file and wrong-source errors are reported to the user but the
                        // transaction is still committed, and only the success message is
                        // suppressed.
                        try
                        {
                            count = importer.Import(commandData, progform);
                        }
                        catch (FileNotFoundException)
                        {
                            success = false;
                            MessageBox.Show(string.Format("Sigma file not found. Please check the path."), "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch (InvalidDataSourceException)
                        {
                            success = false;
                            MessageBox.Show(string.Format("The Sigma file does not seem to have been exported from this model. Please export first."), "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch (Exception)
                        {
                            success = false;
                            // Rethrown so the outer handler rolls back and the command reports the
                            // failure.
                            throw;
                        }

                            progform.Close();
                        }

                        t.Commit();

                        if (success) MessageBox.Show(string.Format("{0} elements updated.", count), "Import result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception)
                    {
                        t.RollBack();
                        throw;
                    }
                }

                // enable coding to show Hint lines in the type browser again
                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Every failure is turned into a command result here, so Revit never receives an
                // unhandled exception.
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }

    /// <summary>
    /// Thrown when the Sigma file was not exported from the current model
    /// </summary>
    public class InvalidDataSourceException : Exception
    {
        public InvalidDataSourceException()
        {
        }
    }
}
