using System.IO;

namespace galvevik.device.reg.aadhaar.service
{
    /// <summary>
    /// The TLS side of the listener. Its connections arrive through HttpServer's listener, which
    /// hands them to an HttpsProcessor, so it has no listener of its own and shares the port.
    /// </summary>
    public abstract class HttpsServer
    {
        public HttpsServer()
        {
        }

        public string Url
        {
            get
            {
                return "https://" + System.Net.IPAddress.Loopback.ToString() + ":" + SvcMethods.SSLPort.ToString() + "/";
            }
        }

        public abstract void ServerStatus(bool status, string url, string info);
        public abstract void handleGETRequest(HttpsProcessor p);
        public abstract void handlePOSTRequest(HttpsProcessor p, StreamReader inputData);
        public abstract void handleOtherRequest(HttpsProcessor p);
        public abstract void handlePreFlightRequest(HttpsProcessor p);
    }
}
