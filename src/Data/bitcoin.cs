/*
 * Reads address details, transaction pages and blocks by date as JSON from the API base in
 * App.url_btc_api, using WebClient and dynamic deserialization. get_tx and get_address_detail each
 * wrap one download and report success and the exception message in a tuple rather than throwing.
 * The two balance-history methods read the current balance first, then walk transaction pages from
 * page 1 upward. They rebuild each row's balance by subtracting each row's balance_diff from a
 * running total, and stop on an empty page, a page limit or an age cutoff.
 * get_block_history_by_days asks for one day per request, stepping back from the end date, and
 * sleeps one second before each request as the history methods do.
 */
using System;
using System.Net;

using Newtonsoft.Json;

using System.Collections.Generic;

using System.Threading;

namespace CoinTracker.Data
{
    class bitcoin
    {
        /// <summary>
        /// Any failure inside the try, whether network, HTTP or JSON, comes back as null data,
        /// false and the exception message. No exception reaches the caller.
        /// </summary>
        public static Tuple<dynamic, bool, string> get_tx(string addr, int page = 1, int pagesize = 50)
        {

            dynamic dyn_data = null;

            bool success = true;
            string error_msg = "";

            using (var dloader = new WebClient())
            {
                try
                {
                    dyn_data = JsonConvert.DeserializeObject<dynamic>(dloader.DownloadString(string.Format(App.url_btc_api + "/address/{0}/tx?page={1}&pagesize={2}", addr, page, pagesize)));
                }
                catch (Exception ex)
                {
                    success = false;
                    error_msg = ex.Message;
                }
            }

            return new Tuple<dynamic, bool, string>(dyn_data, success, error_msg);
        }

        /// <summary>
        /// Follows the same pattern as get_tx for the address endpoint. Callers read the current
        /// balance from data.balance of the returned object.
        /// </summary>
        public static Tuple<dynamic, bool, string> get_address_detail(string addr)
        {
            dynamic dyn_data = null;

            bool success = true;
            string error_msg = "";

            using (var dloader = new WebClient())
            {
                try
                {
                    dyn_data = JsonConvert.DeserializeObject<dynamic>(dloader.DownloadString(string.Format(App.url_btc_api + "/address/{0}", addr)));
                }
                catch (Exception ex)
                {
                    success = false;
                    error_msg = ex.Message;
                }
            }

            return new Tuple<dynamic, bool, string>(dyn_data, success, error_msg);
        }



        /// <summary>
        /// Gives transaction rows, an overall success flag and the current balance. The list can be
        /// partly filled even when the flag is false.
        /// </summary>
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history(string addr, int max_page = 10)
        {

            List<tx_item> lst = new List<tx_item>();
            decimal balance = 0;

            try
            {
                Thread.Sleep(1000);
                Tuple<dynamic, bool, string> detail = get_address_detail(addr);

                if (!detail.Item2)
                {
                    return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
                }

                dynamic data = detail.Item1;

                // If the field is missing, the dynamic conversion throws, the outer catch takes
                // it, and the method returns false.
                decimal tmp_balance = data.data.balance;

                // Amounts are divided by 100000000, so a raw 250000000 becomes 2.5.
                balance = tmp_balance / 100000000;

                int iPage;
                // Each page holds up to 50 rows, so the defaults read at most 500 rows. Reaching
                // max_page still counts as success.
                for (iPage = 1; iPage <= max_page; iPage++)
                {
                    Thread.Sleep(1000);
                    Tuple<dynamic, bool, string> tx = get_tx(addr, iPage);
                    // A failed page ends paging and returns the rows gathered so far, flagged as a
                    // failure.
                    if (!tx.Item2) return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
                    dynamic tx_data = tx.Item1;

                    if (tx_data.data.list.Count == 0) break;

                    foreach (dynamic ln in tx_data.data.list)
                    {
                        // block_time is taken as seconds and turned into milliseconds from the
                        // Unix epoch, then into local time. For example, 60 gives one minute after
                        // the epoch.
                        long ts = (long)ln.block_time * 1000;
                        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        dt = dt.AddMilliseconds(ts);
                        dt = dt.ToLocalTime();

                        
                        decimal balance_diff = ln.balance_diff;

                        // A row's balance is the running total before its own diff is removed. For
                        // example, current 300000000 and a first diff of 100000000 give that row
                        // 3, and the next row starts from 200000000, so it shows 2.
                        lst.Add(new tx_item()
                        {
                            date = dt,
                            confirm = (int)ln.confirmations,
                            amount = balance_diff / 100000000,
                            balance = tmp_balance / 100000000,
                            fee = Convert.ToDecimal(ln.fee) / 100000000,
                            details_name = App.Lang["details"],
                            details_link = string.Format("https://btc.com/{0}", ln.hash.ToString())
                        });

                        // The running total is lowered so the next, older row gets the balance
                        // from before this transaction.
                        tmp_balance -= balance_diff;
                    }

                }

                return new Tuple<List<tx_item>, bool, decimal>(lst, true, balance);
            }
            catch (Exception)
            {
            }


            // Reached only after an exception was swallowed. Rows gathered up to that point are
            // returned with false.
            return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
        }

