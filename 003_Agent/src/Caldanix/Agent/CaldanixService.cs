/*
 * Gathers app analytics and sends each record as a CaldanixExtension log through one
 * CaldanixConnection. The constructor derives a device id, saves the app id and key for tombstone
 * recovery, hooks lifecycle and network events, connects, and sends device info. Later records
 * (sessions, activities, jobs, events, errors, crashes, locations) carry the shared ids it keeps
 * in fields: mInfoId from the last info log, mSessionId while a session is open, job ids from
 * mStartedJobs, and mLocid from the last location sent. An IP-based country lookup runs
 * asynchronously and is only sent when a later record first asks GetLocid for a location id.
 */
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Info;
using System.Windows.Resources;
using System.Security.Cryptography;
using System;
using System.Device.Location;
using System.Net;
using System.ComponentModel;
using System.Globalization;

namespace Caldanix.Agent
{
    class CaldanixService
    {
        
        /// <summary>
        /// Lowercase MD5 hex of the hardware unique id; stays null if that property cannot be read.
        /// </summary>
        private string mDeviceId;
        private string mAppid;
        private string mAppKey;
        private CaldanixConnection mConnection = null;
        /// <summary>
        /// Last JSON snapshot built by UpdateInfo.
        /// </summary>
        private string mAllInfo = null;
        /// <summary>
        /// MD5 of mAllInfo, attached as "infoid" to most records; a change in it is what triggers a
        /// new info log.
        /// </summary>
        private string mInfoId = null;
        /// <summary>
        /// MD5 of the last geoloc XML sent; null until some location has been sent.
        /// </summary>
        private string mLocid = null;
        /// <summary>
        /// Geoloc XML from the IP lookup, waiting for GetLocid to send it; cleared once consumed.
        /// </summary>
        private string mLocationIpLog = null;
        /// <summary>
        /// Null outside a session; created by the first StartActivity and cleared by CloseSession.
        /// </summary>
        private string mSessionId = null;
        /// <summary>
        /// Maps a trimmed job name to its current job id; one entry per name, so a restart replaces
        /// the id.
        /// </summary>
        private Dictionary<string, string> mStartedJobs = null;
        /// <summary>
        /// This field and the next hold the last activity sent, so an identical repeat within a
        /// session is not sent again.
        /// </summary>
        private string mLastActivityName = null;
        private Dictionary<object, object> mLastActivityExtras = null;
        NetworkInterfaceList netList = new NetworkInterfaceList();
        /// <summary>
        /// Static, and overwritten each time GetAllInfo reads the first network interface.
        /// </summary>
        public static ConnectState networkState;
        /// <summary>
        /// Delays closing a session for one tick after a non-terminating EndActivity.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Passed to GeoCoordinateWatcher.MovementThreshold, which is in metres.
        /// </summary>
        private double MovementThreshold = 100;
        /// <summary>
        /// True after StartActivity and false once a delayed close is pending; timer_Tick reads it
        /// to decide whether the session still ends.
        /// </summary>
        private bool mActivity = false;
        /// <summary>
        /// This field and the watcher are created only by InitLocationTracking, so they stay null
        /// when location reporting is off.
        /// </summary>
        private BackgroundWorker worker;
        private GeoCoordinateWatcher watcher;
 

