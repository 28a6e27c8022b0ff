/*
 * Keeps parameters by name, each with its own list of units. Neither collection rejects
 * duplicates. A parameter whose name is already present is replaced by the existing entry, and a
 * repeated unit is skipped.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    public class ExportParameterCollection : Dictionary<string, ExportParameter>
    {
        /// <summary>
        /// Reading a name that is missing creates a parameter with that name, stores it and returns
        /// it. A lookup therefore always succeeds and can grow the collection.
        /// </summary>
        public new ExportParameter this[string name]
        {
            get
            {
               if (ContainsKey(name))
                   return base[name];
               else
               {
                   ExportParameter param =new ExportParameter();
                   param.Name = name;
                   return Add(param);
               }
            }
        }
        public ExportParameter Add(ExportParameter param)
        {
            // If the name is already present, the passed parameter is discarded and the stored one
            // is returned.
            if (ContainsKey(param.Name))
                return this[param.Name];
            this.Add(param.Name, param);
            return param;
        }

        public ExportParameter Add(string name)
        {
            ExportParameter param = new ExportParameter();
            param.Name=name;
            return Add(param);
        }
    }
    public class ExportParameter
    {
        public string Name { set; get; }
        public ExportUnitsCollection AvailableUnits { get { return _availableUnits; } }

        private ExportUnitsCollection _availableUnits = new ExportUnitsCollection();

    }
    public class ExportUnitsCollection : List<ExportUnits>
    {
        /// <summary>
        /// Hides List.Add: a repeated unit is ignored, and the collection is returned so adds can
        /// be chained.
        /// </summary>
        public new ExportUnitsCollection Add(ExportUnits exportUnit)
        {
            if(!this.Contains(exportUnit))
                base.Add(exportUnit);
            return this;
        }
    }
}
