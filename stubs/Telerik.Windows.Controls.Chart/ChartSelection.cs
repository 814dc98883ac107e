// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): chart behaviours; the
// selection behaviour tells which data points were selected.
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Charting;

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class ChartBehavior : DependencyObject
    {
    }

    public class ChartSelectionBehavior : ChartBehavior
    {
        public event EventHandler<ChartSelectionChangedEventArgs> SelectionChanged;
    }

    public class ChartSelectionChangedEventArgs : EventArgs
    {
        public ChartSelectionChangedEventArgs(IList<DataPoint> addedPoints)
        {
            AddedPoints = addedPoints;
        }

        public IList<DataPoint> AddedPoints { get; private set; }
    }
}

namespace Telerik.Charting
{
    public class DataPoint
    {
        public object DataItem { get; set; }

        public object Presenter { get; set; }
    }
}
