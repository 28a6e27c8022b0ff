/*
 * Bundles one library's settings: a file name, a linked field and an update-after-export flag.
 */
namespace AlviRia.Sigma.Integrations.Revit2024
{
  public class TypeCodingLib
  {
    public string FileName { get; set; }
    public SigmaTypeCoding.LinkSigmaField LinkSigmaField { get; set; }
    public bool UpdateAfterExport { get; set; }

    /// <summary>
    /// Stores the arguments unchecked, so nulls are kept.
    /// </summary>
    public TypeCodingLib(string filename, SigmaTypeCoding.LinkSigmaField linkSigmaField, bool updateAfterExport) {
      FileName = filename;
      LinkSigmaField = linkSigmaField;
      UpdateAfterExport = updateAfterExport;
    }
  }
}
