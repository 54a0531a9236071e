/*
 * Expects an auto-resetting OneShotTimer to report expiry once its full duration elapses, then
 * start timing again from zero.
 */
using System;
using DRARAVAN.Timers;
using Xunit;

namespace DRARAVAN.Tests
{
    public class TimerTests
    {
        [Fact]
        public void AutoResetTimerStartsOverAfterExpiring()
        {
            OneShotTimer timer = new OneShotTimer(TimeSpan.FromSeconds(1), true);
            timer.Update(TimeSpan.FromSeconds(1));
            Assert.True(timer.Expired);
            // A quarter second on a one-second timer should read 0.25 complete, to three decimal
            // places.
            timer.Update(TimeSpan.FromSeconds(0.25));
            Assert.False(timer.Expired);
            Assert.Equal(0.25f, timer.PercentComplete, 3);
        }
    }
}
