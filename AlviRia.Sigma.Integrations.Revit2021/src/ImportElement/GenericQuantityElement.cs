/*
 * Fills a Sigma component with a name, unit and quantity read from one Revit element, following
 * the element's export object type. The quantity comes from one of three sources: a formula over
 * the element's bracketed parameters, a named numeric parameter, or, when no such parameter
 * exists, geometry measured for the field names area, length or volume. In library-building mode a
 * parameter-based component gets quantity 1 with the parameter's unit, and formulas are skipped.
 * ValidateFormula runs the same formula parser with no component, so parsing and checking share
 * one code path.
 */
using System;
using System.Linq;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using Parameter = Autodesk.Revit.DB.Parameter;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using DisplayUnitType = Autodesk.Revit.DB.DisplayUnitType;

namespace AlviRia.Sigma.Integrations.Revit2021.ImportElement
{
   public class GenericQuantityElement : IRevitImportElement
   {
      /// <summary>
      /// The Revit element whose parameters and geometry are read; it is set once by the
      /// constructor and is never null.
      /// </summary>
      private readonly Element _element;

      public ExportObjectType ObjectType { get; set; }

      public bool Itemize { get; set; }

      /// <summary>
      /// Both the element and the object type are required; a null for either throws
      /// ArgumentNullException.
      /// </summary>
      public GenericQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
      {
         _element = revitElement ?? throw new ArgumentNullException(nameof(revitElement));
         ObjectType = objectType ?? throw new ArgumentNullException(nameof(objectType));
         Itemize = itemize;
      }

