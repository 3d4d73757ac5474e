/*
 * Hosts the main tabbed window. On construction it localizes its strings, reopens the tab saved at
 * last close, starts a background version check and builds the language menu from XML files on
 * disk. Welcome-page handlers switch tabs through one-shot dispatcher timers, and menu handlers
 * open web pages or modal dialogs. Closing the window writes the selected tab index and each
 * checker page's settings back to storage. A double-click with a modifier pair held generates
 * registration keys onto the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net;

using System.Threading;
using System.IO;
using System.Collections.ObjectModel;

using YLLibs;
using CoinTracker.Data;

namespace CoinTracker
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Localization runs first. The saved tab index that follows is stored as text and
            // parsed with Convert.ToInt32, so a non-numeric stored value throws and stops
            // construction, while a missing value falls back to the first tab.
            App.Lang.ReplaceWindowStrings(this);

            // restore last selected tab
            this.tabControl.SelectedIndex = Convert.ToInt32(App.RegSettings["default_index", "0"]);

            // check updates
            this.check_for_updates();
            // Each XML file in the lang folder becomes one menu item, and all items share a single
            // command instance; the list is handed to the menu container only after it is
            // complete.
            ObservableCollection<LangMenuItem> langItems = new ObservableCollection<LangMenuItem>();

            LangMenuItemCommand langSelectCommand = new LangMenuItemCommand();
           

            DirectoryInfo di = new DirectoryInfo(Global.ModulePath + "\\lang\\");
            FileInfo[] langFiles = di.GetFiles("*.xml");
            foreach (FileInfo fi in langFiles)
            {
                // The file name alone is compared, case-sensitively, against the stored choice
                // (default English.xml); the matching item is disabled so the active language
                // cannot be picked again.
                bool isCurrentLangFile = (App.RegSettings["langFile", "English.xml"].Equals(fi.Name));

                LangMenuItem li = new LangMenuItem();
                li.FullName = fi.FullName;
                li.Name = fi.Name;
                li.DisplayName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                li.Enabled = !isCurrentLangFile;
                li.Command = langSelectCommand;
                // The icon is expected as a PNG with the same base name in the same folder, e.g.
                // lang\German.xml pairs with lang\German.png.
                li.IconPath = fi.DirectoryName + "\\" + System.IO.Path.GetFileNameWithoutExtension(fi.Name) + ".png";

                langItems.Add(li);
            }

            this.lngCollectContainer.Collection = langItems;

            this.HelpTranslateMenuItem.Header = App.Lang["HelpTranslate"];

            // PRO EDITION ONLY
            if (App.Registration.IsRegistered)
            {
                this.Title = this.Title + " " + App.Lang["proedition"];
            }
        }

        private void check_for_updates()
        {
            // The download runs on a new thread so the window opens without waiting. The thread is
            // not set as background, so a pending request keeps the process alive after the window
            // closes until it completes or fails.
            Thread checkUpdatesThread = new Thread(delegate()
            {
                // Any network or dispatcher failure is swallowed by the empty catch, so a failed
                // check shows nothing to the user.
                try
                {
                    string serverVersion;
                    using (WebClient webClient = new WebClient())
                    {
                        serverVersion = webClient.DownloadString(App.url_versionfile);
                    }
                    string localVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                    if (serverVersion.Trim(new char[] { '\r', '\n', ' ' }) != localVersion.Trim(new char[] { '\r', '\n', ' ' }))
                    {
                        // The message box must be shown on the UI thread, so it is marshalled
                        // through the dispatcher; Invoke blocks this worker until the user
                        // answers.
                        this.Dispatcher.Invoke((Action)delegate()
                        {
                            if (MessageBox.Show(string.Format(App.Lang["VersionUpdateMessage"], localVersion, serverVersion), App.Lang["AppName"], MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                            {
                                Global.ShellOpen(App.url_website);
                            }
                        });
                    }
                }
                catch {
                }
            });
            checkUpdatesThread.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Saved as a string to match how the constructor reads it back with Convert.ToInt32.
            App.RegSettings["default_index"] = this.tabControl.SelectedIndex.ToString();

            // Each checker page persists its own settings. A page added to the tab control needs
            // its call here, or its settings are not saved on close.
            btc_addr_checker.save_settings();
            bchabc_addr_balance_checking_page.save_settings();
            page_batch_btc_checker.save_settings();
            page_batch_bch_checker.save_settings();
            page_bsv_addr_checker.save_settings();
            page_bsv_batch_addr_checker.save_settings();
            page_bsvbchbtc_checker.save_settings();
        }

        private void welcomepage_goto_btc_addr_checker(object sender, EventArgs e)
        {
            // A zero-interval DispatcherTimer defers the tab change to a later dispatcher pass
            // instead of changing the selection inside the welcome page's event. The tick handler
            // stops the timer, so it fires once. The other welcomepage_goto handlers follow the
            // same pattern with a different tab.
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_btc_addr_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void welcomepage_goto_bch_addr_checker(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_bch_addr_balance_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void welcomepage_goto_batch_btc_checker(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_batch_btc_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HelpTranslateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_translation);
        }

        private void bch_addr_converter_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_cashaddr_converter);
        }

        private void MenuItemManual_Click(object sender, RoutedEventArgs e)
        {
            Global.ShellOpen(App.url_helpdoc);
        }

        private void menuitem_about_Click(object sender, RoutedEventArgs e)
        {
            CoinTracker.About w_about = new CoinTracker.About();
            w_about.ShowDialog();
        }

        private void menuitem_settings_Click(object sender, RoutedEventArgs e)
        {
            windows.settings w_settings = new windows.settings();
            w_settings.ShowDialog();
        }

        private void welcomepage_goto_batch_bch_checker(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_batch_bch_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void welcomepage_goto_bsv_single_checker(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_bsv_addr_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void welcomepage_goto_bsv_batch_checker(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer switchTabTimer = new System.Windows.Threading.DispatcherTimer();
            switchTabTimer.Interval = new TimeSpan(0);
            switchTabTimer.Tick += delegate (object timerSender, EventArgs timerE)
            {
                this.tabitem_bsv_batch_addr_checker.IsSelected = true;
                switchTabTimer.Stop();
            };
            switchTabTimer.Start();
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ShellOpen(App.url_address_related);
        }

        /// <summary>
        /// Builds num keys from GetRandomSerialNumber and joins them with a newline after each key,
        /// so num 2 gives "k1\nk2\n". The count in the message comes from the list, so it equals
        /// num.
        /// </summary>
        private void copy_keys_to_clipboard(int num)
        {
            List<string> lst = new List<string>();
            for (int i = 0; i < num; i++)
            {
                string key = App.Registration.GetRandomSerialNumber(true, -1);
                lst.Add(key);
            }

            string keystxt = "";
            foreach(string key1 in lst)
            {
                keystxt += key1 + "\n";
            }
            Clipboard.SetText(keystxt);
            MessageBox.Show("Copied " + lst.Count + " reg key(s) to clipboard.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Left Ctrl+Alt is tested first, so holding both pairs copies 500 keys; a double-click
            // with neither pair held does nothing.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                copy_keys_to_clipboard(500);
            }else if (Keyboard.IsKeyDown(Key.RightCtrl) && Keyboard.IsKeyDown(Key.RightAlt))
            {
                copy_keys_to_clipboard(1);
            }
        }

        private void MenuItemActivePro_Click(object sender, RoutedEventArgs e)
        {
            windows.active_pro w_active_pro = new windows.active_pro();
            w_active_pro.ShowDialog();
        }

        
    }
}
