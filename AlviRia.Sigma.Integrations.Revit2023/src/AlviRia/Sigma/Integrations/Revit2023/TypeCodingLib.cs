/*
 * Bundles a file name, a LinkSigmaField value and a flag for updating after export, all set
 * together by the constructor and writable afterwards.
 */
using System;
using Autodesk.Revit.DB;
using Exception = System.Exception;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    public class TypeCodingLib
    {
        public string FileName { get; set; }
        public SigmaTypeCoding.LinkSigmaField LinkSigmaField { get; set; }
        public bool UpdateAfterExport { get; set; }

        /// <summary>
        /// No checks are made, so null or empty values are stored as given.
        /// </summary>
        public TypeCodingLib(string filename, SigmaTypeCoding.LinkSigmaField linkSigmaField, bool updateAfterExport)
        {
            FileName = filename; 
            LinkSigmaField = linkSigmaField;
            UpdateAfterExport = updateAfterExport;
        }
    }
}