        /// <summary>
        /// Order matters: the device id must exist before the connection is built, and UpdateInfo
        /// must set mInfoId before any record refers to it. A null appId or apiKey throws on
        /// ToLower.
        /// </summary>
        public CaldanixService(string appId, string apiKey, bool reportLocation = false)
        {
           
            // GENERATE DEVICE ID --------------------
            try
            {
                // BitConverter turns the bytes into hyphenated hex, e.g. {0x0A, 0xFF} gives
                // "0A-FF", which becomes "0AFF" before hashing.
                byte[] uniqueid = (byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId");
                mDeviceId = MD5Core.GetHashString(BitConverter.ToString(uniqueid).Replace("-", string.Empty)).ToLower();
            }
            catch (Exception e)
            {
            }

            // Created here so StartJob and EndJob can be called at any time after construction.
            mStartedJobs = new Dictionary<string, string>();

            // TIMER --------------------
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += timer_Tick;
            
            // CONNECT TO CALDANIX SERVER --------------------
            mAppid = appId.ToLower();
            // Kept in the phone's transient state so OnTombstoned can rebuild the agent with the
            // same credentials.
            PhoneApplicationService.Current.State["mAppid_CaldanixDeactivated"] = mAppid;
            mAppKey = apiKey.ToLower();
            PhoneApplicationService.Current.State["mAppKey_CaldanixDeactivated"] = mAppKey;
            // Receives mDeviceId, which may be null if the unique id lookup threw.
            mConnection = new CaldanixConnection(mDeviceId, mAppid, mAppKey);

            // LOAD AND SEND ALL DEVICE INFORMATION --------------------
            DeviceNetworkInformation.NetworkAvailabilityChanged += Network_Availability_Changed;
            PhoneApplicationService.Current.Deactivated += Current_Deactivated;
            PhoneApplicationService.Current.Closing += Current_Closing;
            Application.Current.UnhandledException += Current_UnhandledException;
           
            mConnection.Connect();

            // Sends the first info log and sets mInfoId, which startSession and later records
            // attach.
            UpdateInfo();

            // LOAD AND SEND LOCATION INFORMATION
            InitLocationIp();
            if (reportLocation)
            {
                InitLocationTracking();
            }
        }

        #region Activity

        /// <summary>
        /// A null name records an unnamed activity, while an empty name is ignored. The first
        /// activity opens a session by sending startSession. Setting mActivity cancels a close that
        /// a recent EndActivity scheduled, so an activity started within a second of EndActivity
        /// stays in the same session.
        /// </summary>
        public void StartActivity(string activityName, Dictionary<object, object> extras)
        {
            if (activityName != null && activityName.Length == 0) { return; }

            mActivity = true;
            if (activityName != null)
            {
                activityName = activityName.Trim();
                CaldanixExtension.EscapeForXML(activityName);
            }

            // Only the first activity of a session generates a session id, and startSession goes
            // out before the activity record.
            if (mSessionId == null)
            {
                mSessionId = UUid();
                CaldanixExtension startSession = new CaldanixExtension("startSession");
                startSession.SetAttribute("infoid", mInfoId);
                startSession.SetAttribute("sid", mSessionId);
                mConnection.SendLog(startSession);
            }
            CaldanixExtension activity = new CaldanixExtension("activity");
            activity.SetAttribute("id", UUid());
            if (activityName != null)
            {
                activity.SetAttribute("name", activityName);
            }
            activity.SetAttribute("sid", mSessionId);
            activity.SetExtras(extras);

            // Skips the send when the name matches and the extras argument is the very same
            // dictionary instance, because == on the dictionaries compares references. The
            // remembered pair is cleared when a session closes.
            if (activityName == mLastActivityName && extras == mLastActivityExtras)
            {
                return;
            }
            mLastActivityName = activityName;
            mLastActivityExtras = extras;

            mConnection.SendLog(activity);
        }

        /// <summary>
        /// Fires one second after a non-terminating EndSession. It closes the session only if no
        /// StartActivity happened since, and it stops the timer in both branches so each
        /// EndActivity causes at most one tick.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (mActivity == false)
            {
                CloseSession();
                timer.Stop();
            }
            timer.Stop();
        }
        /// <summary>
        /// Does nothing without an open session. The static CaldanixConnection.terminate flag
        /// chooses between closing now and closing after the one-second timer.
        /// </summary>
        public void EndActivity()
        {
            if (mSessionId == null)
            {
                return;
            }
            EndSession(CaldanixConnection.terminate);
        }

        /// <summary>
        /// terminate true closes the session immediately. Otherwise it marks the session idle and
        /// lets timer_Tick close it later, unless a new activity arrives first.
        /// </summary>
        private void EndSession(bool terminate)
        {
            if (terminate)
            {
                CloseSession();
            }
            else
            {
                mActivity = false;
                timer.Start();
            }
        }

