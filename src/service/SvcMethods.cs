/*
 * Holds the interface paths listed in the RDService reply, the port chosen by HttpServer.Listen
 * and the certificate used for TLS. The JsonProperty names start with "@", which Json.NET's XML
 * conversion treats as attributes.
 */
namespace galvevik.device.reg.aadhaar.service
{
    internal static class SvcMethods
    {
        [Newtonsoft.Json.JsonProperty("@deviceInfo", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public const string deviceInfo = "/rd/info";
        [Newtonsoft.Json.JsonProperty("@otpdeviceCapture", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public const string deviceCapture = "/rd/capture";
        [Newtonsoft.Json.JsonProperty("@SSLPort", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public static int SSLPort;
        public static System.Security.Cryptography.X509Certificates.X509Certificate sslCert = null;
    }
}
