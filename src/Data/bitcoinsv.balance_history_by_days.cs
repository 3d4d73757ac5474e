/*
 * Builds a per-transaction balance history for one address, going back about max_day days. It
 * reads the current balance from get_address_detail, then pages through get_tx fifty items at a
 * time. For each transaction it computes a net amount from inputs and outputs and derives earlier
 * balances by subtracting those amounts. It returns the items, a success flag and the current
 * balance.
 */
using System;
using System.Collections.Generic;

namespace CoinTracker.Data
{
    partial class bitcoinsv
    {
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history_by_days(string addr, int max_day = 365)
        {
            var tx_items = new List<tx_item>();
            // Stays 0 if the detail lookup fails, so that early return reports a balance of 0.
            decimal current_balance = 0;

            try
            {
                decimal balance;

                // One-based page number passed to get_tx, advanced after each full page.
                int count = 1;

                // Each request below is preceded by a one-second pause.
                System.Threading.Thread.Sleep(1000);
                Tuple<dynamic, bool, string> res = get_address_detail(addr);

                if (!res.Item2)
                {
                    return new Tuple<List<tx_item>, bool, decimal>(tx_items, false, 0);
                }

                dynamic data = res.Item1;

                balance = (decimal)data.balance;
                current_balance = balance;

                // Ends on an empty page or once a transaction older than max_day is reached.
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);
                    res = get_tx(addr, count, 50);

                    if (!res.Item2)
                        return new Tuple<List<tx_item>, bool, decimal>(tx_items, false, current_balance);

                    var json = res.Item1;
                    if (json.items.Count == 0)
                        break;

                    bool complete_flag = false;

                    foreach (var tx in json.items)
                    {
                        // tx_date
                        DateTime unix_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        // blocktime is in seconds, so it is scaled by 1000 for AddMilliseconds,
                        // then converted from UTC to local time.
                        DateTime tx_date = unix_epoch.AddMilliseconds((long)(tx.blocktime * 1000)).ToLocalTime();

                        // tx_amount
                        decimal tx_amount = 0;

                        // Inputs spent from addr subtract and outputs paying addr add, compared
                        // case-insensitively; an input of 5 and an output of 3 back to addr give
                        // -2.
                        foreach (var vin in tx.vin)
                        {
                            if (string.Compare(vin.addr.ToString(), addr, true) == 0)
                            {
                                tx_amount -= Convert.ToDecimal(vin.value);
                            }
                        }

                        foreach (var vout in tx.vout)
                        {
                            bool go = true;

                            dynamic address = vout.scriptPubKey.addresses;

                            // Outputs with no address list are skipped, and only the first listed
                            // address is checked.
                            if (address == null || address.Count == 0)
                            {
                                go = false;
                            }

                            if (go)
                            {
                                if (string.Compare(vout.scriptPubKey.addresses[0].ToString(), addr, true) == 0)
                                {
                                    tx_amount += Convert.ToDecimal(vout.value);
                                }
                            }
                        }

                        var temp = new tx_item();
                        temp.date = tx_date;
                        temp.confirm = (int)tx.confirmations;
                        temp.amount = tx_amount;
                        temp.balance = balance;
                        temp.fee = tx.fees;
                        temp.details_name = App.Lang["details"];
                        temp.details_link = string.Format("https://bchsvexplorer.com/tx/{0}", tx.txid.ToString());
                        tx_items.Add(temp);

                        // A balance of 10 and a tx_amount of 3 stores 10 on this item and carries
                        // 7 to the next one.
                        balance -= tx_amount;

                        // Check max day
                        TimeSpan te = (DateTime.Now - tx_date);
                        var days = te.TotalDays;
                        // The transaction that crosses the limit is still added before the loop
                        // stops.
                        if (days > max_day)
                        {
                            complete_flag = true;
                            break;
                        }
                    }
                    if (complete_flag)
                        break;

                    count++;
                }

                return new Tuple<List<tx_item>, bool, decimal>(tx_items, true, current_balance);
            }
            catch (Exception)
            {
                // Any exception keeps the items gathered so far but reports failure.
                return new Tuple<List<tx_item>, bool, decimal>(tx_items, false, current_balance);
            }
        }
    }
}
