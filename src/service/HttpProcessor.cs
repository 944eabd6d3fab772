/*
 * Handles one accepted loopback connection from start to finish. process peeks at the first two
 * bytes to choose between plain HTTP and TLS, checks the request line, reads the headers, then
 * hands the request to the owning HttpServer according to its verb. Plain requests are parsed here
 * over buffered socket streams. TLS requests are wrapped in an SslStream and passed to an
 * HttpsProcessor bound to a new RDHttpsServer. Handlers answer through the Write*Response methods,
 * which write the raw HTTP reply to outputStream and then close it.
 */
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.framework;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Windows.Forms;
using galvevik.loger;
using System.Reflection;

namespace galvevik.device.reg.aadhaar.service
{
    /// <summary>
    /// HttpServer.Listen creates one instance per accepted connection and runs it on its own
    /// thread; the public fields carry the parsed request to the server handlers.
    /// </summary>
    public class HttpProcessor
    {
        /// <summary>
        /// Set only on the TLS path of process, then handed to the HttpsProcessor, which reads and
        /// writes through it.
        /// </summary>
        public SslStream sslStream;
        private TcpClient socket;
        private HttpServer httpServer;
        /// <summary>
        /// Created in process for plain HTTP as a BufferedStream over the socket. streamReadLine
        /// and handlePOSTRequest both read from it, so the body is read straight after the header
        /// bytes.
        /// </summary>
        private Stream inputStream;
        /// <summary>
        /// Static, so every instance and thread shares it; each call to process replaces it with a
        /// new RDHttpsServer before building its HttpsProcessor.
        /// </summary>
        private static HttpsServer httpsServer = null;
        /// <summary>
        /// The server handlers also use this writer; the Write*Response methods close it, and after
        /// that no further reply can be written.
        /// </summary>
        public StreamWriter outputStream;
        /// <summary>
        /// Filled from the request line by ParseAndValidateRequest. The method is upper-cased,
        /// while the URL and protocol are kept exactly as sent.
        /// </summary>
        public string http_method = "";
        public string http_url = "";
        /// <summary>
        /// Holds "HTTP" or "HTTPS" as chosen by the byte peek in process, and is tested again at
        /// each later branch and in the finally block.
        /// </summary>
        public string Http_Type = "";
        public string http_protocol_versionstring = "";
        /// <summary>
        /// The only protocol string accepted, so "HTTP/1.0" or a lower-case "http/1.1" gets result
        /// 1.
        /// </summary>
        private string verb_protocol_versionstring = "HTTP/1.1";
        /// <summary>
        /// Header names match regardless of case, so "content-length" finds "Content-Length"; a
        /// repeated header keeps only its last value.
        /// </summary>
        Hashtable httpHeaders = new Hashtable(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Allowed methods and exact URLs, filled in the constructor; "*" and "/" are accepted as
        /// well as the two service paths.
        /// </summary>
        private string[] VERBS = null;
        private string[] URLS = null;

        /// <summary>
        /// A request whose declared body is longer than this is dropped without a reply.
        /// </summary>
        private int MAX_POST_SIZE = (2 * 1024 * 1024); // 2MB
        /// <summary>
        /// Largest chunk requested per read while collecting a request body.
        /// </summary>
        private const int BUF_SIZE = 4096;

        /// <summary>
        /// Custom HTTP methods compared through their ToString names; RDSERVICE goes to the GET
        /// handler, and DEVICEINFO and CAPTURE go to the POST handler.
        /// </summary>
        public enum httpVERBS { RDSERVICE, DEVICEINFO, CAPTURE };

        public HttpProcessor(TcpClient s, HttpServer srv)
        {
            socket = s;
            httpServer = srv;
            VERBS = new string[] { httpVERBS.RDSERVICE.ToString(), httpVERBS.DEVICEINFO.ToString(), httpVERBS.CAPTURE.ToString() };
            URLS = new string[] { "*", "/", "/rd/info", "/rd/capture" };
        }

        /// <summary>
        /// Reads one byte at a time so that nothing past the line end is taken from the stream,
        /// which leaves the body in place for handlePOSTRequest. Each byte becomes one char, a CR
        /// is dropped wherever it appears, and LF or end of stream ends the line. For example,
        /// "CAPTURE /rd/capture HTTP/1.1\r\n" gives "CAPTURE /rd/capture HTTP/1.1", and a closed
        /// stream gives "". On an exception, the text read so far is returned.
        /// </summary>
        private string streamReadLine(Stream inputStream)
        {
            string data = "";
            try
            {
                while (true)
                {
                    int next_char = inputStream.ReadByte();
                    if (next_char == '\n') { break; }
                    if (next_char == '\r') { continue; }
                    if (next_char == -1) { break; }
                    data += Convert.ToChar(next_char);
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }

            return data;
        }

        /// <summary>
        /// Collects 1024-byte blocks from the network stream while DataAvailable reports more data
        /// waiting, then decodes the collected bytes as ASCII.
        /// </summary>
        private string GetResponse(NetworkStream stream)
        {
            byte[] data = new byte[1024];
            MemoryStream ms = new MemoryStream();
            do
            {
                stream.Read(data, 0, data.Length);
                ms.Write(data, 0, data.Length);
            }
            while (stream.DataAvailable);
            return Encoding.ASCII.GetString(ms.ToArray(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Entry point of the per-connection background thread started by HttpServer.Listen.
        /// </summary>
        public void process()
        {
            if (httpsServer != null)
            {
                httpsServer = null;
            }
            // The HttpsProcessor is built before the protocol is known, so it exists even when the
            // request turns out to be plain HTTP.
            httpsServer = new RDHttpsServer();
            HttpsProcessor Ps = new HttpsProcessor(socket, httpsServer);

            try
            {
                try
                {

                    Socket tempClient = socket.Client;
                    byte[] buffer = new byte[2];
                    // Peek leaves the two bytes in the socket buffer, so the later readers and the
                    // TLS handshake still see them. A plain request starts with method letters,
                    // such as "RD" from "RDSERVICE". A TLS handshake record starts with a
                    // non-letter byte, so any pair that is not two letters is treated as HTTPS.
                    tempClient.Receive(buffer, 0, 2, SocketFlags.Peek);

                    if (char.IsLetter((char)buffer[0]) && char.IsLetter((char)buffer[1]))
                    {
                        Http_Type = "HTTP";
                    }
                    else
                    {
                        Http_Type = "HTTPS";
                    }
                    ///Http
                    if (Http_Type == "HTTP")
                    {
                        if (inputStream == null)
                        {
                            // Input and output each get their own BufferedStream over the same
                            // NetworkStream, so reading and writing keep separate buffers.
                            inputStream = new BufferedStream(socket.GetStream());
                        }
                        if (outputStream == null)
                        {
                            outputStream = new StreamWriter(new BufferedStream(socket.GetStream()));
                        }

                        // Result 1 gets a 405 reply from the server. Result 2 ends the connection
                        // with no reply from here; an OPTIONS preflight has already been answered
                        // inside ParseAndValidateRequest.
                        int result = ParseAndValidateRequest();
                        if (result != 0)
                        {
                            if (result == 1)
                            {
                                //Response Handlers for Invalid Requests
                                httpServer.handleOtherRequest(this);
                            }
                            return;
                        }
                    }
                    else
                    {
                        sslStream = new SslStream(socket.GetStream());
                        // Authenticates with the shared certificate, asks for no client
                        // certificate, allows only TLS 1.2 and checks certificate revocation.
                        sslStream.AuthenticateAsServer(SvcMethods.sslCert, false, System.Security.Authentication.SslProtocols.Tls12, true);
                        // From here on the HttpsProcessor does all reading and writing through
                        // this stream.
                        Ps.sslStream = sslStream;
                        int response = Ps.ParseAndValidateRequest();
                        if (response != 0)
                        {
                            if (response == 1)
                            {
                                httpsServer.handleOtherRequest(Ps);
                            }
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rethrowing passes any error from detection, handshake or parsing to the
                    // outer catch, which logs it.
                    throw;
                }

                if (Http_Type == "HTTP")
                {
                    // A header line without a colon, or a read error, stops processing with no
                    // reply.
                    if (ReadRequestHeaders() == false)
                    {
                        return;
                    }
                }
                else
                {
                    if (Ps.ReadRequestHeaders() == false)
                    {
                        return;
                    }
                }
                
                ///HTTP
                if (Http_Type == "HTTP")
                {
                    // RDSERVICE needs no body. Any other accepted method (DEVICEINFO or CAPTURE)
                    // goes through handlePOSTRequest, which reads the body first.
                    if (http_method.Equals(httpVERBS.RDSERVICE.ToString()))
                    {
                        handleGETRequest();
                    }
                    else
                    {
                        handlePOSTRequest();
                    }
                }
                else
                {
                    if (Ps.http_method.Equals(httpVERBS.RDSERVICE.ToString()))
                    {
                        Ps.handleGETRequest();
                    }
                    else
                    {
                        Ps.handlePOSTRequest();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            finally
            {

                try
                {
                    // Only the plain path uses outputStream. Clearing both streams lets a later
                    // call create new ones, and any error during this cleanup is ignored.
                    if (Http_Type == "HTTP")
                    {
                        outputStream.Flush();
                        inputStream = null;
                        outputStream = null;
                    }
                    socket.Close();
                }
                catch (Exception e)
                {

                }
            }

        }

        /// <summary>
        /// Examples: "CAPTURE /rd/capture HTTP/1.1" gives 0. "GET / HTTP/1.1" gives 1 because GET
        /// is not in VERBS. "DEVICEINFO /rd/info?x=1 HTTP/1.1" gives 1 because URLs must match
        /// exactly. A line with two or four space-separated parts gives 2.
        /// </summary>
        public int ParseAndValidateRequest()
        {
            //1 = unsupported verb, URL or protocol version.
            //2 = malformed request line, preflight request or read error.
            //0 = everything okay.
            try
            {
                string data = "";
                data = streamReadLine(inputStream);
                // Splits on single spaces, so a doubled space adds an empty token and the line
                // fails the count of three.
                string[] tokens = data.Split(' ');

                if (tokens.Length != 3)
                {
                    return 2;
                }

                http_method = tokens[0].ToUpper();
                http_url = tokens[1];
                http_protocol_versionstring = tokens[2];

                // Any OPTIONS request to a path starting with "/" is answered as a CORS preflight,
                // whatever its protocol string, and returns 2 so that process writes nothing more.
                if (http_method == "OPTIONS" && http_url.StartsWith("/"))
                {
                    handlePreFlightRequest();
                    return 2;
                }
                else if (VERBS.Contains(http_method) && URLS.Contains(http_url) && http_protocol_versionstring == verb_protocol_versionstring)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            return 2;
        }

        /// <summary>
        /// Reads "Name: value" lines until the blank line that ends the headers. For example,
        /// "Content-Length:  42" stores "Content-Length" with value "42"; only leading spaces of
        /// the value are removed. End of stream reads as an empty line and also ends the loop with
        /// true. A line without a colon or an exception gives false.
        /// </summary>
        public bool ReadRequestHeaders()
        {
            try
            {
                string line;
                while ((line = streamReadLine(inputStream)) != null)
                {
                    if (line.Equals(""))
                    {
                        break;
                    }

                    int separator = line.IndexOf(':');
                    if (separator == -1)
                    {
                        return false;
                    }
                    String name = line.Substring(0, separator);
                    int pos = separator + 1;
                    while ((pos < line.Length) && (line[pos] == ' '))
                    {
                        pos++; // strip any spaces
                    }

                    string value = line.Substring(pos, line.Length - pos);
                    httpHeaders[name] = value;
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Passes the request straight to the server without reading any body.
        /// </summary>
        public void handleGETRequest()
        {
            httpServer.handleGETRequest(this);
        }

        /// <summary>
        /// Handle POST Request
        /// </summary> 

        public void handlePOSTRequest()
        {
            // Reads exactly Content-Length bytes after the headers into memory and passes them on
            // as a reader; without that header the handler gets a null reader. A declared length
            // over MAX_POST_SIZE, or a stream that ends too early, returns with no reply. A
            // non-numeric length throws and is logged.
            try
            {
                // this post data processing just reads everything into a memory stream.

                int content_len = 0;
                MemoryStream ms = new MemoryStream();
                if (this.httpHeaders.ContainsKey("Content-Length"))
                {

                    content_len = Convert.ToInt32(this.httpHeaders["Content-Length"]);

                    if (content_len > MAX_POST_SIZE)
                    {
                        return;
                    }

                    // Example with length 10000, if each read fills its request: reads of 4096,
                    // 4096 and 1808 bytes, each copied into ms from the start of buf, bring
                    // to_read to 0.
                    byte[] buf = new byte[content_len];
                    int to_read = content_len;
                    while (to_read > 0)
                    {
                        int numread = this.inputStream.Read(buf, 0, Math.Min(BUF_SIZE, to_read));

                        if (numread == 0)
                        {
                            if (to_read == 0)
                            {
                                break;
                            }
                            else
                            {
                                return;
                            }
                        }
                        to_read -= numread;
                        ms.Write(buf, 0, numread);
                    }
                    // Rewound so the handler's reader starts at the first body byte.
                    ms.Seek(0, SeekOrigin.Begin);

                    httpServer.handlePOSTRequest(this, new StreamReader(ms));
                }
                else
                {
                    httpServer.handlePOSTRequest(this, null);
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Lets the server write the OPTIONS reply; any error is logged here rather than passed
        /// back to ParseAndValidateRequest.
        /// </summary>
        public void handlePreFlightRequest()
        {
            try
            {
                httpServer.handlePreFlightRequest(this);
            }
            catch(Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the whole reply and then closes the writer, which also closes the streams beneath
        /// it, so it can be used once per connection. Header names and the content type are
        /// upper-cased. Content-Length counts the bytes of data in the writer's encoding, not its
        /// characters.
        /// </summary>
        public void WriteSuccessResponse(string data, string content_type = "text/xml")
        {
            try
            {
                string url = httpServer.Url.ToUpper();

                outputStream.WriteLine("HTTP/1.1 200 OK"); //Notice the New lines \r\n
                outputStream.WriteLine("CONTENT-TYPE: " + content_type.ToUpper()); // text/xml or application/json
                outputStream.WriteLine("CONNECTION: CLOSE");//closing connection
                outputStream.WriteLine("CACHE-CONTROL: NO-CACHE"); //handle browser cache
                if (String.IsNullOrEmpty(data))
                {
                    outputStream.WriteLine("CONTENT-LENGTH: 0");
                }
                else
                {
                    outputStream.WriteLine("CONTENT-LENGTH: " + outputStream.Encoding.GetByteCount(data).ToString());
                }
                outputStream.WriteLine("LOCATION: " + url); //redirect to URL

                /// Handles network domain
                if (httpHeaders.ContainsKey("Origin") && Convert.ToString(httpHeaders["Origin"]) == "null")
                {
                    outputStream.WriteLine("ACCESS-CONTROL-ALLOW-ORIGIN: *");
                }
                else if (httpHeaders.ContainsKey("Origin") && Convert.ToString(httpHeaders["Origin"]) != "null")
                {
                    outputStream.WriteLine("ACCESS-CONTROL-ALLOW-ORIGIN: " + httpHeaders["Origin"].ToString());
                }
                else
                {
                    outputStream.WriteLine("ACCESS-CONTROL-ALLOW-ORIGIN: " + url);
                }

                outputStream.WriteLine(""); //end of headers
                outputStream.WriteLine(data);
                outputStream.WriteLine("");
                outputStream.Close();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Answers rejected requests with a bare 405 and closes the writer; no body or length
        /// header is sent.
        /// </summary>
        public void WriteFailureResponse()
        {
            try
            {
                outputStream.WriteLine("HTTP/1.1 405 Method Not Allowed");
                outputStream.WriteLine("CONNECTION: CLOSE");
                outputStream.WriteLine("");
                outputStream.Close();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Allows the three custom methods and the Content-Type request header from any origin, and
        /// sends no body.
        /// </summary>
        public void WritePreFlightResponse()
        {
            try
            {
                string url = httpServer.Url.ToUpper();

                outputStream.WriteLine("HTTP/1.1 200 OK"); //Notice the New lines \r\n
                outputStream.WriteLine("ACCESS-CONTROL-ALLOW-ORIGIN: *");
                outputStream.WriteLine("ACCESS-CONTROL-ALLOW-METHODS: RDSERVICE,DEVICEINFO,CAPTURE");
                outputStream.WriteLine("ACCESS-CONTROL-ALLOW-HEADERS: Content-Type");
                outputStream.WriteLine("Content-Type: text/xml; charset=utf-8");
                outputStream.WriteLine(""); //end of headers
                outputStream.Close();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
        }
    }
}
