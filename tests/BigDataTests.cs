/*
 * Two xUnit tests run BigDataLibrary's IBigData against the shared Countly Instance. The first
 * checks that a PCountly that was never configured records nothing. The second configures the
 * provider's single instance and checks that every call arrives with its values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BigDataLibrary;
using CountlySDK;
using Xunit;

namespace belsatra.Tests
{
    public class BigDataTests
    {
        static Countly Sdk => Countly.Instance;

        [Fact]
        public async Task BeforeConfigureEveryCallDoesNothing()
        {
            IBigData data = new PCountly();
            // Counts are taken now, not assumed zero, because Instance is static and the other
            // test may already have run; xUnit runs one class's tests one at a time.
            int events = Sdk.Events.Count, views = Sdk.Views.Count, crashes = Sdk.Crashes.Count;

            await data.UserConsent(true);
            await data.StartSession();
            await data.RecordEvent("unconfigured");
            data.BeginEvent("unconfigured");
            await data.EndEvent("unconfigured");
            await data.RecodView("unconfigured");
            await data.RecordCrash(new Exception("unconfigured"), null, false);
            data.SetUserID("unconfigured", false);
            data.UserDetails("unconfigured", "x");

            Assert.Equal(events, Sdk.Events.Count);
            Assert.Equal(views, Sdk.Views.Count);
            Assert.Equal(crashes, Sdk.Crashes.Count);
            // Holds whichever test runs first: DeviceId is then null or user-1.
            Assert.NotEqual("unconfigured", Sdk.DeviceId);
            Assert.False(CountlySDK.CountlyCommon.CountlyBase.UserDetails.Custom.ContainsKey("unconfigured"));
        }

        [Fact]
        public async Task ConfiguredCallsReachTheSdkWithTheirValues()
        {
            // Started from another folder: the SDK that is configured is the one the program uses.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            IBigData data = BigDataProvider.BigDataInstance;
            // The provider hands out one instance, so the configuration below is the one every
            // later caller sees.
            Assert.Same(data, BigDataProvider.BigDataInstance);

            await data.Configure("http://127.0.0.1:1", "token", "1.2.3");
            Assert.Equal("http://127.0.0.1:1", Sdk.Config.serverUrl);
            Assert.Equal("1.2.3", Sdk.Config.appVersion);
            // consentRequired is on, so StartSession below makes SessionActive true only because
            // UserConsent(true) gave consent first.
            Assert.True(Sdk.Config.consentRequired);

            await data.UserConsent(true);
            await data.StartSession();
            Assert.True(Sdk.SessionActive);

            await data.RecordEvent("plain");
            await data.RecordEvent("with arguments", new Dictionary<string, string> { { "model", "302C_1011" } }, 3);
            // No count is given; the assert below expects it to be recorded as 1.
            await data.RecordEvent("once", new Dictionary<string, string> { { "model", "302C_1011" } });
            data.BeginEvent("timed");
            await data.EndEvent("timed", new Dictionary<string, string> { { "result", "ok" } });
            await data.RecodView("SearchDeivcePage");
            await data.RecordCrash(new InvalidOperationException("boom"), new Dictionary<string, string> { { "page", "finish" } }, true);
            data.SetUserID("user-1", true);
            data.UserDetails("os", "win10");

            Assert.Equal(1, Sdk.Events.Single(e => e.Name == "plain").Count);
            var withArguments = Sdk.Events.Single(e => e.Name == "with arguments");
            Assert.Equal(3, withArguments.Count);
            Assert.Equal("302C_1011", withArguments.Values["model"]);
            Assert.Equal(1, Sdk.Events.Single(e => e.Name == "once").Count);
            Assert.Equal("ok", Sdk.Events.Single(e => e.Name == "timed").Values["result"]);
            Assert.Contains("SearchDeivcePage", Sdk.Views);
            // Single needs exactly one crash overall, which holds because the first test's crash
            // was refused before configuration.
            var crash = Sdk.Crashes.Single();
            // StartsWith, because the recorded name is the error text followed by a newline and
            // the stack trace.
            Assert.StartsWith("boom", crash.Name);
            Assert.True(crash.Fatal);
            Assert.Equal("finish", crash.Values["page"]);
            Assert.Equal("user-1", Sdk.DeviceId);
            Assert.Equal("win10", CountlySDK.CountlyCommon.CountlyBase.UserDetails.Custom["os"]);

            await data.EndSession();
            Assert.False(Sdk.SessionActive);
        }
    }
}