        /// <summary>
        /// Builds the record with the current session id before clearing it. GetLocid may send a
        /// pending IP location before this record goes out.
        /// </summary>
        private void CloseSession()
        {
            CaldanixExtension endSession = new CaldanixExtension("endSession");
            endSession.SetAttribute("sid", mSessionId);
            endSession.SetAttribute("locid", GetLocid());
            mSessionId = null;
            mLastActivityName = null;
            mLastActivityExtras = null;
            mConnection.SendLog(endSession);
        }

        #endregion

        #region Job

        /// <summary>
        /// Each start gets a fresh job id. Dictionary.Add throws ArgumentException on a duplicate
        /// name, so the catch replaces the old entry. For example, StartJob("sync") called twice
        /// leaves only the second job id, and later EndJob("sync") closes that one.
        /// </summary>
        public void StartJob(string name, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.Trim();
            CaldanixExtension.EscapeForXML(name);

            string jobId = UUid();
            CaldanixExtension startJob = new CaldanixExtension("startJob");
            startJob.SetAttribute("name", name);
            startJob.SetAttribute("jobid", jobId);
            startJob.SetAttribute("infoid", mInfoId);
            startJob.SetExtras(extras);

            try
            {
                mStartedJobs.Add(name, jobId);
            }
            catch (ArgumentException e)
            {
                mStartedJobs.Remove(name);
                mStartedJobs.Add(name, jobId);
            }

            mConnection.SendLog(startJob);
        }

        /// <summary>
        /// Only names that StartJob registered are ended; TryGetValue leaves jobId null for unknown
        /// names, so they are ignored. The entry is removed only after endJob is sent.
        /// </summary>
        public void EndJob(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.Trim();
            CaldanixExtension.EscapeForXML(name);

            string jobId;
            mStartedJobs.TryGetValue(name, out jobId);
            if (jobId == null)
            {
                return;
            }

            CaldanixExtension endJob = new CaldanixExtension("endJob");
            endJob.SetAttribute("jobid", jobId);
            mConnection.SendLog(endJob);

            mStartedJobs.Remove(name);
        }

        #endregion

        #region Event

        /// <summary>
        /// Independent of sessions and jobs; it carries only the info id, location id and a fresh
        /// record id.
        /// </summary>
        public void SendEvent(string eventName, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            eventName = eventName.Trim();
            CaldanixExtension.EscapeForXML(eventName);
            CaldanixExtension eventLog = new CaldanixExtension("event");
            eventLog.SetAttribute("name", eventName);
            eventLog.SetAttribute("infoid", mInfoId);
            eventLog.SetAttribute("locid", GetLocid());
            eventLog.SetAttribute("id", UUid());
            eventLog.SetExtras(extras);
            mConnection.SendLog(eventLog);
        }

        /// <summary>
        /// Same record as SendEvent plus "sid", but it is dropped when no session is open.
        /// </summary>
        public void SendSessionEvent(string eventName, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            eventName = eventName.Trim();
            CaldanixExtension.EscapeForXML(eventName);

            if (mSessionId == null)
            {
                return;
            }

            CaldanixExtension eventLog = new CaldanixExtension("event");
            eventLog.SetAttribute("name", eventName);
            eventLog.SetAttribute("sid", mSessionId);
            eventLog.SetAttribute("infoid", mInfoId);
            eventLog.SetAttribute("locid", GetLocid());
            eventLog.SetAttribute("id", UUid());
            eventLog.SetExtras(extras);

            mConnection.SendLog(eventLog);
        }

