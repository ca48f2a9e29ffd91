using System.Collections.Generic;
using System.Text;

namespace Caldanix.Agent
{
    /// <summary>
    /// Sends logs to the log server (CaldanixHttpConfig.LogUrl) as one XML batch per post, signed
    /// in with the app id and key. Every log goes through the Spool first, so what the server does
    /// not take (offline, refused) stays there and goes with the next send or the next Connect.
    /// </summary>
    class CaldanixConnection
    {
        /// <summary>
        /// Raised while the agent terminates, so that EndActivity closes the session at once.
        /// </summary>
        public static bool terminate = false;

        private string mDeviceId;
        private string mAppId;
        private string mKey;
        private Spool mSpool = new Spool();
        private object mSendLock = new object();

        public CaldanixConnection(string deviceId, string appId, string key)
        {
            mDeviceId = deviceId;
            mAppId = appId;
            mKey = key;
        }

        public void Connect()
        {
            SendSpool();
        }

        public void SendLog(CaldanixExtension log)
        {
            mSpool.Put(log);
            SendSpool();
        }

        private void SendSpool()
        {
            lock (mSendLock)
            {
                List<CaldanixExtension> logs = mSpool.CopyListLog();
                if (logs.Count == 0)
                {
                    return;
                }
                StringBuilder body = new StringBuilder("<logs deviceid=\"" + CaldanixExtension.EscapeForXML(mDeviceId) + "\">");
                foreach (CaldanixExtension log in logs)
                {
                    body.Append(log.ToXML());
                }
                body.Append("</logs>");
                if (HttpClientDigestAuth.Post(CaldanixHttpConfig.LogUrl, mAppId, mKey, body.ToString()))
                {
                    mSpool.Delete(logs.Count);
                }
            }
        }
    }
}
