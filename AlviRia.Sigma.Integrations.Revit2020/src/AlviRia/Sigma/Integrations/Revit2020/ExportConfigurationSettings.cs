/*
 * Runs the Revit command that opens the export settings dialog. It loads the stored configuration
 * from extensible storage and, when no Sigma file name is stored, derives one from the model path.
 * It then gathers the unit names, categories and project parameters, and shows
 * ExportConfigurationForm backed by an ExportConfigurationData over the active document. On OK, it
 * copies the form into the config, adds the cost reference parameters and saves the config. Type
 * coding is disabled for the whole run. The file also defines a window-handle wrapper and a
 * case-insensitive collection of quantity fields and units.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Utilities;

#endregion //usings

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// With manual transaction mode, Revit opens no transaction for this command, so any model
    /// change must open its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CommandExportToSigmaSettings : IExternalCommand
    {
        private global::Sigma.ISigmaProject sigmaProject = null;

        /// <summary>
        /// Runs the same flow with liveLink set to true and returns sigmaProject only when the
        /// result is Succeeded; otherwise it returns null.
        /// </summary>
        public global::Sigma.ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (internalExecute(commandData, ref message, elements, true) == Result.Succeeded)
            {
                return sigmaProject;
            }
            return null;
        }

        /// <summary>
        /// Revit's entry point for the command; it runs the flow without the live link.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return internalExecute(commandData, ref message, elements, false);
        }

        private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                // Type coding is turned off while the dialog is open and turned back on
                // afterwards, also when an exception occurs.
                RevitUtilities.DisableTypeCoding(commandData.Application);


                // Fetch the current document
                var revitDocument = commandData.Application.ActiveUIDocument.Document;

                RevitUtilities.DoStuff(revitDocument.PathName);
                // tmpGuid starts empty and is passed by reference to each ExtensibleStorage call.
                Guid tmpGuid = Guid.Empty;
                var config = new ExportConfiguration.ExportConfiguration();
                var esx = SigmaRevitToolsApplication.ExtensibleStorage(ref tmpGuid, revitDocument);
                // LoadConfig fills the newly created config in place before the file name default
                // is applied.
                esx.LoadConfig(config);
                // When no file name is stored, the default is the model path with its extension
                // changed to ".sig".
                if (revitDocument.Title != null && string.IsNullOrWhiteSpace(config.SigmaFileName))
                    config.SigmaFileName = System.IO.Path.ChangeExtension(revitDocument.PathName, ".sig");

                // Check if Sigma is installed
                var sigmaInstalled = InstallationUtils.IsSigmaInstalled();

                // Holds one friendly name for each DisplayUnitType value, in enum order.
                List<string> availableUnits = new List<string>();
                foreach (DisplayUnitType unit in Enum.GetValues(typeof(DisplayUnitType)))
                    availableUnits.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName(unit));

                // Subcategories are named "Parent.Child"; for example, a subcategory "Common
                // Edges" under "Walls" becomes "Walls.Common Edges".
                List<ExportCategory> categories = new List<ExportCategory>();

                var iterator = revitDocument.Settings.Categories.ForwardIterator();
                while (iterator.MoveNext())
                {
                    // cast the item as a Category
                    Category cat = iterator.Current as Category;
                    if (cat != null)
                        categories.Add(new ExportCategory(cat.Id.IntegerValue, cat.Name));

                    var subIterator = cat.SubCategories.ForwardIterator();
                    while (subIterator.MoveNext())
                    {
                        Category subCat = subIterator.Current as Category;
                        if (subCat != null)
                            categories.Add(new ExportCategory(subCat.Id.IntegerValue, cat.Name + "." + subCat.Name));
                    }
                }


                // This call fills RevitUtilities.AllProjectParameters, which the form constructor
                // reads below, so it must come first.
                RevitUtilities.RetrieveProjectParameters(revitDocument);

                IExportConfigurationData exportConfigurationData = new ExportConfigurationData(revitDocument, SigmaRevitToolsApplication.ExtensibleStorage(ref tmpGuid, revitDocument));
                using (ExportConfigurationForm f = new ExportConfigurationForm(
                    config,
                    revitDocument.PathName,
                    availableUnits,
                    RevitUtilities.AllProjectParameters,
                    exportConfigurationData))
                {
                    // On OK, the form is copied into config first, because
                    // AddCostReferenceParameters reads the parameter names from config; only then
                    // is config saved. On any other result, storage is left untouched.
                    var r = f.ShowDialog();
                    if (r == DialogResult.OK)
                    {
                        f.UpdateConfigurationFromForm();
                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);
                        SigmaRevitToolsApplication.ExtensibleStorage(ref tmpGuid, revitDocument).SaveConfig(config);
                    }
                    f.Close();
                }

                // Type coding is re-enabled here on success and again in the catch block on
                // failure.
                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                RevitUtilities.EnableTypeCoding(commandData.Application);
                // The handler turns the exception into a Result and sets message for Revit to
                // report.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }



    /// <summary>
    /// Wraps a raw window handle as an IWin32Window so it can serve as an owner for WinForms
    /// dialogs.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }


    /// <summary>
    /// Pairs a quantity field name with its default unit and the list of units that may be chosen
    /// for it.
    /// </summary>
    public class QuantityFieldAndUnit
    {
        public string QuantityField { get; set; }

        public ExportUnits DefaultUnit { get; set; }

        public List<ExportUnits> AvailableUnits = new List<ExportUnits>();

        public QuantityFieldAndUnit()
        {
        }
    }

    /// <summary>
    /// Add appends without checking for duplicates. The indexer and Contains compare names
    /// case-insensitively with the invariant culture, and the first match wins; for example,
    /// this["area"] finds an item named "Area". The indexer returns null when no item matches.
    /// </summary>
    public class QuantityFieldAndUnitCollection : List<QuantityFieldAndUnit>
    {
        public QuantityFieldAndUnit Add(string quantityField, ExportUnits defaultUnit)
        {
            QuantityFieldAndUnit item = new QuantityFieldAndUnit();
            item.QuantityField = quantityField;
            item.DefaultUnit = defaultUnit;
            base.Add(item);

            return item;
        }

        public QuantityFieldAndUnit this[string quantityField]
        {
            get
            {
                foreach (QuantityFieldAndUnit item in this)
                {
                    if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return item;
                }
                return null;
            }
        }

        public bool Contains(string quantityField)
        {
            foreach (QuantityFieldAndUnit item in this)
            {
                if (string.Compare(quantityField, item.QuantityField, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
    }
}
