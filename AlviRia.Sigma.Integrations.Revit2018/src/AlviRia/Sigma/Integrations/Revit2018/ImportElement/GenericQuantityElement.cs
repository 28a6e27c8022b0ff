/*
 * Fills a component's name, unit and quantity from a Revit element in one of three ways, chosen by
 * ObjectType. A formula object type evaluates bracketed parameter names against the element.
 * Otherwise a named parameter's value is read and converted, and if no such parameter exists,
 * "area", "length" or "volume" is measured from the element's Fine-detail geometry.
 * ValidateFormula runs the same formula parser with no component, so the dialog and the export
 * share one set of parsing rules. When a non-formula path ends with a zero quantity, the component
 * falls back to one piece.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Utilities.Extensions;
using System;
using System.Linq;
using System.Text;

namespace AlviRia.Sigma.Integrations.Revit2018.ImportElement
{
    public class GenericQuantityElement : IRevitImportElement
    {
        private Element _element;
        public ExportObjectType ObjectType { get; set; }
        public bool Itemize { get; set; }

        /// <summary>
        /// Both arguments are required, and the element is kept for every later parameter and
        /// geometry lookup.
        /// </summary>
        public GenericQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            if (revitElement == null) throw new ArgumentNullException("revitElement");
            if (objectType == null) throw new ArgumentNullException("objectType");

            _element = revitElement;
            this.ObjectType = objectType;
            this.Itemize = itemize;
        }


        /// <summary>
        /// The name is set first, on every path, including library builds.
        /// </summary>
        public void PopulateSigmaComponent(AlviRia.Sigma.Data.ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);

            // A formula is never evaluated while building the library. The parser's result is
            // discarded here: if parsing fails after the unit is set, the component keeps that
            // unit but gets no quantity from the formula.
            if (ObjectType.IsFormula)
            {
                if (!buildLibrary)
                {
                    PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula);
                }
            }
            else
            {
                // The parameter is found by its name in ExportQuantityField; the geometry fallback
                // below is used only when this returns null.
                var param = RevitUtilities.GetParameterByName(_element, ObjectType.ExportQuantityField);
                if (param != null)
                {
                    // Library entries take the parameter's own display unit and a placeholder
                    // quantity of 1.
                    if (buildLibrary)
                    {
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));
                        component.SetQuantity(1);
                    }
                    else if (ObjectType.ExportUnit == ExportUnits.Default)
                    {
                        // Default means the value is converted into the unit that Revit reports
                        // for this parameter.
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(param));
                        component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(param)));
                    }
                    else
                    {
                        // An explicit export unit overrides the parameter's unit both for the
                        // label and for the conversion of the raw value.
                        component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
                        DisplayUnitType dut = RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                        component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(param.AsDouble(), dut));
                    }
                }
                else if (!buildLibrary)
                {
                    // The field name matches case-insensitively, so "Area" and "AREA" both work;
                    // any other name sets nothing, and the zero check below applies.
                    switch (ObjectType.ExportQuantityField.ToLower())
                    {
                        case "area":
                            // Area is measured only for curtain systems; other elements skip
                            // straight to the zero check.
                            if (!(_element is CurtainSystem)) break;

                            var surfaceArea = 0.0;
                            Options area = document.Application.Create.NewGeometryOptions();
                            area.DetailLevel = ViewDetailLevel.Fine;
                            area.ComputeReferences = true;

                            // Fine detail is requested so that the solids in the geometry are
                            // measured.
                            var ge = _element.get_Geometry(area);
                            var geometryObjects = ge.GetEnumerator();
                            geometryObjects.Reset();

                            // The loop runs over every geometry object after Reset.
                            if (ge != null)
                            {
                                while (geometryObjects.MoveNext())
                                {
                                    var gObj = geometryObjects.Current;
                                    var solid = gObj as Solid;
                                    // Half of each solid's surface area is added to the total.
                                    if (solid != null) surfaceArea += solid.SurfaceArea / 2.0;
                                }
                            }

                            // Default uses the document's area display units; otherwise the
                            // configured export unit is used. The summed raw value is converted
                            // once, after the loop.
                            DisplayUnitType dispAreaUnits = (ObjectType.ExportUnit == ExportUnits.Default)
                                ? document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits
                                : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                            surfaceArea = Calculator.ConvertRevitQuantityToRealQuantity(surfaceArea, dispAreaUnits);

                            component.SetQuantity(surfaceArea);
                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(dispAreaUnits);

                            break;
                        case "length":
                            var lineLength = 0.0;
                            Options length = document.Application.Create.NewGeometryOptions();
                            length.DetailLevel = ViewDetailLevel.Fine;
                            length.ComputeReferences = true;

                            // Unlike area, length does not depend on the element's class; any
                            // element whose geometry holds a Line is measured.
                            var geom = _element.get_Geometry(length);
                            if (geom != null)
                            {
                                var geomObjectsForLengths = geom.GetEnumerator();
                                geomObjectsForLengths.Reset();

                                if (geom != null)
                                {
                                    while (geomObjectsForLengths.MoveNext())
                                    {
                                        var geo = geomObjectsForLengths.Current;
                                        // Only the first Line found is used: its length is
                                        // converted and written, and the break ends the scan.
                                        // Lengths are not summed, and with no Line nothing is
                                        // written here.
                                        var line = geo as Line;
                                        if (line != null)
                                        {
                                            DisplayUnitType dispDistUnits = (ObjectType.ExportUnit == ExportUnits.Default)
                                                ? document.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits
                                                : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                                            lineLength = Calculator.ConvertRevitQuantityToRealQuantity(line.Length, dispDistUnits);

                                            component.SetQuantity(lineLength);
                                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(dispDistUnits);
                                            break;
                                        }
                                    }
                                }
                            }

                            break;
                        case "volume":
                            // Volumes of all solids in the geometry are summed, then converted
                            // once with the document's volume display units or the export unit.
                            var volume = 0.0;
                            Options vol = document.Application.Create.NewGeometryOptions();
                            vol.DetailLevel = ViewDetailLevel.Fine;
                            vol.ComputeReferences = true;

                            var volGeom = _element.get_Geometry(vol);
                            if (volGeom != null)
                            {
                                var vGeomObjects = volGeom.GetEnumerator();
                                vGeomObjects.Reset();

                                if (volGeom != null)
                                {
                                    while (vGeomObjects.MoveNext())
                                    {
                                        var gObj = vGeomObjects.Current;
                                        var solid = gObj as Solid;
                                        if (solid != null) volume += solid.Volume;
                                    }
                                }
                            }

                            DisplayUnitType dispVolUnits = (ObjectType.ExportUnit == ExportUnits.Default)
                                ? document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits
                                : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                            volume = Calculator.ConvertRevitQuantityToRealQuantity(volume, dispVolUnits);

                            component.SetQuantity(volume);
                            component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(dispVolUnits);

                            break;
                    }
                }

                // Catches every non-formula path that left the quantity at zero, such as a missing
                // parameter, a non-curtain-system area, geometry with no Line, or solids whose
                // volume is zero. For example, a measured volume of 0 becomes 1 "Pcs".
                if (component.GetRegulatedQuantity() == 0.0)
                {
                    component.Unit = "Pcs";
                    component.SetQuantity(1);
                }
            }
        }

        /// <summary>
        /// Parses "[unit] = [A] + [B] - [C]". Splitting on '=' gives the unit token and the right
        /// side. Splitting the right side on '[' gives " ", "A] + ", "B] - " and "C]". Each piece
        /// is split on ']' into a parameter name and the trimmed operator that follows it. The text
        /// before the first '[' is the leading sign, so with converted values 2, 3 and 1 the built
        /// string is " 2+3-1". When component is null the method only validates.
        /// </summary>
        private ExportFormulaResult PopulateSigmaComponentFromFormula(AlviRia.Sigma.Data.ComponentElement component, string Value)
        {
            // Check formula for syntax error
            string[] elements = Value.Split('=');

            // Exactly one '=' is allowed.
            if (elements.Length != 2) return ExportFormulaResult.SyntaxError; // Too many or too few
            string unit = elements[0].ToString().Trim();

            // The unit must be wrapped in brackets; the text inside is mapped by
            // StringToExportUnit, and a result of Default is treated as unknown.
            if (!unit.StartsWith("[") || !unit.EndsWith("]")) return ExportFormulaResult.SyntaxError;
            ExportUnits exportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(unit.Substring(1, unit.Length - 2));
            if (exportUnit == ExportUnits.Default) return ExportFormulaResult.InvalidUnit;

            // Each parameter value is converted using the display unit mapped from the declared
            // unit.
            if (component != null) component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(exportUnit);
            DisplayUnitType dut = RevitUtilities.GetRevitDisplayUnitType(exportUnit);


            elements = elements[1].ToString().Split('[');

            StringBuilder formulaResult = new StringBuilder();
            // Text before the first '[' is carried as a sign, so "=-[A]+[B]" starts with a minus.
            string sign = elements[0].ToString(); // Can be empty - then '+'
            // Check if all parameters are valid while building complete formula
            for (int i = 1; i < elements.Length; i++)
            {
                string[] parameterAndSign = elements[i].Split(']');
                // Each bracket piece needs exactly one ']': "A]]" or a missing ']' is a syntax
                // error.
                if (parameterAndSign.Length != 2) return ExportFormulaResult.SyntaxError; // Too many or too few

                // An unknown parameter is reported before a missing operator, because the lookup
                // comes first in each pass.
                Parameter par = RevitUtilities.GetParameterByName(_element, parameterAndSign[0].ToString());
                if (par == null) return ExportFormulaResult.UnknownParameter;

                double quantity = Calculator.ConvertRevitQuantityToRealQuantity(par.AsDouble(), dut);
                // The operator text is checked only for being empty, so any non-empty text between
                // ']' and '[' passes as an operator.
                if (i > 1 && string.IsNullOrEmpty(sign)) return ExportFormulaResult.MissingOperator; // 2nd or later parameters must be preceded by a +/-

                formulaResult.AppendFormat("{0}{1}", sign, quantity.ToString());
                // The text after this parameter's ']' becomes the sign for the next parameter, or
                // a trailing suffix after the last one.
                sign = parameterAndSign[1].ToString().Trim();
            }
            // Checked after the loop, so a lone "[A]" first passes the per-parameter checks and is
            // then rejected here.
            if (elements.Length < 3) return ExportFormulaResult.MissingParameter; // Fewer than 2 in formula

            if (component != null)
            {
                // Text after the last ']' is appended as it is, so the built expression may end
                // with it.
                if (!string.IsNullOrEmpty(sign)) // Finalize the formula, if needed
                {
                    formulaResult.Append(sign);
                }
                // Commas are replaced with dots so that decimals written with a culture-specific
                // comma reach SetQuantity with dots.
                component.SetQuantity(formulaResult.ToString().Replace(',', '.'));
            }

            return ExportFormulaResult.IsValid;
        }

        /// <summary>
        /// Runs the full parse with a null component, so the same errors are found without changing
        /// any data.
        /// </summary>
        public ExportFormulaResult ValidateFormula(string Value)
        {
            return PopulateSigmaComponentFromFormula(null, Value);
        }
    }
}
