/*
 * Shows a progress window centred on the screen as soon as it is constructed. It has no close box,
 * so the caller closes it when the work ends. The caller sets Maximum, then sets Value or calls
 * IncrementValue once per step; IncrementValue pumps pending messages so the bar repaints while
 * the work runs on the same thread.
 */
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// A small window with a progress bar, shown from its creation until it is closed.
    /// </summary>
    public class ProgressBarForm : Form
    {
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0 };

        public ProgressBarForm(string title)
        {
            Text = title;
            Width = 420;
            Height = 80;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Controls.Add(_progressBar);
            Show();
            // Pumps messages so the window paints before the constructor returns and the caller's
            // work begins.
            Application.DoEvents();
        }

        public int Maximum
        {
            get => _progressBar.Maximum;
            set => _progressBar.Maximum = value;
        }

        public int Value
        {
            get => _progressBar.Value;
            // Clamped to Maximum, so a count that overshoots does not make the progress bar throw.
            set => _progressBar.Value = System.Math.Min(value, _progressBar.Maximum);
        }

        public void IncrementValue()
        {
            if (_progressBar.Value < _progressBar.Maximum) _progressBar.Value++;
            Application.DoEvents();
        }
    }
}
