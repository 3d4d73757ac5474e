/*
 * Shows the activation dialog. When already registered, it displays the stored name and key
 * read-only, with a button to clear them. Otherwise it collects a name and key and saves them to
 * the registration object. The link text opens the pro-edition page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CoinTracker.windows
{
    /// <summary>
    /// Interaction logic for active_pro.xaml
    /// </summary>
    public partial class active_pro : Window
    {
        public active_pro()
        {
            InitializeComponent();

            App.Lang.ReplaceWindowStrings(this);

            // The registered state disables editing and reveals the clear button; Hidden (not
            // Collapsed) in the other branch keeps the button's layout space.
            if (App.Registration.IsRegistered)
            {
                this.label.Text = App.Lang["haveregistered"];
                this.textBoxName.IsEnabled = false;
                this.textBoxName.Text = App.Registration.RegName;
                this.textBoxKey.IsEnabled = false;
                this.textBoxKey.Text = App.Registration.RegKey;
                this.text1.IsEnabled = false;
                this.text2.IsEnabled = false;
                this.button_clear_reg.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.label.Text = App.Lang["RegisterSoftTip"];
                this.button_clear_reg.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (App.Registration.IsRegistered)
            {
                this.Close();
            }
            else
            {
                // Only emptiness is checked here: any non-empty text, including spaces alone, is
                // stored as-is, and no key check happens in this method.
                if (this.textBoxName.Text.Length > 0 && this.textBoxKey.Text.Length > 0)
                {
                    App.Registration.RegName = this.textBoxName.Text;
                    App.Registration.RegKey = this.textBoxKey.Text;
                    MessageBox.Show(App.Lang["RegInfoSaved"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    MessageBox.Show(App.Lang["EnterValidRegistrationInfo"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void button_clear_reg_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are set to empty strings rather than null before the confirmation; the
            // dialog then closes without re-reading the registration state.
            App.Registration.RegName = "";
            App.Registration.RegKey = "";

            MessageBox.Show(App.Lang["regdatacleared"], App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Information);

            this.Close();
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            YLLibs.Global.ShellOpen(App.url_pro);
        }
    }
}
