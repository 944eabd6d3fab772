/*
 * Mirrors the plain-HTTP handlers for connections that arrive over TLS, taking an HttpsProcessor
 * in place of an HttpProcessor. The RDSERVICE reply differs only in its info text, and no extra
 * flush follows any reply. HttpProcessor.process creates a new instance for every connection and
 * passes it to the HttpsProcessor it builds.
 */
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.framework;
using galvevik.loger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
namespace galvevik.device.reg.aadhaar.service
{
    public class RDHttpsServer : HttpsServer
    {
        public RDHttpsServer() { }
        /// <summary>
        /// Only RDSERVICE is answered; GC.Collect runs afterwards whether or not the reply was
        /// written.
        /// </summary>
        public override void handleGETRequest(HttpsProcessor p)
        {
            if (p.http_method == HttpsProcessor.httpVERBS.RDSERVICE.ToString())
            {
                RDService r = new RDService();
                try
                {
                    r.status = CommonValues.GetRDStatus().ToString();
                    r.info = "Secure Galvevik Authentication Vendor Device Manager";
                    List<Interface> ints = new List<Interface>();
                    ints.Add(new Interface() { id = "DEVICEINFO", path = SvcMethods.deviceInfo });
                    ints.Add(new Interface() { id = "CAPTURE", path = SvcMethods.deviceCapture });
                    r.Interface = ints;
                    // Converted the same way as the plain reply: object to JSON, then to XML under
                    // the root RDService, with the declaration added in front.
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(r);
                    XNode node = Newtonsoft.Json.JsonConvert.DeserializeXNode(json, "RDService");
                    json = "<?xml version=\"1.0\"?>" + Environment.NewLine + node.ToString();
                    p.WriteSuccessResponse(json, "text/xml");
                }
                catch (Exception e)
                {
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                }
                finally
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Answers DEVICEINFO and CAPTURE; any other method falls through with no reply. Any error
        /// is logged, and nothing is sent.
        /// </summary>
        public override void handlePOSTRequest(HttpsProcessor p, StreamReader inputData)
        {
            try
            {
                if (p.http_method == HttpsProcessor.httpVERBS.DEVICEINFO.ToString())
                {
                    try
                    {
                        DeviceInfo r = new DeviceInfo();
                        // Without a device handler an empty DeviceInfo is returned.
                        if (General.deviceHandler != null)
                        {
                            r = General.deviceHandler.GetDeviceDriverInfo();
                        }
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(r);
                        XNode node = Newtonsoft.Json.JsonConvert.DeserializeXNode(json, "DeviceInfo");
                        json = "<?xml version=\"1.0\"?>" + Environment.NewLine + node.ToString();

                        p.WriteSuccessResponse(json, "text/xml");
                    }
                    catch (Exception e)
                    {
                        LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                    }
                }
                else if (p.http_method == HttpsProcessor.httpVERBS.CAPTURE.ToString())
                {
                    try
                    {
                        PidOptions options = null;
                        try
                        {
                            string xmlStringbase = inputData.ReadToEnd();
                            XElement xe = XElement.Parse(xmlStringbase);
                            // Passing true omits the root element, so its attributes and children
                            // become top-level JSON properties read into PidOptions.
                            string jsonText = Newtonsoft.Json.JsonConvert.SerializeXNode(xe,Newtonsoft.Json.Formatting.Indented, true);
                            options = (PidOptions)(Newtonsoft.Json.JsonConvert.DeserializeObject(jsonText, typeof(PidOptions)));
                        }
                        catch (Exception e)
                        {
                            // A bad, empty or missing body leaves options null, and Capture is
                            // then called with null options.
                            options = null;
                        }
                        // The text from Capture is sent unchanged after an XML declaration.
                        string c = General.deviceHandler.Capture(options);
                        c = "<?xml version=\"1.0\"?>" + Environment.NewLine + c;
                        p.WriteSuccessResponse(c, "text/xml");
                    }
                    catch (Exception e)
                    {
                        LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                    }
                }
            }

            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Sends the processor's 405 reply to requests it rejected with code 1.
        /// </summary>
        public override void handleOtherRequest(HttpsProcessor p)
        {
            try
            {
                p.WriteFailureResponse();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Logs the URL on success, otherwise the failure text.
        /// </summary>
        public override void ServerStatus(bool status, string url, string info)
        {
            try
            {
                if (status)
                {
                    LogWriter.Write_GALVEVIK_RDService(url);
                }
                else
                {
                    LogWriter.Write_GALVEVIK_RDService(info);
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Writes the CORS preflight reply through the processor.
        /// </summary>
        public override void handlePreFlightRequest(HttpsProcessor p)
        {
            try
            {
                p.WritePreFlightResponse();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }
    }
}
