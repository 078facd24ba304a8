/*
 * Exercises the static Logger: messages logged with no subscriber are held and later delivered in
 * order, and performance tokens time work once before being discarded. Because Logger state is
 * shared, each test subscribes in try and unsubscribes in finally.
 */
using System.Collections.Generic;
using LogFramework;
using Xunit;

namespace DALSAFEN.Tests.LogFramework
{
    public class LoggerTests
    {
        [Fact]
        public void QueuesMessagesUntilASubscriberComesThenDeliversThemInOrder()
        {
            List<LogMessage> received = new List<LogMessage>();
            Logger.Log("first", LogState.Warning, "T1");
            Logger.LogError("second");

            Logger.LogMessage += received.Add;
            try
            {
                // Subscribing alone delivers nothing; held messages arrive together with the next
                // logged one.
                Assert.Empty(received);
                Logger.LogSuccess("third");
            }
            finally
            {
                Logger.LogMessage -= received.Add;
            }

            // Other tests may leave held messages too, so the check starts at this test's first
            // message.
            int first = received.FindIndex(m => m.Message == "first");
            Assert.True(first >= 0);
            Assert.Equal(new[] { "first", "second", "third" }, received.GetRange(first, 3).ConvertAll(m => m.Message));
            Assert.Equal(LogState.Warning, received[first].LogState);
            Assert.Equal("T1", received[first].Tag);
            Assert.EndsWith(": [Warning] - LoggerTests.QueuesMessagesUntilASubscriberComesThenDeliversThemInOrder: 'first'", received[first].ToString());
        }

        [Fact]
        public void PerformanceTokenIsLoggedOnceThenForgotten()
        {
            List<LogMessage> received = new List<LogMessage>();
            Logger.LogMessage += received.Add;
            try
            {
                string token = Logger.StartPerformanceLogger();
                Assert.True(Logger.GetElapsed(token) >= 0);
                Logger.LogPerformance(token, "work");
                // After LogPerformance the token is forgotten and GetElapsed reports -1.
                Assert.Equal(-1, Logger.GetElapsed(token));
                Logger.LogPerformance(token, "work");
            }
            finally
            {
                Logger.LogMessage -= received.Add;
            }

            LogMessage perf = received.Find(m => m.Tag == "PERF");
            Assert.StartsWith("work: ", perf.Message);
            // Logging an already used token produces a FatalError, the last message received.
            Assert.Equal(LogState.FatalError, received[received.Count - 1].LogState);
        }
    }
}
