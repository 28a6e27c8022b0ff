/*
 * Opens the export settings dialog for the active Revit document and saves what the user confirms.
 * It loads the saved export configuration from the document's extensible storage and fills in a
 * default Sigma file name when none is stored. It then gathers unit display names, categories with
 * their subcategories, and project parameters, and hands them to the form. On OK it copies the
 * form's values back, adds the cost reference parameters and saves the configuration. Type coding
 * stays switched off for the whole run.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using Sigma;
using AlviRia.Sigma.Model.DTO;

namespace AlviRia.Sigma.Integrations.Revit2024
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CommandExportToSigmaSettings : IExternalCommand
    {
        private readonly ISigmaProject sigmaProject;

        /// <summary>
        /// Runs the same flow with liveLink set, then returns the sigmaProject field on success and
        /// null on any other result.
        /// </summary>
        public ISigmaProject LiveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result result = InternalExecute(commandData, ref message, elements, liveLink: true);

            if (result == Result.Succeeded)
                return sigmaProject;
            else
                return null;
        }

        /// <summary>
        /// Revit's entry point for the command; it returns the result of the shared flow unchanged.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return InternalExecute(commandData, ref message, elements, liveLink: false);
        }

        /// <summary>
        /// Type coding is disabled at the start and re-enabled on the normal return path; an
        /// exception re-enables it before going to the handler.
        /// </summary>
        private Result InternalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Document doc = commandData.Application.ActiveUIDocument.Document;
                // Passed by ref to every ExtensibleStorage call, so whatever the first call writes
                // into it is what the later calls, when building the data and when saving,
                // receive.
                Guid projectSettings = Guid.Empty;

                // Get saved configuration
                ExportConfiguration.ExportConfiguration config = new ExportConfiguration.ExportConfiguration();
                SigmaRevitToolsApplication.ExtensibleStorage(ref projectSettings, doc).LoadConfig(config);

                // If the Sigma file name is blank, initialize it with a default value.
                if (doc.Title != null && string.IsNullOrWhiteSpace(config.SigmaFileName))
                {
                    // For example, C:\Projects\Tower.rvt becomes C:\Projects\Tower.sig. Replace is
                    // case-sensitive and replaces every occurrence, so a path ending in .RVT is
                    // left unchanged.
                    config.SigmaFileName = doc.PathName.Replace(".rvt", ".sig");
                }

                // Check if Sigma is installed.
                InstallationUtils.IsSigmaInstalled();

                List<string> displayUnits = new List<string>();

                // Builds one friendly name per unit from GetAllUnits, in that order, for the
                // form's unit choices.
                foreach (var unit in UnitUtils.GetAllUnits())
                {
                    displayUnits.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitUtils.GetTypeCatalogStringForUnit(unit)));
                }

                // Get all categories
                List<ExportCategory> categories = new List<ExportCategory>();
                CategoryNameMapIterator iterator = doc.Settings.Categories.ForwardIterator();
                while (iterator.MoveNext())
                {
                    Category category = iterator.Current as Category;
                    if (category is not null)
                    {
                        // Categories are keyed by the integer value of their element id.
                        categories.Add(new ExportCategory(category.Id.IntegerValue, category.Name));
                    }

                    // Insert subcategories
                    CategoryNameMapIterator subIterator = category.SubCategories.ForwardIterator();
                    while (subIterator.MoveNext())
                    {
                        Category subCategory = subIterator.Current as Category;
                        if (subCategory is not null)
                        {
                            // Subcategories are named as parent and child joined by a dot, for
                            // example Walls.Common Edges.
                            categories.Add(new ExportCategory(subCategory.Id.IntegerValue, $"{category.Name}.{subCategory.Name}"));
                        }
                    }
                }

                // Initialize collections
                RevitUtilities.RetrieveProjectParameters(doc);
                ExportConfigurationData data = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref projectSettings, doc));

                // Initialize form
                using (ExportConfigurationForm form = new ExportConfigurationForm(config, doc, displayUnits, RevitUtilities.AllProjectParameters, data))
                {

                    // On cancel nothing is copied back, no parameters are added and nothing is
                    // saved.
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // The form was built around config, so this must run before the parameter
                        // step and the save, which both read config.
                        form.UpdateConfigurationFromForm();
                        // Uses the cost reference parameter names that were just copied in from
                        // the form.
                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);

                        SigmaRevitToolsApplication.ExtensibleStorage(ref projectSettings, doc).SaveConfig(config);
                    }

                    form.Close();
                }

                // Reached on both OK and cancel, so a cancelled dialog still reports success.
                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Re-enabled before the handler turns the exception into a Result and message.
                RevitUtilities.EnableTypeCoding(commandData.Application);
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }

    /// <summary>
    /// Exposes a raw window handle through IWin32Window, so it can be passed wherever WinForms
    /// expects an owner window.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private readonly IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle => _hwnd;
    }
}
