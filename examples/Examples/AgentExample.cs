using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Caldanix.Agent;
using Microsoft.Phone.Shell;
using Stubs.Servers;
using Stubs.Servers.Analytics;

/// <summary>The analytics agent's jobs against the stand-in log server, which then shows what it received.</summary>
public static class AgentExample
{
    public static int Run(string[] args)
    {
        using (StandInServer server = StandInServer.Start())
        {
            server.UseAsProxy();
            AnalyticsLogServer logs = server.GetService<AnalyticsLogServer>();
            logs.RegisterApp("exampleapp", "examplekey");
            new Application().ApplicationLifetimeObjects.Add(new PhoneApplicationService());

            logs.Offline = true;
            CaldanixAgent.Init("ExampleApp", "ExampleKey");
            CaldanixAgent.SendEvent("sent offline");
            Console.WriteLine("log server offline: received " + logs.Received("exampleapp").Count + " logs, the rest is spooled");
            logs.Offline = false;

            GeoCoordinateWatcher.PhonePosition = new GeoCoordinate(59.94, 30.31);
            CaldanixAgent.Init("ExampleApp", "ExampleKey", true);
            Thread.Sleep(1000);
            CaldanixAgent.StartActivity("MainPage");
            CaldanixAgent.SendSessionEvent("opened");
            CaldanixAgent.SendEvent("purchase", new Dictionary<object, object> { { "sum", "100.50" }, { "currency", "RUB" } });
            CaldanixAgent.StartJob("sync");
            CaldanixAgent.SendJobEvent("downloaded", "sync");
            CaldanixAgent.EndJob("sync");
            CaldanixAgent.SendError("timeout");
            CaldanixAgent.SendSessionError("declined");
            CaldanixAgent.SendLocation("55.7558", "37.6173", "RU", "Moscow", "Moscow");
            CaldanixAgent.EndActivity();
            Dispatcher.RunPending(TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(5), null);
            try
            {
                throw new InvalidOperationException("example crash");
            }
            catch (Exception e)
            {
                CaldanixAgent.SendCrash(new ApplicationUnhandledExceptionEventArgs(e, false));
            }

            Console.WriteLine("log server received:");
            foreach (ReceivedLog log in logs.Received("exampleapp"))
                Console.WriteLine("  " + log);
        }
        return 0;
    }
}
