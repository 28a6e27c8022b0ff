/*
 * Numbers the fields kept in extensible storage and their sub-fields; both enums count up from
 * zero, so inserting a member shifts every later value.
 */
namespace AlviRia.Sigma.Integrations.Revit2018
{
    enum ExtensibleStorageField
    {
        esfGuid = 0,
        esfConfigPath,
        esfConfigXML,
        esfFilename,
        esfDashboardActive,
        esfTypeCodingLibs,
        esfHideElements,
        esfReflectInTreeview,
        esfUpdateFromLibrary
    }

    enum ExtensibleStorageSubField
    {
        essfFileName = 0,
        essfLinkCustomFieldId,
        essfLinkFieldName,
        essfUpdateAfterExport
    }
}
