/*
 * Carries the values a property form returns: a primary value, two named secondary parameters and
 * additional library mappings.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PopupControl;
using ExpandableGridView;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2018.ElementProperties
{
    public class FormResult
    {
        /// <summary>
        /// Text fields default to empty strings, not null; AdditionalLibraryMappings has no
        /// initializer and is null until assigned.
        /// </summary>
        public string PrimaryParameterValue = "";
        public string SecondaryParameterName = "";
        public string SecondaryParameterValue = "";
        public string ThirdParameterName = "";
        public string ThirdParameterValue = "";
        public List<AdditionalLibraryMapping> AdditionalLibraryMappings { get; set; }
    }
}