      public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
      {
         // The name always comes from the parameter chosen as text field in the export
         // configuration, whatever the quantity source.
         component.Name.Value = _element.GetElementName(config.TextFieldParameter);

         if (ObjectType.IsFormula)
         {
            // The formula result is ignored here: an invalid formula leaves the component without
            // a quantity, and the pieces fallback below does not run for formulas.
            if (!buildLibrary) PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula);
         }
         else
         {
            // The field name is looked up as an element parameter first; geometry is measured only
            // when this lookup finds nothing.
            Parameter parameter = _element.GetParameterByName(ObjectType.ExportQuantityField);

            if (parameter != null)
            {
               if (buildLibrary)
               {
                  // Library entries keep the parameter's own unit but get a quantity of 1, so the
                  // parameter's value is not read.
                  component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                  component.SetQuantity(1);
               }
               else if (ObjectType.ExportUnit == ExportUnits.Default)
               {
                  component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
                  // With the default export unit, the parameter's own display unit decides both
                  // the unit text and the conversion of Revit's stored value.
                  component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter)));
               }
               else
               {
                  component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
                  // An explicit export unit overrides the parameter's unit, and the stored value
                  // is converted straight into it.
                  DisplayUnitType exportDisplayUnit = RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                  component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), exportDisplayUnit));
               }
            }
            else if (!buildLibrary)
            {
               // Matching is case-insensitive; any other field name leaves the quantity untouched,
               // so the fallback below applies.
               switch (ObjectType.ExportQuantityField.ToLower())
               {
                  case "area":
                     // Area is measured only for curtain systems; other elements go on to the
                     // fallback.
                     var curtainSystem = _element as Autodesk.Revit.DB.CurtainSystem;

                     if (curtainSystem != null)
                     {
                        var geometryOptions = document.Application.Create.NewGeometryOptions();

                        geometryOptions.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
                        geometryOptions.ComputeReferences = true;

                        double area = 0;

                        var g = _element.get_Geometry(geometryOptions);
                        var geoEnum = g?.GetEnumerator();

                        geoEnum?.Reset();

                        // An element whose geometry yields nothing here contributes an area of 0.
                        if (g != null)
                        {
                           while (geoEnum.MoveNext())
                           {
                              var obj = geoEnum.Current;
                              var solid = obj as Autodesk.Revit.DB.Solid;

                              // Half of each top-level solid's total surface area is added. For
                              // example, a solid with a surface area of 10 adds 5. Solids nested
                              // inside geometry instances are not reached by this loop.
                              if (solid != null) area += solid.SurfaceArea / 2.0;
                           }
                        }

                        // The default unit means the document's display unit for area; otherwise
                        // the configured export unit is used for both the conversion and the unit
                        // text.
                        var unit = ObjectType.ExportUnit == ExportUnits.Default ? document.GetUnits().GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Area).DisplayUnits : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                        double exportValue = Calculator.ConvertRevitQuantityToRealQuantity(area, unit);

                        component.SetQuantity(exportValue);
                        component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unit);
                     }

                     break;

                  case "length":
                     var option = document.Application.Create.NewGeometryOptions();

                     option.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
                     option.ComputeReferences = true;

                     var g1 = _element.get_Geometry(option);

                     if (g1 != null)
                     {
                        var geoEnum1 = g1.GetEnumerator();

                        geoEnum1.Reset();

                        if (g1 != null)
                        {
                           while (geoEnum1.MoveNext())
                           {
                              var obj1 = geoEnum1.Current;
                              // Only the first top-level Line is measured; the break leaves the
                              // while loop, not the switch, so any later lines are ignored.
                              var line = obj1 as Autodesk.Revit.DB.Line;

                              if (line != null)
                              {
                                 var unit = ObjectType.ExportUnit == ExportUnits.Default ? document.GetUnits().GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Length).DisplayUnits : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                                 double exportValue = Calculator.ConvertRevitQuantityToRealQuantity(line.Length, unit);

                                 component.SetQuantity(exportValue);
                                 component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unit);
                                 break;
                              }
                           }
                        }
                     }

                     break;

                  case "volume":
                     var volumeGeometryOptions = document.Application.Create.NewGeometryOptions();

                     volumeGeometryOptions.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
                     volumeGeometryOptions.ComputeReferences = true;

                     double volume = 0;

                     var gg = _element.get_Geometry(volumeGeometryOptions);

                     if (gg != null)
                     {
                        var ggEnum = gg.GetEnumerator();

                        ggEnum.Reset();

                        if (gg != null)
                        {
                           while (ggEnum.MoveNext())
                           {
                              var obj = ggEnum.Current;
                              // The volumes of all top-level solids are summed; with no geometry
                              // the volume stays 0 and the fallback replaces it.
                              var solid = obj as Autodesk.Revit.DB.Solid;

                              if (solid != null) volume += solid.Volume;
                           }
                        }
                     }

                     var volumeUnit = ObjectType.ExportUnit == ExportUnits.Default ? document.GetUnits().GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Volume).DisplayUnits : RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
                     double exportVolume = Calculator.ConvertRevitQuantityToRealQuantity(volume, volumeUnit);
                     component.SetQuantity(exportVolume);
                     component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(volumeUnit);

                     break;
               }
            }

            //Fallback: If there is no data inside, use Nr. 1 pcs as quantity, otherwise the total costs will be 0.
            if (component.GetRegulatedQuantity() == 0.0)
            {
               // Any path that leaves the quantity at zero ends as one piece. This includes a
               // missing parameter in library mode, a non-curtain element for area, and a field
               // name that matched nothing.
               component.Unit = "Pcs";
               component.SetQuantity(1);
            }
         }
      }

      /// <summary>
      /// Parses a formula in which parameter names sit in square brackets and the text between them
      /// is the operator. For example, "[Length] * [Width]" splits on '[' into "", "Length] * " and
      /// "Width]", and each name is replaced by its converted value to give "v1*v2". The method
      /// returns the first error it finds; with a null component it only validates.
      /// </summary>
      private ExportFormulaResult PopulateSigmaComponentFromFormula(ComponentElement component, string Value)
      {
         // A formula needs an explicit export unit; Default is rejected before anything is parsed.
         if (ObjectType.ExportUnit == ExportUnits.Default) return ExportFormulaResult.InvalidUnit;

         if (component != null) component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);

         // Any text before the first '[' becomes the leading operator and is written before the
         // first value.
         var formulaParts = Value.ToString().Split('[');

         var formula = new System.Text.StringBuilder();

         string textOperator = formulaParts[0].ToString();

         for (int i = 1; i < formulaParts.Length; ++i)
         {
            string[] parameterName = formulaParts[i].Split(']');

            // Each part must contain exactly one ']', so a missing or extra closing bracket gives
            // SyntaxError.
            if (parameterName.Length != 2) return ExportFormulaResult.SyntaxError;

            var actualParameter = _element.GetParameterByName(parameterName[0].ToString());

            if (actualParameter == null) return ExportFormulaResult.UnknownParameter;

            // Each value is converted using the parameter's own display unit, not the export unit.
            double thisValue = Calculator.ConvertRevitQuantityToRealQuantity(actualParameter.AsDouble(), actualParameter.DisplayUnitType);

            // From the second parameter on, the text after the previous ']' must not be blank,
            // because otherwise two values would be joined with no operator between them.
            if (i > 1 && string.IsNullOrEmpty(textOperator)) return ExportFormulaResult.MissingOperator;

            formula.AppendFormat("{0}{1}", textOperator, thisValue.ToString());

            // The trimmed text after ']' becomes the operator placed before the next value, or the
            // trailing text if this was the last parameter.
            textOperator = parameterName[1].ToString().Trim();
         }

         // Fewer than two bracketed parameters gives MissingParameter after the values have been
         // checked. For example, "2*[Length]" splits into only two parts.
         if (formulaParts.Length < 3) return ExportFormulaResult.MissingParameter;

         // Unit agreement is checked only during validation, not when a component is filled.
         if (component == null && DifferentUnits(formulaParts)) return ExportFormulaResult.DifferentUnits;

         if (component != null)
         {
            if (!string.IsNullOrEmpty(textOperator)) formula.Append(textOperator);
            // Commas become dots, so values formatted with a decimal comma under the current
            // culture appear with dots in the quantity text.
            component.SetQuantity(formula.ToString().Replace(',', '.'));
         }

         return ExportFormulaResult.IsValid;

      }

      /// <summary>
      /// Returns true when the bracketed parameters do not all share one display unit type,
      /// compared by name. It repeats the parser's split to look up each parameter again.
      /// </summary>
      private bool DifferentUnits(string[] formulaParts)
      {
         System.Collections.Generic.List<string> units = new System.Collections.Generic.List<string>();

         for (int i = 1; i < formulaParts.Length; ++i)
         {
            string[] parameterName = formulaParts[i].Split(']');
            var actualParameter = _element.GetParameterByName(parameterName[0].ToString());
            units.Add(actualParameter.DisplayUnitType.ToString());
         }

         return !units.All(x => x == units.First());
      }

      /// <summary>
      /// With a null component the parser checks syntax, parameter names, operators and units
      /// without writing anything.
      /// </summary>
      public ExportFormulaResult ValidateFormula(string Value)
      {
         return PopulateSigmaComponentFromFormula(null, Value);
      }
   }
}
