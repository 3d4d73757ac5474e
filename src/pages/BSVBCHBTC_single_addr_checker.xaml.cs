/*
 * Looks up one address's balance history on the BSV, BCH and BTC networks and plots the three as
 * line series. A button click shows a progress overlay and passes the page and the combo box text
 * to a BackgroundWorker. DoWork fetches the three histories off the UI thread and packs them with
 * a failure flag into a tuple. RunWorkerCompleted then updates the address history and rebuilds
 * the chart's three series. Both handlers are static and reach the page only through those tuples,
 * and the address history is read from a JSON file in the constructor and written back by
 * save_settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using YLLibs;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.IO;
using System.ComponentModel;
using CoinTracker.Data;

namespace CoinTracker.pages
{
    /// <summary>
    /// BSVBCHBTC_single_addr_checker.xaml 的交互逻辑
    /// </summary>
    public partial class BSVBCHBTC_single_addr_checker : UserControl
    {
        /// <summary>
        /// Recently checked addresses, newest first. This collection is replaced outright on load
        /// and after each successful lookup, so the combo box's ItemsSource has to be set again
        /// each time.
        /// </summary>
        ObservableCollection<string> addr_history = new ObservableCollection<string>();
        /// <summary>
        /// Chart model whose three series are labelled in BSV, BCH, BTC order, matching values1,
        /// values2 and values3 filled below.
        /// </summary>
        linechart_data lc_data = new linechart_data(App.Lang["bsv_balance"], App.Lang["bch_balance"], App.Lang["btc_balance"], true);

        public BSVBCHBTC_single_addr_checker()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);

            // In the designer the constructor stops here, before the chart binding, the file read
            // and the worker setup.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            this.chart.DataContext = this.lc_data;

            try
            {
                var json = File.ReadAllText(Global.ModulePath + "\\bsvbtcbch_addr_history.json");
                // If the file is missing or cannot be read, the empty collection made in the field
                // initializer stays in place.
                addr_history = JsonConvert.DeserializeObject<ObservableCollection<string>>(json);
            }
            catch { }

            // Assigned only after the load, so the combo box gets the loaded collection and not
            // the initial empty one.
            this.comboBox.ItemsSource = this.addr_history;

            // Neither cancellation nor progress reporting is used, so the overlay is hidden only
            // when the worker completes.
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = false;
            // The handlers are attached once here, and button_Click only starts the worker.
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
        }

        /// <summary>
        /// Runs on a worker thread and uses only the page and address passed in as the argument.
        /// The page is not touched here, only handed on in the result.
        /// </summary>
        private static void DoWork(object s1, DoWorkEventArgs e1)
        {
            var info = e1.Argument as Tuple<BSVBCHBTC_single_addr_checker, string>;
            var parent_page = info.Item1;
            var addr = info.Item2;

            ObservableCollection<tx_item> bsv_list = new ObservableCollection<tx_item>();
            ObservableCollection<tx_item> bch_list = new ObservableCollection<tx_item>();
            ObservableCollection<tx_item> btc_list = new ObservableCollection<tx_item>();

            // The three networks are queried one after another with the same address and day
            // limit. A failed lookup leaves that network's list empty, so its series plots zeros.
            var tuple1 = bitcoinsv.get_balance_history_by_days(addr, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
            // The day limit comes from the maxdays_numbers setting, defaulting to 365, and
            // Convert.ToInt32 throws if it is not numeric text.
            var tuple2 = bchabc.get_balance_history_by_days(addr, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
            var tuple3 = bitcoin.get_balance_history_by_days(addr, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
            // Item2 is the success flag and Item1 the history entries, which are copied into this
            // method's own collections.
            if (tuple1.Item2)
            {
                foreach (var item in tuple1.Item1)
                {
                    bsv_list.Add(item);
                }
            }
            if (tuple2.Item2)
            {
                foreach (var item in tuple2.Item1)
                {
                    bch_list.Add(item);
                }
            }
            if (tuple3.Item2)
            {
                foreach (var item in tuple3.Item1)
                {
                    btc_list.Add(item);
                }
            }

            // The completion handler records the address only when at least one network
            // answered.
            var all_failed = !(tuple1.Item2 || tuple2.Item2 || tuple3.Item2);

            // The page travels back in the result because the completion handler is static.
            // all_failed is true only when all three lookups failed.
            e1.Result = new Tuple<ObservableCollection<tx_item>, ObservableCollection<tx_item>, ObservableCollection<tx_item>, BSVBCHBTC_single_addr_checker, bool>(bsv_list, bch_list, btc_list, parent_page, all_failed);
        }

        private static void RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var info = e1.Result as Tuple<ObservableCollection<tx_item>, ObservableCollection<tx_item>, ObservableCollection<tx_item>, BSVBCHBTC_single_addr_checker, bool>;
            var bsv_list = info.Item1;
            var bch_list = info.Item2;
            var btc_list = info.Item3;
            var parent_page = info.Item4;
            var all_failed = info.Item5;

            if (all_failed == false)
            {
                // The address typed is moved to the front, Distinct keeps the first copy, and the
                // list is trimmed to 10 entries, newest first.
                parent_page.addr_history.Insert(0, parent_page.comboBox.Text);
                // For example, a history of a, b, c with b searched becomes b, a, b, c after the
                // insert and b, a, c after Distinct.
                parent_page.addr_history = new ObservableCollection<string>(parent_page.addr_history.Distinct());
                // Distinct builds a new collection, so the combo box has to be pointed at it
                // again.
                parent_page.comboBox.ItemsSource = parent_page.addr_history;
                // With 12 entries after Distinct, cnt is 2, and the two oldest entries at the end
                // are removed.
                var cnt = parent_page.addr_history.Count - 10;
                if (cnt > 0)
                {
                    //去掉最后面cnt项，只保留10项
                    for (int i = 0; i < cnt; i++)
                    {
                        parent_page.addr_history.RemoveAt(parent_page.addr_history.Count - 1);
                    }
                }
            }

            // Taken once, so every point in all three series is measured from the same instant.
            var now = DateTime.Now;
            // The series are emptied and refilled in place, and lc_data stays the chart's
            // DataContext.
            parent_page.lc_data.values1.Clear();
            parent_page.lc_data.values2.Clear();
            parent_page.lc_data.values3.Clear();

            // Each series is held to about 50 points: 365 days gives an interval of 7, so 53
            // points. Any value under 50 gives an interval of 1.
            var interval = Math.Max(Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]) / 50, 1);
            // Points run from today (i = 0) back in steps of interval days. With 365 and interval
            // 7, i takes the values 0, 7, … 364.
            for (int i = 0; i < Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]); i += interval)
            {
                // Example: with entries from 3 and 10 days ago, at i = 5 the 3-day entry fails the
                // test (3 > 5 is false) and the 10-day entry's balance is used.
                decimal balance1 = 0;
                foreach (var item in bsv_list)
                {
                    var date = item.date;
                    // Lists are scanned newest first: the first entry older than i days is that
                    // day's balance, and 0 if none is older.
                    if ((now - date).TotalDays > i)
                    {
                        balance1 = item.balance;
                        break;
                    }
                }
                // Each point is dated i days before now, and the decimal balance is cast to double
                // for the chart.
                parent_page.lc_data.values1.Add(new linechart_model(now.AddDays(-i), (double)balance1));

                decimal balance2 = 0;
                foreach (var item in bch_list)
                {
                    var date = item.date;
                    if ((now - date).TotalDays > i)
                    {
                        balance2 = item.balance;
                        break;
                    }
                }
                parent_page.lc_data.values2.Add(new linechart_model(now.AddDays(-i), (double)balance2));

                decimal balance3 = 0;
                foreach (var item in btc_list)
                {
                    var date = item.date;
                    if ((now - date).TotalDays > i)
                    {
                        balance3 = item.balance;
                        break;
                    }
                }
                parent_page.lc_data.values3.Add(new linechart_model(now.AddDays(-i), (double)balance3));
            }


            // One point happens when the day limit is 1 or another value no larger than the
            // interval. A limit of 0 or less gives no points, and no padding is added then.
            int cnt1 = parent_page.lc_data.values1.Count;
            // Each series is padded separately, because a series with one point would not draw a
            // line.
            if (cnt1 == 1)
            {
                // The copy is placed one second after the only point and has the same value.
                parent_page.lc_data.values1.Add(new linechart_model(parent_page.lc_data.values1[cnt1 - 1].DateTime.AddSeconds(1), parent_page.lc_data.values1[cnt1 - 1].Value));
            }

            int cnt2 = parent_page.lc_data.values2.Count;
            if (cnt2 == 1)
            {
                parent_page.lc_data.values2.Add(new linechart_model(parent_page.lc_data.values2[cnt2 - 1].DateTime.AddSeconds(1), parent_page.lc_data.values2[cnt2 - 1].Value));
            }

            int cnt3 = parent_page.lc_data.values3.Count;
            if (cnt3 == 1)
            {
                parent_page.lc_data.values3.Add(new linechart_model(parent_page.lc_data.values3[cnt3 - 1].DateTime.AddSeconds(1), parent_page.lc_data.values3[cnt3 - 1].Value));
            }

            // The overlay is hidden last, after all three series are filled.
            parent_page.progressGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// A single worker serves this page and is reused for every click.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The overlay stays visible until RunWorkerCompleted hides it.
            this.progressLabel.Content = App.Lang["please_wait_1"];
            this.progressGrid.Visibility = System.Windows.Visibility.Visible;

            // The combo box text is read here for the lookup, and it is read again in
            // RunWorkerCompleted for the history entry.
            backgroundWorker.RunWorkerAsync(new Tuple<BSVBCHBTC_single_addr_checker, string>(this, this.comboBox.Text));
        }

        /// <summary>
        /// Writes the history to the file the constructor reads. Any error is caught and ignored.
        /// </summary>
        public void save_settings()
        {
            try
            {
                string json = JsonConvert.SerializeObject(addr_history);
                File.WriteAllText(Global.ModulePath + "\\bsvbtcbch_addr_history.json", json);
            }
            catch { }
        }
    }
}
