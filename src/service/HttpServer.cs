/*
 * Abstract loopback server. Listen binds the first free port from 11100 to 11119, records it as
 * the service URL and in SvcMethods.SSLPort, and reports the result through ServerStatus. It then
 * accepts connections, giving each one an HttpProcessor on its own background thread. Subclasses
 * supply the handlers that HttpProcessor calls back into.
 */
using galvevik.device.reg.aadhaar.common;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using galvevik.loger;
using System.Reflection;

namespace galvevik.device.reg.aadhaar.service
{
    public abstract class HttpServer
    {
        public TcpListener listener;
        /// <summary>
        /// Private and never cleared in this class, so the accept loop ends only when an exception
        /// escapes it.
        /// </summary>
        private bool is_active = true;
        private string _url = "";
        public HttpServer()
        {
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// True when any active TCP listener, on any local address, already uses the port.
        /// </summary>
        public static bool PortInUse(int port)
        {
            bool inUse = false;
            System.Net.NetworkInformation.IPGlobalProperties ipProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            System.Net.IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            foreach (System.Net.IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }


        public void Listen()
        {
            try
            {
                string info = "";
                _url = "";
                int Port = 0;

                // Example: if 11100 and 11101 are listed as in use, the loop binds 11102 and stops
                // there. A bind failure is logged and the next port is tried.
                for (int curPort = 11100; curPort < 11120; curPort++)
                {
                    try
                    {
                        bool inUse = PortInUse(curPort);
                        if (!inUse)
                        {
                            listener = new TcpListener(System.Net.IPAddress.Loopback, curPort);
                            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            listener.Start();
                            Port = curPort;
                            SvcMethods.SSLPort = Port;
                            _url = "http://" + System.Net.IPAddress.Loopback.ToString() + ":" + Port.ToString() + "/";
                            break;
                        }
                    }
                    catch(Exception ex)
                    {
                     LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                        info = ex.ToString();
                        Port = 0;
                    }
                }

                // When no port was bound, info holds the text of the last bind exception, or is
                // empty if every port was simply listed as in use.
                if (Port <= 0)
                {
                    ServerStatus(false, null, info);
                    return;
                }

                info = "Success";
                ServerStatus(true, Url, info);
                info = "";

                while (is_active)
                {
                    TcpClient s = listener.AcceptTcpClient();
                    HttpProcessor processor = new HttpProcessor(s, this);
                    Thread thread = new Thread(new ThreadStart(processor.process));
                    thread.IsBackground = true;
                    thread.Start();
                    Thread.Sleep(1);
                    // Lets pending Windows Forms messages on this thread run between accepts.
                    Application.DoEvents();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// ServerStatus receives the URL on success or the failure text otherwise; the handle
        /// methods are the callbacks HttpProcessor uses.
        /// </summary>
        public abstract void ServerStatus(bool status, string url, string info);
        public abstract void handleGETRequest(HttpProcessor p);
        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);
        public abstract void handleOtherRequest(HttpProcessor p);
        public abstract void handlePreFlightRequest(HttpProcessor p);

    }
}
