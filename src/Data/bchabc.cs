/*
 * Fetches Bitcoin Cash address and block data from the JSON API rooted at App.url_bch_api and
 * turns it into tx_item and block_item lists. get_tx and get_address_detail each download one
 * endpoint and deserialize it dynamically. They report failure as a (null, false, message) tuple
 * instead of throwing. The two balance-history methods read the current balance first, then page
 * through transactions 50 at a time. They rebuild each transaction's balance by walking backward
 * from that current balance. The history methods sleep one second before each request, so they
 * block the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json;

namespace CoinTracker.Data {
    class bchabc {

        /// <summary>
        /// Returns (parsed JSON or null, success, error message). Any exception from the download
        /// or the parse is caught and becomes success false with the exception's message. page and
        /// pagesize go into the query string unchanged.
        /// </summary>
        public static Tuple<dynamic, bool, string> get_tx(string addr, int page = 1, int pagesize = 50) {
            dynamic obj = null;
            bool success = true;
            string error = "";
            using (WebClient wc = new WebClient()) {
                try {
                    string jsonString = wc.DownloadString(String.Format(App.url_bch_api + "/address/{0}/tx?page={1}&pagesize={2}", addr, page, pagesize));
                    obj = JsonConvert.DeserializeObject<dynamic>(jsonString);
                } catch (Exception ex) { success = false; error = ex.Message; }
            }
            return new Tuple<dynamic, bool, string>(obj, success, error);
        }
        /// <summary>
        /// Uses the same catch-and-report pattern for the address summary endpoint. Callers read
        /// data.balance from its result.
        /// </summary>
        public static Tuple<dynamic, bool, string> get_address_detail(string addr) {
            dynamic obj = null;
            bool success = true;
            string error = "";
            using (WebClient wc = new WebClient()) {
                try {
                    string jsonString = wc.DownloadString(String.Format(App.url_bch_api + "/address/{0}", addr));
                    obj = JsonConvert.DeserializeObject<dynamic>(jsonString);
                } catch (Exception ex) { success = false; error = ex.Message; }
            }
            return new Tuple<dynamic, bool, string>(obj, success, error);
        }

        /// <summary>
        /// Returns (transactions, success, current balance in coins). On any failure the list
        /// gathered so far is still returned with false, so results can be partial. It collects at
        /// most max_page times 50 transactions.
        /// </summary>
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history(string addr, int max_page = 10) {
            List<tx_item> tx_list = new List<tx_item>();
            decimal balance_coin = 0.0m;
            try {
                Thread.Sleep(1000);
                var tuple = get_address_detail(addr);
                if (!tuple.Item2) return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
                dynamic addrdetail = tuple.Item1;
                // The balance arrives in satoshi. Dividing by 100000000 gives coins, so 150000000
                // satoshi becomes 1.5.
                decimal balance_satoshi = (decimal)addrdetail.data.balance;
                balance_coin = balance_satoshi / 100000000;
                for (int page = 1; page <= max_page; page++) {
                    Thread.Sleep(1000);
                    tuple = get_tx(addr, page, 50);
                    if (!tuple.Item2) return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
                    dynamic obj = tuple.Item1;

                    // An empty page means the history is exhausted, so paging can stop before
                    // max_page.
                    if (obj.data.list.Count == 0) break;

                    foreach (dynamic item in obj.data.list) {
                        // block_time is in seconds since the Unix epoch. It is scaled to
                        // milliseconds, added to the UTC epoch, then shown in local time.
                        long millisec_ts = (long)item.block_time * 1000;
                        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        DateTime date = dt.AddMilliseconds(millisec_ts).ToLocalTime();
                        decimal diff_satoshi = (decimal)item.balance_diff;

                        tx_list.Add(
                        new tx_item {
                            date = date,
                            confirm = (int)item.confirmations,
                            amount = diff_satoshi / 100000000,
                            balance = balance_satoshi / 100000000,
                            fee = Convert.ToDecimal(item.fee) / 100000000,
                            details_name = App.Lang["details"],
                            details_link = string.Format("https://bch.btc.com/{0}", item.hash.ToString())
                        });

                        // This walks backward through the history. Subtracting this transaction's
                        // diff gives the balance before it, which is the balance recorded for the
                        // next, older item. For example, a current balance of 10000 satoshi with a
                        // first diff of +3000 records 0.0001 here, and the next item then starts
                        // from 7000. This relies on the API listing the newest transactions first.
                        balance_satoshi -= diff_satoshi;
                    }
                }

                return new Tuple<List<tx_item>, bool, decimal>(tx_list, true, balance_coin);
            } catch (Exception) {
                return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
            }
        }

        /// <summary>
        /// Works like get_balance_history, but the page count has no limit. Paging ends when a page
        /// is empty or when a transaction older than max_day days is reached.
        /// </summary>
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history_by_days(string addr, int max_day = 365) {
            List<tx_item> tx_list = new List<tx_item>();
            decimal balance_coin = 0.0m;
            try {
                Thread.Sleep(1000);
                var tuple = get_address_detail(addr);
                if (!tuple.Item2) return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
                dynamic addrdetail = tuple.Item1;
                decimal balance_satoshi = (decimal)addrdetail.data.balance;
                balance_coin = balance_satoshi / 100000000;
                for (int page = 1; ; page++) {
                    Thread.Sleep(1000);
                    tuple = get_tx(addr, page, 50);
                    if (!tuple.Item2) return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
                    dynamic obj = tuple.Item1;

                    if (obj.data.list.Count == 0) break;

                    bool break_loop = false;
                    foreach (dynamic item in obj.data.list) {
                        long millisec_ts = (long)item.block_time * 1000;
                        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        DateTime date = dt.AddMilliseconds(millisec_ts).ToLocalTime();
                        decimal diff_satoshi = (decimal)item.balance_diff;

                        // Diff days
                        TimeSpan ts = DateTime.Now - date;
                        // The age is measured against the local current time, since date was
                        // already converted to local time.
                        double diffDays = ts.TotalDays;

                        tx_list.Add(
                        new tx_item {
                            date = date,
                            confirm = (int)item.confirmations,
                            amount = diff_satoshi / 100000000,
                            balance = balance_satoshi / 100000000,
                            fee = Convert.ToDecimal(item.fee) / 100000000,
                            details_name = App.Lang["details"],
                            details_link = string.Format("https://bch.btc.com/{0}", item.hash.ToString())
                        });

                        balance_satoshi -= diff_satoshi;

                        // The transaction that crosses the cutoff has already been added, so the
                        // result holds one item older than max_day. break_loop carries the stop
                        // out of the foreach so the paging loop ends too.
                        if (diffDays > max_day) {
                            break_loop = true;
                            break;
                        }
                    }
                    if (break_loop) break;
                }

                return new Tuple<List<tx_item>, bool, decimal>(tx_list, true, balance_coin);
            } catch (Exception) {
                return new Tuple<List<tx_item>, bool, decimal>(tx_list, false, balance_coin);
            }
        }


        /// <summary>
        /// Collects blocks for each calendar day counting back from dt_to and wraps the list in a
        /// one-element Tuple.
        /// </summary>
        public static Tuple<List<block_item>> get_block_history_by_days(DateTime dt_from, DateTime dt_to) {
            string url_by_date = App.url_bch_api + "/block/date/{0}";
            string url_block = @"https://bch.btc.com/{0}";
            List<block_item> block_list = new List<block_item>();

            TimeSpan diffDay = dt_to - dt_from;
            double diffDays = diffDay.TotalDays;
            if (diffDays > 0) {
                // A span of 2.5 days rounds up to 3 requests: dt_to, dt_to minus one day, and
                // dt_to minus two days. If dt_to is not after dt_from, no request is made and the
                // list stays empty.
                int day_count = (int)Math.Ceiling(diffDays);
                for (int i = 0; i < day_count; i++) {
                    DateTime date = dt_to.AddDays(-i);
                    // The date key is a four-digit year, two-digit month and two-digit day with no
                    // separators.
                    string ymd = String.Format("{0:D4}{1:D2}{2:D2}", date.Year, date.Month, date.Day);
                    using (WebClient wc = new WebClient()) {
                        try {
                            // A failure on one day, whether in the download, the parse or a
                            // missing field, is swallowed by the catch and the rest of that day is
                            // skipped. Blocks already added for that day stay in the list.
                            Thread.Sleep(1000);
                            string jsonString = wc.DownloadString(String.Format(url_by_date, ymd));
                            dynamic obj = JsonConvert.DeserializeObject<dynamic>(jsonString);
                            foreach (var item in obj.data) {
                                block_item block = new block_item();
                                block.height = Convert.ToInt64(item.height);
                                block.size = Convert.ToDecimal(item.size);
                                block.pool_name = item.extras.pool_name.ToString();
                                block.pool_link = item.extras.pool_link.ToString();
                                block.hash = item.hash.ToString();
                                block.reward_block = Convert.ToDecimal(item.reward_block) / 100000000;
                                
                                // timestamp is in seconds and is multiplied by 1000 for
                                // AddMilliseconds.
                                DateTime utc_time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(item.timestamp) * 1000);
                                block.timestamp = utc_time.ToLocalTime();
                                block.details_link = String.Format(url_block, item.hash.ToString());
                                block.details_name = App.Lang["details_short"];
                                block_list.Add(block);
                            }
                        } catch (Exception) { continue; }
                    }
                }
            }
            return new Tuple<List<block_item>>(block_list);
        }
    }
}
