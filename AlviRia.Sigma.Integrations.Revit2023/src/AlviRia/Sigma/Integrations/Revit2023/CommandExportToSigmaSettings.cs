/*
 * Loads the export configuration kept in the active Revit document, gives it a default output path
 * and gathers unit names, categories with their subcategories, and project parameters for a
 * configuration dialog. If the user confirms, the dialog's values go back into the configuration,
 * cost reference parameters are added and the configuration is saved to the document's extensible
 * storage. Execute is the normal command entry, and LiveExecute runs the same path but returns the
 * sigmaProject field on success or null otherwise. Type coding is disabled at the start and
 * re-enabled before the successful return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    /// <summary>
    /// With manual transaction mode, Revit opens no transaction for the command, so any model
    /// change made here needs its own transaction.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    internal class CommandExportToSigmaSettings : IExternalCommand
    {
        readonly global::Sigma.ISigmaProject sigmaProject;

        public global::Sigma.ISigmaProject LiveExecute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Success is judged only by the Result value, so null means the command failed or
            // reported an error through the handler.
            return (InternalExecute(commandData, ref message, elements, true) == Autodesk.Revit.UI.Result.Succeeded) ? sigmaProject : null;
        }

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            return InternalExecute(commandData, ref message, elements, false);
        }

        Autodesk.Revit.UI.Result InternalExecute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document doc = commandData.Application.ActiveUIDocument.Document;

                Guid id = Guid.Empty;
                ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
                // The same id is passed by ref to every ExtensibleStorage call, so later calls see
                // whatever value an earlier call leaves in it.
                SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).LoadConfig(config);

                if ((doc.Title != null) && String.IsNullOrWhiteSpace(config.SigmaFileName))
                {
                    // Only when no file name is stored: for example, a document saved as Tower.rvt
                    // gets Tower.sig in the same folder.
                    config.SigmaFileName = System.IO.Path.ChangeExtension(doc.PathName, ".sig");
                }

                InstallationUtils.IsSigmaInstalled();

                List <string> units = new List<string>();
                foreach (ForgeTypeId unit in UnitUtils.GetAllUnits())
                {
                    // Each unit's catalog string is turned into a display name, giving the dialog
                    // one entry per unit Revit knows.
                    units.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName( UnitUtils.GetTypeCatalogStringForUnit(unit)));
                }

                List<ExportCategory> categories = new List<ExportCategory>();
                CategoryNameMapIterator it = doc.Settings.Categories.ForwardIterator();
                while (it.MoveNext())
                {
                    Category category = it.Current as Category;
                    if (category != null)
                    {
                        categories.Add(new ExportCategory(category.Id.IntegerValue, category.Name));
                    }
                    CategoryNameMapIterator it2 = category.SubCategories.ForwardIterator();
                    while (it2.MoveNext())
                    {
                        Category subCategory = it2.Current as Category;
                        if (subCategory != null)
                        {
                            // Subcategories are named after their parent, so subcategory Cut of
                            // Walls is listed as Walls.Cut.
                            categories.Add(new ExportCategory(subCategory.Id.IntegerValue, string.Format("{0}.{1}", category.Name, subCategory.Name)));
                        }       

                    }
                }
                
                // This runs before the dialog is built, which reads
                // RevitUtilities.AllProjectParameters.
                RevitUtilities.RetrieveProjectParameters(doc);

                ExportConfigurationData mapping = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc));

                using (ExportConfigurationForm form = new ExportConfigurationForm(config, doc,units, RevitUtilities.AllProjectParameters, mapping))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {

                        // The form's values are copied into config first, so the cost parameters
                        // and the saved settings use the user's choices; on cancel, nothing is
                        // stored.
                        form.UpdateConfigurationFromForm();

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

                        SigmaRevitToolsApplication.ExtensibleStorage(ref id, doc).SaveConfig(config);
                    }
                    form.Close();

                }

                RevitUtilities.EnableTypeCoding(commandData.Application);
                return Autodesk.Revit.UI.Result.Succeeded;

            }
            catch (Exception ex)
            {
                // Any exception is turned into the returned Result and message by the shared
                // handler.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }
}
