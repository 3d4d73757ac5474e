/*
 * Modal prompt for a list name. OK copies the text into `inputname` and closes with true only when
 * it is non-empty, otherwise it warns and stays open. Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace CoinTracker.windows
{
    /// <summary>
    /// enter_listname.xaml 的交互逻辑
    /// </summary>
    public partial class enter_listname : Window
    {
        /// <summary>
        /// This is set on every OK click, even a rejected empty one.
        /// </summary>
        public string inputname { get; set; }

        public enter_listname()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);
            textBox.Focus();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Setting `DialogResult` also closes a window opened with `ShowDialog`.
            this.DialogResult = false;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            inputname = textBox.Text;
            if (inputname.Length>0)
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(App.Lang["enter_valid_filename"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
