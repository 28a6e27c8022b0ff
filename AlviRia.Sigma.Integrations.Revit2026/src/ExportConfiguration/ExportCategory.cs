/*
 * Models export categories and a dictionary of them keyed by category id. Each category chooses a
 * default quantity unit from its id when it is constructed, and owns its own object type
 * collection. Adding a category whose id is already present replaces the stored one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// Model for the export configuration file.
    /// </summary>
    [DebuggerDisplay("Id={Id}, Name={Name}")]
    public class ExportCategory
    {
        private string _name = "";
        private readonly ExportObjectTypeCollection _objectTypes = new ExportObjectTypeCollection();

        public ExportCategory(int id, string name)
        {
            Id = id;
            Name = name;

            // Only the id picks the unit. For example, OST_Walls gives "Area", the two raw ids
            // give "Length", and any other id falls back to "Pcs".
            switch (id)
            {
                case (int)BuiltInCategory.OST_Walls:
                case (int)BuiltInCategory.OST_Floors:
                case (int)BuiltInCategory.OST_Roofs:
                case (int)BuiltInCategory.OST_Rooms:
                case (int)BuiltInCategory.OST_Areas:
                    DefaultQuantity = "Area";
                    break;
                case (int)BuiltInCategory.OST_StructuralColumns:
                    DefaultQuantity = "Volume";
                    break;
                case -2001320:
                case -2000181:
                    DefaultQuantity = "Length";
                    break;
                default:
                    DefaultQuantity = "Pcs";
                    break;
            }
        }

		public string DefaultQuantity { get; set; }

		public int Id { get; set; }

        /// <summary>
        /// Setting null is accepted, but reading then returns an empty string.
        /// </summary>
        public string Name { get => _name ?? ""; set => _name = value; }

        public bool IsPresentInModel { get; set; } = true;

        public bool Export { get; set; } = true;

        /// <summary>
        /// There is no setter, so every category keeps the one collection created with it.
        /// </summary>
        public ExportObjectTypeCollection ObjectTypes { get => _objectTypes; }
    }

    public class ExportCategoryCollection : System.Collections.Generic.Dictionary<int, ExportCategory> 
    {
		public ExportCategory Add(ExportCategory category)
		{
            // A duplicate Id overwrites the existing entry instead of throwing.
            if (ContainsKey(category.Id))
			{
                this[category.Id] = category;
			}
            else
			{
                base.Add(category.Id, category);
			}

            return category;
		}
	}
}
