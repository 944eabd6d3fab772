/*
 * Checks the rules in-process without starting the service: the server's registration answer, the
 * capture options and the request line. RegRes builds an answer that passes every check, then
 * edits one field at a time, so each theory row pins the code from the first check that fails.
 * Capture options go through the same XML-to-JSON path as a CAPTURE body. Raw request bytes reach
 * HttpProcessor over a loopback socket, and a recording subclass notes which handler ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.communication;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.security;
using galvevik.device.reg.aadhaar.service;
using Xunit;

namespace galvevik.device.reg.aadhaar.tests
{
    /// <summary>
    /// The rules the jobs rest on: the management server's answer, the capture options, the
    /// request line.
    /// </summary>
    public class RuleTests
    {
        #region SysInformation.ValidateSystemConfigResponse
        /// <summary>
        /// Edits are separated by ';', each written as Element@attr=value. OLD means one hour
        /// before now, and an empty value removes the attribute. For example
        /// 'ErrInfo@err=7;ErrInfo@info=' sets err to 7 and drops info. The result is triple-DES
        /// encrypted with CommonValues.GetHashDes() and wrapped in RegRes/RegResData.
        /// </summary>
        private static string RegRes(string edits)
        {
            // The same short base64 value fills every pub attribute; the rows only remove one,
            // never test its content.
            string pub = Convert.ToBase64String(new byte[] { 1, 2, 3 });
            // The baseline answer has err 0, id SYSID-1, ServerTime now, status fields of 1, three
            // ci/pub pairs and a DK with a fresh GUID as dc.
            XElement res = new XElement("RegDvcRes", new XElement("ResDvcData",
                new XElement("ErrInfo", new XAttribute("err", "0"), new XAttribute("info", "Success")),
                new XElement("SysConfig", new XAttribute("id", "SYSID-1"), new XAttribute("ServerTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))),
                new XElement("SysStatus", new XAttribute("sStatus", "1"), new XAttribute("tStatus", "1")),
                new XElement("UC", new XAttribute("sCi", "20301231"), new XAttribute("sPub", pub), new XAttribute("ppCi", "20301231"), new XAttribute("ppPub", pub), new XAttribute("pCi", "20301231"), new XAttribute("pPub", pub)),
                new XElement("DK", new XAttribute("pub", pub), new XAttribute("dc", Guid.NewGuid().ToString()), new XAttribute("status", "1"), new XAttribute("aStatus", "1"), new XAttribute("level", "0"))));
            foreach (string edit in edits.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting on both '@' and '=' gives exactly three parts, so a value may contain
                // neither character.
                string[] parts = edit.Split('@', '=');
                string value = parts[2] == "OLD" ? DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") : parts[2];
                // SetAttributeValue with null removes the attribute. Single throws unless exactly
                // one element has the name.
                res.Descendants(parts[0]).Single().SetAttributeValue(parts[1], value == "" ? null : value);
            }
            return "<RegRes><RegResData>" + new CipherUtil().EncryptTDES(res.ToString(), CommonValues.GetHashDes()) + "</RegResData></RegRes>";
        }

        /// <summary>
        /// An empty code means every check passes. The err 7 row passes 7 through, but with info
        /// also removed the code becomes -1505, so a missing info is checked before the server's
        /// err is reported.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("ErrInfo@err=7", "7")]
        [InlineData("ErrInfo@err=7;ErrInfo@info=", "-1505")]
        [InlineData("SysConfig@id=OTHER", "-1507")]
        [InlineData("SysStatus@sStatus=", "-1509")]
        [InlineData("SysStatus@sStatus=0", "-1510")]
        [InlineData("SysStatus@sStatus=2", "-1511")]
        [InlineData("DK@status=0", "-1515")]
        [InlineData("DK@status=2", "-1516")]
        [InlineData("DK@aStatus=0", "-1519")]
        [InlineData("DK@aStatus=2", "-1520")]
        [InlineData("UC@ppPub=", "-1513")]
        [InlineData("DK@pub=", "-1518")]
        [InlineData("SysConfig@ServerTime=OLD", "-2101")]
        public void ServerAnswerIsCheckedInOrder(string edits, string code)
        {
            // _id is static state and must match the SysConfig id. Setting it to SYSID-1 is what
            // makes the OTHER row yield -1507.
            SysInformation._id = "SYSID-1";
            RegDvcRes regDvcRes = null;
            string err = null, errInfo = null, msg = null, link = null;
            bool valid = SysInformation.ValidateSystemConfigResponse("MFS100", "3200001", RegRes(edits), ref regDvcRes, ref err, ref errInfo, ref msg, ref link);
            Assert.Equal(code, err);
            // valid is true exactly when no error code was set.
            Assert.Equal(code == "", valid);
        }

        [Fact]
        public void AnswerWithoutDataIsRefused()
        {
            RegDvcRes regDvcRes = null;
            string err = null, errInfo = null, msg = null, link = null;
            // A RegRes with no data child fails with -1501.
            Assert.False(SysInformation.ValidateSystemConfigResponse("MFS100", "3200001", "<RegRes/>", ref regDvcRes, ref err, ref errInfo, ref msg, ref link));
            Assert.Equal("-1501", err);
        }

        [Fact]
        public void Error401RegeneratesTheDeviceKey()
        {
            // Sets MFS100_STUB_DIR for this test process to a new folder before DoFinal runs here
            // in-process.
            Environment.SetEnvironmentVariable("MFS100_STUB_DIR", Harness.NewDir("stub"));
            SysInformation._id = "SYSID-1";
            // DoFinal prepares the device for serial 3200002, and CurrentDevice.p is read as a
            // base64 certificate.
            Assert.True(DeviceKeyUtil.DoFinal("3200002", true));
            string before = DeviceKeyUtil.CurrentDevice.p;
            RegDvcRes regDvcRes = null;
            string err = null, errInfo = null, msg = null, link = null;
            // An err of 401 fails validation and also replaces CurrentDevice.p with a different
            // certificate that hasn't expired.
            Assert.False(SysInformation.ValidateSystemConfigResponse("MFS100", "3200002", RegRes("ErrInfo@err=401"), ref regDvcRes, ref err, ref errInfo, ref msg, ref link));
            Assert.Equal("401", err);
            Assert.NotEqual(before, DeviceKeyUtil.CurrentDevice.p);
            Assert.True(new X509Certificate2(Convert.FromBase64String(DeviceKeyUtil.CurrentDevice.p)).NotAfter > DateTime.Now);
        }
        #endregion

        #region DeviceHandler.ValidatePidOptions
        /// <summary>
        /// null options give 100, just as a PidOptions without Opts does. iCount 'x' gives 140 but
        /// iCount 1 gives 760, and pCount -1 gives -230 while pCount 1 gives -2107.
        /// </summary>
        [Theory]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" fType=\"0\" format=\"0\" pidVer=\"2.0\" timeout=\"10000\" env=\"P\" posh=\"LEFT_INDEX\"/></PidOptions>", "0")]
        [InlineData("not xml", "100")]
        [InlineData("<PidOptions ver=\"1.0\"/>", "100")]
        [InlineData("<PidOptions ver=\"2.0\"><Opts fCount=\"1\" pidVer=\"2.0\"/></PidOptions>", "-3002")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"0\" pidVer=\"2.0\"/></PidOptions>", "120")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"11\" pidVer=\"2.0\"/></PidOptions>", "120")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" iCount=\"x\" pidVer=\"2.0\"/></PidOptions>", "140")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" iCount=\"1\" pidVer=\"2.0\"/></PidOptions>", "760")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pCount=\"-1\" pidVer=\"2.0\"/></PidOptions>", "-230")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pCount=\"1\" pidVer=\"2.0\"/></PidOptions>", "-2107")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" fType=\"5\" pidVer=\"2.0\"/></PidOptions>", "110")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" format=\"1\" pidVer=\"2.0\"/></PidOptions>", "210")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" format=\"2\" pidVer=\"2.0\"/></PidOptions>", "190")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pidVer=\"1.0\"/></PidOptions>", "150")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pidVer=\"2.0\" timeout=\"abc\"/></PidOptions>", "160")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pidVer=\"2.0\" env=\"X\"/></PidOptions>", "-2112")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"2\" pidVer=\"2.0\" posh=\"LEFT_INDEX,NOSE\"/></PidOptions>", "170")]
        [InlineData("<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pidVer=\"2.0\"/><Demo lang=\"06\"/></PidOptions>", "200")]
        public void CaptureOptionsAreCheckedInOrder(string xml, string code)
        {
            PidOptions options = null;
            try
            {
                // As RDHttpServer reads the CAPTURE body.
                string json = Newtonsoft.Json.JsonConvert.SerializeXNode(XElement.Parse(xml), Newtonsoft.Json.Formatting.Indented, true);
                // Passing true as omitRootObject drops the PidOptions wrapper, so the JSON maps
                // straight onto PidOptions. Any parse or conversion failure is swallowed and
                // leaves options null.
                options = (PidOptions)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(PidOptions));
            }
            catch (Exception)
            {
            }
            Assert.Equal(code, DeviceHandler.ValidatePidOptions(options));
        }
        #endregion

        #region HttpProcessor
        /// <summary>
        /// Records which handler HttpProcessor chose, together with http_method, and the POST body
        /// when a reader is given. Called stays 'none' when no handler runs.
        /// </summary>
        private class RecordingServer : HttpServer
        {
            public string Called = "none";
            public string Body = null;
            public override void ServerStatus(bool status, string url, string info) { }
            public override void handleGETRequest(HttpProcessor p) { Called = "GET " + p.http_method; }
            public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData) { Called = "POST " + p.http_method; Body = inputData == null ? null : inputData.ReadToEnd(); }
            public override void handleOtherRequest(HttpProcessor p) { Called = "OTHER"; }
            public override void handlePreFlightRequest(HttpProcessor p) { Called = "PREFLIGHT"; }
        }

        /// <summary>
        /// RDSERVICE dispatches to the GET handler, and DEVICEINFO and CAPTURE to POST. A
        /// lower-case method is upper-cased, and '*' is accepted as a path. HTTP/1.0, GET or an
        /// unknown path go to the other handler. A line with no version, a header with no colon or
        /// truncated input reaches no handler, while headers may end at end of input with no blank
        /// line.
        /// </summary>
        [Theory]
        [InlineData("RDSERVICE / HTTP/1.1\r\n\r\n", "GET RDSERVICE", null)]
        [InlineData("rdservice * HTTP/1.1\r\n\r\n", "GET RDSERVICE", null)]
        [InlineData("DEVICEINFO /rd/info HTTP/1.1\r\n\r\n", "POST DEVICEINFO", null)]
        [InlineData("CAPTURE /rd/capture HTTP/1.1\r\nContent-Length: 5\r\n\r\nhello", "POST CAPTURE", "hello")]
        [InlineData("OPTIONS /rd/capture HTTP/1.1\r\n\r\n", "PREFLIGHT", null)]
        [InlineData("GET / HTTP/1.1\r\n\r\n", "OTHER", null)]
        [InlineData("CAPTURE /rd/other HTTP/1.1\r\n\r\n", "OTHER", null)]
        [InlineData("RDSERVICE / HTTP/1.0\r\n\r\n", "OTHER", null)]
        [InlineData("RDSERVICE /\r\n\r\n", "none", null)]
        [InlineData("RDSERVICE / HTTP/1.1\r\nbad header\r\n\r\n", "none", null)]
        [InlineData("RDSERVICE / HTTP/1.1\r\nHost: x\r\n", "GET RDSERVICE", null)]
        [InlineData("RDSERV", "none", null)]
        public async Task RequestLineChoosesTheHandler(string request, string called, string body)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(request);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    // The client sends nothing more: the request ends where its bytes end.
                    client.Client.Shutdown(SocketShutdown.Send);
                    RecordingServer server = new RecordingServer();
                    // The client has already written and half-closed before the accept, so the
                    // processor reads one complete request.
                    HttpProcessor processor = new HttpProcessor(listener.AcceptTcpClient(), server);
                    Task work = Task.Run(() => processor.process());
                    // The 10 s delay bounds process, so a hang fails Assert.Same instead of
                    // stalling the run.
                    Assert.Same(work, await Task.WhenAny(work, Task.Delay(10000)));
                    Assert.Equal(called, server.Called);
                    // Body stays null unless a POST handler received a reader.
                    Assert.Equal(body, server.Body);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
        #endregion
    }
}
