/*
 * Tests the bitcoin, bchabc and bitcoinsv classes of CoinTracker.Data against the test explorer
 * server. Each history call is expected to give its rows newest first, a flag that is false once a
 * lookup or a page fails, and the address's current balance. Block calls give the blocks of a time
 * span, highest first. The expected numbers follow from the ledger built by ExplorerFixture, whose
 * tip is height 154.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CoinTracker.Data;
using Xunit;

namespace CoinTracker.Tests
{
    /// <summary>
    /// Each query job through the Data classes against the explorer stand-in; the ledger is
    /// described in ExplorerFixture.BuildLedger.
    /// </summary>
    [Collection("explorer")]
    public class ExplorerJobTests
    {
        ExplorerFixture explorer;

        public ExplorerJobTests(ExplorerFixture explorer)
        {
            this.explorer = explorer;
        }

        // "single": newest first, each balance walked back from the current 1.7499.
        static void AssertSingleHistory(Tuple<List<tx_item>, bool, decimal> result, string link_format)
        {
            Assert.True(result.Item2);
            Assert.Equal(1.7499m, result.Item3);
            List<tx_item> rows = result.Item1;
            // Amounts are balance changes in coins: +0.25, then −0.5001 (0.5 sent plus the 0.0001
            // fee, with 1.4999 back as change), then the 2.0 receipt.
            Assert.Equal(new[] { 0.25m, -0.5001m, 2m }, rows.Select(r => r.amount));
            // Each row's balance minus its amount gives the next row's balance: 1.7499 − 0.25 =
            // 1.4999, and 1.4999 − (−0.5001) = 2.
            Assert.Equal(new[] { 1.7499m, 1.4999m, 2m }, rows.Select(r => r.balance));
            Assert.Equal(new[] { 0.00001m, 0.0001m, 0m }, rows.Select(r => r.fee));
            // Confirmations are tip 154 minus the height plus one, for heights 154, 153 and 152.
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.confirm));
            // The row date is compared with DateTime.Now, so it is expected in local time.
            Assert.InRange((DateTime.Now - rows[0].date).TotalDays, 0.99, 1.01);
            Assert.Equal(string.Format(link_format, "tx154"), rows[0].details_link);
            Assert.Equal(App.Lang["details"], rows[0].details_name);
        }

        // "many" back to 365 days: the 46th newest, 367.5 days old, is the first past the limit;
        // it is kept and the second page is never read.
        static void AssertBatchHistory(Tuple<List<tx_item>, bool, decimal> result)
        {
            Assert.True(result.Item2);
            // The k-th newest receipt is 8k − 0.5 days old. k = 45 gives 359.5 days and k = 46
            // gives 367.5, the first beyond 365, so 46 rows are expected, all within the first 50.
            Assert.Equal(46, result.Item1.Count);
            Assert.InRange((DateTime.Now - result.Item1[45].date).TotalDays, 367, 368);

            var info = new address_balance_info { addr = "many", history = result.Item1 };
            // These are the balances at each look-back, built from the kept rows only. For
            // example, before1w is 0.51 because even the newest receipt is 7.5 days old, and
            // before2w is 0.50 because only that receipt is younger than 14 days. The 0.06 is the
            // oldest kept row's balance, 0.51 − 45 × 0.01.
            Assert.Equal(new[] { 0.06m, 0.29m, 0.40m, 0.48m, 0.50m, 0.51m, 0.51m },
                new[] { info.before12m, info.before6m, info.before3m, info.before1m, info.before2w, info.before1w, info.today });
        }

        // From 2020-05-01 00:00 to 2020-05-02 12:00 asks for 05-02, then 05-01; 05-03 is left out.
        static void AssertBlocks(Tuple<List<block_item>> result, string link_format)
        {
            List<block_item> blocks = result.Item1;
            // The 05-02 blocks come first, highest first as the server orders each day, then
            // 05-01. Block 14 on 05-03 lies after BlocksTo.
            Assert.Equal(new long[] { 13, 12, 11 }, blocks.Select(b => b.height));
            block_item block = blocks[0];
            // The size is 200 + 13, and the reward of 1250000013 satoshis is 12.50000013 coins.
            Assert.Equal(213m, block.size);
            Assert.Equal("pool13", block.pool_name);
            Assert.Equal("http://pool13", block.pool_link);
            Assert.Equal("day13", block.hash);
            Assert.Equal(12.50000013m, block.reward_block);
            // DateTime.Parse gives this instant in local time, and DateTime equality compares only
            // ticks, so the block time is expected as local time.
            Assert.Equal(DateTime.Parse("2020-05-02T20:00:00Z"), block.timestamp);
            Assert.Equal(string.Format(link_format, "day13"), block.details_link);
            Assert.Equal(App.Lang["details_short"], block.details_name);
        }

        /// <summary>
        /// Both ends are UTC, matching the UTC days by which the server groups blocks.
        /// </summary>
        static readonly DateTime BlocksFrom = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime BlocksTo = new DateTime(2020, 5, 2, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void btc_single_address_history()
        {
            AssertSingleHistory(bitcoin.get_balance_history("single"), "https://btc.com/{0}");
        }

        [Fact]
        public void bch_single_address_history_over_two_pages()
        {
            // 51 receipts need a second page when 50 are read per page, as the 50-row results of
            // max_page_bounds_the_pages_read show. The last row is the oldest, tx101, with balance
            // 0.01.
            var result = bchabc.get_balance_history("many");
            Assert.True(result.Item2);
            Assert.Equal(0.51m, result.Item3);
            Assert.Equal(51, result.Item1.Count);
            Assert.All(result.Item1, r => Assert.Equal(0.01m, r.amount));
            Assert.All(result.Item1, r => Assert.Equal(0.00001m, r.fee));
            Assert.Equal(0.51m, result.Item1[0].balance);
            Assert.Equal(0.01m, result.Item1[50].balance);
            Assert.Equal("https://bch.btc.com/tx151", result.Item1[0].details_link);
            Assert.Equal("https://bch.btc.com/tx101", result.Item1[50].details_link);
        }

        [Fact]
        public void bsv_single_address_history()
        {
            // BSV transaction links are expected on a different site from BSV block links, which
            // use bsv.btc.com.
            AssertSingleHistory(bitcoinsv.get_balance_history("single"), "https://bchsvexplorer.com/tx/{0}");
        }

        [Fact]
        public void btc_batch_history()
        {
            AssertBatchHistory(bitcoin.get_balance_history_by_days("many", 365));
        }

        [Fact]
        public void bch_batch_history()
        {
            AssertBatchHistory(bchabc.get_balance_history_by_days("many", 365));
        }

        [Fact]
        public void bsv_batch_history()
        {
            AssertBatchHistory(bitcoinsv.get_balance_history_by_days("many", 365));
        }

        [Fact]
        public void btc_blocks_by_day()
        {
            AssertBlocks(bitcoin.get_block_history_by_days(BlocksFrom, BlocksTo), "https://btc.com/{0}");
        }

        [Fact]
        public void bch_blocks_by_day()
        {
            AssertBlocks(bchabc.get_block_history_by_days(BlocksFrom, BlocksTo), "https://bch.btc.com/{0}");
        }

        [Fact]
        public void bsv_blocks_by_day()
        {
            AssertBlocks(bitcoinsv.get_block_history_by_days(BlocksFrom, BlocksTo), "https://bsv.btc.com/{0}");
        }

        [Fact]
        public void bsv_batch_net_amount_counts_only_what_left_a_send_with_change()
        {
            // The Insight answer lists the 2.0 input and the 1.4999 change output apart. The row
            // amount is expected to net them to −0.5001, not −2 or −0.5.
            var rows = bitcoinsv.get_balance_history_by_days("single", 365).Item1;
            Assert.Equal(new[] { 0.25m, -0.5001m, 2m }, rows.Select(r => r.amount));
            Assert.Equal(new[] { 1.7499m, 1.4999m, 2m }, rows.Select(r => r.balance));
        }

        [Fact]
        public void max_page_bounds_the_pages_read()
        {
            // A page limit of 1 stops after the first 50 of the 51 receipts.
            Assert.Equal(50, bitcoin.get_balance_history("many", 1).Item1.Count);
            Assert.Equal(50, bchabc.get_balance_history("many", 1).Item1.Count);
            Assert.Equal(50, bitcoinsv.get_balance_history("many", 1).Item1.Count);
        }

        [Fact]
        public void failed_address_lookup_gives_false()
        {
            // An unknown chain name makes the server answer 404 for every path, so the first
            // lookup fails.
            explorer.PointSettingsAt("none", "none", "none");
            try
            {
                var results = new[] { bitcoin.get_balance_history("single"), bchabc.get_balance_history("single"), bitcoinsv.get_balance_history("single") };
                Assert.All(results, r => Assert.False(r.Item2));
                Assert.All(results, r => Assert.Empty(r.Item1));
            }
            finally
            {
                // This runs even when an assertion fails, because later tests in the collection
                // share these settings.
                explorer.PointSettingsAt("btc", "bch", "bsv");
            }
        }

        [Fact]
        public void failed_later_page_gives_false_with_rows_read()
        {
            // The proxy passes page 1 and fails page 2, so each call has read 50 rows when it
            // stops. The 1000-day calls need page 2 too, since all 51 receipts fall within 1000
            // days. The expected 0.51 is the full balance of "many", not the sum of the rows read.
            using (var proxy = new SecondPageFails(explorer.BaseUrl))
            {
                explorer.PointSettingsAt("btc", "bch", "bsv", proxy.BaseUrl);
                try
                {
                    var results = new[] {
                        bitcoin.get_balance_history("many"),
                        bchabc.get_balance_history("many"),
                        bitcoinsv.get_balance_history("many"),
                        bitcoin.get_balance_history_by_days("many", 1000),
                        bchabc.get_balance_history_by_days("many", 1000),
                        bitcoinsv.get_balance_history_by_days("many", 1000) };
                    Assert.All(results, r => Assert.False(r.Item2));
                    Assert.All(results, r => Assert.Equal(50, r.Item1.Count));
                    Assert.All(results, r => Assert.Equal(0.51m, r.Item3));
                }
                finally
                {
                    explorer.PointSettingsAt("btc", "bch", "bsv");
                }
            }
        }

        [Fact]
        public async Task empty_page_ends_paging_by_days()
        {
            // by_days has no page limit, so only the empty page can end it.
            var run = Task.Run(() => new[] {
                bitcoin.get_balance_history_by_days("unused"),
                bchabc.get_balance_history_by_days("unused"),
                bitcoinsv.get_balance_history_by_days("unused") });
            // Racing the run against a 30-second delay makes an endless paging loop fail this
            // assertion instead of hanging the test run.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            var results = await run;
            // "unused" is in no transaction, so its first page is empty and its balance is 0. This
            // is expected to count as success, not failure.
            Assert.All(results, r => Assert.True(r.Item2));
            Assert.All(results, r => Assert.Empty(r.Item1));
            Assert.All(results, r => Assert.Equal(0m, r.Item3));
        }
    }
}
