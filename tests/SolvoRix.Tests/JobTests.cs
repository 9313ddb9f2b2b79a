/*
 * Runs the first-launch guide with guideDone false: five NextImage taps move from 1/6 to 6/6, and
 * a sixth leaves the guide for the list, which then holds only the sample receipt INITIAL. A
 * restart on the same data opens straight on the list and adds no second row.
 */
using System.Linq;
using SolvoRix.Utils;
using Xunit;

namespace SolvoRix.Tests
{
    /// <summary>One test a job of the README, done through the phone stand-in as a user would.</summary>
    public class JobTests
    {
        [Fact]
        public void Job01_FirstLaunchGuideAddsTheSampleReceiptAndLaterLaunchesOpenTheList()
        {
            using (var app = new RunningApp(guideDone: false))
            {
                Assert.Contains("1/6", app.Screen);
                for (int i = 0; i < 5; i++)
                {
                    app.Do("tap NextImage");
                }
                Assert.Contains("6/6", app.Screen);
                app.Do("tap NextImage");
                app.WaitFor("Welcome to SolvoRix");
                Assert.Contains("== Receipts ==", app.Screen);
                Assert.Equal("INITIAL", app.Db().Table<ReceiptsEntity>().Single().ReceiptId);

                app.Restart();
                Assert.Contains("== Receipts ==", app.Screen);
                Assert.Single(app.Db().Table<ReceiptsEntity>());
            }
        }
    }
}
