/*
 * Builds the data behind a balance chart. Each constructor makes empty point collections and wraps
 * each one in a line series of a single shared SeriesCollection, so points added later to values,
 * or to values1 to values3, show in the series that a chart binds to. The one-title constructor
 * leaves values1 to values3 null, and the three-title constructor leaves values null.
 */
using LiveCharts;
using LiveCharts.Wpf;

namespace CoinTracker.Data
{
    /// <summary>
    /// The values and series of a balance chart: one series (values) or three (values1, values2,
    /// values3). Points are marked when show_points is true.
    /// </summary>
    class linechart_data
    {
        public ChartValues<linechart_model> values { get; set; }
        public ChartValues<linechart_model> values1 { get; set; }
        public ChartValues<linechart_model> values2 { get; set; }
        public ChartValues<linechart_model> values3 { get; set; }
        public SeriesCollection series { get; set; }

        public linechart_data(string title, bool show_points)
        {
            values = new ChartValues<linechart_model>();
            series = new SeriesCollection();
            add_series(title, values, show_points);
        }

        public linechart_data(string title1, string title2, string title3, bool show_points)
        {
            values1 = new ChartValues<linechart_model>();
            values2 = new ChartValues<linechart_model>();
            values3 = new ChartValues<linechart_model>();
            series = new SeriesCollection();
            add_series(title1, values1, show_points);
            add_series(title2, values2, show_points);
            add_series(title3, values3, show_points);
        }

        void add_series(string title, ChartValues<linechart_model> points, bool show_points)
        {
            // show_points picks a point marker size of 8, or 0 to draw the line without markers.
            series.Add(new LineSeries { Title = title, Values = points, PointGeometrySize = show_points ? 8 : 0 });
        }
    }
}
