/*
 * Two internal enums of field and subfield keys; values come from position, so esfGuid is 0 and
 * esfUpdateFromLibrary is 8, and inserting a member renumbers every later one.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2022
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

    internal enum ExtensibleStorageSubField
    {
        essfFileName,
        essfLinkCustomFieldId,
        essfLinkFieldName,
        essfUpdateAfterExport
    }
}
