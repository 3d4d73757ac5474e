using System.Windows;
using System.Windows.Media.Animation;
using YLLibs;
using Newtonsoft.Json.Linq;
using LiveCharts;
using LiveCharts.Defaults;
using Microsoft.Win32;

namespace CoinTracker.Data
{
    partial class bitcoinsv
    {
    }
}
