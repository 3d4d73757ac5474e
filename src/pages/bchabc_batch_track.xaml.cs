/*
 * Tracks the combined balance of a user-edited list of addresses across a range of days. Each list
 * is a text file under the bch_lists folder and the combo box names them. Changing the selection
 * saves the text box to the previous file and loads the next one, while button1_Click creates list
 * files and button1_Copy_Click deletes them. button_Click parses the text box into unique
 * addresses and starts the worker. DoWork fetches each address's history through
 * Data.bchabc.get_balance_history_by_days, ProgressChanged names the address being read, and
 * RunWorkerCompleted sums the current balances into the label and builds a daily total series for
 * the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CoinTracker.pages
{
    /// <summary>
    /// bchabc_batch_track.xaml 的交互逻辑
    /// </summary>
    public partial class bchabc_batch_track : UserControl
    {
        /// <summary>
        /// Names of the list files without extension; each name maps to bch_lists\&lt;name&gt;.txt
        /// under the module path.
        /// </summary>
        ObservableCollection<string> list_files = new ObservableCollection<string>();
        /// <summary>
        /// After a successful run RunWorkerCompleted replaces this collection with the worker's,
        /// which is why the grid is rebound there.
        /// </summary>
        ObservableCollection<Data.address_balance_info> addr_info_list = new ObservableCollection<Data.address_balance_info>();
        Data.linechart_data lc_data = new Data.linechart_data(App.Lang["balance"], false);
        Data.notified_decimal final_balance = new Data.notified_decimal();
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        public bchabc_batch_track()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);
            
            // In the designer the constructor stops here, before it touches the file system or
            // wires up the worker.
            if (DesignerProperties.GetIsInDesignMode(this) == true)
            {
                return;
            }

            //读取所有文件
            var batchlistsfolder = new DirectoryInfo(YLLibs.Global.ModulePath + "\\bch_lists");
            foreach (var i in batchlistsfolder.GetFiles("*.txt"))
            {
                list_files.Add(Path.GetFileNameWithoutExtension(i.Name));
            }
            comboBox.ItemsSource = list_files;
            // Selecting default raises comboBox_SelectionChanged, which loads that list's text
            // into the text box.
            comboBox.SelectedItem = "default";

            chart.DataContext = lc_data;       

            label1.DataContext = final_balance;

            //设置数据源
            dataGrid.ItemsSource = addr_info_list;
            //设置字段名
            dataGrid.Columns[0].Header = App.Lang["address"];
            dataGrid.Columns[1].Header = App.Lang["before12m"];
            dataGrid.Columns[2].Header = App.Lang["before6m"];
            dataGrid.Columns[3].Header = App.Lang["before3m"];
            dataGrid.Columns[4].Header = App.Lang["before1m"];
            dataGrid.Columns[5].Header = App.Lang["before2w"];
            dataGrid.Columns[6].Header = App.Lang["before1w"];
            dataGrid.Columns[7].Header = App.Lang["today"];


            backgroundWorker.WorkerSupportsCancellation = false;
            // Progress reporting is turned on so that ProgressChanged can name each address as it
            // is fetched.
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        }
        /// <summary>
        /// Addresses are fetched one after another on the worker thread; one whose lookup fails is
        /// left out instead of stopping the batch, and the run reports failure.
        /// </summary>
        static void DoWork(object s1, DoWorkEventArgs e1)
        {
            var args = e1.Argument as Tuple<bchabc_batch_track, List<string>>;
            var view = args.Item1;
            var addrlist = args.Item2;
            var worker = s1 as BackgroundWorker;
            ObservableCollection<Data.address_balance_info> history_list = new ObservableCollection<Data.address_balance_info>();
            bool ok = true;
            foreach (var i in addrlist)
            {
                // Progress is reported before the fetch, so the label names the address currently
                // being read rather than the last one finished.
                worker.ReportProgress(0, new Tuple<bchabc_batch_track, string>(view, i));
                // Every address asks for the same number of days, taken from the maxdays_numbers
                // setting with 365 as the default.
                var result = Data.bchabc.get_balance_history_by_days(i, Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]));
                if (result.Item2 == true)
                {
                    Data.address_balance_info ai = new Data.address_balance_info();
                    ai.addr = i;
                    ai.history = result.Item1;
                    history_list.Add(ai);
                }
                else
                {
                    ok = false;
                }
            }
            e1.Result = new Tuple<ObservableCollection<Data.address_balance_info>, bchabc_batch_track, bool>(history_list, view, ok);
        }
        static void ProgressChanged(object s1, ProgressChangedEventArgs e1)
        {
            // This runs on the UI thread, so it can set the label directly; the percentage
            // argument is always 0 and is not read.
            var args = e1.UserState as Tuple<bchabc_batch_track, string>;
            var view = args.Item1;
            var currdata = args.Item2;
            view.progressLabel.Content = string.Format(App.Lang["read_info_wait"], currdata);
        }
        
        static void RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            var args = e1.Result as Tuple<ObservableCollection<Data.address_balance_info>, bchabc_batch_track, bool>;
            var history_list = args.Item1;
            var view = args.Item2;
            bool ok = args.Item3;
            //清空原信息
            view.addr_info_list.Clear();
            // The old balance object is reset first, so on failure the label, still bound to it,
            // shows zero.
            view.final_balance.myvalue = 0;
            if (ok == true)
            {
                //更新最新的余额
                decimal balance = 0;
                // history[0] is taken as each address's current balance, and addresses with no
                // entries add nothing to the total.
                foreach(var k in history_list)
                {
                    if (k.history.Count>0)
                    {
                        balance += k.history[0].balance;
                    }                    
                }
                view.final_balance.myvalue = balance;
                view.label1.DataContext = view.final_balance;
                // The worker's collection replaces the view's, so the grid must be pointed at the
                // new instance.
                view.addr_info_list = history_list;
                view.dataGrid.ItemsSource = view.addr_info_list;            
            }
            else
            {
                MessageBox.Show(App.Lang["error_getdata"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
            }

            //统计总额
            DateTime currdt = DateTime.Now;
            // The chart is rebuilt from the worker's results even after a failure, so the
            // addresses that did succeed are still charted.
            view.lc_data.values.Clear();

            // One total is built per day counting back from now. For day i, each address
            // contributes the balance of the first history entry it meets that is more than i days
            // old, or 0 if none is that old. For example, with entries listed as 10 then 40 days
            // old, days 0 to 9 take the first entry, days 10 to 39 take the second, and later days
            // take 0.
            for (int i=0; i< Convert.ToInt32(App.RegSettings["maxdays_numbers", "365"]); i++)
            {
                decimal total_balance = 0;
                foreach (var k in history_list)
                {
                    decimal currbalance = 0;
                    if (k.history.Count > 0)
                    {
                        DateTime dt = DateTime.Now;                        
                        foreach(var kk in k.history)
                        {
                            DateTime dtt = kk.date;
                            if ((dt - dtt).TotalDays >i)
                            {
                                currbalance = kk.balance;
                                break;
                            }
                        }
                    }              
                    total_balance += currbalance;
                }
                // Points are added newest first, each dated today minus i days.
                view.lc_data.values.Add(new Data.linechart_model(currdt.AddDays(-i), (double)total_balance));
            }
            var n = view.lc_data.values.Count;
            // n is 1 only when the day count is 1; the copy one second later gives the series two
            // points.
            if (n == 1)
            {
                view.lc_data.values.Add(new Data.linechart_model(view.lc_data.values[n - 1].DateTime.AddSeconds(1), view.lc_data.values[n - 1].Value));
            }
            view.progressGrid.Visibility = Visibility.Collapsed;
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            progressLabel.Content = App.Lang["please_wait_1"];
            progressGrid.Visibility = Visibility.Visible;
            // Addresses can be separated by line breaks or commas. For example, "a, b\r\n\r\na"
            // gives a and b once each after trimming, dropping empty pieces and applying Distinct,
            // which keeps first-seen order. An empty box starts the worker with no addresses,
            // which leaves a zero total.
            var lines = textBox.Text.Split('\r', '\n', ',');
            List<string> addrlist = new List<string>();            
            foreach(var i in lines)
            {
                string s = i.Trim();
                if (s.Length>0)
                {
                    addrlist.Add(s);
                }
            }
            addrlist = new List<string>(addrlist.Distinct());
            backgroundWorker.RunWorkerAsync(new Tuple<bchabc_batch_track, List<string>>(this, addrlist));
        }
        public void save_settings()
        {
            // Writes the text box to the selected list's file; a null selection concatenates as an
            // empty string, which gives a file named .txt.
            string filepath = YLLibs.Global.ModulePath + "\\bch_lists\\" + comboBox.SelectedItem + ".txt";
            try
            {
                File.WriteAllText(filepath, textBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(App.Lang["failed_to_save_list"], ex.Message), App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            windows.enter_listname enter_listname = new windows.enter_listname();
            if (enter_listname.ShowDialog()==true)
            {
                try
                {
                    string filepath = YLLibs.Global.ModulePath + "\\bch_lists\\" + enter_listname.inputname + ".txt";
                    // An existing file is never overwritten; the name is rejected instead. A name
                    // the file system refuses makes the write throw, and the catch below handles
                    // it.
                    if (File.Exists(filepath) == false)
                    {
                        File.WriteAllText(filepath, "");
                        // Inserting the name at the top and selecting it saves the current text to
                        // the previously selected list and then loads the new, empty file.
                        list_files.Insert(0, enter_listname.inputname);
                        comboBox.SelectedItem = enter_listname.inputname;
                    }
                    else
                    {
                        MessageBox.Show(App.Lang["listname_already_exist"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                  }
                catch
                {
                    MessageBox.Show(App.Lang["failed_to_create_listname"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                }
                
            }
        }

        private void button1_Copy_Click(object sender, RoutedEventArgs e)
        {
            // "default" cannot be deleted whatever its letter case; with nothing selected there is
            // no list to delete.
            if (comboBox.SelectedItem == null) return;
            if (String.Compare(comboBox.SelectedItem.ToString(), "default", true) == 0)
            {
                MessageBox.Show(App.Lang["cannot_del_default_list"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The confirmation and the path use comboBox.Text, the displayed name, while the
            // default check above uses SelectedItem.
            if (MessageBox.Show(string.Format(App.Lang["confirm_remove_list"], comboBox.Text), App.Lang["AppName"], MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    string filepath = YLLibs.Global.ModulePath + "\\bch_lists\\" + comboBox.Text + ".txt";
                    if (File.Exists(filepath) == true)
                    {
                        File.Delete(filepath);
                        // Removing the selected name clears the selection. The Contains check in
                        // comboBox_SelectionChanged then stops the deleted file from being written
                        // back, and selecting default afterwards loads that list.
                        list_files.Remove(comboBox.Text);
                        comboBox.SelectedItem = "default";
                    }
                    else
                    {
                        MessageBox.Show(App.Lang["list_doesnot_exist"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch(Exception ee)
                {
                    MessageBox.Show(string.Format(App.Lang["failed_to_remove_list"], ee.Message), App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Either side can be empty, because the first selection has no removed item and a
            // cleared selection has no added one.
            string removeditem = "";
            if (e.RemovedItems.Count>0)
            {
                removeditem = e.RemovedItems[0] as string;
            }

            string addeditem = "";
            if (e.AddedItems.Count > 0)
            {
                addeditem = e.AddedItems[0] as string;
            }

            //保存旧的
            if (removeditem.Length > 0 && comboBox.Items.Contains(removeditem))
            {
                string filepath = YLLibs.Global.ModulePath + "\\bch_lists\\" + removeditem + ".txt";
                try
                {
                    File.WriteAllText(filepath, textBox.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(App.Lang["failed_to_save_list"], ex.Message), App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            //加载列表内容
            if (addeditem.Length > 0)
            {

                string filepath = YLLibs.Global.ModulePath + "\\bch_lists\\" + addeditem + ".txt";
                try
                {
                    // If reading fails, the text box keeps whatever text it already had.
                    string data = File.ReadAllText(filepath);
                    textBox.Text = data;
                }
                catch
                {

                }
            }
        }
    }
}
