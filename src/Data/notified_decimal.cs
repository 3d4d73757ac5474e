using System.ComponentModel;

namespace CoinTracker.Data
{
    /// <summary>
    /// A decimal that tells its bindings when it changes.
    /// </summary>
    class notified_decimal : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        decimal _myvalue;
        public decimal myvalue
        {
            get { return _myvalue; }
            set
            {
                _myvalue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("myvalue"));
            }
        }
    }
}
