/*
 * Welcome page that reports the user's clicks on its link text blocks as navigation events for a
 * host to handle, and opens the website, contact and donation pages in the shell. The constructor
 * adapts the title and the donate button to the registration state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using YLLibs;

namespace CoinTracker.pages
{
    /// <summary>
    /// welcome.xaml 的交互逻辑
    /// </summary>
    public partial class welcome : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each of these six events is raised with no data when its matching text block is clicked.
        /// With no subscriber the click does nothing.
        /// </summary>
        public event System.EventHandler goto_btc_addr_checker;
        public event System.EventHandler goto_bch_addr_checker;
        public event System.EventHandler goto_batch_btc_checker;
        public event System.EventHandler goto_batch_bch_checker;
        public event System.EventHandler goto_bsv_single_checker;
        public event System.EventHandler goto_bsv_batch_checker;
        

        public welcome()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);
            // Registered users see a pro-edition suffix in the title and no donate button. Others
            // see the plain title and the button.
            if (App.Registration.IsRegistered)
            {
                checktool.Content = App.Lang["checktool"] + " " + App.Lang["proedition"];
                button_contactus_Copy.Visibility = Visibility.Hidden;
            }
            else
            {
                checktool.Content = App.Lang["checktool"];
                button_contactus_Copy.Visibility = Visibility.Visible;
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_website);
        }

        private void textBlock1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_btc_addr_checker?.Invoke(this, EventArgs.Empty);
        }

        private void textBlock2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_bch_addr_checker?.Invoke(this, EventArgs.Empty);

        }

        private void button_contactus_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_contactus);
        }

        private void textBlock3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_batch_btc_checker?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Despite its name, this button opens the donation page. It is the same button the
        /// constructor hides for registered users.
        /// </summary>
        private void button_contactus_Copy_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_donate);
        }

        private void textBlock4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_batch_bch_checker?.Invoke(this, EventArgs.Empty);
        }

        private void textBlock_bsv_single_addr_check_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_bsv_single_checker?.Invoke(this, EventArgs.Empty);
        }

        private void textBlock_bsv_batch_addr_check_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.goto_bsv_batch_checker?.Invoke(this, EventArgs.Empty);
        }
    }
}
