using Newtonsoft.Json.Linq;
using System;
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

        public decimal before12m { get { return balance_before(365); } }
        public decimal before6m { get { return balance_before(180); } }
        public decimal before3m { get { return balance_before(90); } }
        public decimal before1m { get { return balance_before(30); } }
        public decimal before2w { get { return balance_before(14); } }
        public decimal before1w { get { return balance_before(7); } }
        public decimal today { get { return balance_before(0); } }

        /// <summary>
        /// The balance that many days ago: with history newest first, the first entry older than
        /// the days gives it, and 0 where none is.
        /// </summary>
        decimal balance_before(int days)
        {
            DateTime now = DateTime.Now;
            foreach (var item in history)
            {
                if ((now - item.date).TotalDays > days)
                {
                    return item.balance;
                }
            }
            return 0;
        }
    }
}
