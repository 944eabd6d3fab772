/*
 * Runs the program's update check against the management server. AutoUpdate asks "vc" which files
 * are flagged as changed, requests only those through "vg", and writes the returned bytes into a
 * tmp folder under the program's data folder. Both calls go through Send, which turns a request
 * object into XML named after the given root, posts it with a shortened session token and converts
 * the XML answer back into the response type. A failure ends the update quietly: Send logs and
 * returns null, and AutoUpdate logs and swallows any exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using galvevik.loger;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.communication;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.session;

namespace galvevik.device.reg.aadhaar.service
{
    internal static class HostService
    {
        /// <summary>
        /// Asks the management server which files changed since this version (vc) and fetches
        /// them (vg) into the tmp folder that GetSystemConfig deletes when no update is due.
        /// </summary>
        public static void AutoUpdate()
        {
            try
            {
                SysDetail sysDetail = new SysDetail();
                sysDetail.Id = SysInformation._id;
                sysDetail.Os = SysInformation._os;
                sysDetail.osv = SysInformation._osVer;
                sysDetail.osb = SysInformation._osBit;
                sysDetail.RdsVer = CommonValues.GetCurrRDSVer();
                sysDetail.OsId = SysInformation.OsId;

                VerChkReq verChkReq = new VerChkReq();
                verChkReq.Aver = CommonValues.Aver;
                verChkReq.RegLevel = CurrentDeviceValue.GetProviderModelLevel();
                verChkReq.SysDetail = sysDetail;
                // A null here means Send has already logged why; a missing file list also ends the
                // update with nothing written.
                VerChkRes verChkRes = Send<VerChkRes>("vc", verChkReq, "VerChkReq", n => n.ErrInfo);
                if (verChkRes == null || verChkRes.LFiles == null || verChkRes.LFiles.lFile == null)
                {
                    return;
                }
                // Only entries flagged Fupd "1" are fetched, and null entries are dropped so the
                // projection below cannot throw on them.
                LFile[] changed = verChkRes.LFiles.lFile.Where(n => n != null && n.Fupd == "1").ToArray();
                if (changed.Length == 0)
                {
                    return;
                }

                VerGetReq verGetReq = new VerGetReq();
                verGetReq.Dyk = General.GetRandomKey(24);
                verGetReq.Aver = CommonValues.Aver;
                verGetReq.RegLevel = verChkReq.RegLevel;
                // The get request carries only each changed file's name and version, plus the
                // current version the check reported.
                verGetReq.lFiles = new LFiles() { CurrRdsVer = verChkRes.LFiles.CurrRdsVer, lFile = changed.Select(n => new LFile() { Fn = n.Fn, Fv = n.Fv }).ToArray() };
                verGetReq.SysDetail = sysDetail;
                VerGetRes verGetRes = Send<VerGetRes>("vg", verGetReq, "VerGetReq", n => n.ErrInfo);
                if (verGetRes == null || verGetRes.LFiles == null || verGetRes.LFiles.lFile == null)
                {
                    return;
                }

                string appTmpPath = Path.Combine(LogWriter.AppDataFolder, "tmp");
                Directory.CreateDirectory(appTmpPath);
                foreach (LFile file in verGetRes.LFiles.lFile)
                {
                    // Path.GetFileName keeps only the last part of Fn, so "bin/x.dll" lands as
                    // tmp/x.dll and overwrites any file of that name; a null or malformed Fb
                    // throws, which stops the loop and leaves the files already written in place.
                    File.WriteAllBytes(Path.Combine(appTmpPath, Path.GetFileName(file.Fn)), Convert.FromBase64String(file.Fb));
                }
                // Reached only after every returned file was written without an exception.
                General.CallExeNew(ExeCommands.info, "", new string[] { "Update " + verChkRes.LFiles.CurrRdsVer + " downloaded to " + appTmpPath });
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Posts the request as XML and reads the answer back through the JSON conversion. A
        /// failed post or an answer whose ErrInfo is not 0 is logged and gives null.
        /// </summary>
        private static T Send<T>(string method, object request, string root, Func<T, ErrInfo> errInfoOf) where T : class
        {
            string tk = new TSession().GetToken() ?? "";
            // Tokens longer than 19 characters lose their first 19, so a 25-character token sends
            // only its last 6; a null token is sent as empty.
            tk = tk.Length > 19 ? tk.Substring(19) : tk;
            // The JSON round trip turns the object's properties into XML under an element named by
            // root.
            string xml = Newtonsoft.Json.JsonConvert.DeserializeXNode(Newtonsoft.Json.JsonConvert.SerializeObject(request), root).ToString();
            string error = "";
            string result = new ServerInterface().Post(method, tk, xml, ref error, 60);
            if (!string.IsNullOrEmpty(error))
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + "." + method + ".errInfo: " + error);
                return null;
            }
            // omitRootObject true drops the root element, so T is read from the root's contents
            // rather than from an object wrapping them; an answer that is not XML throws out to
            // the caller.
            string json = Newtonsoft.Json.JsonConvert.SerializeXNode(XElement.Parse(result), Newtonsoft.Json.Formatting.None, true);
            T response = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            ErrInfo errInfo = response == null ? null : errInfoOf(response);
            // A missing ErrInfo counts as a failure just like a non-zero err code.
            if (errInfo == null || errInfo.Err != "0")
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + "." + method + ".errInfo: " + (errInfo == null ? "" : errInfo.Err + " " + errInfo.Info));
                return null;
            }
            return response;
        }
    }
}
