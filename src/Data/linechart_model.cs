using System;
using LiveCharts.Defaults;

namespace CoinTracker.Data
{
    /// <summary>
    /// One point of a balance chart.
    /// </summary>
    class linechart_model : DateTimePoint
    {
        public linechart_model(DateTime dt, double value) : base(dt, value)
        {
        }
    }
}
