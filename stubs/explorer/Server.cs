// Stand-in for the public block explorers that CoinTracker asks (btc.com's v3 API and an Insight
// API), serving both styles for each chain of a ledger file on one loopback address:
//   /{chain}/v3/address/{addr}                     address detail, balance in satoshis
//   /{chain}/v3/address/{addr}/tx?page=&pagesize=  transactions, newest first
//   /{chain}/v3/block/date/{yyyyMMdd}              blocks of one UTC day
//   /{chain}/api/addr/{addr}                       address detail, balance in coins
//   /{chain}/api/addrs/{addr}/txs?from=&to=        transactions, newest first
// Every answer is computed from the ledger; any other path answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Explorer
{
    public class Ledger
    {
        public List<Block> Blocks = new List<Block>();
        public List<Transaction> Transactions = new List<Transaction>();
    }

    public class Block
    {
        public long Height;
        public string Hash;
        public long Time;
        public long Size;
        public string PoolName;
        public string PoolLink;
        public long Reward;
    }

    public class Transaction
    {
        public string Txid;
        public long Height;
        public long Fee;
        public List<Output> Inputs = new List<Output>();
        public List<Output> Outputs = new List<Output>();
    }

    public class Output
    {
        public string Address;
        public long Value;
    }

    public class Server
    {
        Dictionary<string, Ledger> Chains;
        HttpListener Listener = new HttpListener();

        /// <summary>
        /// The ledger of each chain, by the chain's name in the path (btc, bch, bsv).
        /// </summary>
        public Server(Dictionary<string, Ledger> chains)
        {
            Chains = chains;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono explorer.exe <ledger.json> <port>");
                Environment.Exit(2);
            }
            var chains = JsonConvert.DeserializeObject<Dictionary<string, Ledger>>(File.ReadAllText(args[0]));
            new Server(chains).Start(int.Parse(args[1]));
            Console.WriteLine("Serving on http://127.0.0.1:{0}/", args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                JToken answer = Answer(context.Request.Url);
                byte[] body = Encoding.UTF8.GetBytes(answer == null ? "{\"error\":\"not found\"}" : answer.ToString(Formatting.None));
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The answer to one request, or null for a path this server does not know.
        /// </summary>
        JToken Answer(Uri url)
        {
            string[] parts = url.AbsolutePath.Trim('/').Split('/');
            Ledger ledger;
            if (parts.Length < 4 || !Chains.TryGetValue(parts[0], out ledger)) return null;
            var query = System.Web.HttpUtility.ParseQueryString(url.Query);
            string api = parts[1] + "/" + parts[2];

            if (api == "v3/address" && parts.Length == 4)
                return new JObject(new JProperty("data", new JObject(new JProperty("balance", Balance(ledger, parts[3])))));
            if (api == "v3/address" && parts.Length == 5 && parts[4] == "tx")
                return AddressTransactions(ledger, parts[3], int.Parse(query["page"] ?? "1"), int.Parse(query["pagesize"] ?? "50"));
            if (api == "v3/block" && parts.Length == 5 && parts[3] == "date")
                return BlocksOfDay(ledger, parts[4]);
            // Only balance is given here. The Insight API's address answer also carries fields
            // such as addrStr, balanceSat, totalReceived, totalSent, txApperances and the list of
            // transaction ids.
            if (api == "api/addr" && parts.Length == 4)
                return new JObject(new JProperty("balance", Coins(Balance(ledger, parts[3]))));
            if (api == "api/addrs" && parts.Length == 5 && parts[4] == "txs")
                return InsightTransactions(ledger, parts[3], int.Parse(query["from"] ?? "0"), int.Parse(query["to"] ?? "10"));
            return null;
        }

        static decimal Coins(long satoshis)
        {
            return satoshis / 100000000m;
        }

        static long Diff(Transaction tx, string addr)
        {
            return tx.Outputs.Where(o => o.Address == addr).Sum(o => o.Value)
                - tx.Inputs.Where(i => i.Address == addr).Sum(i => i.Value);
        }

        static long Balance(Ledger ledger, string addr)
        {
            return ledger.Transactions.Sum(tx => Diff(tx, addr));
        }

        static long TipHeight(Ledger ledger)
        {
            return ledger.Blocks.Count == 0 ? 0 : ledger.Blocks.Max(b => b.Height);
        }

        static long BlockTime(Ledger ledger, long height)
        {
            return ledger.Blocks.First(b => b.Height == height).Time;
        }

        /// <summary>
        /// The address's transactions, newest first: higher blocks first, and within a block the
        /// later one in the ledger first.
        /// </summary>
        static List<Transaction> History(Ledger ledger, string addr)
        {
            return ledger.Transactions
                .Select((tx, index) => new { tx, index })
                .Where(t => t.tx.Inputs.Any(i => i.Address == addr) || t.tx.Outputs.Any(o => o.Address == addr))
                .OrderByDescending(t => t.tx.Height).ThenByDescending(t => t.index)
                .Select(t => t.tx).ToList();
        }

        static JObject AddressTransactions(Ledger ledger, string addr, int page, int pagesize)
        {
            List<Transaction> history = History(ledger, addr);
            long tip = TipHeight(ledger);
            var list = new JArray(history.Skip((page - 1) * pagesize).Take(pagesize).Select(tx => new JObject(
                new JProperty("hash", tx.Txid),
                new JProperty("block_time", BlockTime(ledger, tx.Height)),
                new JProperty("balance_diff", Diff(tx, addr)),
                new JProperty("confirmations", tip - tx.Height + 1),
                new JProperty("fee", tx.Fee))));
            return new JObject(new JProperty("data", new JObject(new JProperty("list", list))));
        }

        static JObject InsightTransactions(Ledger ledger, string addr, int from, int to)
        {
            List<Transaction> history = History(ledger, addr);
            long tip = TipHeight(ledger);
            var items = new JArray(history.Skip(from).Take(to - from).Select(tx => new JObject(
                new JProperty("txid", tx.Txid),
                new JProperty("blocktime", BlockTime(ledger, tx.Height)),
                new JProperty("confirmations", tip - tx.Height + 1),
                new JProperty("fees", Coins(tx.Fee)),
                new JProperty("vin", new JArray(tx.Inputs.Select(i => new JObject(
                    new JProperty("addr", i.Address),
                    new JProperty("value", Coins(i.Value)))))),
                new JProperty("vout", new JArray(tx.Outputs.Select(o => new JObject(
                    new JProperty("value", Coins(o.Value)),
                    new JProperty("scriptPubKey", new JObject(
                        new JProperty("addresses", new JArray(o.Address)))))))))));
            // Only items is given here. The Insight API's answer for an address's transactions
            // also carries totalItems, from and to.
            return new JObject(new JProperty("items", items));
        }

        static JObject BlocksOfDay(Ledger ledger, string yyyyMMdd)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var data = new JArray(ledger.Blocks
                .Where(b => epoch.AddSeconds(b.Time).ToString("yyyyMMdd") == yyyyMMdd)
                .OrderByDescending(b => b.Height)
                .Select(b => new JObject(
                    new JProperty("height", b.Height),
                    new JProperty("size", b.Size),
                    new JProperty("hash", b.Hash),
                    new JProperty("reward_block", b.Reward),
                    new JProperty("timestamp", b.Time),
                    new JProperty("extras", new JObject(
                        new JProperty("pool_name", b.PoolName),
                        new JProperty("pool_link", b.PoolLink))))));
            return new JObject(new JProperty("data", data));
        }
    }
}
