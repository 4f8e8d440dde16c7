using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using Xunit;

namespace belsatra.Tests
{
    [Collection("native world")]
    public class DeviceSearchTests
    {
        static string Wsd(string id, int answerDelay)
        {
            return "wsd urn:uuid:" + id + "|Printer " + id + "|Maker|Model " + id + "|http://printer-" + id + "/|10.0.1." + id.Length + "|" + answerDelay;
        }

        [Fact]
        public void SearchWsdPrinterReportsEachPrinterAndReturnsWhenTheSearchEnds()
        {
            IDevice device = NativeWorld.Load(new[] { Wsd("a", 0), Wsd("b", 0) }).CreateDevice();
            List<WSD_PNP_INFOR> found = new List<WSD_PNP_INFOR>();
            Stopwatch watch = Stopwatch.StartNew();

            Assert.True(device.SearchWsdPrinter(p => { found.Add(p); return true; }, new ManualResetEvent(false), 10000));

            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.Equal(new[] { "urn:uuid:a", "urn:uuid:b" }, found.Select(p => p.GlobalIdentity));
            Assert.Equal(("Printer b", "Maker", "Model b", "http://printer-b/"), (found[1].FriendlyName, found[1].Manufacturer, found[1].ModelName, found[1].XAddrs));
        }

        /// <summary>
        /// The second printer answers only after a second: the caller's event, set when the
        /// first is reported, or the timeout ends the wait, and the native search is told to stop.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SearchWsdPrinterStopsOnTheCallersEventAndOnItsTimeout(bool byEvent)
        {
            IDevice device = NativeWorld.Load(new[] { Wsd("a", 0), Wsd("b", 1000) }).CreateDevice();
            ManualResetEvent end = new ManualResetEvent(false);
            List<string> found = new List<string>();
            Stopwatch watch = Stopwatch.StartNew();

            bool hr = device.SearchWsdPrinter(p =>
            {
                found.Add(p.GlobalIdentity);
                if (byEvent)
                {
                    end.Set();
                }
                return true;
            }, end, byEvent ? 10000 : 300);

            Assert.False(hr);
            if (!byEvent)
            {
                // The search, told to stop, reports no more, and its worker leaves the caller's
                // event alone: the caller's next search may be waiting on it.
                Assert.False(end.WaitOne(1500));
            }
            Assert.Equal(new[] { "urn:uuid:a" }, found);
            Assert.True(watch.ElapsedMilliseconds < 3000);
        }
    }
}
