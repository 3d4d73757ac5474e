/*
 * Describes one language menu entry, and a command that, given such an entry as its parameter,
 * saves the entry's Name as the langFile setting and then shows a notice naming the entry.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;

namespace CoinTracker.Data
{
    class LangMenuItem
    {
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public ICommand Command { get; set; }
        public string IconPath { get; set; }
    }

    class LangMenuItemCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The parameter is expected to be a LangMenuItem; the notice's text comes from the
            // LangChanged string, formatted with DisplayName.
            var item = parameter as LangMenuItem;

            App.RegSettings["langFile"] = item.Name;
            
            MessageBox.Show(String.Format(App.Lang["LangChanged"], item.DisplayName), App.Lang["AppName"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
