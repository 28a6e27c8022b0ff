/*
 * Holds the values a form returns: a list of additional library mappings, a primary parameter
 * value, and name/value pairs for the secondary and third parameters.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2019.ElementProperties
{
    public class FormResult
    {
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns it, while the string fields
        /// start out empty.
        /// </summary>
        public List<AdditionalLibraryMapping> AdditionalLibraryMappings { get; set; }
        public string PrimaryParameterValue = ""; 
        public string SecondaryParameterName = ""; 
        public string SecondaryParameterValue = ""; 
        public string ThirdParameterName = ""; 
        public string ThirdParameterValue = ""; 
    }
}
