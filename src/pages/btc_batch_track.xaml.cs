/*
 * Keeps named lists of addresses as text files in the btc_lists folder, fetches balance history
 * for every address in the current list, and shows the results in a grid, a total label and a
 * daily chart. The fetch button parses the text box into distinct addresses and hands them, with
 * the page, to a BackgroundWorker. DoWork fetches off the UI thread, ProgressChanged names the
 * address being read, and RunWorkerCompleted rebinds the grid, total and chart. Changing the combo
 * box selection writes the text box to the previous list's file and loads the newly selected one,
 * while the create and delete buttons add and remove both files and combo entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoinTracker.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;
using YLLibs;
using System.IO;

namespace CoinTracker.pages
{
    /// <summary>
    /// btc_batch_track.xaml 的交互逻辑
    /// </summary>
    public partial class btc_batch_track : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// List names shown in the combo box: file names from btc_lists without the .txt extension.
        /// </summary>
        ObservableCollection<string> list_files = new ObservableCollection<string>();
        /// <summary>
        /// Grid rows. RunWorkerCompleted replaces this reference with the worker's collection after
        /// a successful run, so the grid has to be rebound there.
        /// </summary>
        ObservableCollection<address_balance_info> addr_info_list = new ObservableCollection<address_balance_info>();
        linechart_data lc_data = new linechart_data(App.Lang["balance"], false);
        /// <summary>
        /// Summed balance bound to label1. RunWorkerCompleted resets it to 0 before each result is
        /// applied.
        /// </summary>
        notified_decimal final_balance = new notified_decimal();

        /// <summary>
        /// Configured in the constructor to report progress and not support cancellation. The
        /// handlers are static and reach the page through the tuples passed in.
        /// </summary>
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        public btc_batch_track()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);

            // Stops here in the designer, so the folder is not read and the worker is not wired at
            // design time.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            DirectoryInfo dir = new DirectoryInfo(Global.ModulePath + "\\btc_lists");
            foreach (var f in dir.GetFiles("*.txt"))
            {
                list_files.Add(Path.GetFileNameWithoutExtension(f.Name));
            }
            comboBox.ItemsSource = list_files;
            // Only .txt files present in the folder are listed, and "default" is the one
            // preselected.
            comboBox.SelectedItem = "default";

            chart.DataContext = lc_data;
            label1.DataContext = final_balance;
            dataGrid.ItemsSource = addr_info_list;
            // The eight columns are, in order, the address followed by balances from twelve months
            // back up to today.
            dataGrid.Columns[0].Header = App.Lang["address"];
            dataGrid.Columns[1].Header = App.Lang["before12m"];
            dataGrid.Columns[2].Header = App.Lang["before6m"];
            dataGrid.Columns[3].Header = App.Lang["before3m"];
            dataGrid.Columns[4].Header = App.Lang["before1m"];
            dataGrid.Columns[5].Header = App.Lang["before2w"];
            dataGrid.Columns[6].Header = App.Lang["before1w"];
            dataGrid.Columns[7].Header = App.Lang["today"];

            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        }
        /// <summary>
        /// Runs off the UI thread: it touches no controls and passes the page along in the tuples
        /// so the static handlers can reach it. Addresses whose lookup fails (Item2 false) are left
        /// out, so the result may hold fewer rows than addresses, and the run reports failure.
        /// </summary>
        static void DoWork(Object s1, System.ComponentModel.DoWorkEventArgs e1)
        {
            var worker = s1 as BackgroundWorker;

            var tp = e1.Argument as Tuple<btc_batch_track, List<string>>;
            var win = tp.Item1;
            var addrs = tp.Item2;
            // Built on the worker thread and handed back in e1.Result. Nothing bound to the UI is
            // touched here.
            ObservableCollection<address_balance_info> addr_info_list = new ObservableCollection<address_balance_info>();
            bool succeed = true;

            foreach (var addr in addrs)
            {
                // Reported before the lookup, so the label names the address currently being
                // fetched. The percentage is always 0.
                worker.ReportProgress(0, new Tuple<btc_batch_track, string>(win, addr));
                // The look-back length comes from the maxdays_numbers setting, with "365" as the
                // fallback. Addresses are fetched one at a time, in input order.
                var result = bitcoin.get_balance_history_by_days(addr, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
                if (result.Item2)
                {
                    address_balance_info abi = new address_balance_info();
                    abi.addr = addr;
                    abi.history = result.Item1;
                    addr_info_list.Add(abi);
                }
                else
                {
                    succeed = false;
                }
            }
            e1.Result = new Tuple<ObservableCollection<address_balance_info>, btc_batch_track, bool>(addr_info_list,
                win, succeed);
        }
        static void ProgressChanged(Object s1, ProgressChangedEventArgs e1)
        {
            Tuple<btc_batch_track, string> tp = e1.UserState as Tuple<btc_batch_track, string>;
            btc_batch_track win = tp.Item1;
            string addr = tp.Item2;
            win.progressLabel.Content = String.Format(App.Lang["read_info_wait"], addr);
        }
        static void RunWorkerCompleted(Object s1, RunWorkerCompletedEventArgs e1)
        {
            var tp = e1.Result as Tuple<ObservableCollection<address_balance_info>, btc_batch_track, bool>;
            var addr_info_list = tp.Item1;
            var win = tp.Item2;
            var succeed = tp.Item3;

            // Clearing the grid and zeroing the total first means a failed run leaves both empty
            // instead of showing stale data.
            win.addr_info_list.Clear();
            win.final_balance.myvalue = 0;

            if (succeed)
            {
                // Adds up the first history entry of each address; an address with an empty
                // history contributes nothing. For example, first balances of 0.5 and 1.2 give
                // 1.7.
                decimal sum = 0;
                foreach (var item in addr_info_list)
                {
                    if (item.history.Count > 0)
                    {
                        sum += item.history[0].balance;
                    }
                }
                win.final_balance.myvalue = sum;
                win.label1.DataContext = win.final_balance;
                win.addr_info_list = addr_info_list;
                // Rebinding is required because the grid still points at the collection that was
                // just cleared.
                win.dataGrid.ItemsSource = win.addr_info_list;
            }
            else
            {
                MessageBox.Show(App.Lang["error_getdata"],
                        App.Lang["AppName"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                        );
            }

            // The chart is rebuilt even after a failure, from the addresses that did succeed.
            DateTime now = DateTime.Now;
            win.lc_data.values.Clear();
            // Produces one point per day, maxdays_numbers in total. With 365, the dates run from
            // now back to now minus 364 days.
            for (int i = 0; i < Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]); i++)
            {
                decimal total = 0;
                foreach (var item in addr_info_list)
                {
                    decimal balance = 0;
                    if (item.history.Count > 0)
                    {
                        var now2 = DateTime.Now;
                        foreach (var item2 in item.history)
                        {
                            var d = item2.date;
                            // Takes the first entry, in stored order, that is more than i days
                            // old. For i = 30 and entries 2, 10 and 45 days old, it takes the
                            // 45-day balance. An address with no such entry adds 0 to that day's
                            // total.
                            if ((now2 - d).TotalDays > i)
                            {
                                balance = item2.balance;
                                break;
                            }
                        }
                    }
                    total += balance;
                }
                win.lc_data.values.Add(new linechart_model(now.AddDays(-i), (double) total));
            }
            int c = win.lc_data.values.Count;
            // When maxdays_numbers is 1, the lone point is repeated one second later so the series
            // holds two points to draw between. With 0 there are no points at all.
            if (c == 1)
            {
                win.lc_data.values.Add(new linechart_model(win.lc_data.values[c - 1].DateTime.AddSeconds(1),
                    win.lc_data.values[c - 1].Value));
            }

            // Hides the progress overlay that button_Click showed, whether or not the run
            // succeeded.
            win.progressGrid.Visibility = Visibility.Hidden;
        }


        private void button_Click(object sender, RoutedEventArgs e)
        {
            progressLabel.Content = App.Lang["please_wait_1"];
            progressGrid.Visibility = Visibility.Visible;

            List<string> addrs = new List<string>();
            // Addresses may be separated by line breaks or commas. Blank pieces are dropped after
            // trimming.
            string[] lines = textBox.Text.Split(new[] { '\r', '\n', ',' });
            foreach (var l in lines)
            {
                string addr = l.Trim();
                if (addr.Length > 0)
                {
                    addrs.Add(addr);
                }
            }

            // Distinct keeps the first occurrence in order. For example, "a, b", a new line, then
            // "a" yields [a, b].
            addrs = new List<string>(addrs.Distinct());
            backgroundWorker.RunWorkerAsync(new Tuple<btc_batch_track, List<string>>(this, addrs));
        }

        public void save_settings()
        {
            // Writes the text box to the selected list's file; write errors are shown.
            string fn = Global.ModulePath + "\\btc_lists\\" + comboBox.SelectedItem + ".txt";
            try
            {
                System.IO.File.WriteAllText(fn, textBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(App.Lang["failed_to_save_list"],
                    ex.Message),
                    App.Lang["AppName"],
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                    );
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's inputname becomes the file name directly.
            var w = new windows.enter_listname();
            if (w.ShowDialog() == true)
            {
                try
                {
                    string path = Global.ModulePath + "\\btc_lists\\" + w.inputname + ".txt";
                    // An existing name is refused, so an existing list's file is never overwritten
                    // with an empty one.
                    if (!File.Exists(path))
                    {
                        File.WriteAllText(path, "");
                        // The new name goes to the top of the combo box and is then selected.
                        list_files.Insert(0, w.inputname);
                        comboBox.SelectedItem = w.inputname;
                    }
                    else
                    {
                        MessageBox.Show(App.Lang["listname_already_exist"],
                            App.Lang["AppName"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                            );
                    }
                }
                catch
                {
                    MessageBox.Show(App.Lang["failed_to_create_listname"],
                        App.Lang["AppName"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                        );
                }
            }
        }

        private void button1_Copy_Click(object sender, RoutedEventArgs e)
        {
            // The default list is protected because the page falls back to it on start and after a
            // delete. Nothing selected means there is no list to delete.
            if (comboBox.SelectedItem == null) return;
            // The comparison ignores case, so "Default" is protected too.
            if (String.Compare(comboBox.SelectedItem.ToString(), "default", true) == 0)
            {
                MessageBox.Show(App.Lang["cannot_del_default_list"],
                        App.Lang["AppName"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                        );
            }
            else
            {
                if (MessageBox.Show(String.Format(App.Lang["confirm_remove_list"],
                comboBox.Text),
                App.Lang["AppName"],
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question
                ) == MessageBoxResult.OK)
                {
                    try
                    {
                        // The path is built from the combo box text, the same name that the
                        // confirmation message shows.
                        string path = Global.ModulePath + "\\btc_lists\\" + comboBox.Text + ".txt";
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                            list_files.Remove(comboBox.Text);
                            // Removing the entry also changes the selection. Selecting "default"
                            // afterwards loads that list.
                            comboBox.SelectedItem = "default";
                        }
                        else
                        {
                            MessageBox.Show(App.Lang["list_doesnot_exist"],
                                App.Lang["AppName"],
                                MessageBoxButton.OK,
                                MessageBoxImage.Error
                                );
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(String.Format(App.Lang["failed_to_remove_list"],
                            ex.Message),
                            App.Lang["AppName"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                            );
                    }
                }
            }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Empty strings stand for "no previous list" and "no new list".
            string removed = "";
            if (e.RemovedItems.Count > 0)
            {
                removed = e.RemovedItems[0] as string;
            }
            string selected = "";
            if (e.AddedItems.Count > 0)
            {
                selected = e.AddedItems[0] as string;
            }

            // The Contains check skips the save when the previous list was just deleted and
            // removed from list_files, so a deleted file is not written again.
            if (removed.Length > 0 && comboBox.Items.Contains(removed))
            {
                string filepath1 = Global.ModulePath + "\\btc_lists\\" + removed + ".txt";
                try
                {
                    System.IO.File.WriteAllText(filepath1, textBox.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format(App.Lang["failed_to_save_list"],
                        ex.Message),
                        App.Lang["AppName"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                        );
                }
            }

            // Loads the newly selected list. If reading fails, the text box keeps its current
            // text.
            if (selected.Length > 0)
            {
                string filepath2 = Global.ModulePath + "\\btc_lists\\" + selected + ".txt";
                try
                {
                    string s1 = System.IO.File.ReadAllText(filepath2);
                    textBox.Text = s1;
                }
                catch { }
            }
        }
    }
}
