// Stand-in for the fingerprint-device vendor's device management server (registration, policy,
// certificates, updates). It is NOT the real server: it only answers the calls the program makes
// ("sc", "pubtoreg", "vc", "vg") well enough to run and test the program locally.
//
// Usage: dotnet MgmtServer.dll [--port 11200] [--data <folder>]
// Data folder: devices.txt, uc-<env>.cer / uc-<env>.key.pem (env S, PP, P), updates/<version>/<files>,
// and optionally mgmt.settings (overrides the settings file next to the executable).

using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace MgmtServer;

record VerDir(Version Ver, string Name, string Path);

class DeviceRow
{
    public string Serial, Dc, Status, AStatus, Level;
    public string ToLine() => string.Join('\t', Serial, Dc, Status, AStatus, Level);
}

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly XNamespace JsonNs = "http://james.newtonking.com/projects/json";
    static readonly string[] Envs = { "S", "PP", "P" };
    const string TableHeader = "# serial\tdc\tstatus(1 active,0 inactive,2 blocked)\taStatus(1 registered,0 not registered,2 blocked)\tlevel(0/1)";

    static Dictionary<string, string> Settings;
    static string DataDir;
    static byte[] TdesKey;
    static readonly Dictionary<string, X509Certificate2> UcCerts = new();

    static int Main(string[] args)
    {
        int port = 11200;
        string data = "mgmt-data";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else { Console.Error.WriteLine("Usage: dotnet MgmtServer.dll [--port 11200] [--data <folder>]"); return 2; }
        }

        DataDir = Path.GetFullPath(data);
        Directory.CreateDirectory(DataDir);

        Settings = DefaultSettings();
        LoadSettingsFile(Path.Combine(AppContext.BaseDirectory, "mgmt.settings"));
        LoadSettingsFile(Path.Combine(DataDir, "mgmt.settings"));

        TdesKey = Encoding.ASCII.GetBytes(S("hashdes"));
        try { using var tdes = TripleDES.Create(); tdes.Key = TdesKey; }
        catch (Exception ex) { Console.Error.WriteLine("Invalid hashdes setting (need 24 ASCII characters): " + ex.Message); return 1; }

        foreach (string env in Envs) UcCerts[env] = LoadOrCreateUc(env);
        string table = Path.Combine(DataDir, "devices.txt");
        if (!File.Exists(table)) File.WriteAllLines(table, new[] { TableHeader });

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        try { listener.Start(); }
        catch (HttpListenerException ex) { Console.Error.WriteLine($"Cannot listen on port {port}: {ex.Message}"); return 1; }
        Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
        Console.Out.Flush();

        while (true) Handle(listener.GetContext()); // one request at a time keeps the file handling simple
    }

    // ---------------------------------------------------------------- settings

    static Dictionary<string, string> DefaultSettings() => new(StringComparer.OrdinalIgnoreCase)
    {
        ["hashdes"] = "G4lv3v1kRdSvcHashDes2026",
        ["dpId"] = "GALVEVIK.GALVEVIK",
        ["rdsId"] = "GALVEVIK.WIN.001",
        ["rdsVer"] = "1.0.0",
        ["mi"] = "MFS100",
        ["pc"] = "GALVEVIK",
        ["rdAppVer"] = "1.0.0.0",
        ["rdAppForceUpd"] = "0",
        ["cRdsVer"] = "",
        ["keyValidity"] = "43200",
        ["keyResign"] = "4",
        ["isLog"] = "1",
        ["keyGenFrom"] = "1",
        ["reinitTime"] = "24",
        ["keyStorePassChange"] = "24",
    };

    static void LoadSettingsFile(string path)
    {
        if (!File.Exists(path)) return;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line.StartsWith('#') || eq <= 0) continue;
            Settings[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
    }

    static string S(string key) => Settings.TryGetValue(key, out string v) ? v : "";

    // ---------------------------------------------------------------- HTTP

    static void Handle(HttpListenerContext ctx)
    {
        string method = ctx.Request.HttpMethod, path = ctx.Request.Url.AbsolutePath;
        int status = 200;
        string err = "-";
        byte[] body = Array.Empty<byte>();
        try
        {
            string name = path.Trim('/').ToLowerInvariant();
            if (method != "POST" || !(name is "sc" or "pubtoreg" or "vc" or "vg")) status = 404;
            else
            {
                string text = ReadBody(ctx.Request);
                XElement res = name switch
                {
                    "vc" => VersionCheck(text, out err),
                    "vg" => VersionGet(text, out err),
                    _ => Register(name, text, out err),
                };
                body = Encoding.UTF8.GetBytes(res.ToString(SaveOptions.DisableFormatting));
            }
        }
        catch (Exception ex) { status = 500; err = "exception: " + ex.Message; }

        try
        {
            ctx.Response.StatusCode = status;
            if (body.Length > 0) ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
        catch (Exception ex) { err += " (reply failed: " + ex.Message + ")"; }
        Console.WriteLine($"{method} {path} {status} {err}");
    }

    static string ReadBody(HttpListenerRequest request)
    {
        using var ms = new MemoryStream();
        request.InputStream.CopyTo(ms);
        return Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF');
    }

    // Builds an element, leaving out attributes whose value is null or empty.
    static XElement El(string name, params (string Key, string Value)[] attrs)
    {
        var e = new XElement(name);
        foreach (var (k, v) in attrs)
            if (!string.IsNullOrEmpty(v)) e.Add(new XAttribute(k, v));
        return e;
    }

    static XElement ErrInfo(string err, string info) => El("ErrInfo", ("err", err), ("info", info));

    // ---------------------------------------------------------------- sc / pubtoreg

    static XElement Register(string method, string body, out string err)
    {
        XElement sys, dvc;
        try
        {
            XElement outer = XElement.Parse(body);
            XElement data = outer.DescendantsAndSelf("RegReqData").First();
            string innerXml = Encoding.UTF8.GetString(Convert.FromBase64String(data.Value.Trim())).TrimStart('\uFEFF');
            XElement req = XElement.Parse(innerXml).DescendantsAndSelf("ReqDvcData").First();
            sys = req.Element("SysDetail");
            dvc = req.Element("DvcDetail");
            if (dvc == null || string.IsNullOrWhiteSpace((string)dvc.Attribute("sr"))) throw new FormatException();
        }
        catch { err = "1001"; return EncryptedReply(ErrInfo(err, "Invalid request")); }

        string serial = ((string)dvc.Attribute("sr")).Trim();
        string make = (string)dvc.Attribute("make") ?? "", model = (string)dvc.Attribute("model") ?? "";
        if (!make.Equals("GALVEVIK", StringComparison.OrdinalIgnoreCase) || !(model == "MFS100" || model == "MFS100V54"))
        { err = "1002"; return EncryptedReply(ErrInfo(err, "Device make or model not supported")); }

        string dvcCert = (string)dvc.Attribute("dvcCert");
        bool isSc = method == "sc";
        if (isSc && !CertStillValid(dvcCert)) // the program then makes a new device key and asks again
        { err = "401"; return EncryptedReply(ErrInfo(err, "Device certificate expired or not found")); }

        DeviceRow row = FindOrAddDevice(serial, setLevel1: !isSc);
        DateTime now = DateTime.Now;
        err = "0";
        return EncryptedReply(
            ErrInfo("0", "Success"),
            El("SysConfig",
                ("id", (string)sys?.Attribute("id")),
                ("ts", now.ToString("yyyy-MM-ddTHH:mm:ss", Inv)),
                ("rdsVer", S("rdsVer")),
                ("cRdsVer", S("cRdsVer")),
                ("pc", S("pc")),
                ("mi", S("mi")),
                ("dpId", S("dpId")),
                ("rdsId", S("rdsId")),
                ("keyResign", S("keyResign")),
                ("isLog", S("isLog")),
                ("keyGenFrom", S("keyGenFrom")),
                ("reinitTime", S("reinitTime")),
                ("keyStorePassChange", S("keyStorePassChange")),
                ("ServerTime", now.ToString("yyyy-MM-dd HH:mm:ss", Inv)),
                ("KeyValidity", S("keyValidity")),
                ("rdAppVer", CurrentAppVersion()),
                ("rdAppForceUpd", S("rdAppForceUpd"))),
            El("SysStatus", ("sStatus", "1"), ("tStatus", "1")),
            El("UC",
                ("sCi", Ci("S")), ("sPub", Pub("S")),
                ("ppCi", Ci("PP")), ("ppPub", Pub("PP")),
                ("pCi", Ci("P")), ("pPub", Pub("P"))),
            El("DK",
                ("pub", isSc ? dvcCert : null),
                ("dc", row.Dc),
                ("status", row.Status),
                ("aStatus", row.AStatus),
                ("level", row.Level)));
    }

    // <RegRes><RegResData>base64(TDES-ECB-PKCS7(UTF-8 of <RegDvcRes ...>))</RegResData></RegRes>
    static XElement EncryptedReply(params XElement[] content)
    {
        var res = new XElement("RegDvcRes",
            new XAttribute("ts", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Inv)),
            new XElement("ResDvcData", content));
        byte[] plain = Encoding.UTF8.GetBytes(res.ToString(SaveOptions.DisableFormatting));
        using var tdes = TripleDES.Create();
        tdes.Key = TdesKey;
        string b64 = Convert.ToBase64String(tdes.EncryptEcb(plain, PaddingMode.PKCS7));
        return new XElement("RegRes", new XElement("RegResData", b64));
    }

    static bool CertStillValid(string base64)
    {
        if (string.IsNullOrWhiteSpace(base64)) return false;
        try
        {
            using var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(base64.Trim()));
            return cert.NotAfter > DateTime.Now;
        }
        catch (Exception) { return false; }
    }

    // ---------------------------------------------------------------- device table

    // Re-reads devices.txt, returns the row of the serial (adding it if new) and writes the file
    // back only when something changed. Fields are tab separated (spaces are tolerated).
    static DeviceRow FindOrAddDevice(string serial, bool setLevel1)
    {
        string path = Path.Combine(DataDir, "devices.txt");
        var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string> { TableHeader };
        DeviceRow row = null;
        int index = -1;
        for (int i = 0; i < lines.Count && row == null; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            string[] f = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (f[0] != serial) continue;
            index = i;
            row = new DeviceRow
            {
                Serial = f[0],
                Dc = f.Length > 1 ? f[1] : "",
                Status = f.Length > 2 ? f[2] : "1",
                AStatus = f.Length > 3 ? f[3] : "1",
                Level = f.Length > 4 ? f[4] : "0",
            };
        }

        bool changed = false;
        if (row == null)
        {
            row = new DeviceRow { Serial = serial, Dc = "", Status = "1", AStatus = "1", Level = "0" };
            lines.Add("");
            index = lines.Count - 1;
            changed = true;
        }
        if (row.Dc.Length == 0) { row.Dc = Guid.NewGuid().ToString(); changed = true; }
        if (setLevel1 && row.Level != "1") { row.Level = "1"; changed = true; }
        if (changed) { lines[index] = row.ToLine(); File.WriteAllLines(path, lines); }
        return row;
    }

    // ---------------------------------------------------------------- UIDAI stand-in certificates

    static X509Certificate2 LoadOrCreateUc(string env)
    {
        string cerPath = Path.Combine(DataDir, $"uc-{env}.cer"), keyPath = Path.Combine(DataDir, $"uc-{env}.key.pem");
        try
        {
            if (File.Exists(cerPath) && File.Exists(keyPath))
            {
                var existing = X509CertificateLoader.LoadCertificateFromFile(cerPath);
                if (existing.NotAfter > DateTime.Now) return existing;
            }
        }
        catch (CryptographicException) { }

        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest($"CN=UIDAI {env} stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        DateTimeOffset from = DateTimeOffset.Now.AddDays(-1);
        using X509Certificate2 created = req.CreateSelfSigned(from, from.AddDays(365));
        File.WriteAllBytes(cerPath, created.RawData);
        File.WriteAllText(keyPath, rsa.ExportRSAPrivateKeyPem() + "\n");
        Console.Error.WriteLine($"Created {cerPath} and {keyPath}");
        return X509CertificateLoader.LoadCertificate(created.RawData);
    }

    static string Pub(string env) => Convert.ToBase64String(UcCerts[env].RawData);
    static string Ci(string env) => UcCerts[env].NotAfter.ToString("yyyyMMdd", Inv);

    // ---------------------------------------------------------------- updates (vc / vg)

    static Version Norm(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    // Version folders under <data>/updates, newest first.
    static List<VerDir> VersionFolders()
    {
        string dir = Path.Combine(DataDir, "updates");
        if (!Directory.Exists(dir)) return new List<VerDir>();
        var list = new List<VerDir>();
        foreach (string d in Directory.GetDirectories(dir))
            if (Version.TryParse(Path.GetFileName(d), out Version v)) list.Add(new VerDir(Norm(v), Path.GetFileName(d), d));
        return list.OrderByDescending(x => x.Ver).ToList();
    }

    static string CurrentAppVersion()
    {
        string setting = S("rdAppVer");
        VerDir newest = VersionFolders().FirstOrDefault();
        if (newest == null) return setting;
        if (!Version.TryParse(setting, out Version v) || newest.Ver > Norm(v)) return newest.Name;
        return setting;
    }

    // json:Array="true" makes the program's Newtonsoft XML->JSON conversion give an array even for one file.
    static XElement LFile(params (string Key, string Value)[] attrs)
    {
        var e = new XElement("lFile", new XAttribute(JsonNs + "Array", "true"), new XAttribute(XNamespace.Xmlns + "json", JsonNs.NamespaceName));
        foreach (var (k, v) in attrs) e.Add(new XAttribute(k, v));
        return e;
    }

    static XElement VersionCheck(string body, out string err)
    {
        string averText;
        Version aver;
        try
        {
            XElement req = XElement.Parse(body);
            if (req.Name != "VerChkReq") throw new FormatException();
            averText = (string)req.Attribute("aver");
            if (string.IsNullOrWhiteSpace(averText)) averText = "0.0.0.0";
            aver = Norm(Version.Parse(averText.Trim()));
        }
        catch { err = "1001"; return new XElement("VerChkRes", ErrInfo(err, "Invalid request")); }

        var newer = VersionFolders().Where(d => d.Ver > aver).ToList();
        var newest = new Dictionary<string, (VerDir Dir, FileInfo File)>(StringComparer.Ordinal);
        foreach (VerDir d in newer)
            foreach (FileInfo f in new DirectoryInfo(d.Path).GetFiles())
                newest.TryAdd(f.Name, (d, f)); // folders come newest first

        XElement lfiles = El("LFiles", ("currRdsVer", newer.Count > 0 ? newer[0].Name : averText));
        foreach (var item in newest.OrderBy(x => x.Key, StringComparer.Ordinal))
            lfiles.Add(LFile(("fn", item.Key), ("fv", item.Value.Dir.Name),
                ("fs", item.Value.File.Length.ToString(Inv)), ("fupd", "1")));
        err = "0";
        return new XElement("VerChkRes", ErrInfo("0", "Success"), lfiles);
    }

    static XElement VersionGet(string body, out string err)
    {
        XElement req;
        try
        {
            req = XElement.Parse(body);
            if (req.Name != "VerGetReq") throw new FormatException();
        }
        catch { err = "1001"; return new XElement("VerGetRes", ErrInfo(err, "Invalid request")); }

        List<VerDir> dirs = VersionFolders();
        XElement wanted = req.Element("lFiles") ?? req.Element("LFiles");
        string curr = dirs.FirstOrDefault()?.Name ?? (string)wanted?.Attribute("currRdsVer") ?? (string)req.Attribute("aver");
        XElement lfiles = El("LFiles", ("currRdsVer", curr));
        foreach (XElement want in wanted?.Elements("lFile") ?? Enumerable.Empty<XElement>())
        {
            string fn = (string)want.Attribute("fn"), fv = (string)want.Attribute("fv");
            var (dir, file) = FindUpdateFile(dirs, fn, fv);
            if (file == null) { err = "1003"; return new XElement("VerGetRes", ErrInfo(err, "File not found: " + fn)); }
            lfiles.Add(LFile(("fn", file.Name), ("fv", dir.Name), ("fs", file.Length.ToString(Inv)),
                ("fb", Convert.ToBase64String(File.ReadAllBytes(file.FullName)))));
        }
        err = "0";
        return new XElement("VerGetRes", ErrInfo("0", "Success"), lfiles);
    }

    // The file from folder fv, or (fv missing) from the newest folder that has it.
    static (VerDir, FileInfo) FindUpdateFile(List<VerDir> dirs, string fn, string fv)
    {
        if (string.IsNullOrEmpty(fn) || fn == "." || fn == ".." || fn.IndexOfAny(new[] { '/', '\\' }) >= 0)
            return (null, null);
        IEnumerable<VerDir> candidates = dirs;
        if (!string.IsNullOrWhiteSpace(fv))
        {
            bool parsed = Version.TryParse(fv.Trim(), out Version v);
            candidates = dirs.Where(d => d.Name == fv.Trim() || (parsed && d.Ver == Norm(v)));
        }
        foreach (VerDir d in candidates)
        {
            var file = new FileInfo(Path.Combine(d.Path, fn));
            if (file.Exists) return (d, file);
        }
        return (null, null);
    }
}
