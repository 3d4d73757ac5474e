using System;

namespace CoinTracker.Data
{
    /// <summary>
    /// One transaction of an address, with the address's balance right after it.
    /// </summary>
    class tx_item
    {
        public DateTime date { get; set; }
        public int confirm { get; set; }
        public decimal amount { get; set; }
        public decimal balance { get; set; }
        public decimal fee { get; set; }
        public string details_name { get; set; }
        public string details_link { get; set; }
    }
}