        /// <summary>
        /// The checks run in order: job name present, job started, then event name present. Any
        /// failure drops the event without sending.
        /// </summary>
        public void SendJobEvent(string name, string jobName, Dictionary<object, object> extras)
        {
            string jobId = null;
            if (string.IsNullOrEmpty(jobName))
            {
                return;
            }

            jobName = jobName.Trim();
            CaldanixExtension.EscapeForXML(jobName);
            mStartedJobs.TryGetValue(jobName, out jobId);
            if (jobId == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.Trim();
            CaldanixExtension.EscapeForXML(name);
            CaldanixExtension eventLog = new CaldanixExtension("event");
            eventLog.SetAttribute("name", name);
            eventLog.SetAttribute("jobid", jobId);
            eventLog.SetAttribute("infoid", mInfoId);
            eventLog.SetAttribute("locid", GetLocid());
            eventLog.SetAttribute("id", UUid());
            eventLog.SetExtras(extras);

            mConnection.SendLog(eventLog);
        }

        #endregion

        #region Error

        /// <summary>
        /// Error counterpart of SendEvent, sent as an "error" record with the same attributes.
        /// </summary>
        public void SendError(string errorName, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(errorName))
            {
                return;
            }

            errorName = errorName.Trim();
            CaldanixExtension.EscapeForXML(errorName);
            CaldanixExtension errorLog = new CaldanixExtension("error");
            errorLog.SetAttribute("name", errorName);
            errorLog.SetAttribute("infoid", mInfoId);
            errorLog.SetAttribute("locid", GetLocid());
            errorLog.SetAttribute("id", UUid());
            errorLog.SetExtras(extras);
            mConnection.SendLog(errorLog);
        }

        /// <summary>
        /// Dropped when no session is open, like SendSessionEvent.
        /// </summary>
        public void SendSessionError(string errorName, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(errorName))
            {
                return;
            }

            errorName = errorName.Trim();
            CaldanixExtension.EscapeForXML(errorName);

            if (mSessionId == null)
            {
                return;
            }

            CaldanixExtension errorLog = new CaldanixExtension("error");
            errorLog.SetAttribute("name", errorName);
            errorLog.SetAttribute("sid", mSessionId);
            errorLog.SetAttribute("infoid", mInfoId);
            errorLog.SetAttribute("locid", GetLocid());
            errorLog.SetAttribute("id", UUid());
            errorLog.SetExtras(extras);

            mConnection.SendLog(errorLog);
        }

        /// <summary>
        /// Requires a started job, as in SendJobEvent; the record is tagged with that job's id.
        /// </summary>
        public void SendJobError(string name, string jobName, Dictionary<object, object> extras)
        {
            if (string.IsNullOrEmpty(jobName))
            {
                return;
            }

            jobName = jobName.Trim();
            CaldanixExtension.EscapeForXML(name);
            string jobId;
            mStartedJobs.TryGetValue(jobName, out jobId);
            if (jobId == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.Trim();
            CaldanixExtension.EscapeForXML(name);
            CaldanixExtension errorLog = new CaldanixExtension("error");
            errorLog.SetAttribute("name", name);
            errorLog.SetAttribute("jobid", jobId);
            errorLog.SetAttribute("infoid", mInfoId);
            errorLog.SetAttribute("locid", GetLocid());
            errorLog.SetAttribute("id", UUid());
            errorLog.SetExtras(extras);
            mConnection.SendLog(errorLog);
        }

        #endregion

        #region Crash

        /// <summary>
        /// crashid hashes the exception type plus its first stack frame, so repeats of the same
        /// crash share a crashid while "id" is unique per report. The static terminate flag is set
        /// before sending, and Terminate then closes any open session immediately.
        /// </summary>
        public void SendCrash(ApplicationUnhandledExceptionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            string crashId = MD5Core.GetHashString(GetUnhandledExceptionType(e) + GetUnhandledExceptionMethod(e)).ToLower();

            CaldanixExtension crashLog = new CaldanixExtension("crash");
            crashLog.SetAttribute("crashid", crashId);
            crashLog.SetAttribute("infoid", mInfoId);
            if (mSessionId != null)
            {
                crashLog.SetAttribute("sid", mSessionId);
            }
            crashLog.SetAttribute("id", UUid());
            // Embeds the full exception text, including its stack trace.
            crashLog.SetChildPCDATA(e.ExceptionObject.ToString(), true);
            CaldanixConnection.terminate = true;
            mConnection.SendLog(crashLog);

            Terminate();
        }

        /// <summary>
        /// Yields the runtime type name, e.g. "System.NullReferenceException".
        /// </summary>
        private static string GetUnhandledExceptionType(ApplicationUnhandledExceptionEventArgs e)
        {
            string type = null;
            type = e.ExceptionObject.GetType().ToString();
            return type;
        }

        /// <summary>
        /// Takes the text between the first "at " and the next "\n" of the innermost exception,
        /// roughly the first stack frame. For example, "E: x\n   at A.B()\n" gives "A.B()". The
        /// result is empty when either marker is missing.
        /// </summary>
        private static string GetUnhandledExceptionMethod(ApplicationUnhandledExceptionEventArgs e)
        {
            string method = null;
            method = e.ExceptionObject.GetBaseException().ToString();
            method = MidStr(method, "at ", "\n", 0);
            return method;
        }

        /// <summary>
        /// The crash is routed through the static CaldanixAgent, not this instance directly.
        /// </summary>
        private void Current_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            CaldanixAgent.SendCrash(e);
        }

