/*
 * Holds a name/value pair for a chart. An empty Value marks a header, DiagramName renders "Name:
 * Value", and a Value that fails to parse charts as 0.
 */
namespace AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard
{
    public class SigmaKeyfigure
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public bool IsHeader { get { return string.IsNullOrEmpty( Value ); } }
        public string DiagramName { get { return string.Format( "{0}: {1}", Name, Value ); } }
        public double DiagramValue { get { double value; if (double.TryParse( Value, out value ) == false) return 0; return value; } }
    }
}
