/*
 * Provides a Revit external command that lets the user edit the Sigma export settings stored with
 * the active document. It loads the stored export configuration and fills in a default Sigma file
 * name from the project path when none is set. It then gathers unit names, categories with their
 * subcategories, and project parameters, and shows them in a settings form. The form values are
 * written back, cost reference parameters added and the configuration saved to the document's
 * storage only when the form closes with OK. Execute and liveExecute both run the same shared
 * routine and differ only in the live-link flag they pass.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using AlviRia.Sigma.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2021
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	class CommandExportToSigmaSettings : IExternalCommand
	{
        /// <summary>
        /// Value that liveExecute hands back when the shared routine succeeds.
        /// </summary>
        private global::Sigma.ISigmaProject sigmaProject = null;
		/// <summary>
		/// Runs the settings routine with the live-link flag set. Returns the stored Sigma project
		/// on success, or null on any other result, including one produced by the exception
		/// handler.
		/// </summary>
		public global::Sigma.ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
            if (internalExecute(commandData, ref message, elements, forLiveLink: true) == Result.Succeeded)
            {
                return this.sigmaProject;
            }
            return null;
		}

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return internalExecute(commandData, ref message, elements, forLiveLink: false);
		}
		/// <summary>
		/// Any exception thrown in the body goes to the shared handler, and the handler's return
		/// value becomes the command result.
		/// </summary>
		private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, Boolean forLiveLink)
		{


			try
			{
				RevitUtilities.DisableTypeCoding(commandData.Application);

				Document doc = commandData.Application.ActiveUIDocument.Document;

				Guid identity = Guid.Empty;
				ExportConfiguration.ExportConfiguration exportConfiguration = new ExportConfiguration.ExportConfiguration();
				SigmaRevitToolsApplication.ExtensibleStorage(ref identity, doc).LoadConfig(exportConfiguration);
				// Example: a path of Models\House.rvt becomes Models\House.sig. Replace changes
				// every case-sensitive .rvt occurrence, and a path without one is left unchanged.
				if (doc.Title != null && string.IsNullOrWhiteSpace(exportConfiguration.SigmaFileName)) { exportConfiguration.SigmaFileName = doc.PathName.Replace(".rvt", ".sig"); }

				Boolean sigmaInstalled = InstallationUtils.IsSigmaInstalled();

				// One friendly name per enum value, in the order Enum.GetValues returns them.
				List<String> friendlyDisplayUnits = new List<String>();
				foreach (Autodesk.Revit.DB.DisplayUnitType dut in Enum.GetValues(typeof(Autodesk.Revit.DB.DisplayUnitType)))
				{
					friendlyDisplayUnits.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName(dut));
				}

                // Top-level categories are listed under their own name and subcategories as
                // Parent.Child, each with its integer element id.
                var categoryList = new List<ExportConfiguration.ExportCategory>();
                var categoryNames = doc.Settings.Categories.ForwardIterator();
                while (categoryNames.MoveNext())
                {

                    Category category = categoryNames.Current as Category;
                    if (category != null)
                    {
                        categoryList.Add(new ExportConfiguration.ExportCategory(category.Id.IntegerValue, category.Name));
                    }
                    var categoryChildrenNames = category.SubCategories.ForwardIterator();
                    while (categoryChildrenNames.MoveNext())
                    {
                        Category categoryChildren = categoryChildrenNames.Current as Category;
                        if (categoryChildren != null)
                        {
                            categoryList.Add(new ExportConfiguration.ExportCategory(categoryChildren.Id.IntegerValue, $"{category.Name}.{categoryChildren.Name}"));
                        }
                    }

                }

                // Fills RevitUtilities.AllProjectParameters, which is passed to the form below, so
                // this call has to come before the form is built.
                RevitUtilities.RetrieveProjectParameters(doc);

                ExportConfigurationData configurationData = new ExportConfigurationData(doc,
                    SigmaRevitToolsApplication.ExtensibleStorage(ref identity, doc));
                using (ExportConfigurationForm form = new ExportConfigurationForm(exportConfiguration, doc, friendlyDisplayUnits, RevitUtilities.AllProjectParameters, configurationData))
                {
                    DialogResult result = form.ShowDialog();
                    // Changes reach the configuration and the document only on OK. Any other
                    // dialog result leaves the stored settings as they were loaded.
                    if (result == DialogResult.OK)
                    {
                        form.UpdateConfigurationFromForm();

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application,
                            exportConfiguration.ObjectTypeCostReferenceParameter,
                            exportConfiguration.ElementCostReferenceParameter);
                        SigmaRevitToolsApplication.ExtensibleStorage(ref identity, doc).SaveConfig(exportConfiguration);
                    }

                    form.Close();
                }

				RevitUtilities.EnableTypeCoding(commandData.Application);
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
			}
		}

	}

	/// <summary>
	/// Exposes a native window handle as an IWin32Window. Handle returns the value given to the
	/// constructor unchanged.
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		private IntPtr _hwnd;

		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		public IntPtr Handle
		{
			get { return _hwnd; }
		}
	}
}
