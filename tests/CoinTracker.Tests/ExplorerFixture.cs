/*
 * Runs the test explorer server as an xUnit collection fixture shared by every test class of the
 * "explorer" collection. The constructor picks a free loopback port and serves one ledger from
 * BuildLedger under each of the chain names btc, bch and bsv. It then writes the four API base
 * settings into the registry through App.RegSettings. App's URL properties read the registry on
 * every get, so the Data classes reach this server until Dispose writes the saved values back and
 * stops it. Tests may repoint the settings with PointSettingsAt, at an unknown chain or at a
 * SecondPageFails proxy, and must point them back at btc, bch and bsv afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Explorer;
using Xunit;

namespace CoinTracker.Tests
{
    /// <summary>
    /// Starts the explorer stand-in on a free loopback port with a ledger built here, and points
    /// the program's API settings at it for the tests of the "explorer" collection.
    /// </summary>
    public class ExplorerFixture : IDisposable
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public string BaseUrl;
        Server server;
        /// <summary>
        /// The API settings as they read before the constructor repointed them. A setting that was
        /// not stored reads as its default, so after Dispose each of the four is stored with either
        /// its former value or that default.
        /// </summary>
        Dictionary<string, string> saved;

        public ExplorerFixture()
        {
            int port = FreePort();
            server = new Server(new Dictionary<string, Ledger> { { "btc", BuildLedger() }, { "bch", BuildLedger() }, { "bsv", BuildLedger() } });
            server.Start(port);
            BaseUrl = "http://127.0.0.1:" + port;

            // This must be read before PointSettingsAt below; otherwise the test server's own
            // addresses would be saved and later restored.
            saved = new Dictionary<string, string> { { "url_btc_api", App.url_btc_api }, { "url_bch_api", App.url_bch_api },
                { "url_bsv_api", App.url_bsv_api }, { "url_bsv_insight_api", App.url_bsv_insight_api } };
            PointSettingsAt("btc", "bch", "bsv");
        }

        /// <summary>
        /// Binding port 0 makes the system choose a free loopback port. The listener is stopped
        /// again so that an HttpListener can take that port by number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void PointSettingsAt(string btc, string bch, string bsv, string base_url = null)
        {
            base_url = base_url ?? BaseUrl;
            App.RegSettings["url_btc_api"] = base_url + "/" + btc + "/v3";
            App.RegSettings["url_bch_api"] = base_url + "/" + bch + "/v3";
            App.RegSettings["url_bsv_api"] = base_url + "/" + bsv + "/v3";
            App.RegSettings["url_bsv_insight_api"] = base_url + "/" + bsv + "/api";
        }

        public void Dispose()
        {
            foreach (var pair in saved) App.RegSettings[pair.Key] = pair.Value;
            server.Stop();
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch at the given number of days before now, read
        /// from the clock when called. Ledger ages are therefore relative to when the fixture was
        /// built.
        /// </summary>
        public static long UnixDaysAgo(double days)
        {
            return (long)(DateTime.UtcNow.AddDays(-days) - Epoch).TotalSeconds;
        }

        /// <summary>
        /// The same ledger serves each chain:
        /// "many": 51 receipts of 0.01 (fee 1000 satoshis), the k-th newest 8k - 0.5 days ago;
        /// "single": 2.0 received 30 days ago, 0.5 sent with 1.4999 change back (fee 0.0001) 10
        /// days ago, 0.25 received 1 day ago; balance 1.7499.
        /// Blocks on 2020-05-01, two on 2020-05-02 and one on 2020-05-03 (UTC).
        /// </summary>
        static Ledger BuildLedger()
        {
            var ledger = new Ledger();
            // Each tx call raises the height before using it, so transactions take heights 101 to
            // 154. The highest, 154, is the tip from which confirmations are counted.
            long height = 100;
            // Each call adds one block and one transaction at the same height, with txid "tx" plus
            // that height. This lets BlockTime find the block by the transaction's height.
            Action<double, long, Output[], Output[]> tx = (days, fee, inputs, outputs) =>
            {
                height++;
                ledger.Blocks.Add(new Block { Height = height, Hash = "block" + height, Time = UnixDaysAgo(days), Size = 1000, PoolName = "pool", PoolLink = "http://pool", Reward = 625000000 });
                ledger.Transactions.Add(new Transaction { Txid = "tx" + height, Height = height, Fee = fee, Inputs = inputs.ToList(), Outputs = outputs.ToList() });
            };
            // k counts down, so the oldest receipt (8 × 51 − 0.5 = 407.5 days) gets height 101 and
            // the newest (7.5 days) gets height 151. Inputs of 0.02 minus outputs of 0.01 and
            // 0.00999 leave a 1000-satoshi fee.
            for (int k = 51; k >= 1; k--)
                tx(8 * k - 0.5, 1000, new[] { Out("payer", 2000000) }, new[] { Out("many", 1000000), Out("payer", 999000) });

            // This receipt has no inputs, at height 152.
            tx(30, 0, new Output[0], new[] { Out("single", 200000000) });
            // "single" loses its 2.0 input and gets 1.4999 back, a balance change of 149990000 −
            // 200000000 = −50010000 satoshis, or −0.5001 coins.
            tx(10, 10000, new[] { Out("single", 200000000) }, new[] { Out("shop", 50000000), Out("single", 149990000) });
            // This transaction at height 154 is the tip, with 1 confirmation. The fee is 30000000
            // − 29999000 = 1000 satoshis.
            tx(1, 1000, new[] { Out("payer", 30000000) }, new[] { Out("single", 25000000), Out("payer", 4999000) });

            // These four blocks hold no transactions, and their heights 11 to 14 stay below 154,
            // so they leave the tip unchanged. They serve only the by-day block queries.
            ledger.Blocks.Add(DayBlock(11, "2020-05-01T10:00:00Z"));
            ledger.Blocks.Add(DayBlock(12, "2020-05-02T08:00:00Z"));
            ledger.Blocks.Add(DayBlock(13, "2020-05-02T20:00:00Z"));
            ledger.Blocks.Add(DayBlock(14, "2020-05-03T09:00:00Z"));
            return ledger;
        }

        static Output Out(string address, long value)
        {
            return new Output { Address = address, Value = value };
        }

        static Block DayBlock(long height, string time)
        {
            // DateTime.Parse turns the Z time into local time, and ToUniversalTime brings it back,
            // so the seconds match the written UTC instant.
            long unix = (long)(DateTime.Parse(time).ToUniversalTime() - Epoch).TotalSeconds;
            return new Block { Height = height, Hash = "day" + height, Time = unix, Size = 200 + height, PoolName = "pool" + height, PoolLink = "http://pool" + height, Reward = 1250000000 + height };
        }
    }

    /// <summary>
    /// Passes each request on to the explorer stand-in, except the second page of transactions
    /// (page=2, or from=50 in the Insight style), which answers 500.
    /// </summary>
    public class SecondPageFails : IDisposable
    {
        public string BaseUrl;
        HttpListener listener = new HttpListener();

        public SecondPageFails(string target)
        {
            BaseUrl = "http://127.0.0.1:" + ExplorerFixture.FreePort();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string query = context.Request.Url.Query;
                    byte[] body = new byte[0];
                    // The match is on raw query text, so it depends on page and from being
                    // followed by another parameter, as in page=2&pagesize= or from=50&to=.
                    if (query.Contains("page=2&") || query.Contains("from=50&"))
                        context.Response.StatusCode = 500;
                    else
                        using (var client = new WebClient())
                            body = client.DownloadData(target + context.Request.Url.PathAndQuery);
                    // A failing request gets status 500 with an empty body. A forwarded one copies
                    // only the body, with the default status.
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Ties ExplorerFixture to the "explorer" collection. xUnit builds one fixture for all of the
    /// collection's classes and does not run them in parallel, which the shared registry settings
    /// need.
    /// </summary>
    [CollectionDefinition("explorer")]
    public class ExplorerCollection : ICollectionFixture<ExplorerFixture>
    {
    }
}
