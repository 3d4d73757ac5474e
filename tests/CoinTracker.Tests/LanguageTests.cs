/*
 * Checks that a Language loaded from English.xml maps known keys to their text and returns an
 * unknown key unchanged.
 */
using YLLibs;
using Xunit;

namespace CoinTracker.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void shipped_english_file_answers_keys_and_falls_back_to_the_key()
        {
            var lang = new Language("English.xml");
            Assert.Equal("Details", lang["details"]);
            // The expected text keeps its {0} placeholder, so the indexer is expected to return
            // the raw, unformatted string.
            Assert.Equal("Registered to {0}", lang["registeredto"]);
            Assert.Equal("not a key", lang["not a key"]);
        }
    }
}
