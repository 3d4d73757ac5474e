/*
 * Keeps named address lists as text files in a bsv_lists folder, looks up each address's balance
 * history through bitcoinsv.get_balance_history_by_days on a BackgroundWorker, and shows the
 * results in a grid, a total-balance label and a summed daily line chart. The check button parses
 * the textbox into unique addresses and hands them, with the page itself, to the worker. DoWork
 * builds a fresh collection off the UI thread, ProgressChanged updates the wait label, and
 * RunWorkerCompleted moves the results into the page's fields and hides the progress overlay.
 * Changing the combo box selection saves the textbox into the previous list file before loading
 * the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using YLLibs;
using System.Collections.ObjectModel;
using LiveCharts;
using LiveCharts.Wpf;
using CoinTracker.Data;
using System.ComponentModel;
using Newtonsoft.Json;
using System.IO;

namespace CoinTracker.pages
{
    /// <summary>
    /// BSV_batch_addr_checker.xaml 的交互逻辑
    /// </summary>
    public partial class BSV_batch_addr_checker : UserControl
    {
        /// <summary>
        /// List names are the .txt file names with the extension removed; creating a list inserts
        /// its name at the front and deleting a list removes it.
        /// </summary>
        ObservableCollection<string> list_files = new ObservableCollection<string>();

        /// <summary>
        /// RunWorkerCompleted replaces this reference with the worker's collection, so the grid's
        /// ItemsSource has to be bound again after each run.
        /// </summary>
        ObservableCollection<address_balance_info> addr_info_list = new ObservableCollection<address_balance_info>();
        /// <summary>
        /// Holds one chart point per day, counting back from now.
        /// </summary>
        linechart_data lc_data = new linechart_data(App.Lang["balance"], false);

        /// <summary>
        /// Sum of each address's newest balance, shown through label1's DataContext.
        /// </summary>
        notified_decimal final_balance = new notified_decimal();

        /// <summary>
        /// Cancellation is off, so a run always goes through the whole address list.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        public BSV_batch_addr_checker()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);

            // In the designer, stop before reading the lists folder and wiring the worker.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // The folder must exist under Global.ModulePath, or GetFiles throws
            // DirectoryNotFoundException.
            DirectoryInfo di = new DirectoryInfo(Global.ModulePath + "\\bsv_lists");
            FileInfo[] fileList = di.GetFiles("*.txt");
            foreach (FileInfo fi in fileList)
            {
                list_files.Add(System.IO.Path.GetFileNameWithoutExtension(fi.Name));
            }

            this.comboBox.ItemsSource = list_files;
            // If no default.txt was found, "default" is not an item, so the selection stays null.
            this.comboBox.SelectedItem = "default";

            this.chart.DataContext = lc_data;
            this.label1.DataContext = final_balance;

            this.dataGrid.ItemsSource = addr_info_list;
            // Headers are set by index, oldest period first, so the grid needs at least eight
            // columns.
            this.dataGrid.Columns[0].Header = App.Lang["address"];
            this.dataGrid.Columns[1].Header = App.Lang["before12m"];
            this.dataGrid.Columns[2].Header = App.Lang["before6m"];
            this.dataGrid.Columns[3].Header = App.Lang["before3m"];
            this.dataGrid.Columns[4].Header = App.Lang["before1m"];
            this.dataGrid.Columns[5].Header = App.Lang["before2w"];
            this.dataGrid.Columns[6].Header = App.Lang["before1w"];
            this.dataGrid.Columns[7].Header = App.Lang["today"];

            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += ProgressChanged;
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
        }

        /// <summary>
        /// Static, so the page comes in through the argument tuple; this method only builds a new
        /// collection and never touches UI elements.
        /// </summary>
        private static void DoWork(object s1, DoWorkEventArgs e1)
        {
            var worker = s1 as BackgroundWorker;
            var info = e1.Argument as Tuple<BSV_batch_addr_checker, List<string>>;
            var parent_page = info.Item1;
            var list = info.Item2;

            var addr_info_list = new ObservableCollection<address_balance_info>();
            var all_ok = true;

            foreach (var addr in list)
            {
                // The percentage is always 0; only the user state is used, and it carries the page
                // so the static handler can reach its label.
                worker.ReportProgress(0, new Tuple<BSV_batch_addr_checker, string>(parent_page, addr));

                // The day count comes from the maxdays_numbers setting, defaulting to "365", and
                // is read again for each address.
                var tuple = bitcoinsv.get_balance_history_by_days(addr, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
                var ok = tuple.Item2;

                // Addresses whose lookup fails are left out, and the run as a whole reports
                // failure.
                if (ok)
                {
                    var addr_info = new address_balance_info() { addr = addr, history = tuple.Item1 };
                    addr_info_list.Add(addr_info);
                }
                else
                    all_ok = false;
            }

            // The page travels back in the result so the static completion handler can update it.
            e1.Result = new Tuple<ObservableCollection<address_balance_info>, BSV_batch_addr_checker, bool>(addr_info_list, parent_page, all_ok);
        }

        private static void ProgressChanged(object s1, ProgressChangedEventArgs e1)
        {
            var state = e1.UserState as Tuple<BSV_batch_addr_checker, string>;
            var parent_page = state.Item1;
            var addr = state.Item2;

            parent_page.progressLabel.Content = string.Format(App.Lang["read_info_wait"], addr);
        }

        private static void RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var info = e1.Result as Tuple<ObservableCollection<address_balance_info>, BSV_batch_addr_checker, bool>;
            var addr_info_list = info.Item1;
            var parent_page = info.Item2;
            var ok = info.Item3;

            // The grid and total are cleared first, so a run with any failed lookup ends with an
            // empty grid and a zero total.
            parent_page.addr_info_list.Clear();
            parent_page.final_balance.myvalue = 0;
            if (ok)
            {
                decimal final_balance = 0;
                foreach (var addr_info in addr_info_list)
                {
                    // Index 0 is treated as the newest entry, matching the chart loop below that
                    // scans each history from the front; an empty history adds nothing.
                    if (addr_info.history.Count > 0)
                        final_balance += addr_info.history[0].balance;
                }
                parent_page.final_balance.myvalue = final_balance;
                parent_page.label1.DataContext = parent_page.final_balance;

                // The field now points at the worker's collection, so the grid is rebound to it.
                parent_page.addr_info_list = addr_info_list;
                parent_page.dataGrid.ItemsSource = parent_page.addr_info_list;
            }
            else
                MessageBox.Show(App.Lang["error_getdata"], App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);

            // The chart is rebuilt whether or not every lookup succeeded, using only the addresses
            // whose lookups succeeded.
            var now = DateTime.Now;
            parent_page.lc_data.values.Clear();
            // Point i is dated now minus i days, so the default of 365 gives 365 points running
            // from today back.
            for (int i = 0; i < Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]); i++)
            {
                decimal balance = 0;
                foreach (var addr_info in addr_info_list)
                {
                    decimal addr_balance = 0;
                    if (addr_info.history.Count > 0)
                    {
                        var dateNow = DateTime.Now;
                        foreach (var item in addr_info.history)
                        {
                            var date = item.date;
                            // An address's balance for day i comes from the first history entry
                            // more than i days old, and the check is strict: for i = 0 an entry 3
                            // hours old (0.125 days) counts, but for i = 1 the entry must be over
                            // 24 hours old. With no entry that old, the address adds 0.
                            if ((dateNow - date).TotalDays > i)
                            {
                                addr_balance = item.balance;
                                break;
                            }
                        }
                    }
                    balance += addr_balance;
                }
                parent_page.lc_data.values.Add(new linechart_model(now.AddDays(-i), (double)balance));
            }

            int cnt = parent_page.lc_data.values.Count;
            // With a maxdays_numbers of 1 there is only one point, so a copy is added one second
            // later to give the chart two points; a setting of 0 or below leaves the chart empty.
            if (cnt == 1)
            {
                parent_page.lc_data.values.Add(new linechart_model(parent_page.lc_data.values[cnt - 1].DateTime.AddSeconds(1), parent_page.lc_data.values[cnt - 1].Value));
            }

            // The overlay is hidden on both success and failure.
            parent_page.progressGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.progressLabel.Content = App.Lang["please_wait_1"];
            this.progressGrid.Visibility = System.Windows.Visibility.Visible;

            List<string> list = new List<string>();

            // Splitting on CR, LF and comma accepts one address per line, comma-separated
            // addresses, or a mix; trimmed empty pieces are dropped.
            var inputLines = textBox.Text.Split(new[] { '\r', '\n', ',' });
            foreach (string inputLine in inputLines)
            {
                var temp = inputLine.Trim();
                if (temp.Length > 0)
                    list.Add(temp);
            }

            // Distinct is case-sensitive and keeps the first occurrence of each address in input
            // order.
            list = list.Distinct().ToList();

            // The page itself is passed so the static worker handlers can reach its fields.
            backgroundWorker.RunWorkerAsync(new Tuple<BSV_batch_addr_checker, List<string>>(this, list));
        }

        public void save_settings()
        {
            // Writes the textbox into the currently selected list file, and tells of any I/O error.
            string file_name = Global.ModulePath + "\\bsv_lists\\" + comboBox.SelectedItem + ".txt";
            try
            {
                File.WriteAllText(file_name, textBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(App.Lang["failed_to_save_list"], ex.Message), App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            windows.enter_listname win = new windows.enter_listname();
            var result = win.ShowDialog();
            if (result != null && result.Value == true)
            {
                try
                {
                    var filename = Global.ModulePath + "\\bsv_lists\\" + win.inputname + ".txt";
                    // An existing name is refused rather than overwritten.
                    if (!File.Exists(filename))
                    {
                        File.WriteAllText(filename, "");
                        // Selecting the new name saves the current text into the previous list and
                        // loads the empty new file through comboBox_SelectionChanged.
                        list_files.Insert(0, win.inputname);
                        this.comboBox.SelectedItem = win.inputname;
                    }
                    else
                    {
                        MessageBox.Show(App.Lang["listname_already_exist"], App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch
                {
                    MessageBox.Show(App.Lang["failed_to_create_listname"], App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void button1_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Nothing selected means there is no list to delete.
            if (comboBox.SelectedItem == null) return;
            // The comparison ignores case, so "Default" is protected too.
            if (String.Compare(comboBox.SelectedItem.ToString(), "default", true) == 0)
            {
                MessageBox.Show(App.Lang["cannot_del_default_list"], App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show(string.Format(App.Lang["confirm_remove_list"], comboBox.Text), App.Lang["AppName"], MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    var filename = Global.ModulePath + "\\bsv_lists\\" + comboBox.Text + ".txt";
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                        // Removing the selected name first clears the selection; the selection
                        // handler then finds the name gone from Items and does not write the
                        // textbox back into the deleted file. Selecting "default" afterwards loads
                        // that list.
                        list_files.Remove(comboBox.Text);
                        this.comboBox.SelectedItem = "default";
                    }
                    else
                    {
                        MessageBox.Show(App.Lang["list_doesnot_exist"], App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(App.Lang["failed_to_remove_list"], ex.Message), App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Both values start as "" so the Length checks below work when an event has no removed
            // or added item.
            var item_removed = "";
            if(e.RemovedItems.Count > 0)
            {
                item_removed = e.RemovedItems[0] as string;
            }
            var item_added = "";
            if (e.AddedItems.Count > 0)
            {
                item_added = e.AddedItems[0] as string;
            }

            // The Contains check skips saving when the old item was just removed from the list,
            // such as after a delete.
            if (item_removed.Length > 0 && comboBox.Items.Contains(item_removed))
            {
                var file_name = Global.ModulePath + "\\bsv_lists\\" + item_removed + ".txt";
                try
                {
                    File.WriteAllText(file_name, textBox.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(App.Lang["failed_to_save_list"], ex.Message), App.Lang["AppName"], System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            if (item_added.Length > 0)
            {
                var file_name = Global.ModulePath + "\\bsv_lists\\" + item_added + ".txt";
                try
                {
                    // A read failure is ignored and leaves the textbox showing its previous text.
                    var text = File.ReadAllText(file_name);
                    textBox.Text = text;
                }
                catch { }
            }
        }
    }
}
