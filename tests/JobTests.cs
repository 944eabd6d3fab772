/*
 * Drives the service end to end through RdService, which sends raw verb requests and exposes the
 * service's log, and through Harness, which starts the management server over a new data folder
 * and stops it afterwards. Tests that need registration start the server before constructing
 * RdService. They stop it in a finally block, so a failed assertion still ends the server process.
 * Assertions compare what the service reports with what the server wrote, such as the devices.txt
 * rows and the uc-*.cer certificates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using galvevik.loger;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.communication;
using Xunit;

namespace galvevik.device.reg.aadhaar.tests
{
    /// <summary>
    /// The jobs of the program, each run as a user runs it: mono Security.exe beside the stand-ins.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Asks for two fingers, fType 0 and format 0 in env P. It also carries an otp, a posh list
        /// of two positions and a Demo Pi name, and the capture test finds each of these again
        /// inside the decrypted Pid.
        /// </summary>
        private const string CaptureP2 = "<PidOptions ver=\"1.0\"><Opts fCount=\"2\" fType=\"0\" format=\"0\" pidVer=\"2.0\" timeout=\"10000\" env=\"P\" otp=\"123456\" posh=\"LEFT_INDEX,RIGHT_INDEX\"/><Demo lang=\"06\"><Pi ms=\"E\" name=\"Asha\"/></Demo></PidOptions>";

        [Fact]
        public void StartWithoutServerAnswersNotReadyAndRefusesOtherVerbs()
        {
            // No management server is started in this test, so the startup log is expected to
            // carry -2100.
            using (RdService rd = new RdService("3100001"))
            {
                Assert.Contains("-2100", rd.Log);
                XElement service = RdService.Body(rd.Send("RDSERVICE", "/"));
                Assert.Equal("NOTREADY", (string)service.Attribute("status"));
                // The interface paths are compared in order: info first, then capture.
                Assert.Equal(new[] { "/rd/info", "/rd/capture" }, service.Elements("Interface").Select(n => (string)n.Attribute("path")));
                // A capture while NOTREADY still answers with a PidData body, and Resp carries
                // errCode 720 rather than an HTTP error status.
                Assert.Equal("720", (string)RdService.Body(rd.Send("CAPTURE", "/rd/capture", CaptureP2)).Element("Resp").Attribute("errCode"));
                // OPTIONS is answered as a preflight even while not ready, and it lists the three
                // custom verbs as allowed methods.
                string preflight = rd.Send("OPTIONS", "/rd/capture");
                Assert.Contains("ACCESS-CONTROL-ALLOW-METHODS: RDSERVICE,DEVICEINFO,CAPTURE", preflight);
                // A plain GET and an RDSERVICE on an unknown path both get 405 instead of a body.
                Assert.StartsWith("HTTP/1.1 405", rd.Send("GET", "/"));
                Assert.StartsWith("HTTP/1.1 405", rd.Send("RDSERVICE", "/other"));
            }
        }

        [Fact]
        public void RegistrationMakesTheScannerReadyWithTheServersValues()
        {
            string data = Harness.NewDir("mgmt");
            Process server = Harness.StartServer(data);
            // dkv is set to 90 here, and the device certificate read below must span exactly 90
            // minutes from NotBefore to NotAfter.
            General.SetSysPolicy(new SysPolicy() { dkv = "90" });
            try
            {
                using (RdService rd = new RdService("3100002"))
                {
                    Assert.Contains("RD status: READY", rd.Log);
                    Assert.Equal("READY", (string)RdService.Body(rd.Send("RDSERVICE", "/")).Attribute("status"));
                    XElement info = RdService.Body(rd.Send("DEVICEINFO", "/rd/info"));
                    // devices.txt is tab-separated with the serial first and the device code
                    // second. Single fails the test if the serial has no row or more than one.
                    string row = File.ReadAllLines(Path.Combine(data, "devices.txt")).Single(n => n.StartsWith("3100002"));
                    Assert.Equal(row.Split('\t')[1], (string)info.Attribute("dc"));
                    Assert.Equal("GALVEVIK.GALVEVIK", (string)info.Attribute("dpId"));
                    Assert.Equal("GALVEVIK.WIN.001", (string)info.Attribute("rdsId"));
                    Assert.Equal("MFS100", (string)info.Attribute("mi"));
                    // mc holds the device certificate as base64 bytes.
                    X509Certificate2 deviceCert = new X509Certificate2(Convert.FromBase64String((string)info.Attribute("mc")));
                    Assert.Equal(90, (deviceCert.NotAfter - deviceCert.NotBefore).TotalMinutes);
                    // The serial comes back a second time, as the srno Param inside the device
                    // info.
                    Assert.Equal("3100002", info.Descendants("Param").Single(n => (string)n.Attribute("name") == "srno").Attribute("value").Value);
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }

        [Fact]
        public void CaptureEncryptsThePidForTheEnvCertificate()
        {
            string data = Harness.NewDir("mgmt");
            Process server = Harness.StartServer(data);
            try
            {
                using (RdService rd = new RdService("3100003"))
                {
                    // CaptureP2 asks for env P, so the session key must be wrapped for the
                    // server's uc-P certificate.
                    XElement pidData = RdService.Body(rd.Send("CAPTURE", "/rd/capture", CaptureP2));
                    XElement resp = pidData.Element("Resp");
                    Assert.Equal("0", (string)resp.Attribute("errCode"));
                    // nmPoints holds one comma-separated entry per captured finger, so fCount 2
                    // gives two entries.
                    Assert.Equal(2, ((string)resp.Attribute("nmPoints")).Split(',').Length);
                    X509Certificate2 uc = new X509Certificate2(Path.Combine(data, "uc-P.cer"));
                    // ci is the NotAfter of the env certificate, formatted as eight digits
                    // yyyyMMdd.
                    Assert.Equal(uc.NotAfter.ToString("yyyyMMdd"), (string)pidData.Element("Skey").Attribute("ci"));

                    // The raw session key decrypts both the Data block and the Hmac block below.
                    byte[] sessionKey = Harness.DecryptSkey(data, "P", pidData.Element("Skey").Value);
                    // Data is the 19-byte ts in the clear, then the GCM output under that ts.
                    byte[] block = Convert.FromBase64String(pidData.Element("Data").Value);
                    // The ts taken from the clear prefix must equal the ts attribute inside the
                    // decrypted Pid.
                    string ts = Encoding.UTF8.GetString(block, 0, 19);
                    byte[] pidBytes = Harness.DecryptGcm(sessionKey, block.Skip(19).ToArray(), ts);
                    XElement pid = XElement.Parse(Encoding.UTF8.GetString(pidBytes));
                    Assert.Equal(ts, (string)pid.Attribute("ts"));
                    // The Bio entries follow the posh order given in the request.
                    Assert.Equal(new[] { "LEFT_INDEX", "RIGHT_INDEX" }, pid.Element("Bios").Elements("Bio").Select(n => (string)n.Attribute("posh")));
                    byte[] template = Convert.FromBase64String(pid.Element("Bios").Element("Bio").Attribute("value").Value);
                    // Only the first Bio's template is checked, and only for its leading FMR
                    // bytes.
                    Assert.Equal("FMR", Encoding.ASCII.GetString(template, 0, 3));
                    Assert.Equal("123456", (string)pid.Element("Pv").Attribute("otp"));
                    Assert.Equal("Asha", (string)pid.Element("Demo").Element("Pi").Attribute("name"));
                    // Hmac decrypts under the same key and ts to the SHA-256 of the plaintext Pid
                    // bytes, which ties the hash to exactly what Data carried.
                    Assert.Equal(new SHA256Managed().ComputeHash(pidBytes), Harness.DecryptGcm(sessionKey, Convert.FromBase64String(pidData.Element("Hmac").Value), ts));

                    // A second capture on the same service uses fType 1 and env PP with no timeout
                    // or posh. Its ci must come from uc-PP, not uc-P.
                    XElement fir = RdService.Body(rd.Send("CAPTURE", "/rd/capture", "<PidOptions ver=\"1.0\"><Opts fCount=\"1\" fType=\"1\" pidVer=\"2.0\" env=\"PP\"/></PidOptions>"));
                    Assert.Equal("0", (string)fir.Element("Resp").Attribute("errCode"));
                    Assert.Equal(new X509Certificate2(Path.Combine(data, "uc-PP.cer")).NotAfter.ToString("yyyyMMdd"), (string)fir.Element("Skey").Attribute("ci"));
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }

        [Fact]
        public async Task CaptureWithNoFingerTimesOutAndRefusesASecondCapture()
        {
            string data = Harness.NewDir("mgmt");
            Process server = Harness.StartServer(data);
            try
            {
                // MFS100_FINGER is 0 in the service's environment, so the first capture is
                // expected to wait until its 3000 ms timeout.
                using (RdService rd = new RdService("3100004", new Dictionary<string, string>() { { "MFS100_FINGER", "0" } }))
                {
                    // Runs on a pool thread so the second capture can be sent while this one is
                    // still pending.
                    Task<string> first = Task.Run(() => rd.Send("CAPTURE", "/rd/capture", "<PidOptions ver=\"1.0\"><Opts fCount=\"1\" pidVer=\"2.0\" timeout=\"3000\"/></PidOptions>"));
                    // One second is well inside the 3000 ms timeout, so the next request arrives
                    // while the first capture is busy.
                    System.Threading.Thread.Sleep(1000);
                    // The concurrent capture is refused with 710 and doesn't wait for the first
                    // one.
                    Assert.Equal("710", (string)RdService.Body(rd.Send("CAPTURE", "/rd/capture", CaptureP2)).Element("Resp").Attribute("errCode"));
                    // The first capture ends with 700 once its timeout passes.
                    Assert.Equal("700", (string)RdService.Body(await first).Element("Resp").Attribute("errCode"));
                    // After the timed-out capture the service is READY again and isn't left busy.
                    Assert.Equal("READY", (string)RdService.Body(rd.Send("RDSERVICE", "/")).Attribute("status"));
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }

        [Fact]
        public void SameVerbsAnswerOverTlsOnTheSamePort()
        {
            using (RdService rd = new RdService("3100005"))
            {
                // The second client ends its side before the blank line that closes the headers.
                foreach (string head in new[] { "RDSERVICE / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n", "RDSERVICE / HTTP/1.1\r\nHost: 127.0.0.1\r\n" })
                {
                    // Connects to the same port that plain Send uses. ReceiveTimeout bounds
                    // ReadToEnd if the service never closes the connection.
                    using (TcpClient client = new TcpClient("127.0.0.1", rd.Port) { ReceiveTimeout = 10000 })
                    using (SslStream ssl = new SslStream(client.GetStream(), false, (a, b, c, d) => true))
                    {
                        // Forces TLS 1.2 with no revocation check, and the callback above accepts
                        // any server certificate.
                        ssl.AuthenticateAsClient("127.0.0.1", null, SslProtocols.Tls12, false);
                        byte[] request = Encoding.ASCII.GetBytes(head);
                        ssl.Write(request, 0, request.Length);
                        // Closes only the TCP send side beneath the TLS stream, so the service
                        // sees end of input right after the request record.
                        client.Client.Shutdown(SocketShutdown.Send);
                        // ReadToEnd returns only once the service closes its side.
                        string response = new StreamReader(ssl).ReadToEnd();
                        Assert.StartsWith("HTTP/1.1 200 OK", response);
                        Assert.Contains("Secure Galvevik Authentication Vendor Device Manager", response);
                    }
                }
            }
        }

        /// <summary>
        /// Each row is a devices.txt line handed to StartServer. The two rows differ only in the
        /// third field, 2 against 1, and the second also sets MFS100_MODEL to MFS200. Each row must
        /// produce its own refusal code.
        /// </summary>
        [Theory]
        [InlineData("3100006\t11111111-2222-3333-4444-555555555555\t2\t1\t0", "-1516", null)]
        [InlineData("3100006\t11111111-2222-3333-4444-555555555555\t1\t1\t0", "-1503", "MFS200")]
        public void RegistrationRefusalsLeaveTheScannerNotReady(string row, string code, string model)
        {
            string data = Harness.NewDir("mgmt");
            Process server = Harness.StartServer(data, row);
            try
            {
                Dictionary<string, string> env = new Dictionary<string, string>();
                if (model != null)
                {
                    env["MFS100_MODEL"] = model;
                }
                using (RdService rd = new RdService("3100006", env))
                {
                    // The trailing space in the match keeps a code such as -1516 from matching a
                    // longer code that starts the same way.
                    Assert.Contains("Err: " + code + " ", rd.Log);
                    Assert.Contains("RD status: NOTREADY", rd.Log);
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }

        [Fact]
        public void UnpluggedScannerStaysNotReady()
        {
            // No server is started and MFS100_CONNECTED is 0. Unlike the unregistered startup
            // test, the log must hold no RD status line at all.
            using (RdService rd = new RdService("3100007", new Dictionary<string, string>() { { "MFS100_CONNECTED", "0" } }, false))
            {
                Assert.Equal("720", (string)RdService.Body(rd.Send("CAPTURE", "/rd/capture", CaptureP2)).Element("Resp").Attribute("errCode"));
                Assert.DoesNotContain("RD status", rd.Log);
            }
        }

        [Fact]
        public void PubToRegGivesTheScannerTheServersCodeAndLevel()
        {
            string data = Harness.NewDir("mgmt");
            string stub = Harness.NewDir("stub");
            // Next's upper bound is exclusive, so the serial falls between 4000000 and 4999998.
            string serial = new Random().Next(4000000, 4999999).ToString();
            Process server = Harness.StartServer(data);
            try
            {
                Dictionary<string, string> env = new Dictionary<string, string>() { { "MFS100_SERIAL", serial }, { "MFS100_STUB_DIR", stub } };
                // pubtoreg runs as its own mono process with the serial and stub folder in its
                // environment.
                Process pubtoreg = Harness.Start("mono", "Security.exe pubtoreg", env);
                // Stdout is read to the end before WaitForExit, so a full output pipe can't block
                // the child process.
                string output = pubtoreg.StandardOutput.ReadToEnd();
                pubtoreg.WaitForExit();
                Assert.Contains("pubtoreg: 0 (Success)", output);
                // After pubtoreg the row's fifth column must be 1.
                string[] row = File.ReadAllLines(Path.Combine(data, "devices.txt")).Single(n => n.StartsWith(serial)).Split('\t');
                Assert.Equal("1", row[4]);
                // The stub folder gets regparam-<serial>.txt containing the device code followed
                // by a space and 1.
                Assert.Contains(row[1] + " 1", File.ReadAllText(Path.Combine(stub, "regparam-" + serial + ".txt")));
                // The device code is also written into DeviceSettingdcl.xml under the app data
                // folder.
                Assert.Contains(row[1], File.ReadAllText(Path.Combine(LogWriter.AppDataFolder, "DeviceSettingdcl.xml")));

                // A second pubtoreg for the same serial reports -4006.
                Process again = Harness.Start("mono", "Security.exe pubtoreg", env);
                Assert.Contains("pubtoreg: -4006", again.StandardOutput.ReadToEnd());
                // The service is started with the same serial and stub folder, and DEVICEINFO must
                // report the code the server issued.
                using (RdService rd = new RdService(serial, null, true, stub))
                {
                    Assert.Equal(row[1], (string)RdService.Body(rd.Send("DEVICEINFO", "/rd/info")).Attribute("dc"));
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }

        [Fact]
        public void NewerVersionOnTheServerIsFetchedIntoTheTmpFolder()
        {
            string data = Harness.NewDir("mgmt");
            Directory.CreateDirectory(Path.Combine(data, "updates", "9.9.9.9"));
            File.WriteAllText(Path.Combine(data, "updates", "9.9.9.9", "notes.txt"), "version 9.9.9.9");
            string tmp = Path.Combine(LogWriter.AppDataFolder, "tmp", "notes.txt");
            // Removes any copy left by an earlier run, so the read below proves the fetch happened
            // in this run.
            File.Delete(tmp);
            Process server = Harness.StartServer(data);
            try
            {
                using (RdService rd = new RdService("3100009"))
                {
                    // There is no wait here, so the fetched file must already be in tmp once
                    // RdService is constructed.
                    Assert.Equal("version 9.9.9.9", File.ReadAllText(tmp));
                    // Fetching the update doesn't keep the scanner from reaching READY.
                    Assert.Contains("RD status: READY", rd.Log);
                }
            }
            finally
            {
                Harness.Stop(server);
            }
        }
    }
}
