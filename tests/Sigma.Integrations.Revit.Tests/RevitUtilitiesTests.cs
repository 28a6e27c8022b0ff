using System.IO;
using System.Linq;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Xunit;

namespace Sigma.Integrations.Revit.Tests
{
    public class RevitUtilitiesTests
    {
        private readonly Application _application = new Application();
        private readonly Document _document;

        public RevitUtilitiesTests()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "type; id=10; Category=Walls; Name=Brick; Description=Cavity wall; Sigma Type Code=21.1; Sigma Type Library=Walls.sli",
                "type; id=11; Category=Walls; Name=Concrete; Description=Concrete wall",
                "element; id=100; Category=Walls; Type=10; Length=8 m; Area:readonly=21.6 m2; Comments=South; Sigma Element Code=",
                "element; id=101; Category=Walls; Type=10; Description=Garden wall; Sigma Element Code=21.9",
                "element; id=102; Category=Walls; Type=11",
            });
            _document = _application.OpenDocumentFile(path);
            File.Delete(path);
        }

        private Element Element(int id) => _document.GetElement(new ElementId(id));

        [Fact]
        public void AParameterIsReadFromTheElementElseFromItsType()
        {
            var description = new GroupByParameter(GroupByParameterType.NamedParameter, "Description");
            Assert.Equal("Garden wall", RevitUtilities.GetParameterValueFromElementOrType(Element(101), description));
            Assert.Equal("Cavity wall", RevitUtilities.GetParameterValueFromElementOrType(Element(100), description));
            Assert.Equal("", RevitUtilities.GetParameterValueFromElementOrType(Element(100), new GroupByParameter(GroupByParameterType.NamedParameter, "Mark")));
            Assert.Equal("Brick", RevitUtilities.GetElementName(Element(100), new GroupByParameter(GroupByParameterType.NamedParameter, "Mark")));
            Assert.Null(Element(100).GetParameterByName("Description"));
            Assert.Equal("8 m", Element(100).GetParameterByName("Length").AsValueString());
        }

        [Fact]
        public void SettingAValueSaysWhetherItChanged()
        {
            using (var transaction = new Transaction(_document, "test"))
            {
                transaction.Start();
                Assert.True(RevitUtilities.SetParameterValue(Element(100), "Comments", "North"));
                Assert.False(RevitUtilities.SetParameterValue(Element(100), "Comments", "North"));
                Assert.False(RevitUtilities.SetParameterValue(Element(100), "Area", "30"));
                Assert.False(RevitUtilities.SetParameterValue(Element(100), "Mark", "A"));
                Assert.True(RevitUtilities.SetParameterValue(Element(100), "Length", 12.5.ToString()));
                transaction.Commit();
            }
            Assert.Equal("North", RevitUtilities.GetParameterValue(Element(100), "Comments"));
            Assert.Equal(12.5 / 0.3048, Element(100).LookupParameter("Length").AsDouble(), 9);
        }

        [Fact]
        public void UnitsHaveSigmaNamesAndMapToExportUnits()
        {
            Assert.Equal("m2", RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.SquareMeters));
            Assert.Equal("m3", RevitUtilities.GetFriendlyDisplayUnitTypeName(DisplayUnitType.DUT_CUBIC_METERS));
            Assert.Equal("mm", RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitUtils.GetTypeCatalogStringForUnit(UnitTypeId.Millimeters)));
            Assert.Equal("", RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.General));
            Assert.Equal("Kilograms", RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.Kilograms));
            foreach (ExportUnits unit in new[] { ExportUnits.mm, ExportUnits.mm2, ExportUnits.mm3, ExportUnits.m, ExportUnits.m2, ExportUnits.m3, ExportUnits.CubicYards })
                Assert.Equal(unit, RevitUtilities.GetExportUnitForRevitUnit(RevitUtilities.GetRevitDisplayUnitType(unit)));
            Assert.Equal(UnitTypeId.General, RevitUtilities.GetRevitDisplayUnitType(ExportUnits.Pcs));
            Assert.Equal(ExportUnits.Default, RevitUtilities.GetExportUnitForRevitUnit(UnitTypeId.Degrees));
            Assert.Equal(UnitTypeId.Meters, RevitUtilities.GetDisplayUnitTypeForParameter(Element(100).LookupParameter("Length")));
            Assert.Equal(UnitTypeId.General, RevitUtilities.GetDisplayUnitTypeForParameter(Element(100).LookupParameter("Comments")));
        }

        [Fact]
        public void AnElementIsTypeCodedByItsOwnCodeElseByItsType()
        {
            var typeParameter = new GroupByParameter(GroupByParameterType.NamedParameter, RevitUtilities.DefaultObjectTypeCostReferenceParameterName);
            var elementParameter = new GroupByParameter(GroupByParameterType.NamedParameter, RevitUtilities.DefaultElementCostReferenceParameterName);
            Assert.Equal("21.9", RevitUtilities.TypeCode(Element(101), typeParameter, elementParameter));
            Assert.Equal("21.1", RevitUtilities.TypeCode(Element(100), typeParameter, elementParameter));
            Assert.False(RevitUtilities.IsTypeCoded(Element(102), typeParameter, elementParameter));
            Assert.Equal("Walls.sli", RevitUtilities.LibraryKey(Element(100), true));
            Assert.Equal(RevitUtilities.DefaultLibraryKey, RevitUtilities.LibraryKey(Element(102), true));
        }

        [Fact]
        public void CostReferenceParametersBecomeProjectParameters()
        {
            var typeParameter = new GroupByParameter(GroupByParameterType.NamedParameter, "Type Cost Code");
            var elementParameter = new GroupByParameter(GroupByParameterType.NamedParameter, "Element Cost Code");
            RevitUtilities.AddCostReferenceParameters(_application, typeParameter, elementParameter);
            RevitUtilities.RetrieveProjectParameters(_document);
            Assert.Equal(new[] { "Element Cost Code", "Type Cost Code" }, RevitUtilities.AllProjectParameters.ToArray());
            Assert.NotNull(Element(11).LookupParameter("Type Cost Code"));
            Assert.Null(Element(11).LookupParameter("Element Cost Code"));
            Assert.NotNull(Element(102).LookupParameter("Element Cost Code"));
            Assert.Equal("", _application.SharedParametersFilename);
        }
    }
}
