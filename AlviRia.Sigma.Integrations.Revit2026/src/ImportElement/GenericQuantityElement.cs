/*
 * Wraps a Revit element and fills a ComponentElement with a name, a unit and a quantity, as its
 * ExportObjectType directs. The quantity comes from one of three sources: a formula of bracketed
 * parameter names, a named parameter converted to its native or configured unit, or, when that
 * parameter is missing, area, length or volume measured from the element's geometry.
 * ValidateFormula runs the same formula parser with a null component, so its checks run without
 * writing anything. Any result that ends at zero is turned into one piece.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2026.ImportElement
{
    public class GenericQuantityElement : IRevitImportElement
    {
        public ExportObjectType ObjectType { get; set; }
        public bool Itemize { get; set; }

        /// <summary>
        /// The constructor rejects null, so every path below can read this element without a check.
        /// </summary>
        private readonly Autodesk.Revit.DB.Element _element;

        /// <summary>
        /// Initializes a new instance of the GenericQuantityElement class.
        /// </summary>
        /// <param name="revitElement">The Revit element to be wrapped.</param>
        public GenericQuantityElement(Autodesk.Revit.DB.Element revitElement, ExportObjectType objectType, bool itemize)
        {
            _element = revitElement ?? throw new ArgumentNullException("revitElement");
            ObjectType = objectType ?? throw new ArgumentNullException("objectType");
            Itemize = itemize;
        }

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            // The name is set first and on every path, including library builds and formula object
            // types.
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);

            // Formula object types never read ExportQuantityField. During a library build they set
            // no quantity here and leave it to the final zero check.
            if (ObjectType.IsFormula)
            {
                if (!buildLibrary)
                {
                    PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula);
                }
            }
            else
            {
                Autodesk.Revit.DB.Parameter p = RevitUtilities.GetParameterByName(_element, ObjectType.ExportQuantityField);
                if (p != null)
                {
                    // A library build records the parameter's display unit but only a placeholder
                    // quantity of 1, not the element's actual value.
                    if (buildLibrary)
                    {
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(p));
                        component.SetQuantity(1);
                    }
                    else if (ObjectType.ExportUnit == ExportUnits.NativeUnit)
                    {
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(p));
                        component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(p.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(p)));
                    }
                    else
                    {
                        component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
                        ForgeTypeId unittype = RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                        component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(p.AsDouble(), unittype));
                    }
                }
                else if (!buildLibrary)
                {
                    // The quantity name is lower-cased, so "Area", "LENGTH" or "volume" all match.
                    // Any other name sets nothing and falls through to the zero check.
                    string quantity = ObjectType.ExportQuantityField.ToLower();
                    Options geomOptions;
                    ForgeTypeId unittype;
                    switch (quantity)
                    {
                        case "area":
                            // Only curtain systems are measured for area. Other elements leave the
                            // quantity unset.
                            if (_element is CurtainSystem)
                            {
                                geomOptions = document.Application.Create.NewGeometryOptions();
                                geomOptions.DetailLevel = ViewDetailLevel.Fine;
                                geomOptions.ComputeReferences = true;
                                double totalSurfaceArea = 0;
                                if (_element.get_Geometry(geomOptions) is GeometryElement geomElement)
                                {
                                    System.Collections.IEnumerator iterator = geomElement.GetEnumerator();
                                    iterator.Reset();
                                    while (iterator.MoveNext())
                                    {
                                        if (iterator.Current is Solid solid)
                                        {
                                            // Each solid adds half its surface area. For example,
                                            // a solid with SurfaceArea 24 adds 12.
                                            totalSurfaceArea += solid.SurfaceArea / 2;
                                        }
                                    }
                                }
                                // There is no parameter here, so NativeUnit uses the document's
                                // area format unit instead.
                                unittype = ObjectType.ExportUnit == ExportUnits.NativeUnit ? document.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId() : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                                totalSurfaceArea = Calculator.ConvertRevitQuantityToRealQuantity(totalSurfaceArea, unittype);
                                component.SetQuantity(totalSurfaceArea);
                                component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unittype);
                            }
                            break;

                        case "length":
                            geomOptions = document.Application.Create.NewGeometryOptions();
                            geomOptions.DetailLevel = ViewDetailLevel.Fine;
                            geomOptions.ComputeReferences = true;
                            if (_element.get_Geometry(geomOptions) is GeometryElement geomElement1)
                            {
                                System.Collections.IEnumerator iterator = geomElement1.GetEnumerator();
                                iterator.Reset();
                                while (iterator.MoveNext())
                                {
                                    // Only the first Line among the top-level geometry objects
                                    // counts, because the inner break stops the loop. If no Line
                                    // is found, no quantity is set.
                                    if (iterator.Current is Line line)
                                    {
                                        unittype = ObjectType.ExportUnit == ExportUnits.NativeUnit ? document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId() : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                                        double totalLength = Calculator.ConvertRevitQuantityToRealQuantity(line.Length, unittype);
                                        component.SetQuantity(totalLength);
                                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unittype);
                                        break;
                                    }
                                }
                            }
                            break;

                        case "volume":
                            geomOptions = document.Application.Create.NewGeometryOptions();
                            geomOptions.DetailLevel = ViewDetailLevel.Fine;
                            geomOptions.ComputeReferences = true;
                            // The volume is the sum of Volume over every top-level Solid. Other
                            // geometry objects are skipped.
                            double totalVolume = 0;
                            if (_element.get_Geometry(geomOptions) is GeometryElement geomElement3)
                            {
                                System.Collections.IEnumerator iterator = geomElement3.GetEnumerator();
                                iterator.Reset();
                                while (iterator.MoveNext())
                                {
                                    if (iterator.Current is Solid solid)
                                    {
                                        totalVolume += solid.Volume;
                                    }
                                }
                            }
                            unittype = ObjectType.ExportUnit == ExportUnits.NativeUnit ? document.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId() : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                            totalVolume = Calculator.ConvertRevitQuantityToRealQuantity(totalVolume, unittype);
                            component.SetQuantity(totalVolume);
                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unittype);
                            break;
                    }
                }
            }

            // Any path that leaves the quantity at zero, or never set it, falls back to 1 "Pcs".
            if (component.GetRegulatedQuantity() == 0)
            {
                component.Unit = "Pcs";
                component.SetQuantity(1);
            }
        }

        /// <summary>
        /// Parses a formula such as "2*[Width]*[Height]+1". Splitting on '[' gives "2*", "Width]*"
        /// and "Height]+1". The loop then writes "2*", Width's value, "*" and Height's value, and
        /// the tail "+1" is appended afterwards. With Width 3.5 and Height 1.2 this gives
        /// "2*3.5*1.2+1".
        /// </summary>
        private ExportFormulaResult PopulateSigmaComponentFromFormula(ComponentElement component, string Value)
        {
            // A formula needs an explicit export unit. NativeUnit returns InvalidUnit before
            // anything is written.
            if (ObjectType.ExportUnit == ExportUnits.NativeUnit)
            {
                return ExportFormulaResult.InvalidUnit;
            }
            if (component != null)
            {
                component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
            }

            var formulaParts = Value.ToString().Split('[');
            System.Text.StringBuilder strFormula = new System.Text.StringBuilder();
            string operators = formulaParts[0].ToString();
            for (int i = 1; i < formulaParts.Length; i++)
            {
                var parameterParts = formulaParts[i].Split(']');
                // Each segment must hold exactly one ']'. A missing or extra closing bracket
                // returns SyntaxError.
                if (parameterParts.Length != 2)
                {
                    return ExportFormulaResult.SyntaxError;
                }

                Autodesk.Revit.DB.Parameter p = RevitUtilities.GetParameterByName(_element, parameterParts[0].ToString());
                if (p == null)
                {
                    return ExportFormulaResult.UnknownParameter;
                }

                // Each parameter with a measurable unit is converted with that unit before being
                // written into the formula as a number.
                double paramValue = UnitUtils.IsMeasurableSpec(p.Definition.GetDataType())
                    ? Calculator.ConvertRevitQuantityToRealQuantity(p.AsDouble(), p.GetUnitTypeId())
                    : (p.StorageType == StorageType.Integer ? p.AsInteger() : p.AsDouble());

                // From the second parameter on, the text between brackets must be non-empty. For
                // example, "[A][B]" returns MissingOperator.
                if (i > 1)
                {
                    if (string.IsNullOrEmpty(operators))
                    {
                        return ExportFormulaResult.MissingOperator;
                    }
                }

                strFormula.AppendFormat("{0}{1}", operators, paramValue.ToString());
                // The text after this parameter's ']' becomes the operator placed before the next
                // value, or the tail appended after the loop.
                operators = parameterParts[1].ToString().Trim();
            }

            // This check runs after the loop, so syntax and unknown-parameter errors are reported
            // first. A formula with a single parameter, such as "[A]", always returns
            // MissingParameter.
            if (formulaParts.Length < 3)
            {
                return ExportFormulaResult.MissingParameter;
            }

            // The unit-consistency check runs only in validation mode, when no component is
            // passed.
            if (component == null && DifferentUnits(formulaParts))
            {
                return ExportFormulaResult.DifferentUnits;
            }

            if (component != null)
            {
                if (!string.IsNullOrEmpty(operators))
                {
                    strFormula.Append(operators);
                }
                // Values are written with the current culture. The comma replacement turns a
                // decimal such as "3,5" into "3.5".
                component.SetQuantity(strFormula.ToString().Replace(',', '.'));
            }

            return ExportFormulaResult.IsValid;
        }

        /// <summary>
        /// Collects each bracketed parameter's unit type id and returns true if any differs from
        /// the first. Its only caller runs it after the loop has confirmed that every parameter
        /// exists.
        /// </summary>
        private bool DifferentUnits(string[] formulaParts)
        {
            var units = new System.Collections.Generic.List<string>();
            for (int i = 1; i < formulaParts.Length; i++)
            {
                var parameterParts = formulaParts[i].Split(']');
                Autodesk.Revit.DB.Parameter p = RevitUtilities.GetParameterByName(_element, parameterParts[0].ToString());
                units.Add(p.GetUnitTypeId().ToString());
            }
            return !units.All(x => x == units.First());
        }

        /// <summary>
        /// Passing a null component runs every parsing check, plus the different-units check,
        /// without setting a unit or quantity.
        /// </summary>
        public ExportFormulaResult ValidateFormula(string Value)
        {
            return PopulateSigmaComponentFromFormula(null, Value);
        }
    }
}
