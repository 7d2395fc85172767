using System.Net;

namespace EvveRo
{
    /// <summary>
    /// Public address of this machine, as an address service reports it.
    /// </summary>
    public static class IPK
    {
        private const string MyIpApiUrl = "https://api.ipify.org/";

        public class IpInfo
        {
            public IPAddress IP { get; set; }
        }

        public static string GetMyPublicIp()
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(MyIpApiUrl).Trim();
            }
        }

        public static IpInfo GetIpInfo(string sIp)
        {
            return new IpInfo { IP = IPAddress.Parse(sIp) };
        }
    }
}
