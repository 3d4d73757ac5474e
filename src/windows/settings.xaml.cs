/*
 * Settings window where the user picks two limits from fixed lists. The values are stored as
 * strings in `App.RegSettings` under `maxtrans_numbers` and `maxdays_numbers`. The constructor
 * preselects the stored values, falling back to "500" and "365". Save writes both values and
 * closes, while cancel closes without writing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace CoinTracker.windows
{
    /// <summary>
    /// settings.xaml 的交互逻辑
    /// </summary>
    public partial class settings : Window
    {
        ObservableCollection<string> maxtrans_numbers = new ObservableCollection<string>();
        ObservableCollection<string> maxdays_numbers = new ObservableCollection<string>();

        public settings()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);
            maxtrans_numbers.Add("50");
            maxtrans_numbers.Add("100");
            maxtrans_numbers.Add("500");
            maxtrans_numbers.Add("1000");
            maxtrans_numbers.Add("5000");
            maxtrans_numbers.Add("10000");
            maxtrans_numbers.Add("50000");
            maxtrans_numbers.Add("100000");
            maxtrans_numbers.Add("500000");
            maxtrans_numbers.Add("1000000");
            maxtrans_numbers.Add("5000000");

            // From 365 onward each entry doubles: 730 = 365·2, and so on up to 46720 = 365·128.
            maxdays_numbers.Add("30");
            maxdays_numbers.Add("180");
            maxdays_numbers.Add("365");
            maxdays_numbers.Add("730");
            maxdays_numbers.Add("1460");
            maxdays_numbers.Add("2920");
            maxdays_numbers.Add("5840");
            maxdays_numbers.Add("11680");
            maxdays_numbers.Add("23360");
            maxdays_numbers.Add("46720");
            comboBox1.ItemsSource = maxtrans_numbers;
            comboBox2.ItemsSource = maxdays_numbers;
            // Selection matches an item only when the stored string equals it exactly. Any other
            // stored value leaves the box without a selection.
            comboBox1.SelectedItem = App.RegSettings["maxtrans_numbers", "500"];
            comboBox2.SelectedItem = App.RegSettings["maxdays_numbers", "365"];
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The combo boxes' displayed text is stored, not `SelectedItem`.
            App.RegSettings["maxtrans_numbers"] = comboBox1.Text;
            App.RegSettings["maxdays_numbers"] = comboBox2.Text;
            this.Close();
        }

        private void buttoncancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
