/*
 * Fetches data for an address from the Insight endpoint set in App.url_bsv_insight_api and parses
 * the JSON reply into a dynamic object. Both methods open a fresh WebClient per call and return
 * the same triple: the parsed data, a success flag and an error message.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media.Animation;
using YLLibs;
using Newtonsoft.Json.Linq;
using LiveCharts;
using LiveCharts.Defaults;
using Microsoft.Win32;

namespace CoinTracker.Data
{
    partial class bitcoinsv
    {
		#region Transactions
		public static Tuple<dynamic, Boolean, String> get_tx(string addr, int page = 1, int pagesize = 50)
        {
            dynamic currblock = null;
            bool success = true;
            string errmessage = "";
            using (WebClient wc = new WebClient())
            {
                try
                {
                    // Page numbers start at 1: from is (page-1)*pagesize and to is page*pagesize,
                    // so page 2 with the default size of 50 requests from=50&to=100.
                    currblock = JsonConvert.DeserializeObject<dynamic>(wc.DownloadString(String.Format(App.url_bsv_insight_api + "/addrs/{0}/txs?from={1}&to={2}", addr, (page - 1) * pagesize, page * pagesize)));
                }
                catch (Exception ex)
                {
                    // Download and parse errors both land here instead of being thrown, so callers
                    // must check the flag; currblock stays null.
                    success = false;
                    errmessage = ex.Message;
                }
            }
            return new Tuple<dynamic, Boolean, String>(currblock, success, errmessage);
        }
        #endregion

		#region Address details
		public static Tuple<dynamic, Boolean, String> get_address_detail(string addr)
        {
            dynamic currblock = null;
            bool success = true;
            string errmessage = "";
            using (WebClient wc = new WebClient())
            {
                try
                {
                    // Same pattern as get_tx, with the address placed as given after /addr/.
                    currblock = JsonConvert.DeserializeObject<dynamic>(wc.DownloadString(String.Format(App.url_bsv_insight_api + "/addr/{0}", addr)));
                }
                catch (Exception ex)
                {
                    success = false;
                    errmessage = ex.Message;
                }
            }
            return new Tuple<dynamic, Boolean, String>(currblock, success, errmessage);
        } 
        #endregion
    }
}
