/*
 * A plain data holder for a form's outcome: a list of additional library mappings plus parameter
 * names and values, with the string fields starting empty rather than null.
 */
using System.Collections.Generic;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    public class FormResult
    {
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<AdditionalLibraryMapping> AdditionalLibraryMappings
        {
            get;
            set;
        }
        public string PrimaryParameterValue = "";
        public string SecondaryParameterName = "";
        public string SecondaryParameterValue = "";
        public string ThirdParameterName = "";
        public string ThirdParameterValue = "";
    }
}
