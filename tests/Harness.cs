using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using galvevik.loger;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galvevik.device.reg.aadhaar.tests
{
    /// <summary>
    /// Starts the program (mono Security.exe) and the management server stand-in as a user does,
    /// and talks to them over 127.0.0.1.
    /// </summary>
    internal static class Harness
    {
        public static readonly string BinDir = Path.GetDirectoryName(typeof(Harness).Assembly.Location);
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", ".."));

        public static string NewDir(string name)
        {
            // An 8-hex-digit random suffix keeps runs from sharing a folder; nothing here deletes
            // it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "security-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The management server stand-in on the port the program's settings name, with its data in
        /// dataDir. Each row is "serial dc status aStatus level" for devices.txt.
        /// </summary>
        public static Process StartServer(string dataDir, params string[] rows)
        {
            if (rows.Length > 0)
            {
                File.WriteAllLines(Path.Combine(dataDir, "devices.txt"), rows);
            }
            string dll = Path.Combine(RepoRoot, "stubs", "mgmt", "bin", "Debug", "net10.0", "MgmtServer.dll");
            Process server = Start("dotnet", "\"" + dll + "\" --port 11200 --data \"" + dataDir + "\"", new Dictionary<string, string>());
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("management server did not start: " + server.StandardError.ReadToEnd());
            }
            return server;
        }

        public static Process Start(string file, string arguments, Dictionary<string, string> env)
        {
            // Output is redirected so StartServer can read it, and the working directory is the
            // test binaries folder, where the relative "Security.exe" is resolved.
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = BinDir };
            foreach (KeyValuePair<string, string> pair in env)
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
            return Process.Start(info);
        }

        public static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    // If the process exits between the check and Kill, the resulting
                    // InvalidOperationException is ignored.
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static string LogSince(long offset)
        {
            // FileShare.ReadWrite lets the log be read while the program is still appending to it.
            using (FileStream stream = new FileStream(LogWriter.LogFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                // Clamping means an offset past the end gives an empty read rather than an error.
                stream.Seek(Math.Min(offset, stream.Length), SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public static long LogLength()
        {
            return File.Exists(LogWriter.LogFile) ? new FileInfo(LogWriter.LogFile).Length : 0;
        }

        public static Match WaitForLog(long offset, string pattern, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                // Each poll re-reads all text after offset, so a line logged before this call
                // matches at once; polls repeat every 200 ms and a timeout puts the text read so
                // far in the exception.
                Match match = Regex.Match(LogSince(offset), pattern);
                if (match.Success)
                {
                    return match;
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("no log line matching " + pattern + ":\n" + LogSince(offset));
        }

        /// <summary>
        /// RSA/PKCS#1 with the stand-in's private key for the env, then AES-GCM with the PID's ts
        /// as EncrypterReg uses it: the last 12 bytes as nonce, the last 16 as associated data.
        /// </summary>
        public static byte[] DecryptSkey(string serverDataDir, string env, string skey)
        {
            using (StreamReader reader = new StreamReader(Path.Combine(serverDataDir, "uc-" + env + ".key.pem")))
            {
                AsymmetricCipherKeyPair pair = (AsymmetricCipherKeyPair)new PemReader(reader).ReadObject();
                IBufferedCipher cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
                cipher.Init(false, pair.Private);
                return cipher.DoFinal(Convert.FromBase64String(skey));
            }
        }

        public static byte[] DecryptGcm(byte[] sessionKey, byte[] input, string ts)
        {
            byte[] tsBytes = Encoding.UTF8.GetBytes(ts);
            byte[] nonce = new byte[12];
            byte[] aad = new byte[16];
            // ts must be at least 16 bytes or Array.Copy throws; for a 19-character ts the nonce
            // is bytes 7 to 18 and the associated data bytes 3 to 18.
            Array.Copy(tsBytes, tsBytes.Length - 12, nonce, 0, 12);
            Array.Copy(tsBytes, tsBytes.Length - 16, aad, 0, 16);
            GcmBlockCipher gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(false, new AeadParameters(new KeyParameter(sessionKey), 128, nonce, aad));
            // GetOutputSize leaves out the 16-byte tag, and DoFinal throws if the tag does not
            // match, so a wrong key or ts fails instead of giving wrong bytes.
            byte[] output = new byte[gcm.GetOutputSize(input.Length)];
            int length = gcm.ProcessBytes(input, 0, input.Length, output, 0);
            gcm.DoFinal(output, length);
            return output;
        }
    }

    /// <summary>
    /// One run of the program with the scanner stand-in set by environment variables.
    /// </summary>
    internal sealed class RdService : IDisposable
    {
        public readonly Process Process;
        public readonly long LogStart;
        public readonly int Port;
        public readonly string StubDir;

        public RdService(string serial, Dictionary<string, string> env = null, bool waitForStatus = true, string stubDir = null)
        {
            StubDir = stubDir ?? Harness.NewDir("stub");
            // Entries in env override these three, including the serial and stub folder.
            Dictionary<string, string> all = new Dictionary<string, string>() { { "MFS100_SERIAL", serial }, { "MFS100_STUB_DIR", StubDir }, { "MONO_IOMAP", "all" } };
            foreach (KeyValuePair<string, string> pair in env ?? new Dictionary<string, string>())
            {
                all[pair.Key] = pair.Value;
            }
            // Taken before the start so only this run's log lines are searched.
            LogStart = Harness.LogLength();
            Process = Harness.Start("mono", "Security.exe", all);
            // The port is read from the first loopback URL the program logs, waiting up to 60
            // seconds for it.
            Port = int.Parse(Harness.WaitForLog(LogStart, @"http://127\.0\.0\.1:(\d+)/").Groups[1].Value);
            if (waitForStatus)
            {
                Harness.WaitForLog(LogStart, "RD status: ");
            }
        }

        public string Log { get { return Harness.LogSince(LogStart); } }

        /// <summary>
        /// The raw HTTP answer to one request: status line, headers and body.
        /// </summary>
        public string Send(string verb, string path, string body = null)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", Port))
            {
                NetworkStream stream = client.GetStream();
                byte[] content = Encoding.UTF8.GetBytes(body ?? "");
                // Content-Length is sent only when a body is given; with no Connection header,
                // ReadToEnd returns only once the program closes the connection.
                string head = verb + " " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n" + (body == null ? "" : "Content-Length: " + content.Length + "\r\n") + "\r\n";
                byte[] request = Encoding.ASCII.GetBytes(head);
                stream.Write(request, 0, request.Length);
                stream.Write(content, 0, content.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public static XElement Body(string response)
        {
            // The program ends its header lines with Environment.NewLine, "\n" under Mono.
            string normal = response.Replace("\r\n", "\n");
            // Everything after the first blank line is parsed as XML, which throws for a body that
            // is not XML.
            return XElement.Parse(normal.Substring(normal.IndexOf("\n\n") + 2).Trim());
        }

        public void Dispose()
        {
            Harness.Stop(Process);
        }
    }
}
