using System;
using System.Windows;
using YLLibs;

namespace CoinTracker
{
    /// <summary>
    /// Starts the program and holds what every window shares: the settings, the language strings,
    /// the registration and the web addresses. It is a plain class, not an Application, so the
    /// Data classes can read it without WPF.
    /// </summary>
    class App
    {
        // The settings come first: the language reads its file name from them.
        public static RegSettings RegSettings = new RegSettings();
        public static Language Lang = new Language(RegSettings["langFile", "English.xml"]);
        public static Registration Registration = new Registration(RegSettings);

        // The maker's own pages; their real addresses are not known here.
        public const string url_website = "https://cointracker.example/";
        public const string url_versionfile = url_website + "version.txt";
        public const string url_translation = url_website + "translation";
        public const string url_helpdoc = url_website + "help";
        public const string url_address_related = url_website + "address";
        public const string url_donate = url_website + "donate";
        public const string url_contactus = url_website + "contact";
        public const string url_pro = url_website + "pro";
        public const string url_cashaddr_converter = "https://cashaddr.bitcoincash.org/";

        // Bases of the explorer APIs; each can be pointed elsewhere through its setting.
        public static string url_btc_api { get { return RegSettings["url_btc_api", "https://chain.api.btc.com/v3"]; } }
        public static string url_bch_api { get { return RegSettings["url_bch_api", "https://bch-chain.api.btc.com/v3"]; } }
        public static string url_bsv_api { get { return RegSettings["url_bsv_api", "https://bsv-chain.api.btc.com/v3"]; } }
        public static string url_bsv_insight_api { get { return RegSettings["url_bsv_insight_api", "https://bchsvexplorer.com/api"]; } }

        [STAThread]
        static void Main()
        {
            Application app = new Application();
            app.Run(new MainWindow());
        }
    }
}
