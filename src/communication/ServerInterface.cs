/*
 * Sends HTTP requests to a base address from GetSetting.gsvr with the caller's method path
 * appended. Get downloads and Post uploads XML text; both build a clsWebClient with a per-request
 * timeout, send the token in an 'mt' header, apply an optional proxy from GetSetting.gnps and
 * install a certificate check before sending. Each decodes the reply with Encoding.Default,
 * reports problems through the ref error string and catches exceptions from the request, logging
 * them through LogWriter.
 */
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Net.Security;

namespace galvevik.device.reg.aadhaar.communication
{
    /// <summary>
    /// WebClient whose constructor takes seconds and whose GetWebRequest applies the value, in
    /// milliseconds, to every request it creates.
    /// </summary>
    internal class clsWebClient : WebClient
    {
        private int timeout = 30000;

        /// <summary>
        /// Values of 30 or more become milliseconds, and anything lower falls back to 60 seconds:
        /// 45 gives 45000 ms, 10 gives 60000 ms.
        /// </summary>
        public clsWebClient(int _timeout = 60)
        {
            try
            {
                if (_timeout >= 30)
                {
                    timeout = _timeout * 1000;
                }
                else
                {
                    timeout = 60000;
                }
            }
            catch { timeout = 60000; }
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = timeout;
            return w;
        }
    }

    public class ServerInterface
    {
        /// <summary>
        /// Accepts a server certificate only when the TLS check reports no policy errors; once
        /// assigned to ServicePointManager it applies process-wide.
        /// </summary>
        static System.Net.Security.RemoteCertificateValidationCallback vcb = (object sender,
    System.Security.Cryptography.X509Certificates.X509Certificate certificate,
    System.Security.Cryptography.X509Certificates.X509Chain chain,
    System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        };
        public string Get(string method, string token, ref string error,int timeout =60)

        {
            string res = "";
            // error starts as 'Not Executed' and gets the exception text if the request fails; res
            // stays empty then, so the method returns an empty string.
            error = "Not Executed";
            WebClient client = null;
            try
            {
               

                client = new clsWebClient(timeout);
                client.Headers["Content-type"] = "text/xml";

                client.Headers.Add("mt", token);

                // Turns off the 100-Continue handshake for the whole process, so request bodies go
                // out without waiting for an interim reply.
                ServicePointManager.Expect100Continue = false;

                try
                {
                    // The setting is split on commas: the first part is the proxy address and,
                    // with exactly three parts, the second and third are user name and password,
                    // as in 'host:8080,user,pw'. A blank first part keeps the default proxy, and
                    // an error here is only logged so the request still goes out.
                    string ProxySetting = galvevik.loger.GetSetting.gnps("25962");
                    var cnt = ProxySetting.Split(',').Length;
                    if (!string.IsNullOrEmpty(ProxySetting.Split(',')[0].Trim()))
                    {

                        WebProxy p = new WebProxy(ProxySetting.Split(',')[0].Trim(), false);

                        client.Proxy = p;
                        if (cnt == 3)
                        {
                            p.Credentials = new NetworkCredential(ProxySetting.Split(',')[1].Trim(), ProxySetting.Split(',')[2].Trim());
                        }
                    }
                }
                catch (Exception pex) { galvevik.loger.LogWriter.Write_GALVEVIK_RDService(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ".Proxy.ex: " + pex.ToString()); }

                System.Net.ServicePointManager.ServerCertificateValidationCallback = vcb;

                byte[] responseArray = null;
                // The URL is the base string followed directly by method with no separator added,
                // so one of them must supply the slash.
                responseArray = client.DownloadData(galvevik.loger.GetSetting.gsvr("25962")  + method);


                return res = System.Text.Encoding.Default.GetString(responseArray);
            }
            catch (Exception ex)
            {
                galvevik.loger.LogWriter.Write_GALVEVIK_RDService(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ".ex: " + ex.ToString());
                // Get stores the full exception text, stack trace included, while Post stores only
                // the message.
                error = ex.ToString();
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            return res;
        }

        public string Post(string method, string token, string xml, ref string error,int timeout =60)
        {
            string res = "";
            error = "Not Executed";
            WebClient client = null;
            try
            {
               

                client = new clsWebClient(timeout);
                client.Headers["Content-type"] = "text/xml";
                client.Headers.Add("mt", token);
                ServicePointManager.Expect100Continue = false;
                try
                {
                    string ProxySetting = galvevik.loger.GetSetting.gnps("25962");
                    var cnt = ProxySetting.Split(',').Length;
                    if (!string.IsNullOrEmpty(ProxySetting.Split(',')[0].Trim()))
                    {

                        WebProxy p = new WebProxy(ProxySetting.Split(',')[0].Trim(), false);

                        client.Proxy = p;
                        if (cnt == 3)
                        {
                            p.Credentials = new NetworkCredential(ProxySetting.Split(',')[1].Trim(), ProxySetting.Split(',')[2].Trim());
                        }
                    }
                }
                catch (Exception pex) { galvevik.loger.LogWriter.Write_GALVEVIK_RDService(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ".Proxy.ex: " + pex.ToString()); }

                System.Net.ServicePointManager.ServerCertificateValidationCallback = vcb;

                byte[] responseArray = null;

                // The XML is encoded with Encoding.Default, the same encoding used to decode the
                // reply.
                responseArray = client.UploadData(galvevik.loger.GetSetting.gsvr("25962")  + method, "POST", Encoding.Default.GetBytes(xml));
                // error is cleared only after the upload returns; an empty or missing body then
                // counts as a failure with its own message and an empty result.
                error = "";
                if (responseArray == null || responseArray.Length == 0)
                {
                    error = "Null Response from server.";
                    return "";
                }

                return res = System.Text.Encoding.Default.GetString(responseArray);
            }
            catch (Exception ex)
            {
                galvevik.loger.LogWriter.Write_GALVEVIK_RDService(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ".ex: " + ex.ToString());
                error = ex.Message;
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            return res;
        }
    }
}
