/*
 * Checks that Crawler.Logger.LogFile runs with no subscriber, then calls each FileLogged
 * subscriber once, in the order added, with the file name.
 */
using System.Collections.Generic;
using Crawler;
using Xunit;

namespace Logger.Tests
{
    public class CrawlerTests
    {
        [Fact]
        public void LogFileTellsEverySubscriberAndNeedsNone()
        {
            // Runs before any handler is attached, so the test fails if raising the event with no
            // subscribers throws.
            Crawler.Logger.LogFile("nobody listens.txt");

            List<string> seen = new List<string>();
            FileLoggedHandler first = name => seen.Add("first " + name);
            FileLoggedHandler second = name => seen.Add("second " + name);
            Crawler.Logger.FileLogged += first;
            Crawler.Logger.FileLogged += second;
            try
            {
                Crawler.Logger.LogFile("a.txt");
            }
            finally
            {
                // The event is static, so handlers come off in finally to keep them out of other
                // tests even when LogFile throws.
                Crawler.Logger.FileLogged -= first;
                Crawler.Logger.FileLogged -= second;
            }
            Assert.Equal(new[] { "first a.txt", "second a.txt" }, seen);
        }
    }
}
