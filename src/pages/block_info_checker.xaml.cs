/*
 * Lets the user pick a date range and shows, in three grids, the block history that `bitcoinsv`,
 * `bchabc` and `bitcoin` return for that range. The constructor binds the three collections to
 * `dataGrid1`–`dataGrid3` and `label3`–`label5`, and wires the background worker. The check button
 * validates the range, shows the progress overlay and starts the worker with a tuple holding the
 * page and both dates. The static `DoWork` fetches off the UI thread into new collections.
 * `RunWorkerCompleted` then swaps them into the page fields, rebinds the grids and labels, and
 * hides the overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CoinTracker.Data;


namespace CoinTracker.pages
{
    public partial class block_info_checker : UserControl
    {
        /// <summary>
        /// These three fields are what the grids and labels are bound to. `RunWorkerCompleted`
        /// replaces the references, so any new binding to them must also be reset there.
        /// </summary>
        ObservableCollection<block_item> bsv_blocks = new ObservableCollection<block_item>();
        ObservableCollection<block_item> bch_blocks = new ObservableCollection<block_item>();
        ObservableCollection<block_item> btc_blocks = new ObservableCollection<block_item>();

        public block_info_checker()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);
            // The default range covers the 24 hours ending now.
            dt_picker_from.SelectedDate = DateTime.Now.AddDays(-1.0);
            dt_picker_to.SelectedDate = DateTime.Now;

            dataGrid1.ItemsSource = bsv_blocks;
            dataGrid1.Columns[0].Header = App.Lang["height"];
            dataGrid1.Columns[1].Header = App.Lang["miner"];
            dataGrid1.Columns[2].Header = App.Lang["size"];
            // The fourth column of each grid is given an empty header.
            dataGrid1.Columns[3].Header = "";

            dataGrid2.ItemsSource = bch_blocks;
            dataGrid2.Columns[0].Header = App.Lang["height"];
            dataGrid2.Columns[1].Header = App.Lang["miner"];
            dataGrid2.Columns[2].Header = App.Lang["size"];
            dataGrid2.Columns[3].Header = "";

            dataGrid3.ItemsSource = btc_blocks;
            dataGrid3.Columns[0].Header = App.Lang["height"];
            dataGrid3.Columns[1].Header = App.Lang["miner"];
            dataGrid3.Columns[2].Header = App.Lang["size"];
            dataGrid3.Columns[3].Header = "";

            label3.DataContext = bsv_blocks;
            label4.DataContext = bch_blocks;
            label5.DataContext = btc_blocks;

            // With no cancellation or progress reporting, a started fetch runs to the end, and the
            // overlay stays visible until `RunWorkerCompleted`.
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
        }

        private void check_button_Click(object sender, RoutedEventArgs e)
        {
            // A negative span means "to" lies before "from". For example, from the 2nd to the 1st
            // gives -1 day and the warning. Equal dates give 0 and pass.
            if (((dt_picker_to.SelectedDate.Value - dt_picker_from.SelectedDate.Value).TotalDays) < 0.0)
            {
                MessageBox.Show(string.Format(App.Lang["select_a_valid_daterange"], dt_picker_from.SelectedDate.Value.ToString("yyyy-MM-dd"), dt_picker_to.SelectedDate.Value.ToString("yyyy-MM-dd")), App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            };
            progressLabel.Content = App.Lang["please_wait_1"];
            progressGrid.Visibility = Visibility.Visible;
            // The page travels inside the tuple because the handlers are static. The end bound is
            // moved one millisecond past the chosen instant.
            backgroundWorker.RunWorkerAsync(new Tuple<block_info_checker, DateTime, DateTime>(this, dt_picker_from.SelectedDate.Value, dt_picker_to.SelectedDate.Value.AddMilliseconds(1.0)));
        }

        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// This runs on a worker thread, so it builds fresh collections instead of touching the
        /// bound ones. The three chains are fetched one after another, and only `Item1` of each
        /// result is used.
        /// </summary>
        private static void DoWork(object s1, DoWorkEventArgs e1)
        {
            Tuple<block_info_checker, DateTime, DateTime> data = e1.Argument as Tuple<block_info_checker, DateTime, DateTime>;
            block_info_checker page = data.Item1;
            DateTime start_datetime = data.Item2;
            DateTime end_datetime = data.Item3;
            ObservableCollection<block_item> bsv_blocks = new ObservableCollection<block_item>();
            foreach (block_item item in bitcoinsv.get_block_history_by_days(start_datetime, end_datetime).Item1)
            {
                bsv_blocks.Add(item);
            }

            ObservableCollection<block_item> bch_blocks = new ObservableCollection<block_item>();
            foreach (block_item item in bchabc.get_block_history_by_days(start_datetime, end_datetime).Item1)
            {
                bch_blocks.Add(item);
            }

            ObservableCollection<block_item> btc_blocks = new ObservableCollection<block_item>();
            foreach (block_item item in bitcoin.get_block_history_by_days(start_datetime, end_datetime).Item1)
            {
                btc_blocks.Add(item);
            }
            // The page is passed back with the results so the static completion handler can reach
            // its controls.
            e1.Result = new Tuple<ObservableCollection<block_item>, ObservableCollection<block_item>, ObservableCollection<block_item>, block_info_checker>(bsv_blocks, bch_blocks, btc_blocks, page);
        }

        /// <summary>
        /// This runs back on the UI thread, because the worker was started from a click handler.
        /// That makes it safe to assign `ItemsSource` and `DataContext` here.
        /// </summary>
        private static void RunWorkerCompleted(object s1, RunWorkerCompletedEventArgs e1)
        {
            Tuple<ObservableCollection<block_item>, ObservableCollection<block_item>, ObservableCollection<block_item>, block_info_checker> data = e1.Result as Tuple<ObservableCollection<block_item>, ObservableCollection<block_item>, ObservableCollection<block_item>, block_info_checker>;
            ObservableCollection<block_item> bsv_blocks = data.Item1;
            ObservableCollection<block_item> bch_blocks = data.Item2;
            ObservableCollection<block_item> btc_blocks = data.Item3;
            block_info_checker page = data.Item4;

            // Clearing the old collection first empties anything still bound to it. The page then
            // switches to the new collection.
            page.bsv_blocks.Clear();
            page.bsv_blocks = bsv_blocks;
            page.dataGrid1.ItemsSource = page.bsv_blocks;
            page.label3.DataContext = page.bsv_blocks;

            page.bch_blocks.Clear();
            page.bch_blocks = bch_blocks;
            page.dataGrid2.ItemsSource = page.bch_blocks;
            page.label4.DataContext = page.bch_blocks;

            page.btc_blocks.Clear();
            page.btc_blocks = btc_blocks;
            page.dataGrid3.ItemsSource = page.btc_blocks;
            page.label5.DataContext = page.btc_blocks;

            page.progressGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Passes the clicked `TextBlock`'s `Tag` string to `Process.Start`. Any exception,
        /// including a missing `Tag`, is swallowed.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start((sender as TextBlock).Tag as string);
            }
            catch
            {
            }
        }
    }
}
