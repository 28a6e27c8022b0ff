using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{
    /// <summary>
    /// Thrown when a measurement rules file has errors; InternalErrors holds the message of each
    /// erroneous line, keyed by line number.
    /// </summary>
    public class MeasurementRuleException : Exception
    {
        public MeasurementRuleException(Dictionary<string, string> internalErrors)
            : base(string.Join(Environment.NewLine, internalErrors.Select(e => $"Line {e.Key}: {e.Value}")))
        {
            InternalErrors = new Dictionary<string, string>(internalErrors);
        }

        public Dictionary<string, string> InternalErrors { get; }
    }

    /// <summary>
    /// Shows the errors of a measurement rules file.
    /// </summary>
    public class MeasurementRuleExceptionWindow : Form
    {
        public MeasurementRuleExceptionWindow(Dictionary<string, string> internalErrors)
        {
            Text = "Errors in the measurement rules";
            Width = 600;
            Height = 400;
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(internalErrors.Select(e => (object)$"Line {e.Key}: {e.Value}").ToArray());
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
