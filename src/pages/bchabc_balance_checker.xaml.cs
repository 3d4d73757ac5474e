/*
 * Looks up a bchabc address's balance and transaction history and shows them in a grid, a balance
 * label and a line chart. A click shows a progress overlay and starts a BackgroundWorker whose
 * static handlers receive this page in a tuple. The work handler fetches off the UI thread, and
 * the completion handler swaps in the results, redraws the chart and hides the overlay. Addresses
 * that were checked successfully are kept most recent first, at most ten, loaded from a JSON file
 * here and written back by save_settings.
 */
using CoinTracker.Data;
using LiveCharts;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using YLLibs;

namespace CoinTracker.pages
{
    public partial class bchabc_balance_checker : UserControl
    {
        ObservableCollection<tx_item> txs = new ObservableCollection<tx_item>();
        notified_decimal final_balance = new notified_decimal();
        ObservableCollection<string> addr_history = new ObservableCollection<string>();

        BackgroundWorker backgroundWorker = new BackgroundWorker();

        linechart_data lc_data = new linechart_data(App.Lang["balance"], true);

        public bchabc_balance_checker()
        {
            InitializeComponent();

            App.Lang.ReplaceWindowStrings(this);

            dataGrid.ItemsSource = txs;

            // Headers are set by index, so the grid must define at least six columns in this
            // order.
            dataGrid.Columns[0].Header = App.Lang["date"];
            dataGrid.Columns[1].Header = App.Lang["amount"];
            dataGrid.Columns[2].Header = App.Lang["balance"];
            dataGrid.Columns[3].Header = App.Lang["confirm_num"];
            dataGrid.Columns[4].Header = App.Lang["fees"];
            dataGrid.Columns[5].Header = App.Lang["actionlist"];

            label1.DataContext = final_balance;

            chart.DataContext = lc_data;

            // A missing or unreadable history file is ignored, and the empty list made with the
            // field is kept.
            try
            {
                string readText = File.ReadAllText(Global.ModulePath + "\\bchabc_addr_history.json");
                addr_history = JsonConvert.DeserializeObject<ObservableCollection<string>>(readText);
            }
            catch
            {

            }

            comboBox.ItemsSource = addr_history;

            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            progressLabel.Content = App.Lang["please_wait_1"];
            progressGrid.Visibility = Visibility.Visible;

            // The page goes along with the address so the static handlers can reach its fields and
            // controls.
            backgroundWorker.RunWorkerAsync(new Tuple<bchabc_balance_checker, string>(this, comboBox.Text));
        }

        static void BackgroundWorker_DoWork(object s1, DoWorkEventArgs e1)
        {
            var args = (e1.Argument as Tuple<bchabc_balance_checker, string>);
            var self = args.Item1;
            string addr = args.Item2;
            ObservableCollection<tx_item> new_txs = new ObservableCollection<tx_item>();

            notified_decimal new_final_balance = new notified_decimal();
            // The setting is a transaction count, and dividing by 50 turns it into what is passed
            // on. For example, the default 500 becomes 10.
            // A non-numeric setting counts as a failed lookup.
            var getdata = new Tuple<System.Collections.Generic.List<tx_item>, bool, decimal>(null, false, 0);
            try
            {
                getdata = bchabc.get_balance_history(addr, Convert.ToInt32(App.RegSettings["maxtrans_numbers", "500"]) / 50);
            }
            catch (Exception) { }

            // Item1 is read only when Item2 reports success, so the null default list is not
            // enumerated.
            if (getdata.Item2)
            {
                foreach (var tr in getdata.Item1)
                    new_txs.Add(tr);
                new_final_balance.myvalue = getdata.Item3;
            }
            // The success flag travels with the results; on failure the list is empty and the
            // balance zero.
            e1.Result = new Tuple<ObservableCollection<tx_item>, notified_decimal, bchabc_balance_checker, bool>(new_txs, new_final_balance, self, getdata.Item2);
        }

        static void BackgroundWorker_RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var args = (e1.Result as Tuple<ObservableCollection<tx_item>, notified_decimal, bchabc_balance_checker, bool>);
            var new_txs = args.Item1;
            var new_final_balance = args.Item2;
            var self = args.Item3;
            var success = args.Item4;

            // Clearing first means a failed lookup leaves an empty grid and a zero balance instead
            // of the previous address's data.
            self.txs.Clear();
            self.final_balance.myvalue = decimal.Zero;

            if (success)
            {
                // The fields now point at new objects, so the label and grid must be rebound or
                // they would keep showing the cleared ones.
                self.final_balance = new_final_balance;
                self.label1.DataContext = self.final_balance;

                self.txs = new_txs;
                self.dataGrid.ItemsSource = self.txs;

                // The address goes to the front and repeats are dropped, so rechecking one adds no
                // second copy; the new collection needs rebinding.
                self.addr_history.Insert(0, self.comboBox.Text);
                self.addr_history = new ObservableCollection<string>(self.addr_history.Distinct());
                self.comboBox.ItemsSource = self.addr_history;

                // Trims from the end to ten entries: with 12 entries rcnt is 2 and the last two
                // are removed.
                int rcnt = self.addr_history.Count - 10;
                if (rcnt > 0)
                {
                    for (int i = 0; i < rcnt; i++)
                    {
                        self.addr_history.RemoveAt(self.addr_history.Count - 1);
                    }
                }
            }
            else
                MessageBox.Show(App.Lang["error_getdata"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);


            // The series is refilled in place, so the chart's binding stays valid; after a failure
            // new_txs is empty and the chart goes blank.
            self.lc_data.values.Clear();
            foreach (var v in new_txs)
                self.lc_data.values.Add(new linechart_model(v.date, (double)v.balance));
            int reccount = self.lc_data.values.Count;
            // A lone record gets a copy one second later with the same value, giving the line two
            // points.
            if (reccount == 1)
            {
                self.lc_data.values.Add(new linechart_model(
                        self.lc_data.values[reccount - 1].DateTime.AddSeconds(1),
                        self.lc_data.values[reccount - 1].Value));
            }

            // The overlay shown on click is hidden only here, after the results are applied.
            self.progressGrid.Visibility = Visibility.Collapsed;
        }

        public void save_settings()
        {
            try
            {
                // Any serialization or write error is swallowed, so the history is simply not
                // saved.
                string json = JsonConvert.SerializeObject(addr_history);
                File.WriteAllText(Global.ModulePath + "\\bchabc_addr_history.json", json);
            }
            catch
            {

            }
        }

        private void textBlock1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ShellOpen(App.url_cashaddr_converter);
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Launches the string in the clicked TextBlock's Tag; a missing tag or failed
                // launch is ignored.
                Process.Start((sender as TextBlock).Tag as string);
            }
            catch { }
        }
    }
}
