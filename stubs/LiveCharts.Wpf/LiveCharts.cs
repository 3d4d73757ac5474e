// Stand-in for the LiveCharts.Wpf chart library (not served by NuGet here). It holds only the
// types and members CoinTracker uses, keeps the series and their values, and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    /// <summary>The points of one series.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    /// <summary>The series shown by a chart.</summary>
    public class SeriesCollection : ObservableCollection<object>
    {
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value at a point in time.</summary>
    public class DateTimePoint
    {
        public DateTimePoint()
        {
        }

        public DateTimePoint(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; set; }
        public double Value { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>A line through the values.</summary>
    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(object), typeof(LineSeries));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LineSeries));
        public static readonly DependencyProperty PointGeometrySizeProperty =
            DependencyProperty.Register("PointGeometrySize", typeof(double), typeof(LineSeries), new PropertyMetadata(8.0));

        public object Values
        {
            get { return GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double PointGeometrySize
        {
            get { return (double)GetValue(PointGeometrySizeProperty); }
            set { SetValue(PointGeometrySizeProperty, value); }
        }
    }

    /// <summary>A chart with X and Y axes; this stand-in shows an empty area.</summary>
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart));

        public CartesianChart()
        {
            // Each chart gets its own collection, so series written as XAML children are added to it.
            SetCurrentValue(SeriesProperty, new SeriesCollection());
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }
    }
}
