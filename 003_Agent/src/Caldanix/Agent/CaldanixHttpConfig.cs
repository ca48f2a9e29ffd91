namespace Caldanix.Agent
{
    /// <summary>
    /// Addresses the agent calls. The process reaches them through its proxy setting.
    /// </summary>
    public static class CaldanixHttpConfig
    {
        public static string LogUrl = "http://log.analytics.example/logs";

        public static string IpToCountryUrl = "http://ip-to-country.example/json";
    }
}
