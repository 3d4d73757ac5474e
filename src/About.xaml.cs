using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace CoinTracker
{
    /// <summary>
    /// Interaction logic for about.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            App.Lang.ReplaceWindowStrings(this);

            // The leading space lets the edition tag follow the product name; unregistered users
            // get an empty suffix, so the line ends at the name.
            string registeredTip = App.Registration.IsRegistered ? " " + App.Lang["proedition"] : "";
            this.textBlock.Text = App.Lang["ProductName"] + " " + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName + registeredTip + "\n"
               + App.Lang["ProductVersion"] + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n"
               + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright;

            if (App.Registration.IsRegistered)
            {
                this.donatelink.Text = App.Lang[string.Format(App.Lang["registeredto"], App.Registration.RegName)];
            }
            else
            {
                this.donatelink.Text = App.Lang["donationtext"];
            }
        }

        /// <summary>
        /// Chooses the target with the same IsRegistered test as the constructor, so the link text
        /// and its destination stay matched.
        /// </summary>
        private void donatelink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.Registration.IsRegistered)
            {
                YLLibs.Global.ShellOpen(App.url_website);
            }
            else
            {
                YLLibs.Global.ShellOpen(App.url_donate);
            }
            
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
