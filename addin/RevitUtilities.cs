using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ralvavan.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// What the add-in's commands share: parameter look-up and values on elements and their types,
    /// unit names and conversions, project parameters, switching type coding off while a command
    /// runs, the cost reference and library parameters, and the error handling of commands.
    /// </summary>
    public static class RevitUtilities
    {
        public const string DefaultObjectTypeCostReferenceParameterName = "Sigma Type Code";
        public const string DefaultElementCostReferenceParameterName = "Sigma Element Code";
        public const string ObjectTypeSigmaLibraryParameterName = "Sigma Type Library";
        public const string ElementSigmaLibraryParameterName = "Sigma Element Library";
        /// <summary>The key of the first type coding library, the default one (an empty collection's UniqueKey).</summary>
        public const string DefaultLibraryKey = "0";
        private const string SharedParameterGroupName = "Sigma";

        /// <summary>The names of the project parameters of the document last passed to RetrieveProjectParameters.</summary>
        public static List<string> AllProjectParameters { get; private set; } = new List<string>();

        public enum ElementDirection { Unknown, Horizontal, Vertical }

        /// <summary>A window handle as the owner of WPF and WinForms dialogs.</summary>
        public class WindowHandle : WindowWrapper, System.Windows.Interop.IWin32Window
        {
            public WindowHandle(IntPtr handle) : base(handle)
            {
            }
        }

        #region Parameters

        /// <summary>The element's own parameter with this name, or null.</summary>
        public static Parameter GetParameterByName(this Element element, string name) =>
            element == null ? null : GetParameterByName(element.Parameters, name);

        public static Parameter GetParameterByName(this ParameterSet parameters, string name) =>
            parameters?.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>The parameter with this name of the element's type (a family instance's symbol), or null.</summary>
        public static Parameter GetParameterFromObjectTypeOrFamilySymbol(Element element, string name)
        {
            Element type = (element as FamilyInstance)?.Symbol ?? element?.Document.GetElement(element.GetTypeId());
            return GetParameterByName(type, name);
        }

        /// <summary>The value shown for a parameter: text as it is, other values as Revit shows them; "" for none.</summary>
        public static string GetParameterValue(this Parameter parameter)
        {
            if (parameter == null || !parameter.HasValue)
            {
                return "";
            }
            return (parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString()) ?? "";
        }

        public static string GetParameterValue(this ParameterSet parameters, string name) => GetParameterValue(GetParameterByName(parameters, name));

        public static string GetParameterValue(this Element element, string name) => GetParameterValue(GetParameterByName(element, name));

        /// <summary>
        /// The value a grouping parameter gives an element: fixed text as it is; a named parameter
        /// from the element, or from its type when the element has none or an empty one.
        /// </summary>
        public static string GetParameterValueFromElementOrType(Element element, GroupByParameter parameter)
        {
            if (element == null || parameter == null || parameter.ParameterType == GroupByParameterType.Undefined)
            {
                return "";
            }
            if (parameter.ParameterType == GroupByParameterType.FixedText)
            {
                return parameter.Value;
            }
            string name = parameter.ParameterType == GroupByParameterType.NamedParameter ? parameter.Value : parameter.ToString();
            string value = GetParameterValue(element, name);
            return value.Length > 0 ? value : GetParameterValue(GetParameterFromObjectTypeOrFamilySymbol(element, name));
        }

        /// <summary>
        /// Sets the element's parameter, else its type's (such as Cost and Description), from text
        /// (numbers in the current culture and the parameter's display unit). True only when the
        /// parameter exists, can be written and its value changed.
        /// </summary>
        public static bool SetParameterValue(Element element, string name, string value)
        {
            Parameter parameter = GetParameterByName(element, name) ?? GetParameterFromObjectTypeOrFamilySymbol(element, name);
            if (parameter == null || parameter.IsReadOnly || value == null)
            {
                return false;
            }
            string before = GetParameterValue(parameter);
            bool set;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    set = parameter.Set(value);
                    break;
                case StorageType.Integer:
                case StorageType.Double:
                    set = parameter.SetValueString(value);
                    break;
                default:
                    set = false;
                    break;
            }
            return set && GetParameterValue(parameter) != before;
        }

        public static bool SetParameterValue(Element element, GroupByParameter parameter, string value) =>
            parameter != null && SetParameterValue(element, parameter.ToString(), value);

        /// <summary>The element's name from the text field parameter (element, else type), else its Revit name.</summary>
        public static string GetElementName(this Element element, GroupByParameter textFieldParameter)
        {
            string name = GetParameterValueFromElementOrType(element, textFieldParameter);
            return name.Length > 0 ? name : element?.Name ?? "";
        }

        /// <summary>
        /// Adds each parameter to the table, by name, in the category of its group, with its value;
        /// text that can be written is looked up in a Sigma file (ElementPropertiesLookupTypeEditor).
        /// </summary>
        public static void CollectParameters(ParameterSet parameters, PropertyTable table)
        {
            foreach (Parameter parameter in parameters)
            {
                string name = parameter.Definition.Name;
                if (!table.Properties.Contains(name))
                {
                    table.Properties.Add(new PropertySpec(name, typeof(string))
                    {
                        Category = GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString()),
                        Attributes = parameter.IsReadOnly ? new Attribute[] { System.ComponentModel.ReadOnlyAttribute.Yes } : null,
                        DefaultValue = GetParameterValue(parameter),
                        EditorTypeName = parameter.IsReadOnly || parameter.StorageType != StorageType.String ? null : typeof(ElementProperties.ElementPropertiesLookupTypeEditor).FullName
                    });
                }
                table[name] = GetParameterValue(parameter);
            }
        }

        /// <summary>The label of a parameter group given by its enum name ("PG_IDENTITY_DATA"), or the name itself.</summary>
        public static string GetFriendlyParameterGroupName(string group) =>
            Enum.TryParse(group, out BuiltInParameterGroup builtInGroup) && builtInGroup != BuiltInParameterGroup.INVALID
                ? LabelUtils.GetLabelFor(builtInGroup)
                : group;

        #endregion

        #region Units

        private static readonly (ExportUnits Unit, ForgeTypeId RevitUnit)[] UnitPairs =
        {
            (ExportUnits.mm, UnitTypeId.Millimeters), (ExportUnits.mm2, UnitTypeId.SquareMillimeters), (ExportUnits.mm3, UnitTypeId.CubicMillimeters),
            (ExportUnits.m, UnitTypeId.Meters), (ExportUnits.m2, UnitTypeId.SquareMeters), (ExportUnits.m3, UnitTypeId.CubicMeters),
            (ExportUnits.Feet, UnitTypeId.Feet), (ExportUnits.SquareFeet, UnitTypeId.SquareFeet), (ExportUnits.CubicFeet, UnitTypeId.CubicFeet),
            (ExportUnits.CubicYards, UnitTypeId.CubicYards),
        };

        /// <summary>The display unit of a number parameter; General for other parameters.</summary>
        public static ForgeTypeId GetDisplayUnitTypeForParameter(this Parameter parameter) =>
            parameter != null && parameter.StorageType == StorageType.Double ? parameter.GetUnitTypeId() : UnitTypeId.General;

        /// <summary>The Revit unit of an export unit; General for Default, Pcs and Formula.</summary>
        public static ForgeTypeId GetRevitDisplayUnitType(ExportUnits exportUnit) =>
            UnitPairs.FirstOrDefault(p => p.Unit == exportUnit).RevitUnit ?? UnitTypeId.General;

        /// <summary>The export unit of a Revit unit; Default for units without one.</summary>
        public static ExportUnits GetExportUnitForRevitUnit(this ForgeTypeId revitUnit) =>
            UnitPairs.FirstOrDefault(p => p.RevitUnit == revitUnit).Unit;

        /// <summary>The unit as Sigma writes it ("m", "m2", "m3", ...); the Revit label for other units, "" for General.</summary>
        public static string GetFriendlyDisplayUnitTypeName(this ForgeTypeId revitUnit)
        {
            ExportUnits exportUnit = GetExportUnitForRevitUnit(revitUnit);
            if (exportUnit != ExportUnits.Default)
            {
                return ExportConfiguration.ExportConfiguration.ExportUnitToString(exportUnit);
            }
            return revitUnit == null || revitUnit == UnitTypeId.General ? "" : LabelUtils.GetLabelForUnit(revitUnit);
        }

        public static string GetFriendlyDisplayUnitTypeName(DisplayUnitType displayUnitType) =>
            GetFriendlyDisplayUnitTypeName(UnitUtils.GetUnitTypeId(displayUnitType));

        /// <summary>The same for a unit given by its type catalogue string ("METERS").</summary>
        public static string GetFriendlyDisplayUnitTypeName(string typeCatalogString) =>
            GetFriendlyDisplayUnitTypeName(UnitUtils.GetAllUnits().FirstOrDefault(u => UnitUtils.GetTypeCatalogStringForUnit(u) == typeCatalogString));

        /// <summary>Whether two ids name the same unit or spec, whatever their versions.</summary>
        public static bool IsOfForgeTypeId(this ForgeTypeId id, ForgeTypeId other) =>
            id != null && other != null && id.TypeId.Split('-')[0] == other.TypeId.Split('-')[0];

        public static bool IsOfForgeTypeNumberLike(ForgeTypeId spec) =>
            spec != null && (UnitUtils.IsMeasurableSpec(spec) || IsOfForgeTypeId(spec, SpecTypeId.Int.Integer) || IsOfForgeTypeId(spec, SpecTypeId.Number));

        public static bool IsOfForgeTypeTextLike(ForgeTypeId spec) => IsOfForgeTypeId(spec, SpecTypeId.String.Text);

        #endregion

        #region Project parameters and type coding

        /// <summary>Reads the names of the document's project parameters into AllProjectParameters.</summary>
        public static void RetrieveProjectParameters(Document document)
        {
            List<string> names = RetrieveProjectParameterNames(document);
            names.Sort(StringComparer.CurrentCultureIgnoreCase);
            AllProjectParameters = names;
        }

        /// <summary>Adds the cost reference parameters (text): the object type's to types, the element's to elements.</summary>
        public static void AddCostReferenceParameters(Application application, GroupByParameter objectTypeParameter, GroupByParameter elementParameter)
        {
            AddProjectParameter(application, objectTypeParameter?.Value, true);
            AddProjectParameter(application, elementParameter?.Value, false);
        }

        /// <summary>Adds the cost reference parameters of the configuration and the library key parameters.</summary>
        public static void AddSigmaLibraryParameters(Application application, ExportConfiguration.ExportConfiguration config)
        {
            AddCostReferenceParameters(application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);
            AddProjectParameter(application, ObjectTypeSigmaLibraryParameterName, true);
            AddProjectParameter(application, ElementSigmaLibraryParameterName, false);
        }

        /// <summary>
        /// Binds a text parameter of this name to every category of each open project that lacks it,
        /// taking its definition from the "Sigma" group of the shared parameter file (a file of the
        /// add-in's own in the temp folder when none is set).
        /// </summary>
        private static void AddProjectParameter(Application application, string name, bool typeParameter)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string userFile = application.SharedParametersFilename;
            try
            {
                DefinitionFile file = application.OpenSharedParameterFile();
                if (file == null)
                {
                    application.SharedParametersFilename = Path.Combine(Path.GetTempPath(), "Sigma shared parameters.txt");
                    if (!File.Exists(application.SharedParametersFilename))
                    {
                        File.WriteAllText(application.SharedParametersFilename, "");
                    }
                    file = application.OpenSharedParameterFile();
                }
                DefinitionGroup group = file.Groups.get_Item(SharedParameterGroupName) ?? file.Groups.Create(SharedParameterGroupName);
                Definition definition = group.Definitions.get_Item(name)
                    ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, SpecTypeId.String.Text));

                foreach (Document document in application.Documents.Where(d => !d.IsFamilyDocument))
                {
                    if (RetrieveProjectParameterNames(document).Contains(name))
                    {
                        continue;
                    }
                    CategorySet categories = application.Create.NewCategorySet();
                    foreach (Category category in document.Settings.Categories.Where(c => c.AllowsBoundParameters))
                    {
                        categories.Insert(category);
                    }
                    Binding binding = typeParameter
                        ? (Binding)application.Create.NewTypeBinding(categories)
                        : application.Create.NewInstanceBinding(categories);
                    Transaction transaction = document.IsModifiable ? null : new Transaction(document, "Add Sigma parameters");
                    transaction?.Start();
                    document.ParameterBindings.Insert(definition, binding);
                    transaction?.Commit();
                }
            }
            finally
            {
                application.SharedParametersFilename = userFile;
            }
        }

        private static List<string> RetrieveProjectParameterNames(Document document)
        {
            var names = new List<string>();
            DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                names.Add(iterator.Key.Name);
            }
            return names;
        }

        /// <summary>
        /// The code an element is type coded with: its own (element cost reference parameter) when it
        /// has one, else its type's (object type cost reference parameter); "" when it has neither.
        /// </summary>
        public static string TypeCode(Element element, GroupByParameter objectTypeParameter, GroupByParameter elementParameter)
        {
            string code = elementParameter == null || string.IsNullOrEmpty(elementParameter.Value) ? "" : GetParameterValue(element, elementParameter.Value);
            if (code.Length > 0)
            {
                return code;
            }
            return objectTypeParameter == null ? "" : GetParameterValue(GetParameterFromObjectTypeOrFamilySymbol(element, objectTypeParameter.Value));
        }

        public static bool IsTypeCoded(Element element, GroupByParameter objectTypeParameter, GroupByParameter elementParameter) =>
            TypeCode(element, objectTypeParameter, elementParameter).Length > 0;

        /// <summary>
        /// The library an element's code comes from: the element's library parameter when it is coded
        /// itself (and instance coding is set up), else its type's; DefaultLibraryKey when none is set.
        /// </summary>
        public static string LibraryKey(Element element, bool instanceCoding)
        {
            string key = instanceCoding ? GetParameterValue(element, ElementSigmaLibraryParameterName) : "";
            if (key.Length == 0)
            {
                key = GetParameterValue(GetParameterFromObjectTypeOrFamilySymbol(element, ObjectTypeSigmaLibraryParameterName));
            }
            return key.Length > 0 ? key : DefaultLibraryKey;
        }

        /// <summary>
        /// Turns type coding off while a command works on the model: the type coding window (when it
        /// is open) saves its settings and is hidden.
        /// </summary>
        public static void DisableTypeCoding(UIApplication application)
        {
            if (SigmaTypeCodingCommand.EventHandler.IsActive && application.ActiveUIDocument != null)
            {
                SigmaTypeCodingCommand.EventHandler.Hide(application.ActiveUIDocument);
            }
        }

        /// <summary>Turns type coding back on after a command: the type coding window shows again.</summary>
        public static void EnableTypeCoding(UIApplication application)
        {
            if (SigmaTypeCodingCommand.EventHandler.IsActive)
            {
                SigmaTypeCodingCommand.EventHandler.Unhide();
            }
        }

        /// <summary>
        /// The settings of Sigma's "update from library": the library file, and the field that links
        /// items (a custom field's id where SupportedFeatures finds that the connected Sigma, whose
        /// version the caller passes, supports it).
        /// </summary>
        public static string BuildComponentUpdaterConfig(string libraryFileName, LinkSigmaField linkSigmaField, Version sigmaVersion)
        {
            bool customField = linkSigmaField.IsCustomField && SigmaRevitToolsApplication.SupportedFeatures.TypeCodingWithCustomField;
            return new XElement("ComponentUpdater",
                new XAttribute("Library", libraryFileName),
                new XAttribute("LinkField", linkSigmaField.Name ?? ""),
                new XAttribute("CustomFieldId", customField ? linkSigmaField.CustomFieldId : "")).ToString();
        }

        /// <summary>
        /// Makes sure the folder of the model exists before files are written next to it.
        /// </summary>
        public static void DoStuff(string pathName)
        {
            string folder = string.IsNullOrEmpty(pathName) ? null : Path.GetDirectoryName(pathName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        #endregion

        #region Elements and windows

        /// <summary>
        /// Whether a line-based element runs horizontally or vertically: vertical for a structural
        /// column, horizontal for others (walls, beams, ...); Unknown for elements without a
        /// location line.
        /// </summary>
        public static ElementDirection GetDirectionForElement(Document document, Element element)
        {
            if (!(element?.Location is LocationCurve))
            {
                return ElementDirection.Unknown;
            }
            return element.Category != null && element.Category.Id == new ElementId(BuiltInCategory.OST_StructuralColumns)
                ? ElementDirection.Vertical
                : ElementDirection.Horizontal;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        /// <summary>Brings the host's main window to the front (nothing to do without one).</summary>
        public static void ToggleForegroundWindow(IntPtr handle)
        {
            if (handle == IntPtr.Zero || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            SetForegroundWindow(handle);
        }

        #endregion

        #region Errors

        /// <summary>
        /// What a command returns when it fails: the message for Revit, Failed, and the ribbon in
        /// reset mode so that the user can reset the connection to Sigma.
        /// </summary>
        public static Result ExternalCommandExceptionHandler(Exception exception, ref string message)
        {
            message = exception.Message;
            if (exception is AlviRia.Sigma.Connector.SigmaInvalidVersionException)
            {
                TaskDialog.Show(SigmaRevitToolsApplication.ApplicationName, exception.Message);
                return Result.Cancelled;
            }
            SigmaRevitToolsApplication.ToggleResetConnectionPanel(true);
            return Result.Failed;
        }

        public static void ShowMessageAndSendBugReport(string title, string message, Exception exception) =>
            ShowMessageAndSendBugReport(null, title, message, exception);

        /// <summary>
        /// Tells the user what went wrong and offers a bug report: with Yes, the message and the
        /// details of the exception are written to a report file in the temp folder, which is opened.
        /// </summary>
        public static void ShowMessageAndSendBugReport(object owner, string title, string message, Exception exception)
        {
            var answer = System.Windows.Forms.MessageBox.Show(
                owner as System.Windows.Forms.IWin32Window,
                message + "\n\nDo you want to send a bug report?",
                title,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Error);
            if (answer == System.Windows.Forms.DialogResult.Yes)
            {
                string report = Path.Combine(Path.GetTempPath(), "Sigma bug report.txt");
                File.WriteAllText(report, $"{title}\n\n{message}\n\n{exception}");
                System.Diagnostics.Process.Start(report);
            }
        }

        #endregion
    }
}
