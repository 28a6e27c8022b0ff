namespace AlviRia.Sigma.Integrations.Revit2022
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using Autodesk.Revit;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using ExportConfiguration;

    using AlviRia.Sigma.Utilities;

    /// <summary>
    /// Revit external command class to configure additional Sigma export settings.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CommandExportToSigmaSettings : IExternalCommand
    {
        global::Sigma.ISigmaProject sigmaProject = null;
        /// <summary>
        /// Runs the same command flow as Execute but returns the project field instead of a Result;
        /// null on any non-success, including a handled exception.
        /// </summary>
        public global::Sigma.ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result result = internalExecute(commandData, ref message, elements, true);
            if (result == Result.Succeeded)
            {
                return sigmaProject;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Implementation of the IExternalCommand.Execute method.
        /// </summary>
        /// <param name="commandData">external command parameters</param>
        /// <param name="message">used to return error message to Revit host</param>
        /// <param name="elements">element set that may be manipulated by the external command</param>
        /// <returns>a Result object indicating success, failure, or cancellation.</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Passes false for the live-link flag; otherwise identical to the live path.
            return internalExecute(commandData, ref message, elements, false);
        }
        private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                // Type coding is re-enabled on the success path; the catch block also calls
                // EnableTypeCoding before returning.
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document document = commandData.Application.ActiveUIDocument.Document;
                // Get the master config from the extensible store
                Guid myGuid = Guid.Empty;
                ExportConfiguration.ExportConfiguration masterConfiguration = new ExportConfiguration.ExportConfiguration();
                // The configuration is filled in place from the document's extensible storage;
                // myGuid is passed by ref and shared with the later storage calls.
                SigmaRevitToolsApplication.ExtensibleStorage(ref myGuid, document).LoadConfig(masterConfiguration);
                if (document.Title != null
                    && String.IsNullOrWhiteSpace(masterConfiguration.SigmaFileName))
                {
                    // The default file name is derived from the model path, e.g.
                    // "C:\Models\Tower.rvt" becomes "C:\Models\Tower.sig". Replace affects every
                    // ".rvt" occurrence, and an unsaved model has an empty PathName, giving an
                    // empty name.
                    masterConfiguration.SigmaFileName = document.PathName.Replace(".rvt", ".sig");
                }

                bool sigmaIsInstalled = InstallationUtils.IsSigmaInstalled();

                // Presentation for master properties. We need units
                var revitDisplayUnits = new List<string>();
                foreach (ForgeTypeId unitType in UnitUtils.GetAllUnits())
                {
                    // One friendly name per unit known to Revit, in GetAllUnits order; the list is
                    // passed to the dialog as display choices.
                    revitDisplayUnits.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitUtils.GetTypeCatalogStringForUnit(unitType)));
                }

                // Gather categories and subcategories as possible filters
                List<ExportCategory> categories = new List<ExportCategory>();
                CategoryNameMapIterator categoryIterator = document.Settings.Categories.ForwardIterator();
                while (categoryIterator.MoveNext())
                {
                    Category category = categoryIterator.Current as Category;
                    // The null check guards only the Add; the subcategory lookup below still
                    // dereferences category.
                    if (category != null)
                        categories.Add(new ExportCategory(category.Id.IntegerValue, category.Name));
                    CategoryNameMapIterator subIterator = category.SubCategories.ForwardIterator();
                    while (subIterator.MoveNext())
                    {
                        Category subCategory = subIterator.Current as Category;
                        if (subCategory != null)
                            categories.Add(new ExportCategory(subCategory.Id.IntegerValue, String.Format("{0}.{1}", category.Name, subCategory.Name)));
                    }
                }

                // Collect all project parameters
                RevitUtilities.RetrieveProjectParameters(document);
                ExportConfigurationData exportConfigurationData = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref myGuid, document));
                using (ExportConfigurationForm mgr = new ExportConfigurationForm(masterConfiguration, document, revitDisplayUnits, RevitUtilities.AllProjectParameters, exportConfigurationData))
                {
                    // Present the form
                    DialogResult dialogResult = mgr.ShowDialog();
                    // Cancel leaves the stored configuration and the cost reference parameters
                    // unchanged.
                    if (dialogResult == DialogResult.OK)
                    {
                        // Get user's changes from dialog fields back into the configuration class
                        mgr.UpdateConfigurationFromForm();

                        // Update the global cost reference parameters for this document
                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, masterConfiguration.ObjectTypeCostReferenceParameter, masterConfiguration.ElementCostReferenceParameter);

                        // Store the master configuration in the extensible data store
                        SigmaRevitToolsApplication.ExtensibleStorage(ref myGuid, document).SaveConfig(masterConfiguration);
                    }
                    // Close after ShowDialog; the using block also disposes the form.
                    mgr.Close();
                }
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }
        }
    }
}
