using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CoinTracker.Data
{
    /// <summary>
    /// An address together with its list of past transactions.
    /// </summary>
    class address_balance_info
    {
        public string addr { get; set; }
        public List<tx_item> history { get; set; }
    }
}
