/*
 * Registers two 50 ms timeouts, deletes one by the id RegisterTimeOut returned, and after 400 ms
 * expects the kept callback to have run exactly once and the deleted one never; Interlocked covers
 * callbacks that run on another thread.
 */
using System.Threading;
using Utilities;
using Xunit;

namespace DALSAFEN.Tests.Utilities
{
    public class TimeoutHelperTests
    {
        [Fact]
        public void FiresItsCallbackOnceAndNotAfterDelete()
        {
            int fired = 0, deletedFired = 0;
            TimeoutHelper.RegisterTimeOut(50, () => Interlocked.Increment(ref fired));
            string deleted = TimeoutHelper.RegisterTimeOut(50, () => Interlocked.Increment(ref deletedFired));
            TimeoutHelper.DeleteTimeOut(deleted);

            Thread.Sleep(400);

            Assert.Equal(1, fired);
            Assert.Equal(0, deletedFired);
        }
    }
}
