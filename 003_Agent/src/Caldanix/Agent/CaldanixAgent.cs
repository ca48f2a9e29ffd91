using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Phone.Shell;

[assembly: InternalsVisibleTo("Security.Tests")]

namespace Caldanix.Agent
{
    /// <summary>
    /// The agent's entry: Init starts the one CaldanixService, the other calls hand on to it.
    /// </summary>
    public static class CaldanixAgent
    {
        private static CaldanixService mService;

        public static void Init(string appId, string apiKey, bool reportLocation = false)
        {
            mService = new CaldanixService(appId, apiKey, reportLocation);
        }

        public static void StartActivity(string activityName, Dictionary<object, object> extras = null)
        {
            mService.StartActivity(activityName, extras);
        }

        public static void EndActivity()
        {
            mService.EndActivity();
        }

        public static void SendEvent(string eventName, Dictionary<object, object> extras = null)
        {
            mService.SendEvent(eventName, extras);
        }

        public static void SendSessionEvent(string eventName, Dictionary<object, object> extras = null)
        {
            mService.SendSessionEvent(eventName, extras);
        }

        public static void SendJobEvent(string name, string jobName, Dictionary<object, object> extras = null)
        {
            mService.SendJobEvent(name, jobName, extras);
        }

        public static void StartJob(string name, Dictionary<object, object> extras = null)
        {
            mService.StartJob(name, extras);
        }

        public static void EndJob(string name)
        {
            mService.EndJob(name);
        }

        public static void SendError(string errorName, Dictionary<object, object> extras = null)
        {
            mService.SendError(errorName, extras);
        }

        public static void SendSessionError(string errorName, Dictionary<object, object> extras = null)
        {
            mService.SendSessionError(errorName, extras);
        }

        public static void SendJobError(string name, string jobName, Dictionary<object, object> extras = null)
        {
            mService.SendJobError(name, jobName, extras);
        }

        public static void SendLocation(string latitude, string longitude, string countrycode = "", string region = "", string locality = "")
        {
            mService.SendLocation(latitude, longitude, countrycode, region, locality);
        }

        public static void SendCrash(ApplicationUnhandledExceptionEventArgs e)
        {
            mService.SendCrash(e);
        }

        public static void OnTombstoned(ActivatedEventArgs e)
        {
            CaldanixService.OnTombstoned(e);
        }

        public static void Terminate()
        {
            mService.Terminate();
        }
    }
}
