/*
 * Checks retry and skip. The action returns false and then true, so Refresh runs it twice and
 * skips the third call.
 */
using Xunit;

namespace Obrotro.UPM.Wmi.Tests
{
    public class LazyRefresherTests
    {
        [Fact]
        public void Refresh_RetriesFailureAndSkipsWithinRefreshTime()
        {
            int calls = 0;
            LazyRefresher refresher = new LazyRefresher(60, () => ++calls > 1);

            refresher.Refresh();
            refresher.Refresh();
            refresher.Refresh();

            Assert.Equal(2, calls);
        }
    }
}
