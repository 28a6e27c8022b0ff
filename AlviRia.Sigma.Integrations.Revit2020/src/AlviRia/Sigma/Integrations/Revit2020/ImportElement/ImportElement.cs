/*
 * Turns one Revit element into a quantity and unit on a Sigma ComponentElement.
 * GenericQuantityElement takes the quantity from one of three sources: a named parameter, a
 * bracketed formula over parameters, or, when no parameter carries the field name, the element's
 * geometry for area, length or volume. It falls back to one piece when a formula fails or the
 * geometry route leaves the quantity at 0. The formula parser does both jobs: with a null
 * component it only checks the formula, and that is how ValidateFormula serves the formula dialog.
 * SingleQuantityElement always exports one piece and accepts any formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Utilities;
using Autodesk.Revit.DB;


namespace AlviRia.Sigma.Integrations.Revit2020.ImportElement
{
    /// <summary>
    /// Export unit and quantity field come from ObjectType, which is kept by reference, so edits
    /// made in the formula dialog show up here.
    /// </summary>
    public class GenericQuantityElement : IRevitImportElement
    {
        // fields
        Element _element;

        // constructors

        public GenericQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            // Both arguments are required; a null one throws before any field is set.
            if (revitElement == null) throw new ArgumentNullException("revitElement");
            if (objectType == null) throw new ArgumentNullException("objectType");

            _element = revitElement;
            ObjectType = objectType;
            Itemize = itemize;
        }

        // properties

        public ExportObjectType ObjectType { get; set; }

        public bool Itemize { get; set; }

        // methods

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);

            // Formula types get no quantity while a library is being built; only the name is set
            // in that case. A formula that can't be computed gives one piece.
            if (ObjectType.IsFormula)
            {
                // When a library is being built, the formula is never evaluated. Any failed
                // result, even after the parser has set a unit, ends as 1 Pcs.
                if (!buildLibrary && PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula) != ExportFormulaResult.IsValid)
                {
                    component.Unit = "Pcs";
                    component.SetQuantity(1);
                }
            }
            else
            {
                // Looks up the parameter named by the configured quantity field; a miss falls
                // through to the geometry branch below.
                Parameter param = RevitUtilities.GetParameterByName(_element, ObjectType.ExportQuantityField);

                if (param != null)
                {
                    // build library...
                    if (buildLibrary)
                    {
                        // In library mode the unit comes from the parameter's display unit type
                        // and the quantity is a placeholder of 1.
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));
                        component.SetQuantity(1);
                    }
                    // populate building component
                    else
                    {
                        // default export unit uses project settings units (which for parameters is DisplayUnitType) : get project units
                        if (ObjectType.ExportUnit == ExportUnits.Default)
                        {
                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));
                            // Converts the parameter's stored value into the parameter's own
                            // display unit.
                            component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(param)));
                        }
                        // specific export unit selected : get equilvalent DisplayUnitType
                        else
                        {
                            // An explicit export unit sets both the unit label and the target of
                            // the conversion, so label and number stay in step.
                            component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
                            DisplayUnitType exportDisplayUnitType = RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                            component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), exportDisplayUnitType));
                        }
                    }
                }
                else
                {

                    if (!buildLibrary)
                    {
                        // The name is lower-cased, so "Area" and "AREA" both match. Any other name
                        // sets nothing here and is left to the fallback below.
                        switch (ObjectType.ExportQuantityField.ToLower())
                        {
                            case "area":
                                // Only curtain systems get a geometric area; other elements keep
                                // whatever quantity they have, and the fallback deals with them.
                                if (_element is CurtainSystem)
                                {

                                    var options = document.Application.Create.NewGeometryOptions();
                                    options.DetailLevel = ViewDetailLevel.Fine;
                                    options.ComputeReferences = true;
                                    double area = 0;

                                    GeometryElement geomElement = _element.get_Geometry(options);
                                    // Without geometry there is no enumerator, and the area stays 0.
                                    IEnumerator<GeometryObject> e = geomElement?.GetEnumerator();
                                    e?.Reset();

                                    if (geomElement != null)
                                    {
                                        while (e.MoveNext())
                                        {
                                            GeometryObject geomObj = e.Current;
                                            Solid geomSolid = geomObj as Solid;
                                            // Each solid adds half its total surface area; a solid
                                            // with surface area 10 adds 5.
                                            if (geomSolid != null) area += geomSolid.SurfaceArea / 2;
                                        }
                                    }

                                    // Default uses the project's display unit for area; any other
                                    // choice uses the display unit type mapped from the export
                                    // unit.
                                    DisplayUnitType displayUnit = ObjectType.ExportUnit == ExportUnits.Default ?
                                         document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits :
                                         RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);

                                    area = Calculator.ConvertRevitQuantityToRealQuantity(area, displayUnit);

                                    component.SetQuantity(area);
                                    component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnit);
                                }

                                break;
                            case "length":
                                // Length comes from the first Line in the geometry; solids, arcs
                                // and later lines are ignored. With no Line, nothing is set.
                                var options1 = document.Application.Create.NewGeometryOptions();
                                options1.DetailLevel = ViewDetailLevel.Fine;
                                options1.ComputeReferences = true;
                                double length1 = 0;

                                GeometryElement geomElement1 = _element.get_Geometry(options1);
                                if (geomElement1 != null)
                                {
                                    IEnumerator<GeometryObject> e = geomElement1.GetEnumerator();
                                    e.Reset();
                                    if (geomElement1 != null)
                                    {
                                        while (e.MoveNext())
                                        {
                                            GeometryObject geomObj = e.Current;
                                            Line geomLine = geomObj as Line;
                                            if (geomLine != null)
                                            {
                                                DisplayUnitType displayUnit = ObjectType.ExportUnit == ExportUnits.Default ?
                                                     document.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits :
                                                     RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);

                                                length1 = Calculator.ConvertRevitQuantityToRealQuantity(geomLine.Length, displayUnit);

                                                component.SetQuantity(length1);
                                                component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnit);
                                                // Leaves the while loop after the first line; the
                                                // switch itself ends at the break that follows.
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            case "volume":
                                // Adds up the volume of every solid. Unlike area and length, the
                                // unit and quantity are set even without geometry, which gives 0
                                // and so triggers the fallback.
                                var options2 = document.Application.Create.NewGeometryOptions();
                                options2.DetailLevel = ViewDetailLevel.Fine;
                                options2.ComputeReferences = true;
                                double volume = 0;

                                GeometryElement geomElement2 = _element.get_Geometry(options2);
                                if (geomElement2 != null)
                                {
                                    IEnumerator<GeometryObject> e = geomElement2.GetEnumerator();
                                    e.Reset();
                                    if (geomElement2 != null)
                                    {
                                        while (e.MoveNext())
                                        {
                                            GeometryObject geomObj = e.Current;
                                            Solid geomSolid = geomObj as Solid;
                                            if (geomSolid != null) volume += geomSolid.Volume;
                                        }
                                    }
                                }
                                DisplayUnitType displayUnit2 = ObjectType.ExportUnit == ExportUnits.Default ? document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                                volume = Calculator.ConvertRevitQuantityToRealQuantity(volume, displayUnit2);
                                component.SetQuantity(volume);
                                component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnit2);
                                break;
                        }
                    }

                    // Applies whenever the regulated quantity reads 0 at this point. That includes
                    // library builds, where the switch above is skipped.
                    if (component.GetRegulatedQuantity() == 0)
                    {
                        component.Unit = "Pcs";
                        component.SetQuantity(1);
                    }
                }
                
            }
        }

        /// <summary>
        /// Parses formulas of the form prefix[P1]op[P2]op…. For "[A]*[B]", splitting on '[' gives
        /// "", "A]*" and "B]". The loop appends "" plus the value of A, then "*" plus the value of
        /// B, which gives "valueA*valueB". Errors are returned in the order they are met. A null
        /// component means validation only.
        /// </summary>
        ExportFormulaResult PopulateSigmaComponentFromFormula(ComponentElement component, string Value)
        {
            

            // A formula needs an explicit unit, so Default is rejected before any parsing.
            if (ObjectType.ExportUnit == ExportUnits.Default) return ExportFormulaResult.InvalidUnit;

            // The unit is set before parsing, so a later error leaves it set.
            if (component != null)
                component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);

            string[] formulaParts = Value.ToString().Split('[');
            StringBuilder formula = new StringBuilder();
            // Text before the first '[' acts as the first operator, so "2*[A]*[B]" keeps its
            // leading "2*".
            string currentOperator = formulaParts[0].ToString();

            for (int i = 1; i < formulaParts.Length; i++)
            {
                string[] paramNameAndOp = formulaParts[i].Split(']');
                // Each part must hold exactly one ']'. "A]]x" splits into three pieces and gives
                // SyntaxError, and so does a part with no ']'.
                if (paramNameAndOp.Length != 2) return ExportFormulaResult.SyntaxError;
                
                Parameter param = RevitUtilities.GetParameterByName(_element, paramNameAndOp[0].ToString());
                if (param == null) return ExportFormulaResult.UnknownParameter;

                // Each value is converted to its parameter's own display unit and then written
                // with ToString in the current culture.
                double quantity = Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), param.DisplayUnitType);
                // Only the first parameter may have an empty operator before it. "[A][B]" fails
                // here with MissingOperator.
                if (i > 1 && String.IsNullOrEmpty(currentOperator)) return ExportFormulaResult.MissingOperator;
                formula.AppendFormat("{0}{1}", currentOperator, quantity.ToString());
                // The trimmed text after ']' becomes the operator for the next parameter, or the
                // trailing text after the last one.
                currentOperator = paramNameAndOp[1].ToString().Trim();
            }

            // Checked after the loop, so a lone "[A]" first goes through syntax and parameter
            // checks, and only then is reported as MissingParameter.
            if (formulaParts.Length < 3) return ExportFormulaResult.MissingParameter;

            // The unit comparison happens only in validation mode; during export this check is
            // skipped.
            if (component == null && DifferentUnits(formulaParts)){
                return ExportFormulaResult.DifferentUnits;
            }

            if (component != null)
            {
                // Keeps trailing text, so "[A]*[B]/2" ends with "/2".
                if (!String.IsNullOrEmpty(currentOperator))
                    formula.Append(currentOperator);

                // Commas become dots, so a decimal comma from culture formatting, as in "1,5",
                // turns into "1.5" before the string is passed on.
                component.SetQuantity(formula.ToString().Replace(',', '.'));
            }
            
            return ExportFormulaResult.IsValid;
        }

        /// <summary>
        /// Returns true when any parameter's display unit type name differs from the first one's.
        /// It runs only after the parsing loop has found every parameter, so each lookup here
        /// succeeds.
        /// </summary>
        bool DifferentUnits(string[] formulaParts)
        {
            List<string> units = new List<string>();

            for (int i = 1; i < formulaParts.Length; i++)
            {
                string[] paramNameAndOp = formulaParts[i].Split(']');
                Parameter param = RevitUtilities.GetParameterByName(_element, paramNameAndOp[0].ToString());

                units.Add(param.DisplayUnitType.ToString());
            }

            return (!units.All(x => x == units.First()));
        }

        public ExportFormulaResult ValidateFormula(string Value)
        {
            

           // A null component makes the parser check the formula only; this is the only path where
           // DifferentUnits can come back.
           return PopulateSigmaComponentFromFormula(null, Value); 
        }
    }

    /// <summary>
    /// Always exports one piece, whatever the element, document or library flag.
    /// </summary>
    public class SingleQuantityElement : IRevitImportElement
    {
        // fields
        Element _element;

        // constructors

        public SingleQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            if (revitElement == null) throw new ArgumentNullException("revitElement");
            if (objectType == null) throw new ArgumentNullException("objectType");

            _element = revitElement;
            ObjectType = objectType;
            Itemize = itemize;
        }

        // properties

        public ExportObjectType ObjectType { get; set; }

        public bool Itemize { get; set; }

        // methods

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);
            component.Unit = "pcs";
            component.SetQuantity(1);
        }

        public ExportFormulaResult ValidateFormula(string Value)
        {
            // Any formula is accepted, since this type never evaluates one.
            return ExportFormulaResult.IsValid;
        }
    }
}
