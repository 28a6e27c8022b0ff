// Stand-in for the Revit API (Autodesk.Revit.DB): options of importing an exchange file as DirectShape
// elements (Document.Import).
using System;

namespace Autodesk.Revit.DB
{
    public enum ElementCreationModeForImport { CreateNewDirectShapeTypes }

    public class FDXImportOptions
    {
        public ElementCreationModeForImport CreationMode { get; set; }
        public bool CreateLevels { get; set; }
        public string ExchangeId { get; set; }
        public Guid ExternalDataGUID { get; set; }
    }
}
