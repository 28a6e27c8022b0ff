/*
 * Groups a file name, a LinkSigmaField value and a flag into one object, filled by the constructor
 * and still writable through public setters afterwards.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Utilities.Logging;
using static AlviRia.Sigma.Integrations.Revit2025.SigmaTypeCoding;

namespace AlviRia.Sigma.Integrations.Revit2025
{
    /// <summary>
    /// Saves the information read from type coding files.
    /// </summary>
    public class TypeCodingLib
    {
        public string FileName
        {
            get; set;
        }

        public LinkSigmaField LinkSigmaField
        {
            get; set;
        }

        public bool UpdateAfterExport
        {
            get; set;
        }

        /// <summary>
        /// Stores each argument as given, without checks, so a null or empty file name is kept
        /// unchanged.
        /// </summary>
        public TypeCodingLib(string filename, LinkSigmaField linkSigmaField, bool updateAfterExport)
        {
            FileName = filename;
            LinkSigmaField = linkSigmaField;
            UpdateAfterExport = updateAfterExport;
        }
    }
}
