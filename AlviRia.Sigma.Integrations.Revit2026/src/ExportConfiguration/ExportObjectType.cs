/*
 * Builds and holds the export settings for one Revit element type: code and description, export
 * flag, the quantity field with its unit or formula, unit options per parameter, parameters
 * offered for grouping, its materials and, for rooms, adjacent walls and floor. The element-type
 * constructor reads these from a sample element in a fixed order: quantity field, then its unit,
 * then parameters, then materials, which copy that unit. Equality and hashing use Id alone.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

public class ExportObjectType
{
    /// <summary>
    /// Data types a parameter must match, through IsOfForgeTypeId, to be offered for grouping; text
    /// and integer types are included, not only measured quantities.
    /// </summary>
    private static readonly List<ForgeTypeId> _ValidParameterTypes = new List<ForgeTypeId>
    {
        SpecTypeId.String.Text,
        SpecTypeId.Number,
        SpecTypeId.Area,
        SpecTypeId.Volume,
        SpecTypeId.Int.Integer,
        SpecTypeId.Length,
        SpecTypeId.Currency,
        SpecTypeId.Mass,
        SpecTypeId.PipeDimension,
        SpecTypeId.PipeSize
    };

    /// <summary>
    /// Quantity fields available for export: Pcs and Formula, plus every Area, Length, Volume or
    /// Mass parameter of the sample element.
    /// </summary>
    public RevitQuantityFieldCollection RevitQuantityFields = new RevitQuantityFieldCollection();
    /// <summary>
    /// Filled by SetDefaultElementTypeParameters and SetTypeParameters with parameters whose data
    /// type is in _ValidParameterTypes.
    /// </summary>
    public List<Parameter> AvailableGroupingParameters = new List<Parameter>();
    public List<(Parameter SelectedParam, List<string> Groups)> ParameterGroupings = new List<(Parameter SelectedParam, List<string> Groups)>();

    public string MeasurementRuleCustomFieldValue = "";

    private bool IsValidParamDataType(ForgeTypeId ParamDataType)
    {
        foreach (ForgeTypeId param in _ValidParameterTypes)
        {
            if(ParamDataType.IsOfForgeTypeId(param))
                return true;
        }

        return false;
    }

    private string _name = "";
    private string _description = "";
    private string _code = "";
    private ExportUnits _exportUnit;

    private readonly ExportMaterialCollection _materials = new ExportMaterialCollection();
    private readonly ExportAdjacentElementCollection _adjacentElements = new ExportAdjacentElementCollection();

    private string _exportQuantityField = "";


    private string _exportFormula = "";

    private readonly ExportParameterCollection _availableParameters = new ExportParameterCollection();

    /// <summary>
    /// Builds an entry with no sample element; Export follows the category's flag and
    /// IsPresentInModel starts true.
    /// </summary>
    public ExportObjectType(int id, ExportCategory category)
    {
        Id = id;
        Category = category;
        Name = Name;
        IsPresentInModel = true;
        Export = category.Export;

        // Only id -1 gets the Pcs and Formula quantity options; any other id leaves parameters,
        // fields and collections empty.
        if (id == -1)
        {
            var pcsParam = AvailableParameters["Pcs"];
            pcsParam.AvailableUnits.Add(ExportUnits.Default);
            pcsParam.AvailableUnits.Add(ExportUnits.Pcs);
            RevitQuantityFields.Add(pcsParam.Name, UnitTypeId.General);

            var formulaParam = AvailableParameters["Formula"];
            formulaParam.AvailableUnits.Add(ExportUnits.Default);
            formulaParam.AvailableUnits.Add(ExportUnits.Formula);
            // _exportFormula is still empty here, so the Formula field is registered with the
            // default "[?]*[?]".
            RevitQuantityFields.Add(formulaParam.Name, this.ExportFormula);
        }
    }

    public ExportObjectType(ExportCategory category, ElementType type, Element elementOfType, string typeCostReferenceParameter)
    {
        // The type's ElementId value becomes Id, which also drives Equals and GetHashCode.
        Id = (int)type.Id.Value;
        Category = category;
        Name = type.Name;
        IsPresentInModel = true;
        Export = category.Export;

        Description = type.Parameters.GetParameterValue("Description");
        Code = type.Parameters.GetParameterValue(typeCostReferenceParameter);
        // The quantity field must be chosen before the lookup below: a wall type gives "Area", and
        // the unit of the sample element's Area parameter becomes ExportUnit; with no parameter of
        // that name, ExportUnit keeps its default value.
        ExportQuantityField = GetDefaultQuantityParameterForCategory(type.Category);
        Parameter param = elementOfType.GetParameterByName(ExportQuantityField);
        if(param != null)
        {
            var unit = param.GetUnitTypeId();
            ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(unit);
        }
        SetDefaultElementTypeParameters(elementOfType);
        SetTypeParameters(elementOfType);

        // Exceptions from GetMaterialIds are swallowed and leave the list null, so the type then
        // gets no materials.
        ICollection<ElementId> revitElementMaterials = null;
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
    /// Adds each parameter of the given element whose data type is valid, skipping one already
    /// listed or sharing a definition name with a listed one, so the first parameter seen for a
    /// name is kept.
    /// </summary>
    public void SetTypeParameters(Element type)
    {
        // Get all type parameters of the element type
        foreach (Parameter param in type.Parameters)
        {
            if (param.Definition != null && IsValidParamDataType( param.Definition.GetDataType() ) && !AvailableGroupingParameters.Contains(param))
            {
                if(!AvailableGroupingParameters.Any(k=>k.Definition.Name.Equals(param.Definition.Name)))
                    AvailableGroupingParameters.Add(param);
            }
        }
    }

    private void SetDefaultElementTypeParameters(Element elementOfType)
    {
        // Pcs and Formula are registered for every sample element, each with Default plus its own
        // unit.
        var pcsParam = AvailableParameters["Pcs"];
        pcsParam.AvailableUnits.Add(ExportUnits.Default);
        pcsParam.AvailableUnits.Add(ExportUnits.Pcs);
        RevitQuantityFields.Add(pcsParam.Name, UnitTypeId.General);

        var formulaParam = AvailableParameters["Formula"];
        formulaParam.AvailableUnits.Add(ExportUnits.Default);
        formulaParam.AvailableUnits.Add(ExportUnits.Formula);
        RevitQuantityFields.Add(formulaParam.Name, this.ExportFormula);

        foreach (Parameter param in elementOfType.Parameters)
        {
            if (param.Definition != null)
            {
                // Fetched for every parameter with a definition, though unit options are added
                // below only for Area, Length and Volume types.
                var availableParameter = AvailableParameters[param.Definition.Name];

                ForgeTypeId forgeTypeId = param.Definition.GetDataType();
                // Membership is checked here only against the same Parameter, not by name as in
                // SetTypeParameters.
                if (IsValidParamDataType( forgeTypeId ) && !AvailableGroupingParameters.Contains( param ) )
                {
                    AvailableGroupingParameters.Add( param );
                }

                // Area, Length and Volume parameters get their metric and imperial units without
                // Default; Mass parameters become quantity fields with no unit options.
                if ( forgeTypeId.IsOfForgeTypeId(SpecTypeId.Area))
                {
                    availableParameter.AvailableUnits.Add(ExportUnits.mm2);
                    availableParameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                    availableParameter.AvailableUnits.Add(ExportUnits.m2);
                        
                    RevitQuantityFields.Add(param);
                }else if ( forgeTypeId.IsOfForgeTypeId(SpecTypeId.Length))
                {
                    availableParameter.AvailableUnits.Add(ExportUnits.mm);
                    availableParameter.AvailableUnits.Add(ExportUnits.Feet);
                    availableParameter.AvailableUnits.Add(ExportUnits.m);
                        
                    RevitQuantityFields.Add(param);
                }else if ( forgeTypeId.IsOfForgeTypeId(SpecTypeId.Volume))
                {
                    availableParameter.AvailableUnits.Add(ExportUnits.mm3);
                    availableParameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                    availableParameter.AvailableUnits.Add(ExportUnits.CubicYards);
                    availableParameter.AvailableUnits.Add(ExportUnits.m3);
                    
                    RevitQuantityFields.Add(param);
                }else if ( forgeTypeId.IsOfForgeTypeId(SpecTypeId.Mass))
                {
                    RevitQuantityFields.Add(param);
                }
            }
        }

        // Structural columns and curtain systems get Default plus the usual units on their Length
        // or Area entry, whatever the parameter loop found.
        if (Category.Id == (int)COBuiltInCategory.OST_StructuralColumns)
        {
            var param = AvailableParameters["Length"];
            param.AvailableUnits.Add(ExportUnits.Default);
            param.AvailableUnits.Add(ExportUnits.mm);
            param.AvailableUnits.Add(ExportUnits.Feet);
            param.AvailableUnits.Add(ExportUnits.m);
        }
        else if (elementOfType is CurtainSystem system)
        {
            var param = AvailableParameters["Area"];
            param.AvailableUnits.Add(ExportUnits.Default);
            param.AvailableUnits.Add(ExportUnits.mm2);
            param.AvailableUnits.Add(ExportUnits.SquareFeet);
            param.AvailableUnits.Add(ExportUnits.m2);
        }

        // Rooms get two adjacent elements with fixed ids 1 (walls, by Length) and 2 (floor, by
        // Area); existing entries keep their code, quantity field and unit, and only name,
        // description and presence are refreshed.
        if (elementOfType is Room room)
        {
            ExportAdjacentElement wall;
            ExportAdjacentElement floor;
            if (AdjacentElements.ContainsKey(1))
            {
                wall = AdjacentElements[1];
            }
            else
            {
                wall = new ExportAdjacentElement(1)
                {
                    Code = "",
                    ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                    ExportUnit = ExportUnits.Default
                };
                AdjacentElements.Add(wall);
            }

            wall.Name        = "Walls";
            wall.Description = "Adjacent walls for room";
            wall.IsPresentInModel = true;

            if (AdjacentElements.ContainsKey(2))
            {
                floor = AdjacentElements[2];
            }
            else
            {
                floor = new ExportAdjacentElement(2)
                {
                    Code = "",
                    ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                    ExportUnit = ExportUnits.Default
                };
                AdjacentElements.Add(floor);
            }

            floor.Name = "Floor";
            floor.Description = "Floor area";
            floor.IsPresentInModel = true;
        }
    }

    private void SetDefaultElementTypeMaterials(Element elementOfType, ICollection<ElementId> revitElementMaterials)
    {
        // Ids that do not resolve to a Material are skipped; a material already in Materials is
        // reused, so only its name, description, Keynote code, unit and presence are overwritten.
        foreach (ElementId materialId in revitElementMaterials)
        {
            if (elementOfType.Document.GetElement(materialId) is Material material)
            {
                ExportMaterial exportMaterial;

                if (Materials.ContainsKey((int)material.Id.Value))
                {
                    exportMaterial = Materials[(int)material.Id.Value];
                }
                else
                {
                    exportMaterial = new ExportMaterial((int)material.Id.Value);
                    Materials.Add(exportMaterial);
                }

                // Zero is the unset enum value, so a new material defaults to Area while an
                // already chosen field is kept.
                if (exportMaterial.ExportQuantityField == 0)
                {
                    exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                }

                exportMaterial.IsPresentInModel = true;
                exportMaterial.Name = material.Name;
                exportMaterial.Description = material.Parameters.GetParameterValue("Description");
                exportMaterial.Code = material.Parameters.GetParameterValue("Keynote");
                // Every material takes the type's unit, whatever its quantity field is.
                exportMaterial.ExportUnit = ExportUnit;

                var par1 = exportMaterial.AvailableParameters.Add("Area");
                par1.AvailableUnits.Add(ExportUnits.Default);
                par1.AvailableUnits.Add(ExportUnits.mm2);
                par1.AvailableUnits.Add(ExportUnits.SquareFeet);
                par1.AvailableUnits.Add(ExportUnits.m2);

                var par2 = exportMaterial.AvailableParameters.Add("Volume");
                par2.AvailableUnits.Add(ExportUnits.Default);
                par2.AvailableUnits.Add(ExportUnits.mm3);
                par2.AvailableUnits.Add(ExportUnits.CubicFeet);
                par2.AvailableUnits.Add(ExportUnits.CubicYards);
                par2.AvailableUnits.Add(ExportUnits.m3);
            }
        }
    }

    public int Id { get; set; }

    public ExportCategory Category { get; set; }

    public ElementId ObjectTypeId { get; set; }

    public string Name
    {
        get
        {
            // Null and empty both read back as "", so the getter never returns null.
            if (!string.IsNullOrEmpty(_name)) return _name;
            return "";
        }
        set => _name = value;
    }

    public string Description
    {
        get
        {
            if (!string.IsNullOrEmpty(_description)) return _description;
            return "";
        }
        set => _description = value;
    }

    public string Code
    {
        get
        {
            if (!string.IsNullOrEmpty(_code)) return _code;
            return "";
        }
        set => _code = value;
    }

    /// <summary>
    /// Returns this so setters can be chained.
    /// </summary>
    public ExportObjectType SetCode(string value)
    {
        Code = value;
        return this;
    }

    public bool Export { get; set; }

    public bool Grouping { get; set; }

    public string ExportQuantityField
    {
        get
        {
            if (!string.IsNullOrEmpty(_exportQuantityField)) return _exportQuantityField;
            return "";
        }
        set => _exportQuantityField = value;
    }

    public string ExportFormula
    {
        get
        {
            if (!string.IsNullOrEmpty(_exportFormula)) return _exportFormula;
            // An unset formula reads as "[?]*[?]", two placeholder parameters multiplied, so this
            // getter never returns empty and the formula dialog shows that text when nothing was
            // entered.
            return "[?]*[?]";
        }
        set => _exportFormula = value;
    }

    /// <summary>
    /// Either signal marks a formula export: the quantity field named exactly "Formula"
    /// (case-sensitive) or the unit set to Formula.
    /// </summary>
    public bool IsFormula => (_exportQuantityField == "Formula" || _exportUnit == ExportUnits.Formula);

    public ExportUnits ExportUnit
    {
        get => _exportUnit;
        set => _exportUnit = value;
    }

    public ExportParameterCollection AvailableParameters => _availableParameters;

    public ExportMaterialCollection Materials => _materials;

    public ExportAdjacentElementCollection AdjacentElements => _adjacentElements;

    public ExportObjectType SetExport(bool value)
    {
        Export = value;
        return this;
    }

    public bool IsPresentInModel { get; set; }

    /// <summary>
    /// Instances are equal when their Ids match; two entries with Id 42 and different names compare
    /// equal and collapse to one in a HashSet.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null) 
            return false;

        if (obj == this)
            return true;
        
        return obj is ExportObjectType eb && eb.Id == Id;
    }

    public override int GetHashCode()
    {
        // Uses Id as the hash, matching Equals; changing Id while the object is in a hash-based
        // collection leaves it filed under the old hash.
        return Id;
    }

    public ExportObjectType SetIsPresentInModel(bool value)
    {
        IsPresentInModel = value;
        return this;
    }

    public string GetDefaultQuantityParameterForCategory(Category category)
    {
        // A null category gives an empty field name.
        if (category == null) return "";

        // Compares the long category id with built-in category values: a wall category gives
        // "Area", a structural column "Volume", structural framing or slab edges "Length", and any
        // unlisted category such as doors falls back to "Pcs".
        switch (category.Id.Value)
        {
            case (int)COBuiltInCategory.OST_Areas:
            case (int)COBuiltInCategory.OST_Rooms:
            case (int)COBuiltInCategory.OST_Roofs:
            case (int)COBuiltInCategory.OST_Floors:
            case (int)COBuiltInCategory.OST_Walls:
                return "Area";
            case (int)COBuiltInCategory.OST_StructuralColumns:
                return "Volume";
            case (int)COBuiltInCategory.OST_StructuralFraming:
            case (int)COBuiltInCategory.OST_EdgeSlab:
                return "Length";
            default:
                return "Pcs";
        }
    }
}
