/*
 * Bundles a file name, a SigmaTypeCoding.LinkSigmaField value and an update-after-export flag into
 * one object.
 */
namespace AlviRia.Sigma.Integrations.Revit2026
{
    public class TypeCodingLib
    {
        public string FileName { get; set; }
        public SigmaTypeCoding.LinkSigmaField LinkSigmaField { get; set; }
        public bool UpdateAfterExport { get; set; }
        /// <summary>
        /// Stores the arguments as given, without checks, so null values pass through; all three
        /// properties stay settable afterwards.
        /// </summary>
        public TypeCodingLib(string filename, SigmaTypeCoding.LinkSigmaField linkSigmaField, bool updateAfterExport)
        {
            FileName = filename;
            LinkSigmaField = linkSigmaField;
            UpdateAfterExport = updateAfterExport;
        }
    }
}
