using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Net;

namespace EvveRo.CustomControls
{
    public static class DSCIpHelper
    {


        private const string MyIpApiUrl_1 = "https://api.ipify.org/";
        private const string MyIpApiUrl_2 = "https://api.my-ip.io/ip.json";
        public static string GetValidPublicIP()
        {
          
            string publicIP;
            try
            {
                publicIP = GetPublicIp();
                if (publicIP == string.Empty)
                {
                    // An empty result means every lookup in GetPublicIp produced nothing. Callers
                    // of this method therefore always get either a non-empty string or an
                    // exception.
                    throw new Exception("Blank IP, Services to get public IP maybe is unavailable");
                }
            }
            catch (Exception ex)
            {
                throw ex;
                
            }
            return publicIP;
        }



        static public string GetPublicIp()
        {
           
            string publicIp = string.Empty;
            try

            {
                // This lookup is tried first. Any exception from it falls through to the two web
                // services below.
                publicIp = IPK.GetIpInfo(IPK.GetMyPublicIp()).IP.ToString();
            }
            catch
            {
                try
                {
                    // If this request throws, the second service below is still tried.
                    using (WebClient client = new WebClient())
                    {
                        publicIp = client.DownloadString(MyIpApiUrl_1).ToString();
                    }
                }
                catch
                {/* The second service is tried */}
                // This runs even after the first service succeeded. A successful reply overwrites
                // that result, while any failure here keeps the earlier value.
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        string jsonResponse = client.DownloadString(MyIpApiUrl_2);


                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // it will throw InvalidOperationException if not valid.
                        var apiResponse = serializer.Deserialize<MyIpResponse>(jsonResponse);

                        publicIp = apiResponse.Ip;
                    }
                }
                catch
                {/* There is no ip but okay */}
            }

            return publicIp;
        }

        /// <summary>
        /// This is the expected shape of the second service's JSON reply, which holds a single ip
        /// field.
        /// </summary>
        [DataContract]
        private class MyIpResponse
        {
            [DataMember(Name = "ip")]
            public string Ip { get; set; }
        }
    }
}
