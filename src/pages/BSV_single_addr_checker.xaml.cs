/*
 * Looks up one address's transaction history and balance on a background worker and shows the
 * results in a grid, a balance label and a line chart. button_Click shows the progress overlay and
 * passes this control, together with the combo box text, to DoWork. DoWork calls
 * Data.bitcoinsv.get_balance_history off the UI thread and packs the rows, the balance and a
 * success flag into its result. RunWorkerCompleted then runs on the UI thread, swaps the new
 * objects into the bindings, records the address in a short history and redraws the chart. The
 * address history is read from bsv_addr_history.json in the constructor and written back by
 * save_settings.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CoinTracker.pages
{
    /// <summary>
    /// BSV_single_addr_checker.xaml 的交互逻辑
    /// </summary>
    public partial class BSV_single_addr_checker : UserControl
    {
        /// <summary>
        /// After a successful lookup RunWorkerCompleted replaces this collection with the worker's,
        /// so the grid's ItemsSource is reassigned there.
        /// </summary>
        ObservableCollection<Data.tx_item> txs = new ObservableCollection<Data.tx_item>();
        Data.notified_decimal final_balance = new Data.notified_decimal();
        /// <summary>
        /// Most recent address first; after each successful lookup it holds no duplicates and at
        /// most ten entries, while the list loaded from file is taken as it is.
        /// </summary>
        ObservableCollection<string> addr_history = new ObservableCollection<string>();
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        Data.linechart_data lc_data = new Data.linechart_data(App.Lang["balance"], true);
        /// <summary>
        /// Static and reached only through the tuple argument, so it builds fresh collections
        /// instead of touching the view's, and RunWorkerCompleted later hands them to the view.
        /// </summary>
        static void DoWork(object s1, DoWorkEventArgs e1)
        {
            var args = e1.Argument as Tuple<BSV_single_addr_checker, string>;
            var view = args.Item1;
            var addr = args.Item2;
            ObservableCollection<Data.tx_item> txs = new ObservableCollection<Data.tx_item>();
            Data.notified_decimal notified_decimal = new Data.notified_decimal();
            // The saved maximum transaction count is divided by 50 before the call, so the default
            // "500" passes 10; a non-numeric setting counts as a failed lookup.
            var result = new Tuple<System.Collections.Generic.List<Data.tx_item>, bool, decimal>(null, false, 0);
            // Any exception from the call leaves this default result of null, false and 0, which
            // the flag check below treats as failure.
            try
            {
                // Integer division drops the remainder, so a setting of 520 also passes 10, and a
                // setting of 40 passes 0.
                result = Data.bitcoinsv.get_balance_history(addr, Convert.ToInt32(App.RegSettings["maxtrans_numbers", "500"])/50);
            }
            catch (Exception) { }
            if (result.Item2==true)
            {
                foreach(var i in result.Item1)
                {
                    txs.Add(i);
                }
                notified_decimal.myvalue = result.Item3;
            }
            // On failure this returns the empty collection and a zero balance together with the
            // false flag.
            e1.Result = new Tuple<ObservableCollection<Data.tx_item>, Data.notified_decimal, BSV_single_addr_checker, bool>(txs, notified_decimal, view, result.Item2);
        }

        static void RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var args = e1.Result as Tuple<ObservableCollection<Data.tx_item>, Data.notified_decimal, BSV_single_addr_checker, bool>;
            ObservableCollection<Data.tx_item> txs = args.Item1;
            Data.notified_decimal balance = args.Item2;
            BSV_single_addr_checker view = args.Item3;
            var ok = args.Item4;
            //清空原信息
            view.txs.Clear();
            // The old balance object is reset first, so on failure the label, which is still bound
            // to it, shows zero.
            view.final_balance.myvalue = 0;
            if (ok == true)
            {                
                //显示最新的信息
                view.final_balance = balance;
                // The balance object has just been replaced, so the label must be rebound to the
                // new instance.
                view.label1.DataContext = view.final_balance;
                view.txs = txs;
                view.dataGrid.ItemsSource = view.txs;
                //保存历史
                view.addr_history.Insert(0, view.comboBox.Text);
                // Distinct keeps the first occurrence, so looking up a known address moves it to
                // the front: [b, a] plus a becomes [a, b, a] and then [a, b].
                view.addr_history = new ObservableCollection<string>(view.addr_history.Distinct());
                view.comboBox.ItemsSource = view.addr_history;
                //删除超出10个的记录
                int extra_count = view.addr_history.Count - 10;
                if (extra_count > 0)
                {
                    for (int i=0; i< extra_count; i++)
                    {
                        view.addr_history.RemoveAt(view.addr_history.Count - 1);
                    }
                }
            }
            else
            {
                MessageBox.Show(App.Lang["error_getdata"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
            //显示数据
            view.lc_data.values.Clear();
            // This reads the worker's collection, which is empty after a failure, so the chart is
            // left cleared.
            foreach (var i in txs)
            {
                view.lc_data.values.Add(new Data.linechart_model(i.date, (double)i.balance));
            }
            var n = view.lc_data.values.Count;
            // A single transaction gets a copy one second later, so the series holds two points.
            if (n==1)
            {
                view.lc_data.values.Add(new Data.linechart_model(view.lc_data.values[n-1].DateTime.AddSeconds(1), view.lc_data.values[n - 1].Value));
            }

            // The overlay shown by button_Click is hidden only here, after both the success and
            // the failure paths.
            view.progressGrid.Visibility = Visibility.Collapsed;
        }
        public BSV_single_addr_checker()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);

            //设置数据源
            dataGrid.ItemsSource = txs;
            //设置字段名
            dataGrid.Columns[0].Header = App.Lang["date"];
            dataGrid.Columns[1].Header = App.Lang["amount"];
            dataGrid.Columns[2].Header = App.Lang["balance"];
            dataGrid.Columns[3].Header = App.Lang["confirm_num"];
            dataGrid.Columns[4].Header = App.Lang["fees"];
            dataGrid.Columns[5].Header = App.Lang["actionlist"];

            label1.DataContext = final_balance;
            chart.DataContext = lc_data;
            //获取已设置信息
            try
            {
                // A missing or unreadable file is ignored, and the empty history from the field
                // initializer is kept.
                var data = System.IO.File.ReadAllText(YLLibs.Global.ModulePath + "\\bsv_addr_history.json");
                addr_history = JsonConvert.DeserializeObject<ObservableCollection<string>>(data);
            }
            catch
            {

            }
            
            comboBox.ItemsSource = addr_history;
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);


            

        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            progressLabel.Content = App.Lang["please_wait_1"];
            progressGrid.Visibility = Visibility.Visible;
            // This control travels in the tuple because the static worker handlers have no
            // instance of their own.
            backgroundWorker.RunWorkerAsync(new Tuple<BSV_single_addr_checker, string>(this, comboBox.Text));
        }

        public void save_settings()
        {
            try
            {
                // The file written here is the one the constructor reads, and serialization or
                // write failures are silently ignored.
                var jsondata = JsonConvert.SerializeObject(addr_history);
                System.IO.File.WriteAllText(YLLibs.Global.ModulePath + "\\bsv_addr_history.json", jsondata);
            }
            catch
            {

            }
        }

        private void textBlock1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            YLLibs.Global.ShellOpen(App.url_cashaddr_converter);
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This opens whatever string is stored in the clicked TextBlock's Tag, and any
                // failure to start it is ignored.
                Process.Start((sender as TextBlock).Tag as string);
            }
            catch
            {

            }
        }
    }
}
