/*
 * Groups one dashboard tab's insight view with its chart row, splitter and panels. The constructor
 * sets only InsightView, so the other properties stay null until assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard
{
    using global::Sigma;

    public class SigmaInsightTab
    {
        public ISigmaInsightView InsightView { get; set; }

        public RowDefinition ChartRow { get; set; }
        public GridSplitter GridSplitter { get; set; }

        public StackPanel PanelButton { get; set; }
        public StackPanel PanelChart { get; set; }

        private double chartHeight = -1;

        public SigmaInsightTab(ISigmaInsightView insightView)
        {
            InsightView = insightView;
        }
    }
}