        #endregion

        #region Location

        /// <summary>
        /// Sends the IP-based location only if nothing has set mLocid yet, and clears the pending
        /// value in either case. That means the IP result is used at most once and never replaces a
        /// location already sent. The result is null while no location exists.
        /// </summary>
        private string GetLocid()
        {
            if (mLocationIpLog != null)
            {
                if (mLocid == null)
                    SendLocation(mLocationIpLog);
                mLocationIpLog = null;
            }
            return mLocid;
        }

        /// <summary>
        /// Skips entirely when no lookup URL is configured. The callback runs on a worker thread
        /// and joins response lines without separators before decoding them as JSON. Any failure,
        /// such as a network error, non-object JSON or a missing key, is swallowed and no IP
        /// location is kept.
        /// </summary>
        private void InitLocationIp()
        {
            // From Ip
            string url = CaldanixHttpConfig.IpToCountryUrl;

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            // Start the asynchronous request.
            request.BeginGetResponse(result =>
            {
                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result);
                    object obj;
                    // Read the response into a Stream object.
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        string responseread = "";
                        string read_line = "";
                        while ((read_line = sr.ReadLine()) != null)
                        {
                            responseread += read_line;
                        }
                        CaldanixJSONParser Deserializer = new CaldanixJSONParser(responseread);
                        Dictionary<string, object> result_dic = Deserializer.Decode() as Dictionary<string, object>;
                        result_dic.TryGetValue("countryCode", out obj);
                    }
                    // Only a non-empty countryCode produces a pending geoloc; the value is not
                    // sent here.
                    if (!string.IsNullOrEmpty((string)obj))
                    {
                        mLocationIpLog = CreateGeolocation(countrycode: (string)obj);
                    }
                } 
                catch (Exception e)
                {
                }

            }, null);
        }

        /// <summary>
        /// Arguments left as empty strings are omitted from the geoloc XML.
        /// </summary>
        public void SendLocation(string latitude = "", string longitude = "", string countrycode = "", string region = "", string locality = "")
        {
            SendLocation(CreateGeolocation(latitude, longitude, countrycode, region, locality));
        }

        /// <summary>
        /// Deduplicates by content: the locid is the MD5 of the XML, so sending an identical
        /// location twice logs only once. A different location replaces mLocid, which later records
        /// then carry.
        /// </summary>
        public void SendLocation(string data)
        {
            string newLocid = MD5Core.GetHashString(data).ToLower();
            if (mLocid == null || !mLocid.Equals(newLocid))
            {
                mLocid = newLocid;
                mConnection.SendLog(CreateLocation(UUid(), mLocid, mInfoId, data));
            }
        }

        /// <summary>
        /// The geoloc XML becomes the element's content, and "locid" links it to other records.
        /// </summary>
        private CaldanixExtension CreateLocation(string id, string locid, string infoid, string data)
        {
            CaldanixExtension location = new CaldanixExtension("location");
            location.SetAttribute("id", id);
            location.SetAttribute("locid", locid);
            location.SetAttribute("infoid", infoid);
            location.SetChildPCDATA(data, false);
            return location;
        }


        /// <summary>
        /// Builds one child element per non-empty field, in the order lat, lon, countrycode,
        /// region, locality, and wraps them in a geoloc element. For example, only countrycode "FR"
        /// yields a geoloc with a single countrycode child.
        /// </summary>
        private string CreateGeolocation(string latitude = "", string longitude = "", string countrycode = "", string region = "", string locality = "")
        {
            string locality_content = "";
            locality_content += CreateGeolocationChildTag("lat", latitude);
            locality_content += CreateGeolocationChildTag("lon", longitude);
            locality_content += CreateGeolocationChildTag("countrycode", countrycode);
            locality_content += CreateGeolocationChildTag("region", region);
            locality_content += CreateGeolocationChildTag("locality", locality);

            CaldanixExtension geoloc = new CaldanixExtension("geoloc");
            geoloc.SetAttribute("xmlns", "http://jabber.org/protocol/geoloc");
            geoloc.SetChildPCDATA(locality_content, false);

            return geoloc.ToXML();
        }

        /// <summary>
        /// Empty or null data contributes an empty string, so that tag is left out.
        /// </summary>
        private string CreateGeolocationChildTag(string tagName, string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                CaldanixExtension temp = new CaldanixExtension(tagName);
                temp.SetChildPCDATA(data, false);
                return temp.ToXML();
            }
            return "";
        }


        #endregion

        #region Info

        /// <summary>
        /// Each device-specific read sits in its own try, so a failing property just drops its key.
        /// Later keys such as locale, time zone, screen size and app version have no such guard.
        /// </summary>
        private Dictionary<object, object> GetAllInfo()
        {
            Dictionary<object, object> allInfo = new Dictionary<object, object>();
            //SDK version
            allInfo.Add("serviceVersion", Caldanix.VERSION);

            // Platform version
            allInfo.Add("WPversion", GetAppPlatformVersion());

            
            OperatingSystem currentOS;
            try
            {
                currentOS = System.Environment.OSVersion;
                // Firmware version
                allInfo.Add("firmwareName", DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString());
                allInfo.Add("firmwareVersion", "Windows Phone " + currentOS.Version);
            }
            catch (Exception e)
            {
                
            }


            // Phone type
            try
            {
                allInfo.Add("phoneModel", DeviceExtendedProperties.GetValue("DeviceName").ToString());
            }
            catch (Exception e)
            {
            }
            // Phone brand
            try
            {
                allInfo.Add("phoneManufacturer", DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString());
            }
            catch (Exception e)
            {
            }

            // Network
            NetworkInterfaceSubType networkSubtype;
            try
            {
                // Reads only the first entry of the interface list. The subtype is added only when
                // the connection type is neither Wireless80211 nor Ethernet.
                netList.Reset();
                netList.MoveNext();
                networkState = netList.Current.InterfaceState;
                networkSubtype = netList.Current.InterfaceSubtype;
                allInfo.Add("networkType", NetworkInterface.NetworkInterfaceType.ToString());
                if (NetworkInterface.NetworkInterfaceType.ToString() != "Wireless80211" && NetworkInterface.NetworkInterfaceType.ToString() != "Ethernet")
                {
                    allInfo.Add("networkSubtype", networkSubtype.ToString());
                }
                // Skipped when an earlier line in the try throws.
                netList.Dispose();
            }
            catch (Exception e)
            {
            }

            // Carrier
            try
            {
                allInfo.Add("carrierName", DeviceNetworkInformation.CellularMobileOperator.ToString());
            }
            catch (Exception e)
            {
            }

            // Locale
            allInfo.Add("locale", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

            // Timezone
            allInfo.Add("TimeZoneOffset", ((int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes).ToString());

            //Resolution

            var width = Application.Current.Host.Content.ActualWidth;
            var height = Application.Current.Host.Content.ActualHeight;
            // Content size in layout units, formatted like "480x800".
            allInfo.Add("screenSize", width + "x" + height);

            // Application version
            string versionName = Application.Current.GetType().Assembly.FullName;
            // Parses the version out of the app assembly's full display name.
            AssemblyName assemblyName = new AssemblyName(versionName);
            allInfo.Add("applicationVersionName", assemblyName.Version.ToString());

            return allInfo;
        }

        private string CreateInfoID(string jsonizedAllInfo)
        {
            // Equal snapshots hash to the same id, which lets UpdateInfo detect change.
            string infoId = MD5Core.GetHashString(jsonizedAllInfo);
            return infoId.ToLower();
        }

        /// <summary>
        /// Sends an info record only when the snapshot's hash differs from mInfoId. For example,
        /// switching from Wi-Fi to cellular changes networkType and yields a new info id, while
        /// reconnecting to the same kind of network sends nothing.
        /// </summary>
        public void UpdateInfo()
        {

            mAllInfo = CaldanixJSONSerialiser.Instance.Jsonize(GetAllInfo());

            string newAllInfoId = CreateInfoID(mAllInfo);
            if (mInfoId == null || !mInfoId.Equals(newAllInfoId))
            {
                mInfoId = newAllInfoId;
                CaldanixExtension allInfoLog = new CaldanixExtension("info");
                allInfoLog.SetAttribute("infoid", mInfoId);
                allInfoLog.SetAttribute("id", UUid());
                allInfoLog.SetChildPCDATA(mAllInfo, true);
                mConnection.SendLog(allInfoLog);
            }
        }

        /// <summary>
        /// Rebuilds the snapshot on each network change, since network fields are part of it.
        /// </summary>
        public void Network_Availability_Changed(object sender, NetworkNotificationEventArgs e)
        {
            UpdateInfo();
        }

        /// <summary>
        /// Scans the manifest line by line for the first AppPlatformVersion attribute. After a
        /// match, bRead stops further matching, so a missing closing quote leaves "Unknown". For
        /// example, AppPlatformVersion="8.0" yields "8.0".
        /// </summary>
        public string GetAppPlatformVersion()
        {
            string platformVersion = "Unknown";
            Uri uri = new Uri("WMAppManifest.xml", UriKind.Relative);
            StreamResourceInfo rs = Application.GetResourceStream(uri);

            if (rs != null)
            {
                using (StreamReader aStreamReader = new StreamReader(rs.Stream))
                {
                    bool bRead = false;
                    while (!aStreamReader.EndOfStream)
                    {
                        string line = aStreamReader.ReadLine();
                        if (!bRead)
                        {
                            int index = line.IndexOf("AppPlatformVersion=\"", StringComparison.CurrentCultureIgnoreCase);
                            if (index < 0)
                            {
                                continue;
                            }
                            else
                            {
                                bRead = true;
                                // 20 is the length of the searched prefix, so the line now starts
                                // at the version value.
                                line = line.Substring(index + 20);
                                int end = line.IndexOf("\"");
                                if (end < 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    platformVersion = line.Substring(0, end);
                                }
                            }
                        }
                    }
                }
            }

            return platformVersion;
        }

        /// <summary>
        /// Rebuilds the static agent only when the app instance was not preserved during
        /// deactivation. It uses the id and key the constructor stored in the phone state and
        /// passes false, so location reporting is not restarted.
        /// </summary>
        public static void OnTombstoned(ActivatedEventArgs e)
        {
            if (!e.IsApplicationInstancePreserved)
            {
                string mAppid_CaldanixDeactivated = PhoneApplicationService.Current.State["mAppid_CaldanixDeactivated"].ToString();
                string mAppKey_CaldanixDeactivated = PhoneApplicationService.Current.State["mAppKey_CaldanixDeactivated"].ToString();

                CaldanixAgent.Init(mAppid_CaldanixDeactivated, mAppKey_CaldanixDeactivated, false);
            }
        }

        #endregion

        #region Terminate

        /// <summary>
        /// Routed through the static CaldanixAgent, like the closing and crash handlers.
        /// </summary>
        private void Current_Deactivated(object sender, DeactivatedEventArgs e)
        {
            CaldanixAgent.Terminate();
        }

        #endregion

        #region LocationTracking

        /// <summary>
        /// The watcher fires UpdateLocation on movement beyond the threshold and when it becomes
        /// ready. The direct call at the end tries one lookup right away.
        /// </summary>
        public void InitLocationTracking()
        {
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            watcher = new GeoCoordinateWatcher();
            watcher.MovementThreshold = MovementThreshold;
            watcher.PositionChanged += watcher_PositionChanged;
            watcher.StatusChanged += watcher_StatusChanged;
            watcher.Start();
            UpdateLocation();
        }

        /// <summary>
        /// Only one lookup runs at a time; a request made while the worker is busy is dropped
        /// rather than queued.
        /// </summary>
        public void UpdateLocation()
        {
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the background worker. It gives up while the coordinate is unknown and sends
        /// only country, region and locality, without latitude or longitude. SendLocation's hash
        /// check suppresses unchanged results.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<string, object> dic = ReverseGeocoding.Instance.GetInfo();
            if (ReverseGeocoding.Instance.GetCoordObject().IsUnknown)
            {
                return;
            }

            string countrycode = GetValue(dic, "countrycode").ToString();
            string region = GetValue(dic, "region").ToString();
            string locality = GetValue(dic, "locality").ToString();

            SendLocation(CreateGeolocation(countrycode: countrycode, region : region, locality : locality));

        }

        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        private object GetValue(Dictionary<string, object> dic, string key)
        {
            object data;
            dic.TryGetValue(key, out data);
            return data;
        }

        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Compares the status by its enum name.
            if (e.Status.ToString() == "Ready")
            {
                UpdateLocation();
            }
        }

        private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            UpdateLocation();
        }


        #endregion

        #region Closure
        /// <summary>
        /// Only acts during an open session. Setting the static flag makes EndActivity close the
        /// session now instead of waiting on the timer; the flag is then reset and the shared
        /// request in HttpClientDigestAuth is aborted.
        /// </summary>
        public void Terminate()
        {
            if (mSessionId != null)
            {
                CaldanixConnection.terminate = true;
                EndActivity();
                CaldanixConnection.terminate = false;
                HttpClientDigestAuth._httpWebRequest.Abort();
            }


        }
        private void Current_Closing(object sender, ClosingEventArgs e)
        {
            CaldanixAgent.Terminate();
        }
        #endregion

        #region Util

        public string GetDeviceId()
        {
            return mDeviceId;
        }

        /// <summary>
        /// 32 lowercase hex characters with the hyphens removed, used for record, session and job
        /// ids.
        /// </summary>
        private string UUid()
        {
            Guid guid = Guid.NewGuid();
            string temp = guid.ToString();
            return temp.Replace("-", string.Empty).ToLower();

        }

        /// <summary>
        /// Returns the text between the first sStart at or after Start and the next sEnd. An empty
        /// sEnd returns everything after sStart, and a missing marker returns an empty string. For
        /// example, MidStr("a at b\nc", "at ", "\n", 0) gives "b".
        /// </summary>
        public static string MidStr(string Str, string sStart, string sEnd, int Start)
        {
            if (string.IsNullOrEmpty(Str))
                return string.Empty;
            int iStartPos = Str.IndexOf(sStart, Start);
            if (iStartPos > -1)
            {
                int SLen = sStart.Length;
                if (string.IsNullOrEmpty(sEnd))
                    return Str.Substring(iStartPos + SLen);
                else
                {
                    int iEndPos = Str.IndexOf(sEnd, iStartPos + SLen);
                    if (iEndPos > -1)
                        return Str.Substring(iStartPos + SLen, iEndPos - iStartPos - SLen);
                }
            }
            return string.Empty;
        }

        #endregion

    }
}
