/*
 * Names the four index positions of sub-fields in extensible storage, from zero.
 */
namespace AlviRia.Sigma.Integrations.Revit2020
{
    enum ExtensibleStorageSubField
    {
        essfFileName = 0,
        essfLinkCustomFieldId = 1,
        essfLinkFieldName = 2,
        essfUpdateAfterExport = 3
    }
}
