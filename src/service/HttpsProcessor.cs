/*
 * Serves one accepted TCP connection as a single HTTP/1.1 exchange over TLS. process wraps the
 * socket in an SslStream, authenticates as server with the shared certificate, reads and checks
 * the request line, reads the headers, and then dispatches to the owning HttpsServer. The parsed
 * method, URL and headers are kept in fields so the server's handlers and this class's
 * Write*Response methods can read them from the same instance. Each response writer sends its
 * bytes, closes the stream and sets the field to null, so a second write on the instance throws
 * and is only logged. process closes the socket in its finally block on every path.
 */
using galvevik.loger;
using galvevik.device.reg.aadhaar;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Timers;
using System.Windows;

namespace galvevik.device.reg.aadhaar.service
{
    public class HttpsProcessor
    {
        public string http_method = "";
        public string http_url = "";
        public string http_protocol_versionstring = "";
        /// <summary>
        /// Case-insensitive keys let lookups of "Content-Length" or "Origin" match whatever casing
        /// the client sent; a repeated header overwrites the earlier value.
        /// </summary>
        Hashtable httpHeaders = new Hashtable(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The request line's third part must equal this string exactly, so "HTTP/1.0" or
        /// "http/1.1" is not accepted.
        /// </summary>
        string verb_protocol_versionstring = "HTTP/1.1";

        /// <summary>
        /// Largest chunk requested from the stream per read while collecting a POST body.
        /// </summary>
        const int BUF_SIZE = 4096;
        private TcpClient socket;
        private HttpsServer httpsServer;
        public SslStream sslStream;
        /// <summary>
        /// 2097152 bytes is 2 MiB (2 × 1024 × 1024); a larger declared Content-Length is dropped
        /// without any response.
        /// </summary>
        int MAX_POST_SIZE = 2097152;
        String[] VERBS = null, URLS = null;
        /// <summary>
        /// Custom request methods. Their enum names are the exact uppercase method strings matched
        /// against the request line.
        /// </summary>
        public enum httpVERBS
        {
            RDSERVICE,
            DEVICEINFO,
            CAPTURE
        }

        public HttpsProcessor(TcpClient s, HttpsServer srv)
        {
            this.socket = s;
            this.httpsServer = srv;
            // Built from the enum names, so the uppercased method from the request line compares
            // directly against these entries.
            this.VERBS = new string[3]
            {
                 httpVERBS.RDSERVICE.ToString(),
                 httpVERBS.DEVICEINFO.ToString(),
                 httpVERBS.CAPTURE.ToString()
            };
            // Matching is exact, so a query string such as "/rd/info?x=1" is not in the list and
            // the request goes to the fallback handler.
            this.URLS = new string[4]
            {
                "*",
                "/",
                "/rd/info",
                "/rd/capture"
            };
        }

        /// <summary>
        /// Reads one byte at a time until LF and drops every CR. Each byte becomes the char with
        /// that code, so multi-byte UTF-8 is not decoded. At end of stream it returns what it has
        /// read, which is "" if nothing was read. An exception is logged and the partial text is
        /// returned.
        /// </summary>
        private string streamReadLine(Stream inputStream)
        {
            string data = "";
            try
            {
                if (null != inputStream)
                {
                    while (true)
                    {
                        var next_char = inputStream.ReadByte();
                        if (next_char == '\n') { break; }
                        if (next_char == '\r') { continue; }
                        if (next_char == -1) { break; }
                        data += Convert.ToChar(next_char);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return data;
        }

        public void process()
        {
            try
            {
               
                sslStream = new SslStream(socket.GetStream());

                // No client certificate is requested, only TLS 1.2 is allowed, and certificate
                // revocation checking is on.
                sslStream.AuthenticateAsServer(SvcMethods.sslCert, false, SslProtocols.Tls12, true);

                int requestParseResult = ParseAndValidateRequest();
                // 0; valid
                // 1; wrong endpoint, invalid url
                // 2; data read error ==> reject
                if (requestParseResult != 0)
                {
                    if (requestParseResult == 1)
                    {
                        // Code 1 is a well-formed line this class does not serve; the server
                        // decides what to send for it.
                        httpsServer.handleOtherRequest(this);
                    }
                    // Code 2 gets no reply here: either the preflight answer was already written,
                    // or the line could not be read or split. The finally block still closes the
                    // socket.
                    return;
                }

                if (!ReadRequestHeaders()) { return; }

                // RDSERVICE goes to the server's GET path with no body. DEVICEINFO and CAPTURE go
                // to the POST path, which reads a body first.
                if (http_method.Equals(httpVERBS.RDSERVICE.ToString()))
                {
                    handleGETRequest();
                }
                else
                {
                    handlePOSTRequest();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                try
                {
                    socket.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Example: "CAPTURE /rd/capture HTTP/1.1" splits into three parts, has a listed verb, a
        /// listed URL and the expected version, so it returns 0. "GET / HTTP/1.1" returns 1.
        /// </summary>
        public int ParseAndValidateRequest()
        {
            //0; valid
            //1; wrong endpoint, invalid url
            //2; data read error ==> reject
            int returnValue = 1;
            string rawRequest = "";
            try
            {
               
                rawRequest = streamReadLine(sslStream);
                
                Console.WriteLine("Length: " + rawRequest.Length + " Request: " + rawRequest);
                string[] rawRequestParts = rawRequest.Split(' ');
                // The split is on single spaces, so an empty line, a doubled space or a missing
                // part gives a count other than 3.
                if (rawRequestParts.Length != 3)
                {
                    returnValue = 2;
                    return returnValue;
                }
                http_method = rawRequestParts[0].ToUpper();
                http_url = rawRequestParts[1];
                http_protocol_versionstring = rawRequestParts[2];

                // The preflight reply is written inside this branch. Returning 2 makes process
                // stop without writing a second response.
                if (http_method == "OPTIONS" && http_url.StartsWith("/"))
                {
                    handlePreFlightRequest();
                    returnValue = 2;
                }
                else if (VERBS.Contains(http_method) && URLS.Contains(http_url) && http_protocol_versionstring == verb_protocol_versionstring)
                {
                    returnValue = 0;
                }
                else
                {
                    returnValue = 1;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                returnValue = 2;
            }

            return returnValue;
        }

        public bool ReadRequestHeaders()
        {
            string line;

            try
            {
                while ((line = streamReadLine(sslStream)) != null)
                {
                    // An empty line is the blank line that ends the headers. It is also what
                    // streamReadLine returns at end of stream.
                    if (line.Equals(""))
                    {
                        break;
                    }

                    int separator = line.IndexOf(':');
                    // A line with no colon rejects the whole request, and process then returns
                    // without replying.
                    if (separator == -1)
                    {
                        return false;
                    }

                    String name = line.Substring(0, separator);
                    // Skips the spaces after the colon. For example, "Content-Length:   42" stores
                    // the name "Content-Length" with the value "42".
                    int pos = separator + 1;
                    while ((pos < line.Length) && (line[pos] == ' '))
                    {
                        pos++;
                    }

                    string value = line.Substring(pos, line.Length - pos);
                    httpHeaders[name] = value;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return false;
        }

        public void handleGETRequest()
        {
            httpsServer.handleGETRequest(this);
        }

        public void handlePOSTRequest()
        {
            try
            {
                int content_len = 0;
                MemoryStream ms = new MemoryStream();
                if (this.httpHeaders.ContainsKey("Content-Length"))
                {
                    // A non-numeric value makes Convert.ToInt32 throw. The exception is logged and
                    // the request gets no response.
                    content_len = Convert.ToInt32(this.httpHeaders["Content-Length"]);
                    if (content_len > this.MAX_POST_SIZE)
                    {
                        return;
                    }
                    byte[] buf = new byte[content_len];
                    int to_read = content_len;
                    // Example: with a Content-Length of 10000, the reads ask for 4096, then 4096,
                    // then 1808 bytes. Each chunk is read into the start of buf and copied to ms.
                    while (to_read > 0)
                    {
                        int numread = this.sslStream.Read(buf, 0, Math.Min(BUF_SIZE, to_read));
                        // A read of zero bytes means the peer ended before the declared length
                        // arrived. The body is discarded and the server is not called.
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
                    // Rewinds so the StreamReader starts at the first body byte instead of the
                    // end.
                    ms.Seek(0, SeekOrigin.Begin);
                    httpsServer.handlePOSTRequest(this, new StreamReader(ms));
                }
                else
                {
                    // Without Content-Length the server's POST handler receives a null reader, not
                    // an empty one.
                    httpsServer.handlePOSTRequest(this, null);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        public void handlePreFlightRequest()
        {
            try
            {
                httpsServer.handlePreFlightRequest(this);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        public void WriteSuccessResponse(string data, string content_type = "text/xml")
        {
            try
            {
                // Used below for LOCATION and as the fallback allowed origin.
                string clientUrl = httpsServer.Url.ToUpper();

                StringBuilder hdr = new StringBuilder();
                hdr.AppendLine("HTTP/1.1 200 OK");
                hdr.AppendLine("CONTENT-TYPE: " + content_type.ToUpper());
                hdr.AppendLine("CONNECTION: CLOSE");
                hdr.AppendLine("CACHE-CONTROL: NO-CACHE");
                if (string.IsNullOrEmpty(data))
                {
                    hdr.AppendLine("CONTENT-LENGTH: 0");
                }
                else
                {
                    // The length is counted in Encoding.Default bytes, the same encoding used to
                    // write the whole response below.
                    hdr.AppendLine("CONTENT-LENGTH: " + Encoding.Default.GetByteCount(data));
                }
                hdr.AppendLine("LOCATION: " + clientUrl);

                // An Origin of the literal string "null" is answered with "*". Any other Origin is
                // echoed back. With no Origin header, the server's uppercased Url is used.
                if (httpHeaders.ContainsKey("Origin") && Convert.ToString(httpHeaders["Origin"]) == "null")
                {
                    hdr.AppendLine("ACCESS-CONTROL-ALLOW-ORIGIN: *");
                }
                else if (httpHeaders.ContainsKey("Origin") && Convert.ToString(httpHeaders["Origin"]) != "null")
                {
                    hdr.AppendLine("ACCESS-CONTROL-ALLOW-ORIGIN: " + httpHeaders["Origin"].ToString());
                }
                else
                {
                    hdr.AppendLine("ACCESS-CONTROL-ALLOW-ORIGIN: " + clientUrl);
                }

                // The blank line ends the header block, and the body follows it.
                hdr.AppendLine();

                hdr.AppendLine(data);
                this.sslStream.Write(Encoding.Default.GetBytes(hdr.ToString()));

                // Closing ends the TLS session. The field is then cleared, so this instance cannot
                // write another response.
                sslStream.Close();
                sslStream.Flush();
                sslStream = null;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends only a status line and CONNECTION: CLOSE, with no body or length header, and then
        /// closes the stream.
        /// </summary>
        public void WriteFailureResponse()
        {
            try
            {
                StringBuilder hdr = new StringBuilder();

                hdr.AppendLine("HTTP/1.1 405 Method Not Allowed");
                hdr.AppendLine("CONNECTION: CLOSE");
                hdr.AppendLine();

                this.sslStream.Write(Encoding.Default.GetBytes(hdr.ToString()));
                sslStream.Close();
                sslStream.Flush();
                sslStream = null;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Answers an OPTIONS preflight by allowing any origin, the three custom methods and a
        /// Content-Type request header. It has no body.
        /// </summary>
        public void WritePreFlightResponse()
        {
            try
            {
                string clientUrl = httpsServer.Url.ToUpper();

                StringBuilder hdr = new StringBuilder();
                hdr.AppendLine("HTTP/1.1 200 OK");
                hdr.AppendLine("ACCESS-CONTROL-ALLOW-ORIGIN: *");
                hdr.AppendLine("ACCESS-CONTROL-ALLOW-METHODS: RDSERVICE,DEVICEINFO,CAPTURE");
                hdr.AppendLine("ACCESS-CONTROL-ALLOW-HEADERS: Content-Type");
                hdr.AppendLine("Content-Type: text/xml; charset=utf-8");
                hdr.AppendLine();

                this.sslStream.Write(Encoding.Default.GetBytes(hdr.ToString()));
                sslStream.Close();
                sslStream.Flush();
                sslStream = null;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
    }
}
