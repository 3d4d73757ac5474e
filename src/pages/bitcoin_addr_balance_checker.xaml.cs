/*
 * Checks a Bitcoin address by calling bitcoin.get_balance_history on a BackgroundWorker and shows
 * the transactions, final balance and a balance-over-time chart. The static work and completion
 * handlers get this page through a tuple, since they are not instance methods. The completion
 * handler runs after the fetch, replaces the grid and label data, refills the chart and hides the
 * progress overlay that the click made visible. A list of up to ten recently checked addresses
 * feeds the combo box; it is loaded from a JSON file in the constructor and saved by
 * save_settings.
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
using YLLibs;

namespace CoinTracker.pages
{
    public partial class bitcoin_addr_balance_checker : UserControl
    {
        ObservableCollection<tx_item> txs = new ObservableCollection<tx_item>();
        notified_decimal final_balance = new notified_decimal();
        ObservableCollection<string> addr_history = new ObservableCollection<string>();

        BackgroundWorker backgroundWorker = new BackgroundWorker();

        linechart_data lc_data = new linechart_data(App.Lang["balance"], true);

        public bitcoin_addr_balance_checker()
        {
            InitializeComponent();

            App.Lang.ReplaceWindowStrings(this);

            dataGrid.ItemsSource = txs;

            // Column order matters: six headers are assigned by position.
            dataGrid.Columns[0].Header = App.Lang["date"];
            dataGrid.Columns[1].Header = App.Lang["amount"];
            dataGrid.Columns[2].Header = App.Lang["balance"];
            dataGrid.Columns[3].Header = App.Lang["confirm_num"];
            dataGrid.Columns[4].Header = App.Lang["fees"];
            dataGrid.Columns[5].Header = App.Lang["actionlist"];

            label1.DataContext = final_balance;

            chart.DataContext = lc_data;

            // If the file is absent or cannot be parsed, the combo box starts with an empty
            // history.
            try
            {
                string readText = File.ReadAllText(Global.ModulePath + "\\btc_addr_history.json");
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

            // The combo box text is read now, on the UI thread, and passed in with the page.
            backgroundWorker.RunWorkerAsync(new Tuple<bitcoin_addr_balance_checker, string>(this, comboBox.Text));
        }

        static void BackgroundWorker_DoWork(object s1, DoWorkEventArgs e1)
        {
            var args = (e1.Argument as Tuple<bitcoin_addr_balance_checker, string>);
            var self = args.Item1;
            string addr = args.Item2;
            ObservableCollection<tx_item> new_txs = new ObservableCollection<tx_item>();

            notified_decimal new_final_balance = new notified_decimal();
            // The transaction-count setting divided by 50. The default 500 gives 10.
            // A non-numeric setting counts as a failed lookup.
            var getdata = new Tuple<System.Collections.Generic.List<tx_item>, bool, decimal>(null, false, 0);
            try
            {
                getdata = bitcoin.get_balance_history(addr, Convert.ToInt32(App.RegSettings["maxtrans_numbers", "500"]) / 50);
            }
            catch (Exception) { }

            // A false flag skips the list, which may still be the null default.
            if (getdata.Item2)
            {
                foreach (var tr in getdata.Item1)
                    new_txs.Add(tr);
                new_final_balance.myvalue = getdata.Item3;
            }
            e1.Result = new Tuple<ObservableCollection<tx_item>, notified_decimal, bitcoin_addr_balance_checker, bool>(new_txs, new_final_balance, self, getdata.Item2);
        }

        static void BackgroundWorker_RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var args = (e1.Result as Tuple<ObservableCollection<tx_item>, notified_decimal, bitcoin_addr_balance_checker, bool>);
            var new_txs = args.Item1;
            var new_final_balance = args.Item2;
            var self = args.Item3;
            var success = args.Item4;

            // Resetting before the success check makes a failed lookup show no rows and a zero
            // balance.
            self.txs.Clear();
            self.final_balance.myvalue = decimal.Zero;

            if (success)
            {
                // Because new objects replace the fields, the label's DataContext and the grid's
                // ItemsSource must be set again.
                self.final_balance = new_final_balance;
                self.label1.DataContext = self.final_balance;

                self.txs = new_txs;
                self.dataGrid.ItemsSource = self.txs;

                // Inserting at index 0 then removing repeats keeps the just-checked address once
                // in the history.
                self.addr_history.Insert(0, self.comboBox.Text);
                self.addr_history = new ObservableCollection<string>(self.addr_history.Distinct());
                self.comboBox.ItemsSource = self.addr_history;

                // Example: 11 entries give rcnt 1, so the last entry is removed and ten remain.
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


            // The same series object is reused so the chart binding holds; on failure it ends up
            // empty.
            self.lc_data.values.Clear();
            foreach (var v in new_txs)
                self.lc_data.values.Add(new linechart_model(v.date, (double)v.balance));
            int reccount = self.lc_data.values.Count;
            // With one record a second point one second later at the same value is added so a line
            // can be drawn.
            if (reccount == 1)
            {
                self.lc_data.values.Add(new linechart_model(
                        self.lc_data.values[reccount - 1].DateTime.AddSeconds(1),
                        self.lc_data.values[reccount - 1].Value));
            }

            self.progressGrid.Visibility = Visibility.Collapsed;
        }


        public void save_settings()
        {
            // Save failures are ignored without notice.
            try
            {
                string json = JsonConvert.SerializeObject(addr_history);
                File.WriteAllText(Global.ModulePath + "\\btc_addr_history.json", json);
            }
            catch
            {

            }
        }

        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The Tag string is passed to Process.Start; errors, including a null tag, are
                // swallowed.
                Process.Start((sender as TextBlock).Tag as string);
            }
            catch { }
        }
    }
}
