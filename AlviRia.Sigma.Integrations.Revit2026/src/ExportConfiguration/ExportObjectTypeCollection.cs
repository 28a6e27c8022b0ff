/*
 * Stores export object types keyed by Id; Add returns its argument and, through Dictionary.Add,
 * throws on a repeated Id, while Contains matches by Id rather than by instance.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public class ExportObjectTypeCollection : Dictionary<int, ExportObjectType>
    {
        public new ExportObjectType Add(ExportObjectType objectType)
        {
            base.Add(objectType.Id, objectType);
            return objectType;
        }

        public bool Contains(ExportObjectType objectType)
        {
            return ContainsKey(objectType.Id);
        }
    }
}
