using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Caldanix.Agent;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Stubs.Servers;
using Stubs.Servers.Analytics;
using Xunit;

namespace Security.Tests.Agent
{
    /// <summary>The agent's jobs, checked by what the stand-in log server received.</summary>
    public class AgentTests
    {
        private readonly AnalyticsLogServer _server = StandInServer.Shared.GetService<AnalyticsLogServer>();

        public AgentTests()
        {
            if (Application.Current == null)
                new Application();
            if (PhoneApplicationService.Current == null)
                Application.Current.ApplicationLifetimeObjects.Add(new PhoneApplicationService());
            _server.Offline = false;
            new Spool().DeleteAll();
        }

        private string Init(string app, string key = "key")
        {
            _server.RegisterApp(app, "key");
            CaldanixAgent.Init(app, key);
            return app;
        }

        private List<XElement> Logs(string app, string name = null)
        {
            return _server.Received(app).Select(l => l.Log).Where(l => name == null || l.Name == name).ToList();
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        [Fact]
        public void Init_SendsTheInfoLogWithDeviceAndAppData()
        {
            string app = Init("info-app");

            var info = _server.Received(app).Single(l => l.Log.Name == "info");
            var data = JsonDocument.Parse(info.Log.Value).RootElement;
            Assert.Equal("1.0", data.GetProperty("serviceVersion").GetString());
            Assert.Equal("Wireless80211", data.GetProperty("networkType").GetString());
            Assert.Equal("480x800", data.GetProperty("screenSize").GetString());
            Assert.Equal(Md5(info.Log.Value), (string)info.Log.Attribute("infoid"));
            var uniqueId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            Assert.Equal(Md5(BitConverter.ToString(uniqueId).Replace("-", "")), info.DeviceId);
        }

        [Fact]
        public void SendEvent_CarriesItsExtrasAndTheCountryOfTheAddress()
        {
            string app = Init("event-app");
            Thread.Sleep(1000);

            CaldanixAgent.SendEvent(" purchase ", new Dictionary<object, object> { { "sum", 100 } });

            var location = Logs(app, "location").Single();
            Assert.Contains("<countrycode>RU</countrycode>", location.ToString(SaveOptions.DisableFormatting));
            var ev = Logs(app, "event").Single();
            Assert.Equal("purchase", (string)ev.Attribute("name"));
            Assert.Equal((string)location.Attribute("locid"), (string)ev.Attribute("locid"));
            Assert.Equal("{\"sum\":100}", ev.Element("extras").Value);
        }

        [Fact]
        public void Jobs_StartAndEndUnderOneId_AndAnUnknownJobSendsNothing()
        {
            string app = Init("job-app");

            CaldanixAgent.StartJob("sync");
            CaldanixAgent.EndJob("sync");
            CaldanixAgent.EndJob("sync");

            var start = Logs(app, "startJob").Single();
            Assert.Equal("sync", (string)start.Attribute("name"));
            Assert.Equal((string)start.Attribute("jobid"), (string)Logs(app, "endJob").Single().Attribute("jobid"));
        }

        [Fact]
        public void SessionEventAndError_CarryTheSessionId_AndAreDroppedOutsideASession()
        {
            string app = Init("session-event-app");

            CaldanixAgent.SendSessionEvent("dropped");
            CaldanixAgent.StartActivity("Main");
            CaldanixAgent.SendSessionEvent("opened");
            CaldanixAgent.SendSessionError("declined");

            string sid = (string)Logs(app, "startSession").Single().Attribute("sid");
            var ev = Logs(app, "event").Single();
            Assert.Equal("opened", (string)ev.Attribute("name"));
            Assert.Equal(sid, (string)ev.Attribute("sid"));
            Assert.Equal(sid, (string)Logs(app, "error").Single().Attribute("sid"));
        }

        [Fact]
        public void JobEventAndError_CarryTheJobId_AndAreDroppedForAJobNotStarted()
        {
            string app = Init("job-event-app");

            CaldanixAgent.SendJobEvent("dropped", "sync");
            CaldanixAgent.StartJob("sync");
            CaldanixAgent.SendJobEvent("downloaded", " sync ");
            CaldanixAgent.SendJobError("failed", "sync");

            string jobId = (string)Logs(app, "startJob").Single().Attribute("jobid");
            var ev = Logs(app, "event").Single();
            Assert.Equal("downloaded", (string)ev.Attribute("name"));
            Assert.Equal(jobId, (string)ev.Attribute("jobid"));
            Assert.Equal(jobId, (string)Logs(app, "error").Single().Attribute("jobid"));
        }

        [Fact]
        public void SendError_SendsAnErrorLog()
        {
            string app = Init("error-app");

            CaldanixAgent.SendError("timeout", new Dictionary<object, object> { { "page", "Main" } });

            var error = Logs(app, "error").Single();
            Assert.Equal("timeout", (string)error.Attribute("name"));
            Assert.Equal("{\"page\":\"Main\"}", error.Element("extras").Value);
        }

        [Fact]
        public void Crash_IsSentInTheSessionAndClosesIt()
        {
            string app = Init("crash-app");
            CaldanixAgent.StartActivity("Main");
            Exception thrown;
            try
            {
                throw new InvalidOperationException("broken");
            }
            catch (Exception e)
            {
                thrown = e;
            }

            Application.RaiseUnhandledException(thrown);

            string sid = (string)Logs(app, "startSession").Single().Attribute("sid");
            var crash = Logs(app, "crash").First();
            Assert.Equal(sid, (string)crash.Attribute("sid"));
            Assert.Contains("broken", crash.Value);
            Assert.Equal(sid, (string)Logs(app, "endSession").Single().Attribute("sid"));
        }

        [Fact]
        public void SendLocation_SendsAPlaceOnceUntilItChanges()
        {
            string app = Init("location-app");

            CaldanixAgent.SendLocation("55.75", "37.62", "RU");
            CaldanixAgent.SendLocation("55.75", "37.62", "RU");
            CaldanixAgent.SendLocation("48.85", "2.35", "FR");

            var locations = Logs(app, "location");
            Assert.Equal(2, locations.Count);
            Assert.Equal("55.75", locations[0].Descendants().First(e => e.Name.LocalName == "lat").Value);
        }

        [Fact]
        public void LocationTracking_SendsTheLocalityGeocodedFromThePhonePosition()
        {
            GeoCoordinateWatcher.PhonePosition = new GeoCoordinate(48.86, 2.35);
            _server.RegisterApp("tracking-app", "key");

            CaldanixAgent.Init("tracking-app", "key", true);

            Assert.True(SpinWait.SpinUntil(() => Logs("tracking-app", "location").Any(), 10000));
            GeoCoordinateWatcher.PhonePosition = null;
            var geoloc = Logs("tracking-app", "location").Single().Descendants().ToDictionary(e => e.Name.LocalName, e => e.Value);
            Assert.Equal("Paris", geoloc["locality"]);
            Assert.Equal("FR", geoloc["countrycode"]);
        }

        [Fact]
        public void Terminate_ClosesTheOpenSession()
        {
            string app = Init("session-app");
            CaldanixAgent.StartActivity("Main");

            CaldanixAgent.Terminate();

            var logs = Logs(app).Where(l => l.Name != "info" && l.Name != "location").ToList();
            Assert.Equal(new[] { "startSession", "activity", "endSession" }, logs.Select(l => l.Name.LocalName));
            Assert.Single(logs.Select(l => (string)l.Attribute("sid")).Distinct());
        }

        [Fact]
        public void LogsSentWhileOffline_AreSpooledAndSentOnTheNextConnect()
        {
            _server.Offline = true;
            string app = Init("offline-app");
            CaldanixAgent.SendEvent("queued");
            Assert.Empty(Logs(app));

            _server.Offline = false;
            Init(app);

            Assert.Equal(new[] { "info", "event", "info" }, Logs(app).Where(l => l.Name != "location").Select(l => l.Name.LocalName));
        }

        [Fact]
        public void AnUnreadableSpoolFile_StartsAnEmptySpoolAndLogsAreStillSent()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = new IsolatedStorageFileStream("logFile.set", FileMode.Create, storage))
            using (var writer = new StreamWriter(stream))
                writer.Write("not a spool");

            try
            {
                string app = Init("unreadable-spool-app");
                CaldanixAgent.SendEvent("after");

                Assert.Equal(new[] { "info", "event" }, Logs(app).Where(l => l.Name != "location").Select(l => l.Name.LocalName));
            }
            finally
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                    storage.DeleteFile("logFile.set");
            }
        }

        [Fact]
        public void AWrongKey_IsRefusedAndTheLogsStaySpooled()
        {
            string app = Init("key-app", "wrong");

            Assert.Empty(Logs(app));
            Assert.Single(new Spool().GetListLog());
        }

        [Fact]
        public void Spool_KeepsAtMost301Logs_DroppingTheOldest()
        {
            var spool = new Spool();
            for (int i = 0; i < 305; i++)
                spool.Put(new CaldanixExtension("event" + i));

            var reloaded = new Spool().GetListLog();
            Assert.Equal(301, reloaded.Count);
            Assert.Equal("<event4/>", reloaded[0].ToXML());
            spool.DeleteAll();
        }
    }
}
