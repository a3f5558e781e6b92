/*
 * Runs two single-instance starts in one process, pumping the WPF dispatcher until the second
 * start's command line reaches the first start's Message event. It then runs two multi-instance
 * starts, which must receive the variants "1" and "2".
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Common;
using Xunit;

namespace EvveVex.Tests
{
    /// <summary>
    /// Single and multi-instance start as AppInfo.StartOne/StartMany use it; the two starts are
    /// made in this one process.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The GUID makes the name unique, so instances from runs in other processes do not see
        /// these ones.
        /// </summary>
        static readonly string Name = "Tests\\Start" + Guid.NewGuid().ToString("N");

        [Fact]
        public void LaterStartsHandTheirCommandLineToTheFirstOrTakeTheNextVariant()
        {
            string got = null;
            var first = new OnlyOne(Name, false, false);
            first.Message += t => got = t;
            var second = new OnlyOne(Name, false, false);
            // Each pass runs one dispatcher frame, which ends once pending work above Background
            // priority is handled, and then sleeps 20 ms; there are at most 100 passes.
            for (int i = 0; i < 100 && got == null; i++)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
            second.Close();
            first.Close();
            // Both starts are in the same process, so the text handed over equals this process's
            // Environment.CommandLine.
            Assert.Equal(Environment.CommandLine, got);

            var one = new OnlyMany(Name, false, false);
            var two = new OnlyMany(Name, false, false);
            try
            {
                // Neither start was given a variant; the second takes the next number after the
                // first's.
                Assert.False(two.VariantSpecified);
                Assert.Equal(new[] { "1", "2" }, new[] { one.Variant, two.Variant });
            }
            finally
            {
                two.Close();
                one.Close();
            }
        }
    }
}
