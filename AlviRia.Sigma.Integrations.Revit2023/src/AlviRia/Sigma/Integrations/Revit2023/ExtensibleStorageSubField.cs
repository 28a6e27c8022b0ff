/*
 * Internal keys for the sub-fields kept under an extensible storage entry, such as file name and
 * link field.
 */
namespace AlviRia.Sigma.Integrations.Revit2023
{
    internal enum ExtensibleStorageSubField
    {
        essfFileName,
        essfLinkCustomFieldId,
        essfLinkFieldName,
        essfUpdateAfterExport
    }
}
