/*
 * Plain holder for one type coding library entry: its file name, an optional linked Sigma field,
 * and whether it is to be updated after an export.
 */
namespace AlviRia.Sigma.Integrations.Revit2018
{
    public class TypeCodingLib
    {
        public string FileName { get; set; }

        public SigmaTypeCoding.LinkSigmaField LinkSigmaField { get; set; }

        public bool UpdateAfterExport { get; set; }

        public TypeCodingLib(string filename, SigmaTypeCoding.LinkSigmaField linkSigmaField, bool updateAfterExport)
        {
            FileName = filename;
            LinkSigmaField = linkSigmaField;
            UpdateAfterExport = updateAfterExport;
        }
    }
}
