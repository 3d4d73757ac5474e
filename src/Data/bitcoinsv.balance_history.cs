/*
 * Builds one address's transaction history with a running balance. It first fetches the address's
 * current balance, then reads up to max_page pages of 50 transactions each. It works backward from
 * that balance: each row records the balance as it stood after the transaction, and then that
 * transaction's net change is subtracted. The result is the rows, a success flag and the starting
 * balance; on any failure, the rows gathered so far come back with false.
 */
using CoinTracker;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CoinTracker.Data
{
    partial class bitcoinsv
    {
        public static Tuple<List<tx_item>, bool, decimal> get_balance_history(string addr, int max_page = 10)
        {
            var ret = new List<tx_item>();
            decimal balance = 0;
            try
            {
                // Each remote call is preceded by a one-second pause, so ten full pages cost at
                // least eleven seconds of sleeping.
                System.Threading.Thread.Sleep(1000);
                var req = get_address_detail(addr);
                if (!req.Item2)
                {
                    return new Tuple<List<tx_item>, bool, decimal>(ret, false, balance);
                }
                var addr_detail = req.Item1;
                // final_balance becomes the running value, while balance keeps the fetched figure
                // for the returned tuple.
                decimal final_balance = addr_detail.balance;
                balance = final_balance;
                for (int i = 1; i <= max_page; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    // Pages are numbered from 1; an empty page stops the loop before max_page.
                    req = get_tx(addr, i, 50);
                    if (!req.Item2)
                    {
                        return new Tuple<List<tx_item>, bool, decimal>(ret, false, balance);
                    }
                    var dynamicObj = req.Item1;

                    if (dynamicObj.items.Count == 0)
                        break;

                    foreach (var item in dynamicObj.items)
                    {
                        // blocktime is in seconds; for example, 1600000000 becomes 1600000000000
                        // ms before being added to the epoch.
                        long unixTimeStamp = (long)(item.blocktime * 1000);
                        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                        dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
                        decimal change = 0;

                        // Inputs spent from addr reduce the change, and outputs paying addr raise
                        // it, so spending 1.0 with 0.3 returned gives -0.7.
                        foreach (var vin_item in item.vin)
                        {
                            if (string.Compare(vin_item.addr.ToString(), addr, true) == 0)
                            {
                                change -= Convert.ToDecimal(vin_item.value);
                            }
                        }
                        foreach (var vout_item in item.vout)
                        {
                            if (vout_item.scriptPubKey.addresses == null)
                                continue;
                            // Only an output's first listed address is compared.
                            if (vout_item.scriptPubKey.addresses.Count > 0)
                            {
                                if (string.Compare(vout_item.scriptPubKey.addresses[0].ToString(), addr, true) == 0)
                                {
                                    change += Convert.ToDecimal(vout_item.value);
                                }
                            }
                        }
                        ret.Add(new tx_item
                        {
                            date = dtDateTime,
                            confirm = (int)item.confirmations,
                            amount = change,
                            balance = final_balance,
                            fee = (decimal)item.fees,
                            details_name = App.Lang["details"],
                            details_link = string.Format("https://bchsvexplorer.com/tx/{0}", item.txid.ToString())
                        });
                        // Steps the running balance back to its value before this transaction, for
                        // the next, older row.
                        final_balance -= change;

                    }
                }
                return new Tuple<List<tx_item>, bool, decimal>(ret, true, balance);
            }
            catch (Exception e)
            {
                // Any exception ends the walk quietly, keeping the rows already added.
                return new Tuple<List<tx_item>, bool, decimal>(ret, false, balance);
            }
        }
    }
}
