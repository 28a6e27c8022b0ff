/*
 * Holds the export settings built from Revit elements: per-type settings (ExportObjectType) with
 * their materials, adjacent elements, quantity parameters and allowed units, plus keyed
 * collections and a parser for grouping rules. The ExportObjectType constructor that takes a Revit
 * type first reads the name, description and code. It then picks a default quantity field from the
 * category, derives the export unit from that field, and fills AvailableParameters,
 * RevitQuantityFields and the grouping parameters from the sample element's parameters, then its
 * materials. Parameter lookups by name create entries on demand, and unit lists skip duplicates,
 * so unit setup can run again on the same parameter without repeating units. GroupByParameter
 * converts grouping text to a type plus value and back.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    /// <summary>
    /// Settings for one material within an object type, stored in ExportMaterialCollection under
    /// its Revit material id.
    /// </summary>
    public class ExportMaterial
    {
        #region Constructors

        /// <summary>
        /// Only Id     
        /// </summary>
        /// <param name="id"></param>
        public ExportMaterial(int id)
        {
            // Only the id is set; everything else keeps its default: empty strings, an Undefined
            // quantity field, the Default unit and Export false. SetDefaultElementTypeMaterials
            // uses this constructor and fills in the rest afterwards.
            Id = id;
        }

        /// <summary>
        /// Constructor with all parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="code"></param>
        public ExportMaterial(int id, string name, string description, string code)
        {
            Id = id;
            Name = name;
            Description = description;
            Code = code;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters accept null; the getters below turn null into "", so callers never see null
        /// text.
        /// </summary>
        private string _name = "";
        private string _description = "";
        private string _code = "";
        private ExportMaterialQuantityFields _exportQuantityField = ExportMaterialQuantityFields.Undefined;
        private ExportUnits _exportUnit = ExportUnits.Default;
        private ExportParameterCollection _availableParameters = new ExportParameterCollection();

        /// <summary>
        /// Export flag property
        /// </summary>
        public bool Export { get; set; } = false;

        /// <summary>
        /// Revit element id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Object type name
        /// </summary>
        public string Name
        {
            // Null becomes "", so callers can compare or concatenate without null checks.
            get { return _name == null ? "" : _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Object type description
        /// </summary>
        public string Description
        {
            get { return _description == null ? "" : _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Object type code
        /// </summary>
        public string Code
        {
            get { return _code == null ? "" : _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Field name from Revit element used for export
        /// </summary>
        public ExportMaterialQuantityFields ExportQuantityField
        {
            get { return _exportQuantityField; }
            set { _exportQuantityField = value; }
        }

        /// <summary>
        /// Export units in which the Value for this column will be stored
        /// </summary>
        public ExportUnits ExportUnit
        {
            get { return _exportUnit; }
            set { _exportUnit = value; }
        }

        /// <summary>
        /// Only the reference is read-only; callers add parameters and units to the returned
        /// collection directly.
        /// </summary>
        public ExportParameterCollection AvailableParameters
        {
            get { return _availableParameters; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets Export state to <paramref name="value"/> and returns current ExportMaterial
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ExportMaterial SetExport(bool value)
        {
            // Returns the same instance so calls can be chained.
            Export = value;
            return this;
        }

        #endregion

        #region Local properties

        /// <summary>
        /// Set to true when the material is found on an element type in
        /// SetDefaultElementTypeMaterials; nothing in this class resets it.
        /// </summary>
        public bool IsPresentInModel { get; set; }

        #endregion
    }

    /// <summary>
    /// Materials keyed by their Id.
    /// </summary>
    public class ExportMaterialCollection : Dictionary<int, ExportMaterial>
    {
        /// <summary>
        /// Hides the dictionary indexer, so a missing key returns null instead of throwing
        /// KeyNotFoundException. The hiding applies only when the variable's static type is
        /// ExportMaterialCollection; through a Dictionary reference the base indexer still throws.
        /// </summary>
        public new ExportMaterial this[int key]
        {
            get
            {
                if (ContainsKey(key))
                    return base[key];
                else
                    return null;
            }
        }

        /// <summary>
        /// Uses material.Id as the key, so a duplicate Id throws ArgumentException from
        /// Dictionary.Add. This is why SetDefaultElementTypeMaterials checks ContainsKey first.
        /// </summary>
        public ExportMaterial Add(ExportMaterial material)
        {
            base.Add(material.Id, material);
            return material;
        }
    }

    /// <summary>
    /// One export row per type, identified by Id. Equals and GetHashCode compare Id only, so two
    /// instances with the same Id count as equal whatever their other settings.
    /// </summary>
    public class ExportObjectType
    {
        #region Constructors
        /// <summary>
        /// Builds a type that is not backed by a Revit ElementType. Export copies the category's
        /// flag once, as a bool, so later changes to the category do not carry over.
        /// </summary>
        public ExportObjectType(int id, ExportCategory category)
        {
            Id = id;
            Category = category;
            Name = Name;
            IsPresentInModel = true;
            Export = category.Export;

            // With id -1, the Pcs and Formula entries are set up here, because the Revit-type path
            // that normally creates them (SetDefaultElementTypeParameters) is not taken.
            if (id == -1)
            {
                // The indexer creates the "Pcs" entry if it is missing.
                ExportParameter feetExportParameter = AvailableParameters["Pcs"];
                feetExportParameter.AvailableUnits.Add(ExportUnits.Default);
                feetExportParameter.AvailableUnits.Add(ExportUnits.Pcs);
                RevitQuantityFields.Add(feetExportParameter.Name, UnitTypeId.General);

                ExportParameter formulaParameter = AvailableParameters["Formula"];
                formulaParameter.AvailableUnits.Add(ExportUnits.Default);
                formulaParameter.AvailableUnits.Add(ExportUnits.Formula);
                // The formula field is registered with the current ExportFormula, which at this
                // point is the placeholder "[?]*[?]" because _exportFormula is still empty.
                RevitQuantityFields.Add(formulaParameter.Name, ExportFormula);
            }
        }

        /// <summary>
        /// Builds a type from a Revit ElementType and a sample element (elementOfType), whose
        /// parameters and materials are read. ExportQuantityField must be set before its parameter
        /// is looked up, because the unit is derived from that parameter.
        /// </summary>
        public ExportObjectType(ExportCategory category, ElementType type, Element elementOfType, string typeCostReferenceParameter)
        {
            Id = type.Id.IntegerValue;
            Category = category;
            Name = type.Name;
            IsPresentInModel = true;
            Export = category.Export;
            // Description comes from the type's "Description" parameter; Code comes from whichever
            // parameter is named by typeCostReferenceParameter.
            Description = RevitUtilities.GetParameterValue(type.Parameters, "Description");
            Code       = RevitUtilities.GetParameterValue(type.Parameters, typeCostReferenceParameter);

            // For example, a wall type gives "Area", a structural column gives "Volume", and an
            // unlisted category gives "Pcs".
            ExportQuantityField = GetDefaultQuantityParameterForCategory(type.Category);                
            // If the sample element has no parameter with that name, ExportUnit stays Default.
            Parameter param = RevitUtilities.GetParameterByName(elementOfType, ExportQuantityField);
            if (param != null)
                        ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(param.GetUnitTypeId());

            // collect parameters from type
            SetDefaultElementTypeParameters(elementOfType);                

            // Runs after the default setup, and adds only grouping parameters whose definition
            // name is not already in the list.
            SetTypeParameters(elementOfType);

            // get material from type
            ICollection<ElementId> revitElementMaterials = null;
            // GetMaterialIds may throw for some elements. The exception is swallowed, the material
            // step is skipped, and Materials stays empty.
            try
            {
                revitElementMaterials = elementOfType.GetMaterialIds(false);
            }
            catch
            {
            }

            if (revitElementMaterials != null)
            {
                SetDefaultElementTypeMaterials(elementOfType, revitElementMaterials);
            }
        }

        /// <summary>
        /// Adds each parameter of the element whose definition type is in ValidParameterTypes and
        /// whose definition name is not yet in AvailableGroupingParameters. Being public, it can be
        /// called with further elements to merge their parameters in.
        /// </summary>
        public void SetTypeParameters(Element type)
        {
            foreach (Parameter param in type.Parameters)
            {
                if (param.Definition == null) continue;
                
                if (!ValidParameterTypes.Contains(param.Definition.ParameterType))
                {
                    continue;
                }

                // Contains uses Parameter equality; the name check below also catches distinct
                // Parameter objects that share a definition name.
                if (AvailableGroupingParameters.Contains(param))
                {
                    continue;
                }

                // For example, if two elements both carry "Mark", only the first Parameter seen
                // for "Mark" is kept.
                if (!AvailableGroupingParameters.Any(k => k.Definition.Name.Equals(param.Definition.Name)))
                {
                    AvailableGroupingParameters.Add(param);
                }
            }
        }
        /// <summary>
        /// Sets some default parameters that every TYPE must have. 
        /// Used when need to export group by Type parameter. If the type is being used in model - overriden by existing parameters
        /// Do not think of "type" as of Revit type instance. It is just a bunch of objects fall into one type by some criteria
        /// </summary>
        /// <param name="elementOfType"></param>
        private void SetDefaultElementTypeParameters(Element elementOfType)
        {
            // Every type gets a Pcs entry (Default and Pcs units) and a Formula entry (Default and
            // Formula units).
            ExportParameter param = AvailableParameters["Pcs"];
            param.AvailableUnits.Add(ExportUnits.Default);
            param.AvailableUnits.Add(ExportUnits.Pcs);
            RevitQuantityFields.Add(param.Name, UnitTypeId.General);

            ExportParameter formulaParameter = AvailableParameters["Formula"];
            formulaParameter.AvailableUnits.Add(ExportUnits.Default);
            formulaParameter.AvailableUnits.Add(ExportUnits.Formula);
            RevitQuantityFields.Add(formulaParameter.Name, ExportFormula);

            foreach (Parameter elemParam in elementOfType.Parameters)
            {
                if (elemParam.Definition == null) continue;

                // Gets or creates the export parameter named after each Revit parameter, so every
                // parameter with a definition gets an AvailableParameters entry, even when no
                // units are added for it below.
                param = AvailableParameters[elemParam.Definition.Name];

                // Unlike SetTypeParameters, this check compares Parameter objects only, not
                // definition names.
                if (ValidParameterTypes.Contains(elemParam.Definition.ParameterType))
                {
                    if (!AvailableGroupingParameters.Contains(elemParam))
                    {
                        AvailableGroupingParameters.Add(elemParam);
                    }
                }

                // The Area, Length and Volume cases add their unit choices but not Default.
                if (elemParam.Definition.ParameterType == ParameterType.Area)
                {
                    param.AvailableUnits.Add(ExportUnits.mm2);
                    param.AvailableUnits.Add(ExportUnits.SquareFeet);
                    param.AvailableUnits.Add(ExportUnits.m2);
                }
                else if (elemParam.Definition.ParameterType == ParameterType.Length)
                {
                    param.AvailableUnits.Add(ExportUnits.mm);
                    param.AvailableUnits.Add(ExportUnits.Feet);
                    param.AvailableUnits.Add(ExportUnits.m);
                }
                else if (elemParam.Definition.ParameterType == ParameterType.Volume)
                {
                    param.AvailableUnits.Add(ExportUnits.mm3);
                    param.AvailableUnits.Add(ExportUnits.CubicFeet);
                    param.AvailableUnits.Add(ExportUnits.CubicYards);
                    param.AvailableUnits.Add(ExportUnits.m3);
                }


                // Mass parameters are registered as quantity fields even though no units were
                // added for them above.
                if (elemParam.Definition.ParameterType == ParameterType.Area
                || elemParam.Definition.ParameterType == ParameterType.Length
                || elemParam.Definition.ParameterType == ParameterType.Mass
                || elemParam.Definition.ParameterType == ParameterType.Volume)
                {
                    RevitQuantityFields.Add(elemParam);
                }
            }

            // Category.Id is an int, so it is compared against the built-in category cast to int.
            // Structural columns get an explicit Length entry that includes Default.
            if (Category.Id == (int)BuiltInCategory.OST_StructuralColumns)
            {
                param = AvailableParameters["Length"];
                param.AvailableUnits.Add(ExportUnits.Default);
                param.AvailableUnits.Add(ExportUnits.mm);
                param.AvailableUnits.Add(ExportUnits.Feet);
                param.AvailableUnits.Add(ExportUnits.m);
            }
            else if (elementOfType is CurtainSystem)
            {
                // Curtain systems get an explicit Area entry that includes Default.
                param = AvailableParameters["Area"];
                param.AvailableUnits.Add(ExportUnits.Default);
                param.AvailableUnits.Add(ExportUnits.mm2);
                param.AvailableUnits.Add(ExportUnits.SquareFeet);
                param.AvailableUnits.Add(ExportUnits.m2);
            }

            // check if type is a Room element
            if (elementOfType is Autodesk.Revit.DB.Architecture.Room)
            {
                // Rooms get two adjacent-element entries, ids 1 (walls, by length) and 2 (floor,
                // by area). An existing entry keeps its Code, quantity field and unit, but its
                // Name, Description and presence flag are overwritten.
                ExportAdjacentElement peripheryWallCollection;
                if (AdjacentElements.ContainsKey(1))
                    peripheryWallCollection = AdjacentElements[1];
                else
                {
                    // These defaults apply only the first time the entry is created.
                    peripheryWallCollection = new ExportAdjacentElement(1)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                        ExportUnit = ExportUnits.Default,
                    };
                    AdjacentElements.Add(peripheryWallCollection);
                }
                peripheryWallCollection.Name = "Walls";
                peripheryWallCollection.Description = "Adjacent walls for room";
                peripheryWallCollection.IsPresentInModel = true;

                ExportAdjacentElement roomFloorCollection;
                if (AdjacentElements.ContainsKey(2))
                    roomFloorCollection = AdjacentElements[2];
                else
                {
                    roomFloorCollection = new ExportAdjacentElement(2)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                        ExportUnit = ExportUnits.Default,
                    };
                    AdjacentElements.Add(roomFloorCollection);
                }
                roomFloorCollection.Name = "Floor";
                roomFloorCollection.Description = "Floor area";
                roomFloorCollection.IsPresentInModel = true;
            }
        }

        /// <summary>
        /// Visits each id in revitElementMaterials and uses it only if it resolves, in the
        /// element's own document, to a Material; any other element, or no element, is skipped.
        /// </summary>
        private void SetDefaultElementTypeMaterials(Element elementOfType, ICollection<ElementId> revitElementMaterials)
        {
            foreach (ElementId elemId in revitElementMaterials)
            {
                Element materialElement = elementOfType.Document.GetElement(elemId);
                if (materialElement is Material)
                {
                    Material revitMaterial = (Material)materialElement;

                    ExportMaterial material;
                    // An existing material keeps its Export flag, while its name, description,
                    // code and unit are refreshed below.
                    if (Materials.ContainsKey(revitMaterial.Id.IntegerValue))
                        material = Materials[revitMaterial.Id.IntegerValue];
                    else
                    {
                        material = new ExportMaterial(revitMaterial.Id.IntegerValue);
                        Materials.Add(material);
                    }
                    // The quantity field is filled only while Undefined, so a choice made earlier
                    // survives a rebuild.
                    if (material.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                        material.ExportQuantityField = ExportMaterialQuantityFields.Area;
                    material.IsPresentInModel = true;
                    material.Name = revitMaterial.Name;
                    material.Description = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Description");
                    // The material's code is read from its "Keynote" parameter.
                    material.Code = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Keynote");
                    // The material takes the type's unit as it stands when this runs, which is
                    // after the constructor derived ExportUnit.
                    material.ExportUnit = ExportUnit;

                    // Add(string) returns the existing parameter when the name is already present,
                    // and unit Add skips duplicates, so repeated runs do not multiply units.
                    ExportParameter newParam = material.AvailableParameters.Add("Area");
                    newParam.AvailableUnits.Add(ExportUnits.Default);
                    newParam.AvailableUnits.Add(ExportUnits.mm2);
                    newParam.AvailableUnits.Add(ExportUnits.SquareFeet);
                    newParam.AvailableUnits.Add(ExportUnits.m2);

                    newParam = material.AvailableParameters.Add("Volume");
                    newParam.AvailableUnits.Add(ExportUnits.Default);
                    newParam.AvailableUnits.Add(ExportUnits.mm3);
                    newParam.AvailableUnits.Add(ExportUnits.CubicFeet);
                    newParam.AvailableUnits.Add(ExportUnits.CubicYards);
                    newParam.AvailableUnits.Add(ExportUnits.m3);
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Revit element id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Parent category
        /// </summary>
        public ExportCategory Category { get; set; }

        /// <summary>
        /// Revit element type Id 
        /// </summary>
        public Autodesk.Revit.DB.ElementId ObjectTypeId { get; set; }

        /// <summary>
        /// The getter turns null or empty into "".
        /// </summary>
        private string _name = "";

        /// <summary>
        /// Object type name
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(_name) ? "" : _name; }
            set { _name = value; }
        }

        private string _description = "";

        /// <summary>
        /// Object type description
        /// </summary>
        public string Description
        {
            get { return string.IsNullOrEmpty(_description) ? "" : _description; }
            set { _description = value; }
        }

        private string _code = "";

        /// <summary>
        /// Object type code
        /// </summary>
        public string Code
        {
            get { return string.IsNullOrEmpty(_code) ? "" : _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Sets Code to <paramref name="value"/> and returns current ExportObjectType
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ExportObjectType SetCode(string value)
        {
            Code = value;
            return this;
        }

        /// <summary>
        /// Export flag property
        /// </summary>
        public bool Export { get; set; }

        public bool Grouping { get; set; }

        /// <summary>
        /// Holds the name of the quantity parameter, such as "Area", "Pcs" or "Formula". The
        /// constructor looks up a parameter by this name to derive ExportUnit.
        /// </summary>
        private string _exportQuantityField = "";

        /// <summary>
        /// Field name from Revit element used for export
        /// </summary>
        public string ExportQuantityField
        {
            get { return string.IsNullOrEmpty(_exportQuantityField) ? "" : _exportQuantityField; }
            set { _exportQuantityField = value; }
        }

        private string _exportFormula = "";

        /// <summary>
        /// Formula string that describes how to count quantity. Example: [Width] * [Height] * 10
        /// </summary>
        public string ExportFormula
        {
            // When unset, or when set to null or "", the getter returns the placeholder "[?]*[?]".
            get { return string.IsNullOrEmpty(_exportFormula) ? "[?]*[?]" : _exportFormula; }
            set { _exportFormula = value; }
        }
        /// <summary>
        /// True when either the field name is exactly "Formula" or the unit is Formula. It reads
        /// the backing field, so a null field simply compares false.
        /// </summary>
        public bool IsFormula { get { return _exportQuantityField == "Formula" || _exportUnit == ExportUnits.Formula; } }
        private ExportUnits _exportUnit = ExportUnits.Default;

        /// <summary>
        /// Export units in which the Value for this column will be stored
        /// </summary>
        public ExportUnits ExportUnit
        {
            get { return _exportUnit; }
            set { _exportUnit = value; }
        }

        private ExportParameterCollection _availableParameters = new ExportParameterCollection();

        public ExportParameterCollection AvailableParameters { get { return _availableParameters; } }
        /// <summary>
        /// Public mutable field, filled by the constructors with quantity field entries keyed by
        /// name or by Revit parameter.
        /// </summary>
        public RevitQuantityFieldCollection RevitQuantityFields = new RevitQuantityFieldCollection();
        /// <summary>
        /// Holds the Revit Parameter objects themselves, gathered from sample elements.
        /// </summary>
        public List<Parameter> AvailableGroupingParameters = new List<Parameter>();

        ExportMaterialCollection _materials = new ExportMaterialCollection();
        public ExportMaterialCollection Materials { get { return _materials; } }

        ExportAdjacentElementCollection _adjacentElements = new ExportAdjacentElementCollection();
        public ExportAdjacentElementCollection AdjacentElements { get { return _adjacentElements; } }

        public List<(Parameter, List<string>)> ParameterGroupings = new List<(Parameter, List<string>)>();
        public string MeasurementRuleCustomFieldValue = "";

        /// <summary>
        /// The definition types accepted as grouping candidates; the check runs against
        /// param.Definition.ParameterType.
        /// </summary>
        private List<ParameterType> ValidParameterTypes = new List<ParameterType>()
        {
            ParameterType.Invalid,
            ParameterType.Text,
            ParameterType.Number,
            ParameterType.Area,
            ParameterType.Volume,
            ParameterType.Integer,
            ParameterType.Length,
            ParameterType.Currency,
            ParameterType.Mass,
            ParameterType.PipeMass,
            ParameterType.PipeMassPerUnitLength,
            ParameterType.PipeSize
        };

        #endregion

        #region Methods

        /// <summary>
        /// Sets Export state to <paramref name="value"/> and returns current ExportObjectType
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ExportObjectType SetExport(bool value)
        {
            // Returns the same instance so calls can be chained.
            Export = value;
            return this;
        }

        #endregion

        #region Local properties

        public bool IsPresentInModel { get; set; }

        #endregion

        #region Object overrides
        /// <summary>
        /// obj == this is a reference comparison because both operands are typed as object; after
        /// that, equality is by Id alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj == this) return true;

            ExportObjectType typedObj = obj as ExportObjectType;
            if (typedObj == null) return false;

            return typedObj.Id == this.Id;
        }

        public override int GetHashCode()
        {
            // The hash is the Id itself, matching Equals, so dictionary and set lookups agree with
            // equality.
            return Id;
        }
        #endregion
        /// <summary>
        /// Returns the same instance so calls can be chained.
        /// </summary>
        public ExportObjectType SetIsPresentInModel(bool value)
        {
            IsPresentInModel = value;
            return this;
        }

        /// <summary>
        /// Maps a built-in category to the default quantity field name; a null category gives "".
        /// </summary>
        public string GetDefaultQuantityParameterForCategory(Category category)
        {
            if (category == null) return "";
            int catId = category.Id.IntegerValue;

            switch (catId)
            {
                case (int)BuiltInCategory.OST_Areas:
                case (int)BuiltInCategory.OST_Rooms:
                case (int)BuiltInCategory.OST_Roofs:
                case (int)BuiltInCategory.OST_Floors:
                case (int)BuiltInCategory.OST_Walls:
                    return "Area";

                case (int)BuiltInCategory.OST_StructuralColumns:
                    return "Volume";

                case (int)BuiltInCategory.OST_StructuralFraming:
                case (int)BuiltInCategory.OST_Cornices:
                    return "Length";

                default:
                    return "Pcs";
            }
        }
    }

    /// <summary>
    /// Object types keyed by Id. Unlike ExportMaterialCollection, the indexer is not hidden, so
    /// reading a missing key throws KeyNotFoundException.
    /// </summary>
    public class ExportObjectTypeCollection : Dictionary<int, ExportObjectType>
    {
        public ExportObjectType Add(ExportObjectType objectType)
        {
            // A duplicate Id throws ArgumentException from Dictionary.Add.
            base.Add(objectType.Id, objectType);
            return objectType;
        }

        /// <summary>
        /// Checks if the specified object type is contained in the collection.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public bool Contains(ExportObjectType objectType)
        {
            // Checks by Id, consistent with ExportObjectType.Equals.
            return ContainsKey(objectType.Id);
        }
    }

    /// <summary>
    /// Export parameters keyed by name with the dictionary's default comparer, so "Area" and "area"
    /// are separate keys.
    /// </summary>
    public class ExportParameterCollection : Dictionary<string, ExportParameter>
    {
        /// <summary>
        /// Get-or-create: reading a missing name inserts a new, empty ExportParameter, so even a
        /// lookup can raise Count.
        /// </summary>
        new public ExportParameter this[string name]
        {
            get
            {
                if (ContainsKey(name))
                    return base[name];
                else
                {
                    ExportParameter param = new ExportParameter() { Name = name };
                    return Add(param);
                }
            }
        }

        /// <summary>
        /// Returns <paramref name="param"/> if name does not exist in the collection or existing parameter with the same name.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ExportParameter Add(ExportParameter param)
        {
            // When the name exists, the argument is discarded and the stored parameter is
            // returned, so any units on the argument are lost. A null Name makes ContainsKey throw
            // ArgumentNullException.
            if (ContainsKey(param.Name))
                return this[param.Name];
            else
            {
                base.Add(param.Name, param);
                return param;
            }
        }

        /// <summary>
        /// Creates parameter with the specified name and adds it to the collection. If the name exists in the collection - returns the existing parameter.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ExportParameter Add(string name)
        {
            ExportParameter param = new ExportParameter() { Name = name };
            return Add(param);
        }
    }

    /// <summary>
    /// A named quantity or grouping source, together with the units it may be exported in.
    /// </summary>
    public class ExportParameter
    {
        /// <summary>
        /// Name of the export parameter (use this for the ObjectTypes_Fields collection)
        /// </summary>
        public string Name { get; set; }

        public ExportUnitsCollection AvailableUnits { get { return _availableUnits; } }
        private ExportUnitsCollection _availableUnits = new ExportUnitsCollection();
    }

    /// <summary>
    /// Behaves as an ordered set: insertion order is kept and duplicates are ignored. Add returns
    /// the collection, so calls chain as AvailableUnits.Add(a).Add(b).
    /// </summary>
    public class ExportUnitsCollection : List<ExportUnits>
    {
        /// <summary>
        /// Adds <paramref name="exportUnit"/> to the current collection. Returns reference to the current collection.
        /// </summary>
        /// <param name="exportUnit"></param>
        /// <returns></returns>
        public new ExportUnitsCollection Add(ExportUnits exportUnit)
        {
            // The duplicate check applies only through this type; via a List reference, the base
            // Add accepts duplicates.
            if (!Contains(exportUnit))
                base.Add(exportUnit);

            return this;
        }
    }

    /// <summary>
    /// One grouping rule, parsed from text by FromString and written back by ToString.
    /// </summary>
    public class GroupByParameter
    {
        private GroupByParameterType _parameterType = GroupByParameterType.Undefined;
        private string _value = "";

        /// <summary>
        /// Parsing is left to FromString; a null or blank string gives Undefined.
        /// </summary>
        public GroupByParameter(string value)
        {
            FromString(value);
        }

        public GroupByParameter(GroupByParameterType parameterType) : this(parameterType, "")
        {
        }

        /// <summary>
        /// The type is set before the value, because setting Undefined clears the value. With this
        /// order, GroupByParameter(Undefined, "x") still ends with Value "x".
        /// </summary>
        public GroupByParameter(GroupByParameterType parameterType, string value)
        {
            this.ParameterType = parameterType;
            this.Value = value;
        }

        public GroupByParameterType ParameterType
        {
            get { return _parameterType; }
            set
            {
                _parameterType = value;
                // Switching to Undefined clears the stored value.
                if (value == GroupByParameterType.Undefined) _value = "";
            }
        }

        /// <summary>
        /// For RegEx types this is the regular expression, for fixed text it is the text, for named params it is the parameter name.
        /// </summary>
        public string Value
        {
            get { return string.IsNullOrEmpty(_value) ? "" : _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Reads the GroupByParameter from the specified string.
        /// </summary>
        /// <param name="value"></param>
        public void FromString(string value)
        {
            // Null, blank, or a lone quote character after trimming all give Undefined. The
            // lone-quote check matters because "\"" both starts and ends with a quote, and the
            // fixed-text branch would then call Substring(1, -1), which throws.
            if (value == null || value.Trim().Length == 0 || value.Trim() == "\"")
            {
                ParameterType = GroupByParameterType.Undefined;
                return;
            }
            value = value.Trim();
            // Keywords match case-insensitively. Value is not touched here, so on a reused
            // instance it keeps whatever it held before.
            switch (value.ToLower())
            {
                case "level":
                    ParameterType = GroupByParameterType.Level;
                    return;
                case "category":
                    ParameterType = GroupByParameterType.Category;
                    return;
                case "family":
                    ParameterType = GroupByParameterType.Family;
                    return;
                case "group":
                    ParameterType = GroupByParameterType.Group;
                    return;
                case "objecttype":
                    ParameterType = GroupByParameterType.ObjectType;
                    return;
                case "phasecreated":
                    ParameterType = GroupByParameterType.PhaseCreated;
                    return;
                case "phasedemolished":
                    ParameterType = GroupByParameterType.PhaseDemolished;
                    return;
                case "containsnumber":
                    ParameterType = GroupByParameterType.ContainsNumber;
                    return;

            }
            // The parenthesis must come right after "regex", so "RegExAdv(...)" does not match
            // here. For example, "regex(ab)" has length 9, and Substring(6, 2) gives "ab".
            if (value.ToLower().StartsWith("regex(") && value.EndsWith(")"))
            {
                ParameterType = GroupByParameterType.RegEx;
                Value = value.Substring(6, value.Length - 7);
            }
            else if (value.ToLower().StartsWith("regexadv(") && value.EndsWith(")"))
            {
                ParameterType = GroupByParameterType.RegExAdv;
                // For example, "RegExAdv(x)" has length 11, and Substring(9, 1) gives "x".
                Value = value.Substring(9, value.Length - 10);
            }
            else if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                // For example, "\"Total\"" gives FixedText with "Total", and "\"\"" gives
                // FixedText with an empty value.
                ParameterType = GroupByParameterType.FixedText;
                Value = value.Substring(1, value.Length - 2);
            }
            else
            {
                // Any other text, such as "Mark" or an unclosed "RegEx(abc", is treated as a
                // parameter name.
                ParameterType = GroupByParameterType.NamedParameter;
                Value = value;
            }
        }

        /// <summary>
        /// Writes the form that FromString reads back. Keyword types fall through to the enum name,
        /// such as "Level", which FromString matches after lowercasing.
        /// </summary>
        public override string ToString()
        {
            switch (ParameterType)
            {
                case GroupByParameterType.Undefined:
                    return "";

                case GroupByParameterType.NamedParameter:
                    return Value;

                case GroupByParameterType.FixedText:
                    return string.Format("\"{0}\"", Value);

                case GroupByParameterType.RegEx:
                    return string.Format("RegEx({0})", Value);

                case GroupByParameterType.RegExAdv:
                    return string.Format("RegExAdv({0})", Value);
            }

            return ParameterType.ToString();
        }
    }   
}
