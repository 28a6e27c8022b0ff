/*
 * Runs the Revit command that updates the model from a Sigma file. It loads the import
 * configuration from the document's extensible storage and defaults the .sig path from the model
 * path. It then shows the import form, and on OK saves the configuration back and runs
 * SigmaFileImporter inside a single transaction. Missing files and files not exported from this
 * model are reported in message boxes. Any other failure rolls back the transaction and is turned
 * into a command Result by RevitUtilities.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

using AlviRia.Sigma.Model;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// Manual mode lets the command open and commit its own Transaction around the import.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportFromSigmaCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
                              ElementSet elements)
        {
            Result result;
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);
                Document doc = commandData.Application.ActiveUIDocument.Document;

                ExportConfiguration.ExportConfiguration config =
                    new ExportConfiguration.ExportConfiguration();
                // guid is passed by ref and reused in the later SaveConfig call, so loading and
                // saving both use whatever value the first call leaves in it.
                Guid guid = Guid.Empty;

                SigmaRevitToolsApplication.ExtensibleStorage(ref guid, doc).LoadConfig(config);
                // Replace swaps every ".rvt" in the path, so a model at C:\p\House.rvt defaults to
                // C:\p\House.sig.
                if (doc.Title != null && string.IsNullOrEmpty(config.SigmaFileName))
                    config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");

                RevitUtilities.RetrieveProjectParameters(doc);
                DialogResult dr;
                using (ImportConfigurationForm form = new ImportConfigurationForm(config, commandData))
                {
                    // Form values are copied into config only when the user confirms with OK.
                    dr = form.ShowDialog();
                    if (dr == DialogResult.OK)
                        form.UpdateConfigurationFromForm();
                    form.Close();
                }

                if (dr == DialogResult.OK)
                {
                    // The configuration is stored before the import transaction starts.
                    SigmaRevitToolsApplication.ExtensibleStorage(ref guid, doc).SaveConfig(config);
                    Transaction trans = new Transaction(doc, "Update Revit model");

                    trans.Start();
                    try
                    {
                        SigmaFileImporter importer = new SigmaFileImporter(config);

                        int nElementsChanged = 0;
                        bool succeeded = true;
                        using (ProgressBarForm progressBarForm = new ProgressBarForm("Updating Revit model from Sigma file..."))
                        {
                            try
                            {
                                // The two expected failures are shown to the user and swallowed.
                                // The transaction is still committed, but the updated-count
                                // message is skipped.
                                nElementsChanged = importer.Import(commandData, progressBarForm);
                            }
                            catch (FileNotFoundException)
                            {
                                succeeded = false;
                                MessageBox.Show(
                                    $"Sigma file not found. Please check the path.",
                                    "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            catch (InvalidDataSourceException)
                            {
                                succeeded = false;
                                MessageBox.Show(
                                    $"The Sigma file does not seem to have been exported from this model. Please export first.",
                                    "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            catch (Exception)
                            {
                                succeeded = false;
                                // Any other exception is rethrown, which skips Commit and reaches
                                // the catch below that rolls back.
                                throw;
                            }
                            progressBarForm.Close();
                        }
                        trans.Commit();
                        if (succeeded)
                            MessageBox.Show(
                                $"{nElementsChanged} elements updated.",
                                "Import result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception)
                    {
                        // Rolls back any partial model changes before passing the exception to the
                        // outer handler.
                        trans.RollBack();
                        throw;
                    }
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);
                result = Result.Succeeded;
            }
            catch (Exception e)
            {
                // Converts the exception into the Result returned to Revit and fills message.
                result = RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }
            return result;
        }
    }

    /// <summary>
    /// Caught in Execute so that a Sigma file not exported from this model produces a message
    /// instead of a failed command.
    /// </summary>
    public class InvalidDataSourceException : Exception
    {
        public InvalidDataSourceException() : base() { }
    }
}
