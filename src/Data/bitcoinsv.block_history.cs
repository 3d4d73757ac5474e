/*
 * Collects mined-block records for a date range from a BSV block API and turns each JSON entry
 * into a block_item. It sends one request per day, walking backwards from the end date. Exceptions
 * during a day's download or parsing are swallowed, so the result may be partial or empty, and a
 * day that fails partway keeps the blocks it had already added.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;
using System.Threading;
using System.Dynamic;

namespace CoinTracker.Data
{
    partial class bitcoinsv
    {
        public static Tuple<List<block_item>> get_block_history_by_days(DateTime dt_from, DateTime dt_to)
        {
            var url_data = App.url_bsv_api + "/block/date/{0}";
            var url_details = "https://bsv.btc.com/{0}";
            List<block_item> _blocks = new List<block_item>();

            double days_from_to = (dt_to - dt_from).TotalDays;
            // A zero or negative span skips all requests and returns an empty list.
            if (days_from_to > 0)
            {
                // The span is rounded up, so 1.5 days fetches two days: dt_to and the day before
                // it.
                int day_count = (int)Math.Ceiling(days_from_to);
                for (int day = 0; day < day_count; day++)
                {
                    DateTime dt1 = dt_to.AddDays(-day);
                    // Builds an eight-digit year-month-day key with zero-padded month and day,
                    // matching the date segment of url_data.
                    string dt_str = string.Format("{0:D4}{1:D2}{2:D2}", dt1.Year, dt1.Month, dt1.Day);

                    using (WebClient wc = new WebClient())
                    {
                        try
                        {
                            Thread.Sleep(1000); // the api limits the number of queries per second
                            string json = wc.DownloadString(string.Format(url_data, dt_str));
                            dynamic json_results = JsonConvert.DeserializeObject<dynamic>(json);
                            // The reward is divided by 100000000 to turn satoshis into coins, and
                            // the timestamp is read as Unix seconds and converted to local time.
                            foreach (var obj in json_results.data)
                                _blocks.Add(
                                    new block_item()
                                    {
                                        height = Convert.ToInt64(obj.height),
                                        size = Convert.ToDecimal(obj.size),
                                        pool_name = obj.extras.pool_name.ToString(),
                                        pool_link = obj.extras.pool_link.ToString(),
                                        hash = obj.hash.ToString(),
                                        reward_block = Convert.ToDecimal(obj.reward_block) / 100000000,
                                        timestamp = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(obj.timestamp) * 1000).ToLocalTime(),
                                        details_link = string.Format(url_details, obj.hash.ToString()),
                                        details_name = App.Lang["details_short"],
                                    }
                                    );
                        }
                        catch (Exception) { }
                    }
                }
            }

            // Returns the list wrapped in a single-element tuple.
            return new Tuple<List<block_item>>(_blocks);
        }
    }
}
