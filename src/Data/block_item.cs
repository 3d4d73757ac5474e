/*
 * Holds one block's data: its height, size, hash, reward and timestamp, plus display names and
 * links for its pool and details.
 */
using Newtonsoft.Json.Linq;
using System;

namespace CoinTracker.Data
{
    class block_item
    {
        public Int64 height { get; set; }
        public decimal size { get; set; }
        public string pool_name { get; set; }
        public string pool_link { get; set; }
        public string hash { get; set; }
        public decimal reward_block { get; set; }
        public DateTime timestamp { get; set; }
        public string details_link { get; set; }
        public string details_name { get; set; }
    }
}
