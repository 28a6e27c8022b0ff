/*
 * Fills a quantity component from one Revit element according to an export object type. The
 * quantity comes from one of three sources. It can be a formula of bracketed parameter names, or a
 * named Revit parameter converted to its display unit or a chosen unit. When no such parameter
 * exists, it comes from the element's geometry for the names area, length or volume. When the
 * result is zero, or a formula cannot be evaluated, the component falls back to one piece.
 * Validation uses the same formula parser but passes no component, so it writes nothing.
 */
#region Namespace Declarations

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.ImportElement
{
	public class GenericQuantityElement : IRevitImportElement
	{
		#region Private Attributes

		private readonly Element _element;

		#endregion

		#region Public Properties

		public ExportObjectType ObjectType { get; set; }
		public bool Itemize { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Both the element and the object type are required; a null value for either throws
		/// ArgumentNullException.
		/// </summary>
		public GenericQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
		{
			_element = revitElement ?? throw new ArgumentNullException("revitElement");
			ObjectType = objectType ?? throw new ArgumentNullException("objectType");
			Itemize = itemize;
		}

		#endregion

		#region Public Methods

		public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
		{
			component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);
			// In library-building mode, a formula type only gets its name: no unit or quantity is
			// written, and the method returns before the zero fallback at the end.
			if (ObjectType.IsFormula)
			{
				// Outside library mode, any formula result other than IsValid, such as a syntax
				// error or an unknown parameter, leaves the component at 1 Pcs.
				if (!buildLibrary && PopulateSigmaComponentFromFormula(component, ObjectType.ExportFormula) != ExportFormulaResult.IsValid)
				{
					component.Unit = "Pcs";
					component.SetQuantity(1.0);
				}
				return;
			}

			//Get Revit Parameters of exporting element
			Parameter RevitParameter = RevitUtilities.GetParameterByName(_element, ObjectType.ExportQuantityField);
			if (RevitParameter != null)
			{
				// Library entries record only the parameter's display unit and a quantity of 1,
				// not the element's actual value.
				if (buildLibrary)
				{
					component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(RevitParameter));
					component.SetQuantity(1);
				}
				else
				{
					// The raw parameter value is converted into the parameter's own display unit,
					// or, in the else branch, into the unit named by the object type.
					if (ObjectType.ExportUnit == ExportUnits.Default)  //export quantity in Revit settings
					{
						component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(RevitParameter));
						component.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(RevitParameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(RevitParameter)));
					}
					else //export quantity in unit selected
					{
						component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
						ForgeTypeId UnitToConvert = RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
						component.SetQuantity(
							Calculator.ConvertRevitQuantityToRealQuantity(RevitParameter.AsDouble(), UnitToConvert));
					}
				}
			}
			else //parameter is a special parameter
			{
				//Calculate the quantity from the geometry
				//Get Revit Geometry of exporting element
			    string parameterName = ObjectType.ExportQuantityField.ToLower();
				// Only these three names are computed from geometry; any other name leaves the
				// quantity unchanged, and the zero check at the end then applies.
				switch (parameterName)
				{
					case "area":
						// Only curtain systems get an area here; for other elements this case sets
						// nothing.
						if (_element is CurtainSystem)
						{
							Options geomOptions1 = document.Application.Create.NewGeometryOptions();
							geomOptions1.DetailLevel = ViewDetailLevel.Fine;
							geomOptions1.ComputeReferences = true;
							var area = 0.0;
							GeometryElement geomElement1 = _element.get_Geometry(geomOptions1);
							if (geomElement1 != null)
							{
								foreach (GeometryObject geomObj in geomElement1)
								{
									Solid geomSolid = geomObj as Solid;
									if (geomSolid != null)
									{
										// Half of each solid's total surface area is added, so a
										// solid whose faces total 20 contributes 10.
										area += geomSolid.SurfaceArea / 2.0;
									}
								}
							}
							// The default unit is the one used by the document's own area format;
							// otherwise it is the unit chosen on the object type.
							ForgeTypeId UnitToConvert =
								ObjectType.ExportUnit == ExportUnits.Default
									? document.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId()
									: RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
							area = Calculator.ConvertRevitQuantityToRealQuantity(area, UnitToConvert);
							component.SetQuantity(area);
							component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitToConvert);
						}
						break;
					case "length":
						Options geomOptions = document.Application.Create.NewGeometryOptions();
						geomOptions.DetailLevel = ViewDetailLevel.Fine;
						geomOptions.ComputeReferences = true;
						GeometryElement geomElement = _element.get_Geometry(geomOptions);
						if (geomElement != null)
						{
							if (geomElement != null)
							{
								// Only the first Line in the element's geometry is measured before
								// the loop exits; with no Line, nothing is set.
								foreach (GeometryObject geomObj in geomElement)
								{
									Line geomLine = geomObj as Line;
									if (geomLine != null)
									{
										ForgeTypeId UnitToConvert =
											ObjectType.ExportUnit == ExportUnits.Default
												? document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId()
												: RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
										double length = Calculator.ConvertRevitQuantityToRealQuantity(geomLine.Length, UnitToConvert);
										component.SetQuantity(length);
										component.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitToConvert);
										break;
									}
								}
							}
						}
						break;
					case "volume":
						Options geomOptions2 = document.Application.Create.NewGeometryOptions();
						geomOptions2.DetailLevel = ViewDetailLevel.Fine;
						geomOptions2.ComputeReferences = true;
						var volume = 0.0;
						GeometryElement geomElement2 = _element.get_Geometry(geomOptions2);
						if (geomElement2 != null)
						{
							if (geomElement2 != null)
							{
								// The volumes of all solids in the geometry are summed. With no
								// solids the sum stays 0 and is still written, so the fallback
								// below turns it into 1 Pcs.
								foreach (GeometryObject geomObj in geomElement2)
								{
									Solid geomSolid = geomObj as Solid;
									if (geomSolid != null)
									{
										volume += geomSolid.Volume;
									}
								}
							}
						}
						ForgeTypeId unitToConvert =
							ObjectType.ExportUnit == ExportUnits.Default
								? document.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId()
								:
								RevitUtilities.GetRevitDisplayUnitType(ObjectType.ExportUnit);
						volume = Calculator
							.ConvertRevitQuantityToRealQuantity(volume, unitToConvert);
						component.SetQuantity(volume);
						component.Unit =
							RevitUtilities.GetFriendlyDisplayUnitTypeName(unitToConvert);
						break;
				}
			}

			// Every non-formula path reaches this check, including library mode.
			if (component.GetRegulatedQuantity() == 0)
			{
				component.Unit = "Pcs";
				component.SetQuantity(1.0);
			}
		}

		/// <summary>
		/// Parses a formula such as "[Length]*[Width]" by splitting at '['; each part then holds a
		/// parameter name, a ']' and the operator text that follows. Trace with Length 2.5 and
		/// Width 3: the parts are "", "Length]*" and "Width]", the builder grows to "2.5" and then
		/// "2.5*3", and the trailing operator is empty. Any text before the first '[' is emitted
		/// ahead of the first value. The checks run in order, and the first error found is
		/// returned.
		/// </summary>
		private ExportFormulaResult PopulateSigmaComponentFromFormula(ComponentElement component, string Value)
		{
			// A formula needs an explicit unit, so the default setting is rejected before any
			// parsing.
			if (ObjectType.ExportUnit == ExportUnits.Default)
			{
				return ExportFormulaResult.InvalidUnit;
			}

			if (component != null)
			{
				component.Unit = ExportConfiguration.ExportConfiguration.ExportUnitToString(ObjectType.ExportUnit);
			}

			var formulaParts =  Value.ToString().Split('[');
			var sb = new System.Text.StringBuilder();
			string currentOperator = formulaParts[0].ToString();
			for (int i = 1; i < formulaParts.Length; i++)
			{
				var parameter = formulaParts[i].Split(']');
				// A part with no ']', or with more than one, is a syntax error.
				if (parameter.Length != 2)
				{
					return ExportFormulaResult.SyntaxError;
				}

				Parameter RevitParameter = RevitUtilities.GetParameterByName(_element, parameter[0].ToString());
				if (RevitParameter == null)
				{
					return ExportFormulaResult.UnknownParameter;
				}

				// Parameters without a measurable unit (integer, yes/no) are used as they are.
				double quantity = UnitUtils.IsMeasurableSpec(RevitParameter.Definition.GetDataType())
					? Calculator.ConvertRevitQuantityToRealQuantity(RevitParameter.AsDouble(), RevitParameter.GetUnitTypeId())
					: (RevitParameter.StorageType == StorageType.Integer ? RevitParameter.AsInteger() : RevitParameter.AsDouble());

				// Every value after the first must have an operator before it; "[A][B]" fails here
				// on B.
				if (i > 1 && string.IsNullOrEmpty(currentOperator))
				{
					return ExportFormulaResult.MissingOperator;
				}
				sb.AppendFormat("{0}{1}", currentOperator, quantity.ToString());
				currentOperator = parameter[1].ToString().Trim();
			}
			// Fewer than three parts means fewer than two bracketed parameters. This is checked
			// only after the loop, so syntax and unknown-parameter errors take precedence.
			if (formulaParts.Length < 3)
			{
				return ExportFormulaResult.MissingParameter;
			}
			// The unit consistency check runs only during validation, when no component is given.
			if ((component == null) && DifferentUnits(formulaParts))
			{
				return ExportFormulaResult.DifferentUnits;
			}

			if (component != null)
			{
				// Trailing text after the last ']' is appended only when a component is being
				// filled.
				if (!string.IsNullOrEmpty(currentOperator))
				{
					sb.Append(currentOperator);
				}
				// Commas, such as those in culture-formatted decimals, become dots before the text
				// is passed to SetQuantity.
				component.SetQuantity(sb.ToString().Replace(',', '.'));
			}
			return ExportFormulaResult.IsValid;
		}

		/// <summary>
		/// Collects the unit type id of every referenced parameter and returns true when any of
		/// them differs from the first. It looks the parameters up again and relies on the earlier
		/// loop having found each one.
		/// </summary>
		private bool DifferentUnits(string[] formulaParts)
		{
			List<string> units = new List<string>();

			for (int i = 1; i < formulaParts.Length; i++)
			{
				var parameter = formulaParts[i].Split(']');
				Parameter RevitParameter = RevitUtilities.GetParameterByName(_element, parameter[0].ToString());
				units.Add(RevitParameter.GetUnitTypeId().ToString());
			}
			return !(units.All(x => x == units.First()));
		}

		/// <summary>
		/// Runs the parser without a component, so only the result code is produced.
		/// </summary>
		public ExportFormulaResult ValidateFormula(string Value)
		{
			return PopulateSigmaComponentFromFormula(null, Value);
		}

		#endregion
	}
}
