/*
 * Gives names to the index positions, zero through eight, of fields kept in extensible storage;
 * each name maps to one fixed index.
 */
namespace AlviRia.Sigma.Integrations.Revit2020
{
    /// <summary>
    /// ExtensibleStorage field indexes
    /// </summary>
    enum ExtensibleStorageField
    {
        esfGuid = 0,
        esfConfigPath = 1,
        esfConfigXML = 2,
         esfFilename = 3,
      esfDashboardActive = 4,
      esfTypeCodingLibs = 5,
      esfHideElements = 6,
      esfReflectInTreeview = 7,
        esfUpdateFromLibrary = 8
    }
}
