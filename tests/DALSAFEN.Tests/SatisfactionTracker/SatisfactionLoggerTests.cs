/*
 * Checks that the satisfaction logger writes one text line per tracked event, as type, id, date
 * and data joined by bars, into a records file found below the user's personal folder. The test
 * initializes the logger, finds the file, tracks a command and a tampering state, and then polls
 * the file until two lines show up. The polling lets the lines land some time after the calls
 * return. Closing the log file in finally releases it even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SatisfactionTracker;
using Xunit;

namespace DALSAFEN.Tests.SatisfactionTracker
{
    public class SatisfactionLoggerTests
    {
        [Fact]
        public void WritesRecordsAsTypeIdDateData()
        {
            SatisfactionLogger.Intialize("test-id", true);
            // Single throws when the search finds no records file or more than one, so a leftover
            // file elsewhere under the personal folder fails the test here.
            string file = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SatisfactionRecords.txt", SearchOption.AllDirectories).Single();
            try
            {
                SatisfactionLogger.TrackCommand("SaveCommand");
                SatisfactionLogger.TrackTamperingState("Utilities.dll", TamperingState.Tampered, "abc");

                string[] lines = new string[0];
                // At most 50 tries, 20 ms apart, so about one second before the assertions run on
                // whatever was read.
                for (int i = 0; i < 50 && lines.Length < 2; i++)
                {
                    Thread.Sleep(20);
                    // FileShare.ReadWrite lets this reader open the file while the logger may
                    // still hold it open for writing.
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }

                string today = DateTime.Now.ToString("yyyy-MM-dd");
                Assert.Contains("1|test-id|" + today + "|SaveCommand", lines);
                // Only the end of the tampering line is matched, so its leading type number is
                // left open; the state is expected in its numeric form, 3.
                Assert.Contains(lines, l => l.EndsWith("|test-id|" + today + "|Utilities.dll|3|abc"));
            }
            finally
            {
                SatisfactionLogger.CloseLogFile();
            }
        }
    }
}
