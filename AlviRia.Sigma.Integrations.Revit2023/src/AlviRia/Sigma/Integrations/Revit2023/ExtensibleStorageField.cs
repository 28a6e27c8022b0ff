/*
 * Internal keys for the fields of the extensible storage record, covering the config path and XML,
 * the file name and several display and update switches.
 */
namespace AlviRia.Sigma.Integrations.Revit2023
{
    internal enum ExtensibleStorageField
    {
        esfGuid,
        esfConfigPath,
        esfConfigXML,
        esfFilename,
        esfDashboardActive,
        esfTypeCodingLibs,
        esfHideElements,
        esfReflectInTreeview,
        esfUpdateFromLibrary
    }
}
