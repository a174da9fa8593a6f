using System.Threading;
using Calbezo.Tools.BraroTix.Classes;
using Xunit;

namespace BraroTix.Tests
{
    /// <summary>
    /// The per-second rates that the statistics pages and charts show from a gateway node's
    /// cumulative counters.
    /// </summary>
    public class GatewayNodeStatusTests
    {
        [Fact]
        public void RateIsTheChangeSinceTheLastWindowPerSecond()
        {
            var status = new GatewayNodeStatus();
            status.Lookup = 500;
            // No window has closed yet.
            Assert.Equal(0UL, status.Lookup);

            Thread.Sleep(50);
            status.CopyToPrevious();
            status.Lookup = 1500;
            // 1000 lookups over a window of at least 50 ms, and surely under a second here.
            Assert.InRange(status.Lookup, 1000UL, 20000UL);
        }
    }
}
