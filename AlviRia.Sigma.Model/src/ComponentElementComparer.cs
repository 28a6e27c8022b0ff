using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Model
{
    using AlviRia.Sigma.Data;

    /// <summary>
    /// Orders components of one level by number, then by name, both without case.
    /// </summary>
    public class ComponentElementComparer : IComparer<ComponentElement>
    {
        public int Compare(ComponentElement x, ComponentElement y)
        {
            int result = string.Compare(x.Number?.Value, y.Number?.Value, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : string.Compare(x.Name?.Value, y.Name?.Value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
