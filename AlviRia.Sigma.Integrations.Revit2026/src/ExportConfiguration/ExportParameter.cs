/*
 * Holds export parameters keyed by name. Reading a missing name through this collection's indexer
 * creates, stores and returns a new parameter instead of throwing. Add keeps whichever parameter
 * was stored first under a name. Each parameter owns its own units list, and that list silently
 * drops units it already contains.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public class ExportParameterCollection : Dictionary<string, ExportParameter>
    {
        public new ExportParameter this[string name]
        {
            get
            {
                if (ContainsKey(name))
                {
                    return base[name];
                }

                // If the parameter doesn't exist yet, create a new one
                var newParam = new ExportParameter { Name = name };
                // Add's ContainsKey check fails here, so the new parameter is stored under its
                // name and returned.
                return Add(newParam);
            }
        }

        public new ExportParameter Add(ExportParameter param)
        {
            if (ContainsKey(param.Name))
            {
                // The argument is discarded and the already stored instance is returned, so
                // callers must use the return value rather than the object they passed.
                return this[param.Name]; // Return the existing parameter
            }

            base.Add(param.Name, param);
            return param;
        }

        public ExportParameter Add(string name)
        {
            var par = new ExportParameter { Name = name };
            return Add(par);
        }
    }

    public class ExportParameter
    {
        public string Name { get; set; }

        public ExportUnitsCollection AvailableUnits
        {
            get { return _availableUnits; }
        }

        private readonly ExportUnitsCollection _availableUnits = new ExportUnitsCollection();
    }

    public class ExportUnitsCollection : List<ExportUnits>
    {
        /// <summary>
        /// Duplicates are detected with List.Contains, which uses the default equality of
        /// ExportUnits. The collection itself is returned, so calls can be chained, e.g.
        /// units.Add(a).Add(b).
        /// </summary>
        public new ExportUnitsCollection Add(ExportUnits exportUnit)
        {
            if (!Contains(exportUnit))
            {
                base.Add(exportUnit);
            }
            return this;
        }
    }
}
