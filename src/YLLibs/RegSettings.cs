using Microsoft.Win32;

namespace YLLibs
{
    /// <summary>
    /// String settings kept in the registry under HKEY_CURRENT_USER\Software\CoinTracker.
    /// </summary>
    public class RegSettings
    {
        const string KeyPath = "Software\\CoinTracker";

        /// <summary>
        /// The stored value, or defaultValue where none is stored.
        /// </summary>
        public string this[string key, string defaultValue]
        {
            get
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    object value = rk == null ? null : rk.GetValue(key);
                    return value == null ? defaultValue : value.ToString();
                }
            }
        }

        public string this[string key]
        {
            set
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    rk.SetValue(key, value);
                }
            }
        }
    }
}