        /// <summary>
        /// This works like get_balance_history but with no page limit. Paging stops on an empty
        /// page or on the first row older than max_day days.
        /// </summary>
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history_by_days(string addr, int max_day = 365)
        {

            List<tx_item> lst = new List<tx_item>();
            decimal balance = 0;

            try
            {
                Thread.Sleep(1000);
                Tuple<dynamic, bool, string> detail = get_address_detail(addr);

                if (!detail.Item2)
                {
                    return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
                }

                dynamic data = detail.Item1;

                decimal tmp_balance = data.data.balance;

                balance = tmp_balance / 100000000;

                int iPage;
                // With no upper bound, only an empty page, a failed page, an exception or the age
                // cutoff ends this loop.
                for (iPage = 1; ; iPage++)
                {
                    Thread.Sleep(1000);
                    Tuple<dynamic, bool, string> tx = get_tx(addr, iPage, 50);
                    if (!tx.Item2) return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
                    dynamic tx_data = tx.Item1;

                    if (tx_data.data.list.Count == 0) break;

                    bool past_cutoff = false;

                    foreach (dynamic ln in tx_data.data.list)
                    {
                        long ts = (long)ln.block_time * 1000;
                        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        dt = dt.AddMilliseconds(ts);
                        dt = dt.ToLocalTime();

                        decimal balance_diff = ln.balance_diff;

                        // Both sides are local time, so the age is measured against the machine's
                        // clock.
                        TimeSpan diff_dt = DateTime.Now - dt;

                        double diff_days = diff_dt.TotalDays;

                        lst.Add(new tx_item()
                        {
                            date = dt,
                            confirm = (int)ln.confirmations,
                            amount = balance_diff / 100000000,
                            balance = tmp_balance / 100000000,
                            fee = Convert.ToDecimal(ln.fee) / 100000000,
                            details_name = App.Lang["details"],
                            details_link = string.Format("https://btc.com/{0}", ln.hash.ToString())
                        });

                        tmp_balance -= balance_diff;

                        // The check runs after the add, so the first row past the cutoff is still
                        // in the list. past_cutoff carries the stop out to the page loop.
                        if (diff_days > max_day)
                        {
                            past_cutoff = true;
                            break;
                        }
                    }

                    if (past_cutoff) break;

                }

                return new Tuple<List<tx_item>, bool, decimal>(lst, true, balance);
            }
            catch (Exception)
            {
            }


            return new Tuple<List<tx_item>, bool, decimal>(lst, false, balance);
        }

        /// <summary>
        /// Returns blocks for every day requested, wrapped in a one-item tuple. A day whose request
        /// fails is skipped silently, so gaps can appear.
        /// </summary>
        public static Tuple<List<block_item>> get_block_history_by_days(DateTime dt_from, DateTime dt_to)
        {
            string t_url = App.url_btc_api + "/block/date/{0}";

            string t_link = "https://btc.com/{0}";

            List<block_item> lst = new List<block_item>();
            // If dt_to is not after dt_from, no request is made and the list is empty.
            double N_Days = (dt_to - dt_from).TotalDays;

            if (N_Days>0)
            {
                // Fractional spans round up. For example, 1.5 days makes 2 requests: one for
                // dt_to's date and one for the day before.
                int day_count = (int)Math.Ceiling(N_Days);

                for (int idx = 0; idx < day_count; idx++)
                {
                    DateTime dt = dt_to.AddDays(-idx);

                    // The calendar date of dt is written as four-digit year, two-digit month and
                    // two-digit day with no separators.
                    string sDate = string.Format("{0:D4}{1:D2}{2:D2}", dt.Year, dt.Month, dt.Day);

                    using (System.Net.WebClient dloader = new WebClient())
                    {
                        try
                        {
                            Thread.Sleep(1000);
                            dynamic blocks = JsonConvert.DeserializeObject<dynamic>(dloader.DownloadString(string.Format(t_url, sDate)));

                            foreach (dynamic d in blocks.data)
                            {
                                block_item item;
                                // The block timestamp is read as seconds in the same way as
                                // block_time above. reward_block uses the same 100000000 divisor.
                                lst.Add(item = new block_item()
                                {
                                    height = Convert.ToInt64(d.height),
                                    size = Convert.ToDecimal(d.size),
                                    pool_name = d.extras.pool_name.ToString(),
                                    pool_link = d.extras.pool_link.ToString(), 
                                    hash = d.hash.ToString(),
                                    reward_block = Convert.ToDecimal(d.reward_block) / 100000000,
                                    timestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(d.timestamp) * 1000).ToLocalTime(),
                                    details_link = string.Format(t_link, d.hash.ToString()),

                                });

                                // details_name is filled from the language table after the object
                                // is built.
                                item.details_name = App.Lang["details_short"];


                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Blocks appear grouped by day from the newest day back, in the order each response
            // lists them.
            return new Tuple<List<block_item>>(lst);
        }

    }
}
