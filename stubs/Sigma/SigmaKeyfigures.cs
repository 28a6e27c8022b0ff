// Part of the stand-in for the Sigma desktop application (see SigmaApplication.cs): key figures,
// evaluated from the items.
using System;
using System.Data;
using System.Globalization;
using AlviRia.Sigma.Data;

namespace Sigma
{
    /// <summary>
    /// A key figure is an expression over the leaf items under the context item (the whole project
    /// when there is none), each a row with the columns Quantity, UnitCost and Total, as in
    /// "Sum(Total) / Sum(Quantity)".
    /// </summary>
    internal class SigmaKeyfigures : ISigmaKeyfigures
    {
        private readonly SigmaProject project;

        public SigmaKeyfigures(SigmaProject project)
        {
            this.project = project;
        }

        public double Evaluate(ISigmaItem Context, string Expression, out string Error)
        {
            Error = null;
            DataTable rows = new DataTable { Locale = CultureInfo.InvariantCulture };
            rows.Columns.Add("Quantity", typeof(double));
            rows.Columns.Add("UnitCost", typeof(double));
            rows.Columns.Add("Total", typeof(double), "Quantity * UnitCost");
            foreach (SigmaItem leaf in ((SigmaItem)(Context ?? project.RootItem)).Leaves())
                rows.Rows.Add(leaf.Field("Quantity"), leaf.Field("UnitCost"));
            try
            {
                return Convert.ToDouble(rows.Compute(Expression, null), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException || ex is InvalidCastException)
            {
                Error = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// One row per key figure of the project: its name, expression, value, and the value as
        /// shown (or the error).
        /// </summary>
        public Array EvaluateProjectKeyfigures(ISigmaItem Context)
        {
            KeyFiguresItem[] figures = project.File.ProjectData.ProjectInfo?.KeyFigures ?? new KeyFiguresItem[0];
            object[,] result = new object[figures.Length, 4];
            for (int i = 0; i < figures.Length; i++)
            {
                string error;
                double value = Evaluate(Context, figures[i].Value, out error);
                result[i, 0] = figures[i].Name;
                result[i, 1] = figures[i].Value;
                result[i, 2] = value;
                result[i, 3] = error ?? value.ToString("N2", CultureInfo.CurrentCulture);
            }
            return result;
        }
    }
}
