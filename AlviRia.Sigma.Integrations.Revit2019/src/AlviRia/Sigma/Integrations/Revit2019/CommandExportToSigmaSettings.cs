/*
 * Runs a Revit external command that shows the export settings dialog for the active model. It
 * loads the stored export configuration from the model's extensible storage, and if no export file
 * name is stored it uses the model path with a ".sig" extension. It then gathers display unit
 * names and project parameters and opens the dialog with them. If the user presses OK, it saves
 * the updated configuration back to storage. Execute and liveExecute both go through
 * internalExecute. liveExecute returns the sigmaProject field on success and null on any other
 * result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CommandExportToSigmaSettings: IExternalCommand
    {
        /// <summary>
        /// Returned by liveExecute after a successful run; it starts as null.
        /// </summary>
        global::Sigma.ISigmaProject sigmaProject = null;

        /// <summary>
        /// Same as Execute, except that the caller gets the sigmaProject field back instead of a
        /// Revit result code.
        /// </summary>
        public global::Sigma.ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            if (internalExecute(commandData, ref message, elements, true) == Autodesk.Revit.UI.Result.Succeeded)
            {
                return sigmaProject;
            }
            else return null;
        }

        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return internalExecute(commandData, ref message, elements, false);
        }
        private Autodesk.Revit.UI.Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                // Type coding is disabled while the dialog runs and enabled again on the
                // success path or in the exception handler.
                RevitUtilities.DisableTypeCoding(commandData.Application);
                var document = commandData.Application.ActiveUIDocument.Document;

                // This runs with the model's path before any configuration is read.
                RevitUtilities.DoStuff(document.PathName);

                // The same tempId variable is passed by ref to every ExtensibleStorage call below,
                // so any value one call writes is seen by the later ones.
                var tempId = Guid.Empty;
                ExportConfiguration.ExportConfiguration _config = new ExportConfiguration.ExportConfiguration();

                // Fills the new default configuration in place with whatever settings are stored
                // in the model.
                SigmaRevitToolsApplication.ExtensibleStorage(ref tempId, document).LoadConfig(_config);

                // Without a stored file name, the export file defaults to the model path with
                // its extension replaced by ".sig".
                if (document.Title != null && String.IsNullOrWhiteSpace(_config.SigmaFileName))
                    _config.SigmaFileName = System.IO.Path.ChangeExtension(document.PathName, ".sig");

                bool installed = InstallationUtils.IsSigmaInstalled();

                #region Build units collection
                // Holds one friendly name per DisplayUnitType enum value, in enum order.
                var allDisplayUnitTypes = new System.Collections.Generic.List<string>();
                foreach (var item in Enum.GetValues(typeof(DisplayUnitType)))
                {
                    allDisplayUnitTypes.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName((DisplayUnitType)item));
                }
                #endregion

                #region Build categories
                // Collects every top-level category, plus each subcategory named "Parent.Sub"; for
                // example, parent "A" with subcategory "B" gives "A.B".
                var categories = new List<ExportConfiguration.ExportCategory>();
                var collector = document.Settings.Categories.ForwardIterator();
                while (collector.MoveNext())
                {
                    var category = collector.Current as Category;
                    if (category != null) categories.Add(new ExportConfiguration.ExportCategory(category.Id.IntegerValue, category.Name));
                    var categoryIterator = category.SubCategories.ForwardIterator();
                    while (categoryIterator.MoveNext())
                    {
                        var subCategory = categoryIterator.Current as Category;
                        if (subCategory != null) categories.Add(new ExportConfiguration.ExportCategory(subCategory.Id.IntegerValue, string.Format("{0}.{1}", category.Name, subCategory.Name)));
                    }
                }
                #endregion

                // Must run before the dialog is built, because the dialog reads
                // RevitUtilities.AllProjectParameters.
                RevitUtilities.RetrieveProjectParameters(document);
                var extensibleStorageData = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref tempId, document));

                // then open settings dialog
                using (
                    var exportConfigurationForm = new ExportConfiguration.ExportConfigurationForm(
                        _config, document.PathName, allDisplayUnitTypes, RevitUtilities.AllProjectParameters, extensibleStorageData))
                {
                    DialogResult result = exportConfigurationForm.ShowDialog();
                    // Only OK writes anything; on Cancel the stored configuration and the cost
                    // reference parameters stay as they were.
                    if (result == DialogResult.OK)
                    {
                        exportConfigurationForm.UpdateConfigurationFromForm();
                        // The cost reference parameters are added before the configuration that
                        // names them is saved.
                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, _config.ObjectTypeCostReferenceParameter, _config.ElementCostReferenceParameter);
                        SigmaRevitToolsApplication.ExtensibleStorage(ref tempId, document).SaveConfig(_config);
                    }
                    exportConfigurationForm.Close();
                }

                // Type coding is turned back on whether the dialog was accepted or cancelled.
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
                // The message is passed by ref so the handler can set the text Revit shows for the
                // failed command.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message); 
            }           
        }
    }
}
