/*
 * Finds the machine's public IP address by asking the IPK lookup first and, only if that throws,
 * two public web services in turn. Each failed attempt is swallowed, so GetPublicIp returns an
 * empty string when nothing produced a value. GetValidPublicIP wraps it and turns an empty result
 * into an exception for callers that need an address.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace EvveRo.CustomControls
{
    public static class DSCIpHelper
    {
        private const string MyIpApiUrl_1 = "https://api.ipify.org/";
        private const string MyIpApiUrl_2 = "https://api.my-ip.io/ip.json";


        public static string GetValidPublicIP()
        {
            string validIp = "";
            try {
                validIp = GetPublicIp();
                // An empty string means no lookup produced a value, so it is reported as an error
                // instead of being returned.
                if (validIp == string.Empty) {
                    throw new Exception("Blank IP, Services to get public IP maybe is unavailable");
                }
            } catch (Exception e) {
                throw e;
            }
            return validIp;
        }







        public static string GetPublicIp()
        {
            var externalIP = string.Empty;
            try {
                // Any exception here, including a null IP value hitting ToString, switches to the
                // web-service fallbacks.
                externalIP = IPK.GetIpInfo(IPK.GetMyPublicIp()).IP.ToString();
            } catch {
                try {
                    using (var client = new System.Net.WebClient()) {
                        externalIP = client.DownloadString(MyIpApiUrl_1).ToString();
                    }
                } catch {
                }

                // This runs whether or not the first service answered, so its value, when
                // obtained, is the one returned.
                try {
                    using (var client = new System.Net.WebClient()) {
                        string response = client.DownloadString(MyIpApiUrl_2);

                        var serializer = new JavaScriptSerializer();
                        MyIpResponse myIpResponse = serializer.Deserialize<MyIpResponse>(response);
                        externalIP = myIpResponse.Ip;
                    }
                } catch {
                }


            }
            return externalIP;

        }


        [DataContract]
        private class MyIpResponse
        {
            [DataMember(Name = "ip")]
            public string Ip { get; set; }
        }
    }
}
