/*
 * Sets a Sigma component's quantity and unit from a Revit element, following an ExportObjectType.
 * PopulateSigmaComponent takes one of three routes: evaluate the type's formula, read a named
 * parameter, or measure the element's geometry for the fields area, length and volume when that
 * parameter is missing. On that missing-parameter path, a zero regulated quantity falls back to 1
 * Pcs. ValidateFormula reuses the formula evaluator with no component, so it runs the checks
 * without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlviRia.Sigma.Data;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2019.ImportElement
{
    public class GenericQuantityElement : IRevitImportElement
    {
        #region Properties

        private Element _element;

        public ExportObjectType ObjectType { get; set; }

        public bool Itemize { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Both arguments are required; objectType is kept by reference, so later changes to its
        /// ExportUnit, as the formula dialog makes, affect this element's exports.
        /// </summary>
        public GenericQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            if (revitElement == null) throw new ArgumentNullException(nameof(revitElement));
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));

            _element = revitElement;
            this.ObjectType = objectType;
            this.Itemize = itemize;
        }

        #endregion Constructor

        #region IRevitImportElement Interface

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(this._element, config.TextFieldParameter);

            // Formulas are evaluated only for a real export; for a library only the name is set.
            // The returned status is not checked, so a failing formula stops before SetQuantity,
            // though the unit is already written unless it is Default.
            if (this.ObjectType.IsFormula)
            {
                if (!buildLibrary)
                {
                    this.PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula);
                }
            }
            else
            {
                var p = RevitUtilities.GetParameterByName(this._element, ObjectType.ExportQuantityField);

                if (p != null)
                {
                    // A library entry carries the parameter's own unit with a placeholder quantity
                    // of 1.
                    if (buildLibrary)
                    {
                        //Library porpuses
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(p.DisplayUnitType);
                        component.SetQuantity(1.0);
                    }
                    else
                    {
                        // Default keeps the parameter's display unit. Any other unit converts
                        // Revit's internal double into the display unit type mapped from
                        // ExportUnit and names the component after that unit.
                        if (this.ObjectType.ExportUnit == ExportUnits.Default)
                        {
                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(p.DisplayUnitType);
                            component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(p.AsDouble(), p.DisplayUnitType));
                        }
                        else
                        {
                            //Use a special Unit and calculate
                            component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(this.ObjectType.ExportUnit);
                            var du = RevitUtilities.GetRevitDisplayUnitType(this.ObjectType.ExportUnit);
                            component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(p.AsDouble(), du));
                        }
                    }
                }
                else
                {
                    // Geometry is measured only for a real export; during library building this
                    // path goes straight to the fallback check below.
                    if (!buildLibrary)
                    {
                        // special types: additionally examine the m-area, m-length, m-volume properties
                        switch (ObjectType.ExportQuantityField.ToLower())
                        {
                            case "area" :
                                // Area is measured only for curtain systems; other elements leave
                                // this case with nothing set.
                                if (_element is CurtainSystem)
                                {
                                    // Adds half the SurfaceArea of each top-level Solid; e.g.
                                    // solids of 10 and 6 give 8 internal units. Geometry instances
                                    // are not Solids and add nothing.
                                    var area = 0.0;
                                    Options opt = document.Application.Create.NewGeometryOptions();
                                    opt.DetailLevel = ViewDetailLevel.Medium;
                                    opt.ComputeReferences = true;
                                    GeometryElement geometryElement = _element.get_Geometry(opt);
                                    var geometry = geometryElement.GetEnumerator();
                                    geometry.Reset();
                                    if (geometryElement != null)
                                    {
                                        while (geometry.MoveNext())
                                        {
                                            var geometryObject = geometry.Current;
                                            Solid geometryInstance = geometryObject as Solid;
                                            if (geometryInstance != null) area += geometryInstance.SurfaceArea/2.0;
                                        }
                                    }

                                    // Default takes the document's area display unit, otherwise
                                    // the unit mapped from ExportUnit; the same unit converts the
                                    // total and names the component's unit.
                                    var displayUnitType = (ObjectType.ExportUnit == ExportUnits.Default)
                                        ? document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits
                                        : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);

                                    area = Calculator.ConvertRevitQuantityToRealQuantity(area,
                                        displayUnitType);

                                    component.SetQuantity(area);
                                    component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitType);
                                }

                                break;
                            // Uses only the first top-level Line and converts its length; with no
                            // Line, nothing is set here.
                            case "length":
                                Options optionLenDetail = document.Application.Create.NewGeometryOptions();
                                optionLenDetail.DetailLevel = ViewDetailLevel.Medium;
                                optionLenDetail.ComputeReferences = true;
                                var lenDetail = 0.0;
                                GeometryElement geometryLenElement = _element.get_Geometry(optionLenDetail);
                                if (geometryLenElement != null)
                                {
                                    var geometryLen = geometryLenElement.GetEnumerator();
                                    geometryLen.Reset();
                                    if (geometryLenElement != null)
                                    {
                                        while (geometryLen.MoveNext())
                                        {
                                            var geometryObjLine = geometryLen.Current;
                                            Line geometryInstanceLine = geometryObjLine as Line;
                                            if (geometryInstanceLine != null)
                                            {
                                                var displayUnitType = (ObjectType.ExportUnit == ExportUnits.Default)
                                                    ? document.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits
                                                    : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);

                                                lenDetail =
                                                    Calculator.ConvertRevitQuantityToRealQuantity(geometryInstanceLine.Length,
                                                        displayUnitType);
                                                component.SetQuantity(lenDetail);
                                                component.Unit =
                                                    RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitType);
                                                //DESC: Only one line is necessary. If we got one break the loop.
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            // Adds the volumes of top-level solids. Unlike area and length, a
                            // quantity and unit are written even when no solid is found, giving 0
                            // in the chosen unit.
                            case "volume":
                                var volDetail = 0.0;
                                Options optionsDetail = document.Application.Create.NewGeometryOptions();
                                optionsDetail.DetailLevel = ViewDetailLevel.Medium;
                                optionsDetail.ComputeReferences = true;
                                GeometryElement geometryElementDetail = _element.get_Geometry(optionsDetail);
                                if (geometryElementDetail != null)
                                {
                                    var geometry = geometryElementDetail.GetEnumerator();
                                    geometry.Reset();
                                    if (geometryElementDetail != null)
                                    {
                                        while (geometry.MoveNext())
                                        {
                                            var geometryObject = geometry.Current;
                                            Solid geometryInstance = geometryObject as Solid;
                                            if (geometryInstance != null) volDetail += geometryInstance.Volume;
                                        }
                                    }
                                }

                                var displayUnitType2 = (ObjectType.ExportUnit == ExportUnits.Default)
                                    ? document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits
                                    : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);

                                volDetail = Calculator.ConvertRevitQuantityToRealQuantity(volDetail,
                                    displayUnitType2);

                                component.SetQuantity(volDetail);
                                component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(displayUnitType2);
                                break;
                        }
                    }
                    // when no parameter is found for this element and no other special properties could be calculated, export default 1 pcs.
                    if (component.GetRegulatedQuantity() == 0)
                    {
                        component.Unit = "Pcs";
                        component.SetQuantity(1.0);
                    }
                }
            }
        }

        #endregion IRevitImportElement Interface

        #region Private Methods

        /// <summary>
        /// Parses bracketed parameter names joined by operators. With a component, it writes the
        /// evaluated expression text as the component's quantity. Splitting at '[' gives parts like
        /// "name]rest"; each name's real value is appended after the preceding operator, and the
        /// text after ']' becomes the next operator. Example: "[A]*[B]+2" with A=3 and B=4 splits
        /// into "", "A]*" and "B]+2", builds "3*4" and appends "+2", giving "3*4+2". A prefix works
        /// the same way: "2*[A]+[B]" gives "2*3+4".
        /// </summary>
        private ExportFormulaResult PopulateSigmaComponentFromFormula(ComponentElement component, string Value)
        {
            // Checked first, before any parsing or unit writing.
            if (ObjectType.ExportUnit == ExportUnits.Default)
            {
                return ExportFormulaResult.InvalidUnit;
            }
            
            if (component!=null)
            {
                component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(this.ObjectType.ExportUnit);
            }

            var formulas = Value.ToString().Split('[');
            var result = new StringBuilder();
            var operatorSign = formulas[0].ToString();
            for (int i = 1; i < formulas.Length; i++)
            {
                var paramFormula = formulas[i].Split(']');
                // A part with no ']' or with more than one, such as "A" or "A]]", fails here.
                if(paramFormula.Length != 2)
                    return ExportFormulaResult.SyntaxError;
                var param = RevitUtilities.GetParameterByName(this._element, paramFormula[0].ToString());
                if(param == null)
                    return ExportFormulaResult.UnknownParameter;
                var val = Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), param.DisplayUnitType);
                // Tested after the lookup, so an unknown name is reported before a missing
                // operator; "[A][B]" fails here because the text between the names is blank.
                if (i > 1 && String.IsNullOrEmpty(operatorSign))
                    return ExportFormulaResult.MissingOperator;
                result.AppendFormat("{0}{1}",operatorSign,val.ToString());
                operatorSign = paramFormula[1].ToString().Trim();
            }
            // Fewer than three parts means fewer than two parameters; a formula without brackets,
            // such as "5", also ends here.
            if (formulas.Length < 3)
                return ExportFormulaResult.MissingParameter;
            // Units are compared only when validating; an export evaluates a mixed-unit formula as
            // written.
            if(component == null && DifferentUnits(formulas))
                return ExportFormulaResult.DifferentUnits;

            if (component != null)
            {
                // Appends the text after the last ']', such as a trailing "/100".
                if (!String.IsNullOrEmpty(operatorSign))
                    result.Append(operatorSign);
                // Numbers are formatted with the current culture and may use a decimal comma;
                // every ',' becomes '.', so "2,5*4" is passed on as "2.5*4".
                component.SetQuantity(result.ToString().Replace(',', '.'));    
            }
            
            return ExportFormulaResult.IsValid;
        }

        /// <summary>
        /// Checks if there are different units on the provided parameters of the formula
        /// </summary>
        /// <param name="formulaParts"></param>
        /// <returns>Returns true if different units are defined on the provided parameters</returns>
        private bool DifferentUnits(string[] formulaParts)
        {
            // Collects each parameter's DisplayUnitType name in formula order and compares every
            // one with the first. The caller's loop has already resolved every name, so param is
            // not null here.
            List<string> units = new List<string>();

            for (int i = 1; i < formulaParts.Length; i++)
            {
                var paramFormula = formulaParts[i].Split(']');
                var param = RevitUtilities.GetParameterByName(this._element, paramFormula[0].ToString());
                units.Add(param.DisplayUnitType.ToString());
            }
            return !units.All(x => x == units.First());
        }

        #endregion Private Methods

        /// <summary>
        /// Runs the checks with no component, so DifferentUnits is active and nothing is written; a
        /// Default export unit yields InvalidUnit.
        /// </summary>
        public ExportFormulaResult ValidateFormula(string Value)
        {
            return PopulateSigmaComponentFromFormula(null, Value);
        }
    }
}
