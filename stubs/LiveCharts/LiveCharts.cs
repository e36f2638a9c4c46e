// Stand-in for LiveCharts and LiveCharts.Wpf, which the registry does not serve: only the members that
// the add-in uses. The series are plain classes; CartesianChart and Axis are WPF elements that take
// what the view sets on them. A chart renderer is not rebuilt: nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    public class ChartValues<T>(IEnumerable<T> values) : List<T>(values) { }

    public class SeriesCollection : List<Wpf.ColumnSeries> { }
}

namespace LiveCharts.Wpf
{
    public class ColumnSeries
    {
        public string Title { get; set; }
        public IList Values { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public IList<string> Labels { get => (IList<string>)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        public Func<double, string> LabelFormatter { get => (Func<double, string>)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

        // The axes are no children of the chart, so they get its data context to bind to.
        public CartesianChart() =>
            DataContextChanged += (_, e) => AxisX.Concat(AxisY).ToList().ForEach(axis => axis.DataContext = e.NewValue);

        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public List<Axis> AxisX { get; } = [];
        public List<Axis> AxisY { get; } = [];
    }
}
