/*
 * Collects host details, wraps them with the connected device's identity into a nested
 * registration request, posts it to the vendor server, and applies the decrypted reply to shared
 * static state. GetSystemConfig and ConvertPublicDeviceToRegisteredDevice follow the same path:
 * call GetSystemInfo, copy its outputs into the static cache fields, build SysDetail and
 * DvcDetail, split the session token, convert the request from JSON to XML with a Base64 inner
 * payload, and post it. Their replies go through ValidateSystemConfigResponse or
 * ValidateSystemConfigResponse_pubtoreg, which decrypt the payload with TDES and check nested
 * status fields in a fixed order. Both validators compare the reply's system id with the cached
 * _id, so the cache copy must happen before validation. After a successful check, GetSystemConfig
 * pushes provider values, platform certificates, the device key and update decisions into
 * CommonValues, PlatForms and CurrentDeviceValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Management;
using System.Net.NetworkInformation;

using System.Reflection;
using System.IO;
using System.Net;
using System.Windows.Forms;

using galvevik.loger;
using galvevik.device.reg.aadhaar.security;
using galvevik.device.reg.aadhaar.communication;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.exceptions;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.session;
using galvevik.device.reg.aadhaar.scanner;

namespace galvevik.device.reg.aadhaar.service
{
    internal static class SysInformation
    {
        #region =================================================================  Varibles
        /// <summary>
        /// GetSystemConfig sends this value as SysDetail.OsId.
        /// ConvertPublicDeviceToRegisteredDevice builds the same text straight from the enum
        /// instead of reading this field.
        /// </summary>
        public static string OsId = OSId.WINDOWS.ToString();
        /// <summary>
        /// Both validators set this from SysStatus.sStatus. The catch block in GetSystemConfig
        /// resets it to CHECKING, so after any failure it shows the last value written rather than
        /// a confirmed state.
        /// </summary>
        public static SystemStatus Status = SystemStatus.CHECKING;
        /// <summary>
        /// Both validators copy SysStatus.tStatus here before they test sStatus. It is refreshed
        /// even when the later status checks reject the reply.
        /// </summary>
        public static string TimeStatus = "";
        #region ======  INFORMATION OF SYSTEM
        /// <summary>
        /// When this is non-empty, GetSystemInfo reports it as the public address (pip) instead of
        /// the local IPAddress. CallGetPublicIPAddress is what writes it.
        /// </summary>
        public static string _CurrPubIP = "";

        /// <summary>
        /// Cached host values. When _id, _os, _osVer or _osBit is non-empty, GetSystemInfo returns
        /// its trimmed content instead of the fresh native value. Both request builders overwrite
        /// every one of these fields after each GetSystemInfo call.
        /// </summary>
        public static string _id = "";
        public static string _os = "";
        public static string _osVer = "";
        public static string _osBit = "";
        public static string _osDomain = "";
        public static string _osUser = "";
        public static string _mac = "";
        public static string _lip = "";
        public static string _pip = "";
        public static string _other = "";

        /// <summary>
        /// GetSystemInfo overwrites this with the trimmed native address each time it gets past the
        /// native call. CallGetPublicIPAddress copies whatever it holds at that moment.
        /// </summary>
        public static string IPAddress = "";

        #endregion
        #region ======  INFORMATION OF DEVICE
        /// <summary>
        /// Only ValidateSystemConfigResponse_pubtoreg writes this, from DK.Status, and it does so
        /// before any failure return that follows the check.
        /// </summary>
        public static DeviceStatus DvStatus = DeviceStatus.INVALID;
        /// <summary>
        /// Only ValidateSystemConfigResponse_pubtoreg writes this, from DK.aStatus. Both "0" and
        /// "3" map to NOTREGISTER.
        /// </summary>
        public static AadharStatus AdStatus = AadharStatus.INVALID;
        #endregion
        #endregion

        #region =================================================================  GET SYSTEM INFORMATION

        /// <summary>
        /// Fills the ref outputs from the native system query and the static cache. Every output
        /// except ts is cleared first, so anything not reached before an exception comes back as an
        /// empty string. Exceptions are logged and not rethrown, so callers cannot tell a failed
        /// read from empty values.
        /// </summary>
        public static void GetSystemInfo(
            ref string id,
            ref string ts,
            ref string os,
            ref string osVer,
            ref string osBit,
            ref string osDomain,
            ref string osUser,
            ref string mac,
            ref string lip,
            ref string pip,
            ref string other)
        {
            int errCode = 0;
            string errInfo = "";

            id = "";
            os = "";
            osVer = "";
            osBit = "";
            osDomain = "";
            osUser = "";
            mac = "";
            lip = "";
            pip = "";
            other = "";

            string CurrentMemory = "";
            string MacAddress = "";
            string OSBit = "";
            string OSName = "";
            string OSVersion = "";
            string SysUpTime = "";

            // PkStoreFunction.GetSystemInfo fills this native structure in place. Its string
            // members are trimmed below.
            NativeMethods.SystemInformation data = new NativeMethods.SystemInformation();

            try
            {
                // Prefers the cached id. On the first call _id is empty, so GetSystemID runs, and
                // it returns "" if the native call fails. Callers then store the result in _id, so
                // later calls reuse it without asking the native layer again.
                id = _id == "" ? GetSystemID().Trim() : _id.Trim();

                // A nonzero code is only logged. The fields of data are still read below, whatever
                // state the native call left them in.
                errCode = PkStoreFunction.GetSystemInfo(ref data);
                if (errCode != 0)
                {
                    errInfo = PkStoreFunction.GetErrorMsg(errCode);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + errInfo);
                }

                // CurrentMemory is turned into text here and appears later in other with an " MB"
                // suffix.
                CurrentMemory = data.m_CurrentMemory.ToString().Trim();
                // This also updates the static IPAddress that CallGetPublicIPAddress reads.
                IPAddress = data.m_IPAddress.Trim();
                MacAddress = data.m_MacAddress.Trim();
                OSBit = data.m_OSBit.Trim();
                OSName = data.m_OSName.Trim();
                OSVersion = data.m_OSVersion.Trim();
                SysUpTime = data.m_SystemStartup.Trim();

                // Cache wins over native data. For example, if _os holds " X " from an earlier
                // run, os becomes "X" even when the native OS name differs. The same rule applies
                // to osVer and osBit.
                os = _os == "" ? OSName : _os.Trim();
                osVer = _osVer == "" ? OSVersion : _osVer.Trim();
                osBit = _osBit == "" ? OSBit : _osBit.Trim();
                osDomain = "";
                osUser = "";
                mac = MacAddress;
                lip = IPAddress;
                pip = _CurrPubIP == "" ? IPAddress : _CurrPubIP.Trim();
                // Builds a comma-separated summary. With an uptime text of 5h and a memory value
                // of 2048, the result is "MachineName: , SysUpTime: 5h, Processor: NA,
                // CurrentMemory: 2048 MB".
                other = "MachineName: ";
                other = other + ", SysUpTime: " + SysUpTime;
                other = other + ", Processor: NA";
                other = other + ", CurrentMemory: " + CurrentMemory + " MB";
            }
            catch (Exception e)
            {
                // Any exception, including one from a null native string member being trimmed,
                // ends up here. The outputs assigned before the failure are kept.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
        #endregion

        #region =================================================================  SYSTEM CONFIG
        /// <summary>
        /// With doNotAction false, starts a background thread that copies the current IPAddress
        /// into _CurrPubIP. The thread is not joined, so a GetSystemInfo call that follows at once
        /// may still see the old value. Because the thread is a background thread, it does not keep
        /// the process alive. Errors while creating or starting the thread are ignored.
        /// </summary>
        public static void CallGetPublicIPAddress(Boolean doNotAction = false)
        {
            try
            {
                // Create thread method to get IP Address
                if (!doNotAction)
                {
                    Thread thGetPublicIPAddress = new Thread(() =>
                    {
                        _CurrPubIP = IPAddress;
                    });
                    thGetPublicIPAddress.IsBackground = true;
                    thGetPublicIPAddress.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers the host and device with the vendor server and applies the reply. Returns true
        /// after the READY path, and also after a rejected make or model or a failed validation
        /// once the message has been shown. Returns false when the post reported an error or when
        /// an exception was caught. recursiveIfError allows exactly one retry when the server
        /// answers 401.
        /// </summary>
        public static Boolean GetSystemConfig(
            string Make,
            string Model,
            string Serial,
            string PcbNo,
            string FwVer,
            ref string errorCode,
            ref string errorInfo,
            Boolean recursiveIfError = true)
        {
            try
            {
                // These two values are reset before any exit. A force-update flag or server
                // version from an earlier run therefore does not survive a failed or
                // early-returning call.
                CommonValues.SetIsForceUpdate(IsForceUpdate.n);
                CommonValues.SetSerRdVer("");

                #region DeviceDetail Section

                DvcDetail DvcDetail = new DvcDetail();
                DvcDetail.Sr = Serial;
                DvcDetail.Make = Make;
                DvcDetail.Model = Model;
                DvcDetail.PcbNo = PcbNo;
                DvcDetail.FwVer = FwVer;
                // level comes from CurrentDeviceValue, and DvcCert from
                // DeviceKeyUtil.CurrentDevice. HasKey is always sent as "0" from here.
                DvcDetail.level = CurrentDeviceValue.GetProviderModelLevel();
                DvcDetail.HasKey = "0";
                DvcDetail.DvcCert = DeviceKeyUtil.CurrentDevice.p;

                // Accepts one make and two model strings, compared case-insensitively through
                // ToLower. Each null test comes before its ToLower call, and short-circuit ||
                // stops ToLower from running on null.
                if ((DvcDetail.Make == null) ||
                    (DvcDetail.Make.ToLower() != "galvevik") ||
                    (DvcDetail.Model == null) ||
                    ((DvcDetail.Model.ToLower() != "mfs100") && (DvcDetail.Model.ToLower() != "mfs100v54"))
                    )
                {
                    // The rejection is shown through the CallExeNew mess command as "Err: code
                    // (description)". Nothing is sent to the server.
                    errorCode = FrameworkErrors.Error_Data_Invalid;
                    errorInfo = FrameworkErrors.GetErrorDesc(errorCode);
                    General.CallExeNew(
                            ExeCommands.mess,
                            "",
                            new string[] { "Err: " + errorCode + " (" + errorInfo + ")" }
                            );
                    return true;
                }

                #endregion

                #region SYSTEM DETAIL SECTION
                // Clears the error outputs before the system section, so values left by the caller
                // are not reported back.
                errorCode = "";
                errorInfo = "";

                String id = "";
                String ts = "";
                String os = "";
                String osVer = "";
                String osBit = "";
                String osDomain = "";
                String osUser = "";
                String mac = "";
                String lip = "";
                String pip = "";
                String other = "";

                // This call and the copy into the static fields must come before validation.
                // ValidateSystemConfigResponse rejects the reply unless SysConfig.Id equals _id.
                GetSystemInfo(ref id, ref ts, ref os, ref osVer, ref osBit, ref osDomain, ref osUser, ref mac, ref lip, ref pip, ref other);

                _id = id;
                _os = os;
                _osVer = osVer;
                _osBit = osBit;
                _osDomain = osDomain;
                _osUser = osUser;
                _mac = mac;
                _lip = lip;
                _pip = pip;
                _other = other;

                SysDetail SysDetail = new SysDetail();
                SysDetail.Id = id;
                SysDetail.Os = os;
                SysDetail.osv = osVer;
                SysDetail.osb = osBit;
                SysDetail.osd = osDomain;
                SysDetail.osu = osUser;
                SysDetail.Mac = mac;
                SysDetail.Lip = lip;
                SysDetail.Pip = pip;
                SysDetail.Other = other;
                SysDetail.RdsVer = CommonValues.GetCurrRDSVer();
                // The field value is used here, so a change to SysInformation.OsId alters what is
                // sent.
                SysDetail.OsId = OsId;
                #endregion

                #region TOKEN SECTION
                // Tokens longer than 19 characters are split. The first 19 go to SysDetail.Ts and
                // the rest is sent as the token. For example, a 25-character token gives Ts =
                // characters 0 to 18 and tk = the last 6 characters. A token of 19 characters or
                // fewer is sent whole and Ts stays unset.
                string tk = new TSession().GetToken();
                if (tk.Length > 19)
                {
                    string stkTs = tk.Substring(0, 19);
                    tk = tk.Substring(19, (tk.Length - 19));
                    SysDetail.Ts = stkTs;
                }
                #endregion

                #region DISPATCH SECTION

                ReqDvcData reqDvcData = new ReqDvcData();
                // Dyk is a fresh random key from General.GetRandomKey(24) for each request.
                reqDvcData.Dyk = General.GetRandomKey(24);
                reqDvcData.SysDetail = SysDetail;
                reqDvcData.DvcDetail = DvcDetail;

                RegDvcReq regDvcReq = new RegDvcReq();
                regDvcReq.Aver = CommonValues.Aver;
                regDvcReq.ReqDvcData = reqDvcData;


                // The request has two layers. The inner RegDvcReq is serialized to JSON, converted
                // to XML with root RegDvcReq, and Base64-encoded into RegReqData.RegDvcReq. The
                // outer RegReq then goes through the same JSON-to-XML step with root RegReq and
                // becomes the posted body.
                RegReqData regReqData = new RegReqData();
                regReqData.Ver = "2.1";

                string input;
                input = Newtonsoft.Json.JsonConvert.SerializeObject(regDvcReq);
                System.Xml.Linq.XNode node;
                node = Newtonsoft.Json.JsonConvert.DeserializeXNode(input, "RegDvcReq");
                input = node.ToString();
                // Encoding.Default depends on the runtime and the machine's code page, so
                // non-ASCII characters in the XML can produce different bytes on different hosts.
                regReqData.RegDvcReq = Convert.ToBase64String(Encoding.Default.GetBytes(input));

                RegReq regReq = new RegReq();
                regReq.RegReqData = regReqData;


                string jsonInput;
                jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(regReq);
                node = Newtonsoft.Json.JsonConvert.DeserializeXNode(jsonInput, "RegReq");
                jsonInput = node.ToString();

                string result = "";
                errorCode = "";
                errorInfo = "";
                // When the policy's kgf is "2", nothing is posted. result stays empty and
                // errorInfo stays "", so the flow reaches validation, where XElement.Parse throws
                // on the empty string. That exception ends in this method's catch and a false
                // return.
                if (General.GetSysPolicy().kgf != "2")
                {
                    // Posts to the "sc" service with the trimmed token. Transport failures come
                    // back as text in errorInfo rather than as an exception.
                    result = new ServerInterface().Post("sc", tk, jsonInput, ref errorInfo, 60);
                }

                #endregion

                // Any non-empty transport error is reported as Vendor_Server_Not_Rechable,
                // whatever its text. Outside the catch, this is the only path that returns false.
                if (!String.IsNullOrEmpty(errorInfo))
                {
                    errorCode = FrameworkErrors.Vendor_Server_Not_Rechable;
                    errorInfo = FrameworkErrors.GetErrorDesc(errorCode);
                    General.CallExeNew(
                        ExeCommands.mess,
                        "",
                        new string[] { "Err: " + errorCode + " (" + errorInfo + ")" }
                        );
                    return false;
                }

                #region VALIDATION RESPONSE XML AND GET LOCAL VARIABLE
                errorCode = "";
                errorInfo = "";

                String Msg = "";
                String Link = "";
                RegDvcRes regDvcRes = null;
                // The validator sets Msg and Link even when it fails, and Link is attached to the
                // failure messages below. A null or malformed reply throws from the validator and
                // is handled by this method's catch.
                if (ValidateSystemConfigResponse(Model, Serial, result, ref regDvcRes, ref errorCode, ref errorInfo, ref Msg, ref Link))
                {
                    #region SAVE TO CONFIG
                    ResDvcData _ResDvcData = regDvcRes.ResDvcData;
                    #region SET HASH KEY VALUE
                    // Each provider value is taken from the server when non-empty; otherwise the
                    // current stored value is written back. For example, an empty pc leaves the
                    // provider code as it was.
                    CommonValues.SetProviderCode(!String.IsNullOrEmpty(_ResDvcData.SysConfig.pc) ? _ResDvcData.SysConfig.pc : CommonValues.GetProviderCode());
                    CommonValues.SetMi(!String.IsNullOrEmpty(_ResDvcData.SysConfig.Mi) ? _ResDvcData.SysConfig.Mi : CommonValues.GetMi());
                    CommonValues.SetDpId(!String.IsNullOrEmpty(_ResDvcData.SysConfig.DpId) ? _ResDvcData.SysConfig.DpId : CommonValues.GetDpId());
                    CommonValues.SetRdsId(!String.IsNullOrEmpty(_ResDvcData.SysConfig.RdsId) ? _ResDvcData.SysConfig.RdsId : CommonValues.GetRdsId());
                    CommonValues.SetSerRdVer(!String.IsNullOrEmpty(_ResDvcData.SysConfig.RdAppVer) ? _ResDvcData.SysConfig.RdAppVer : CommonValues.GetSerRdVer());
                    #endregion

                    #region SET PLATFORMS VALUE
                    // Rebuilds the platform list from scratch with three entries, S, PP and P.
                    // Each public key is Base64-decoded, or null when empty. The validator has
                    // already rejected replies where any of the six UC strings is empty.
                    PlatForms.lstPlatForm = new List<PlatForm>();
                    PlatForms.lstPlatForm.Add(new PlatForm()
                    {
                        env = EnvPlatForm.S.ToString(),
                        uCi = _ResDvcData.UC.sCi,
                        uPub = String.IsNullOrEmpty(_ResDvcData.UC.sPub) ? null : Convert.FromBase64String(_ResDvcData.UC.sPub)
                    });
                    PlatForms.lstPlatForm.Add(new PlatForm()
                    {
                        env = EnvPlatForm.PP.ToString(),
                        uCi = _ResDvcData.UC.ppCi,
                        uPub = String.IsNullOrEmpty(_ResDvcData.UC.ppPub) ? null : Convert.FromBase64String(_ResDvcData.UC.ppPub)
                    });
                    PlatForms.lstPlatForm.Add(new PlatForm()
                    {
                        env = EnvPlatForm.P.ToString(),
                        uCi = _ResDvcData.UC.pCi,
                        uPub = String.IsNullOrEmpty(_ResDvcData.UC.pPub) ? null : Convert.FromBase64String(_ResDvcData.UC.pPub)
                    });

                    // The encrypter is keyed with the P platform public key decoded a second time.
                    // An invalid Base64 string would throw here and end in the catch.
                    General.SetEncrypter(Convert.FromBase64String(_ResDvcData.UC.pPub));
                    #endregion

                    #region SET DEVICE KEY VALUE
                    // The stored DC is replaced only when both values are non-empty, they differ,
                    // and a device handler exists. A failure in SetDC is ignored, and SetDeviceKey
                    // below still receives the server's Dc.
                    String DC = CurrentDeviceValue.GetDC();
                    String DC1 = regDvcRes.ResDvcData.DK.Dc;
                    if (!String.IsNullOrEmpty(DC) &&
                        !String.IsNullOrEmpty(DC1) &&
                        DC != DC1 &&
                        General.deviceHandler != null)
                    {
                        try
                        {
                            CurrentDeviceValue.SetDC(DC1);
                        }
                        catch(Exception e)
                        {
                        }
                    }
                    CurrentDeviceValue.SetDeviceKey(Convert.FromBase64String(regDvcRes.ResDvcData.DK.Pub), regDvcRes.ResDvcData.DK.Dc);
                    // The id hash is SHA-256 over the device serial's bytes in Encoding.Default.
                    CurrentDeviceValue.SetIdHash(General.GetSHA256(Encoding.Default.GetBytes(CurrentDeviceValue.GetDeviceSerial())));
                    // A missing CK stores an empty unlock key rather than null.
                    CurrentDeviceValue.SetUnlockKey(String.IsNullOrEmpty(regDvcRes.ResDvcData.DK.CK) ? "" : regDvcRes.ResDvcData.DK.CK);
                    #endregion

                    // Success needs Err exactly "0" and an Info that is null, blank, or "success"
                    // in any case. An Err that is null or empty passes the validator but fails
                    // this test, so the else branch shows Info.
                    if ((_ResDvcData.ErrInfo.Err == "0") &&
                        (_ResDvcData.ErrInfo.Info == null || _ResDvcData.ErrInfo.Info.Trim() == "" || _ResDvcData.ErrInfo.Info.ToLower().Trim() == "success")
                        )
                    {
                        General.CallExeNew(ExeCommands.info,
                            "",
                            new string[] { "Framework is ready to use" }
                            );
                        General.AVDMServerStatus = true;

                        if (!String.IsNullOrEmpty(_ResDvcData.ErrInfo.Msg))
                        {
                            // A server message is shown 10 seconds later on a background thread,
                            // after the ready notice. Errors in that thread are ignored.
                            Thread th = new Thread(() =>
                            {
                                try
                                {
                                    Thread.Sleep(10000);
                                    General.CallExeNew(ExeCommands.info, _ResDvcData.ErrInfo.Link,
                                            new string[] { _ResDvcData.ErrInfo.Msg }
                                            );
                                }
                                catch (Exception)
                                {
                                }
                            });
                            th.IsBackground = true;
                            th.Start();
                        }
                    }
                    else
                    {
                        General.CallExeNew(ExeCommands.info,
                            _ResDvcData.ErrInfo.Link,
                            new string[] { _ResDvcData.ErrInfo.Info }
                            );
                    }
                    #endregion

                    #region Auto Apd Update
                    // Update decisions are checked in order. A cRdsVer different from the current
                    // RDS version triggers an update. Otherwise a non-empty RdAppVer that CheckVer
                    // accepts triggers an update with RdAppForceUpd "0", or sets the force flag
                    // and updates with "1". Any other RdAppForceUpd value falls through to the
                    // cleanup branch.
                    if (!string.IsNullOrEmpty(_ResDvcData.SysConfig.cRdsVer) && regDvcRes.ResDvcData.SysConfig.cRdsVer != CommonValues.GetCurrRDSVer())
                    {
                        HostService.AutoUpdate();
                    }
                    else if (!string.IsNullOrEmpty(_ResDvcData.SysConfig.RdAppVer) && regDvcRes.ResDvcData.SysConfig.RdAppForceUpd == "0" && CommonValues.CheckVer(regDvcRes.ResDvcData.SysConfig.RdAppVer, CommonValues.GetCurrAssemblyVer()))
                    {
                        HostService.AutoUpdate();
                    }
                    else if (!string.IsNullOrEmpty(_ResDvcData.SysConfig.RdAppVer) && regDvcRes.ResDvcData.SysConfig.RdAppForceUpd == "1" && CommonValues.CheckVer(regDvcRes.ResDvcData.SysConfig.RdAppVer, CommonValues.GetCurrAssemblyVer()))
                    {
                        CommonValues.SetIsForceUpdate(IsForceUpdate.y);
                        HostService.AutoUpdate();
                    }
                    else
                    {
                        #region Delete Temp Folder, if apd is not updated
                        try
                        {
                            // The temp folder lives under CommonApplicationData. The recursive
                            // delete removes its contents, and any error, such as a missing
                            // folder, is ignored.
                            string appTmpPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "galvevik" + "\\" + "crd" + "\\" + "tmp";
                            System.IO.Directory.Delete(appTmpPath, true);
                        }
                        catch { }
                        #endregion
                    }
                    #endregion
                    // Only this branch marks the RD status as READY.
                    CommonValues.SetRDStatus(RDStatus.READY);
                    return true;
                }
                else
                {
                    // On 401 the validator has already called DeviceKeyUtil.DoFinal. One retry
                    // runs with recursiveIfError false, so a second 401 falls through to the error
                    // message and a true return.
                    if (recursiveIfError && errorCode == "401")
                    {
                        General.CallExeNew(ExeCommands.info,
                            Link,
                            new string[] { "Please wait while key rotation process completed" }
                            );
                        return GetSystemConfig(Make, Model, Serial, PcbNo, FwVer, ref errorCode, ref errorInfo, false);
                    }

                    // Any other validation failure is shown with its code, text and the server's
                    // Link. The method then returns true.
                    General.CallExeNew(ExeCommands.mess,
                        Link,
                        new string[] { "Err: " + errorCode + " (" + errorInfo + ")" }
                        );
                    return true;
                }
                #endregion
            }
            catch (Exception e)
            {
                // The system status is reset to CHECKING and the full exception text is shown to
                // the user. The method then falls through to return false.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                Status = SystemStatus.CHECKING;
                General.CallExeNew(ExeCommands.mess,
                           "",
                           new string[] { e.ToString() }
                           );
            }
            finally
            {
                GC.Collect();
            }
            return false;
        }

        /// <summary>
        /// Parses the reply, decrypts its inner payload, applies policy values, and then checks
        /// fields in a fixed order; the first failed check sets err and errInfo and returns false.
        /// Every output is cleared first. Exceptions are logged, err and errInfo are set, and a new
        /// Exception carrying the full text is thrown, so callers must catch it.
        /// </summary>
        public static Boolean ValidateSystemConfigResponse(string Model, string Serial, string xml, ref RegDvcRes regDvcRes, ref string err, ref string errInfo, ref string Msg, ref string Link)
        {
            regDvcRes = null;
            err = "";
            errInfo = "";
            Msg = "";
            Link = "";
            try
            {
                #region parse XML to RegRes
                System.Xml.Linq.XElement responseElement = System.Xml.Linq.XElement.Parse(xml);
                // omitRootObject true drops the root element, so its children map straight onto
                // the RegRes properties.
                string fromJson = Newtonsoft.Json.JsonConvert.SerializeXNode(responseElement, Newtonsoft.Json.Formatting.None, true);
                RegRes regRes = (RegRes)Newtonsoft.Json.JsonConvert.DeserializeObject(fromJson, typeof(RegRes));

                if ((regRes == null) || (regRes.RegResData == null))
                {
                    err = FrameworkErrors.Response_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                #endregion

                CipherUtil cipherUtil = new CipherUtil();
                // Decrypts with the key from CommonValues.GetHashDes. A decryption or parse
                // failure is handled by the outer catch and rethrown.
                string regResData = cipherUtil.DecryptTDES(regRes.RegResData, CommonValues.GetHashDes());

                #region parse XML to regDvcRes
                responseElement = System.Xml.Linq.XElement.Parse(regResData);
                fromJson = Newtonsoft.Json.JsonConvert.SerializeXNode(responseElement, Newtonsoft.Json.Formatting.Indented, true);
                regDvcRes = (RegDvcRes)Newtonsoft.Json.JsonConvert.DeserializeObject(fromJson, typeof(RegDvcRes));

                if ((regDvcRes == null) || (regDvcRes.ResDvcData == null))
                {
                    err = FrameworkErrors.Response_Data_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                #endregion

                ResDvcData _ResDvcData = regDvcRes.ResDvcData;

                try
                {
                    #region SET POLICY SECTION
                    // Policy values are applied before any status check, so a reply that is later
                    // rejected, for example a blocked system, still changes the policy. A kgf
                    // written here decides whether the next GetSystemConfig posts at all. Each
                    // value is kept when the server's value is empty.
                    if (regDvcRes.ResDvcData.SysConfig != null)
                    {
                        SysPolicy policy = General.GetSysPolicy();
                        policy.il = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.IsLog) ? policy.il : regDvcRes.ResDvcData.SysConfig.IsLog;
                        policy.kgf = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.KeyGenFrom) ? policy.kgf : regDvcRes.ResDvcData.SysConfig.KeyGenFrom;
                        policy.kr = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.KeyResign) ? policy.kr : regDvcRes.ResDvcData.SysConfig.KeyResign;
                        policy.kspc = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.KeyStorePassChange) ? policy.kspc : regDvcRes.ResDvcData.SysConfig.KeyStorePassChange;
                        policy.pt = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.ServerTime) ? policy.pt : regDvcRes.ResDvcData.SysConfig.ServerTime;
                        policy.rit = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.ReinitTime) ? policy.rit : regDvcRes.ResDvcData.SysConfig.ReinitTime;
                        policy.dkv = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysConfig.KeyValidity) ? policy.dkv : regDvcRes.ResDvcData.SysConfig.KeyValidity;

                        // A null SysStatus throws here. The inner catch logs it, and SetSysPolicy
                        // below is not reached in that case.
                        policy.iUser = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysStatus.iUser) ? policy.iUser : regDvcRes.ResDvcData.SysStatus.iUser;
                        policy.iUsD = String.IsNullOrEmpty(regDvcRes.ResDvcData.SysStatus.iUsD) ? policy.iUsD : regDvcRes.ResDvcData.SysStatus.iUsD;
                        General.SetSysPolicy(policy);
                    }
                    #endregion
                }
                catch(Exception e)
                {
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                }

                // ErrInfo must be present before Msg, Link or Err can be read.
                if (_ResDvcData.ErrInfo == null)
                {
                    err = FrameworkErrors.Error_Data_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // Msg and Link are captured before the error test, so the caller has the link even
                // for rejected replies.
                if (!String.IsNullOrEmpty(_ResDvcData.ErrInfo.Msg))
                {
                    Msg = _ResDvcData.ErrInfo.Msg;
                }
                if (!String.IsNullOrEmpty(_ResDvcData.ErrInfo.Link))
                {
                    Link = _ResDvcData.ErrInfo.Link;
                }
                // Err null, empty or "0" counts as no error and validation continues.
                if ((_ResDvcData.ErrInfo.Err != null) && (_ResDvcData.ErrInfo.Err != "") && (_ResDvcData.ErrInfo.Err != "0"))
                {
                    // A 401 finalizes the device key for this serial and asks the user to
                    // reconnect. GetSystemConfig uses err "401" to decide on its single retry.
                    if (_ResDvcData.ErrInfo.Err == "401")
                    {
                        galvevik.device.reg.aadhaar.security.DeviceKeyUtil.DoFinal(Serial, true);
                        err = _ResDvcData.ErrInfo.Err;
                        errInfo = "Error: " + _ResDvcData.ErrInfo.Err + " (" + _ResDvcData.ErrInfo.Info + ")" + System.Environment.NewLine + "Please disconnect device and connect again";
                        return false;
                    }
                    else if (!String.IsNullOrEmpty(_ResDvcData.ErrInfo.Info))
                    {
                        err = _ResDvcData.ErrInfo.Err;
                        errInfo = _ResDvcData.ErrInfo.Info;
                        return false;
                    }
                    // A non-zero Err without Info text is reported as Invalid_Error_info.
                    err = FrameworkErrors.Invalid_Error_info;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.SysConfig == null)
                {
                    err = FrameworkErrors.System_Configuration_null;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // The id must equal the cached _id exactly. If GetSystemID failed and _id is "",
                // any non-empty server id fails here.
                if (String.IsNullOrEmpty(_ResDvcData.SysConfig.Id) || _ResDvcData.SysConfig.Id != _id)
                {
                    err = FrameworkErrors.System_Id_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                if (_ResDvcData.SysStatus == null)
                {
                    err = FrameworkErrors.System_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // tStatus is stored before sStatus is tested.
                TimeStatus = _ResDvcData.SysStatus.tStatus;
                if (String.IsNullOrEmpty(_ResDvcData.SysStatus.sStatus))
                {
                    Status = SystemStatus.CHECKING;
                    err = FrameworkErrors.System_Checking;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // sStatus mapping: empty gives CHECKING, "0" gives INACTIVE, "1" gives ACTIVE and
                // continues, "2" gives BLOCKED, and any other value gives CHECKING with
                // System_Status_Invalid.
                if (_ResDvcData.SysStatus.sStatus == "0")
                {
                    Status = SystemStatus.INACTIVE;
                    err = FrameworkErrors.System_Inactive;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.SysStatus.sStatus == "1")
                {
                    Status = SystemStatus.ACTIVE;
                }
                else if (_ResDvcData.SysStatus.sStatus == "2")
                {
                    Status = SystemStatus.BLOCKED;
                    err = FrameworkErrors.System_Blocked;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                else
                {
                    Status = SystemStatus.CHECKING;
                    err = FrameworkErrors.System_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                if (_ResDvcData.DK == null)
                {
                    err = FrameworkErrors.DK_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // DK.Status must be exactly "1". Empty or "0" means inactive, "2" means blocked,
                // and anything else is invalid.
                if (String.IsNullOrEmpty(_ResDvcData.DK.Status) || _ResDvcData.DK.Status == "0")
                {
                    err = FrameworkErrors.Device_Inactive;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.Status == "2")
                {
                    err = FrameworkErrors.Device_Blocked;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.Status != "1")
                {
                    err = FrameworkErrors.Device_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                // aStatus must be exactly "1". Empty, "0" or "3" means not registered, "2" means
                // blocked, and anything else is invalid.
                if (String.IsNullOrEmpty(_ResDvcData.DK.aStatus) || _ResDvcData.DK.aStatus == "0" || _ResDvcData.DK.aStatus == "3")
                {
                    err = FrameworkErrors.Device_Not_Registered_On_Aadhaar_Server;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.aStatus == "2")
                {
                    err = FrameworkErrors.Device_Blocked_On_Aadhaar_Server;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.aStatus != "1")
                {
                    err = FrameworkErrors.Device_Aadhaar_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                if (_ResDvcData.UC == null)
                {
                    err = FrameworkErrors.UC_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // All six platform strings are required, because GetSystemConfig decodes the three
                // keys and stores all three ids.
                if (String.IsNullOrEmpty(_ResDvcData.UC.sPub) || String.IsNullOrEmpty(_ResDvcData.UC.sCi) ||
                    String.IsNullOrEmpty(_ResDvcData.UC.ppPub) || String.IsNullOrEmpty(_ResDvcData.UC.ppCi) ||
                    String.IsNullOrEmpty(_ResDvcData.UC.pPub) || String.IsNullOrEmpty(_ResDvcData.UC.pCi))
                {
                    err = FrameworkErrors.Uidai_Cert_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                // DK.Pub is required because GetSystemConfig Base64-decodes it for SetDeviceKey.
                if (String.IsNullOrEmpty(_ResDvcData.DK.Pub))
                {
                    err = FrameworkErrors.DK_Detail_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                #region IHEIRTENCE : Check Time Diffrence
                if (_ResDvcData.SysConfig != null && !String.IsNullOrEmpty(_ResDvcData.SysConfig.ServerTime))
                {
                    try
                    {
                        // Local time is formatted to whole seconds, reparsed, and compared with
                        // ServerTime; both parses use the current culture. A gap of more than 10
                        // minutes either way fails. For example, 10:00:00 local against 10:11:00
                        // server is an 11-minute gap and fails, while 10:09:59 passes. If either
                        // value cannot be parsed, the check is skipped.
                        string thisMachine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        DateTime dt1 = Convert.ToDateTime(thisMachine);
                        DateTime dt2 = Convert.ToDateTime(_ResDvcData.SysConfig.ServerTime);
                        if (Math.Abs((dt2 - dt1).TotalMinutes) > 10)
                        {
                            err = FrameworkErrors.Time_Sync_Failed;
                            errInfo = FrameworkErrors.GetErrorDesc(err);
                            return false;
                        }
                    }
                    catch(Exception e)
                    { }
                }
                #endregion
            }
            catch (Exception e)
            {
                // The original exception is logged, then wrapped with its full text and thrown
                // again. The err and errInfo values set here stay visible to the caller through
                // the ref arguments.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                err = FrameworkErrors.Internal_Error;
                errInfo = e.Message;
                throw new Exception(e.ToString());
            }
            return true;
        }

        private static Boolean ValidateDeviceInApp()
        {
            try
            {
                SysPolicy policy = General.GetSysPolicy();
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads the system id bytes from the native store and decodes them with Encoding.Default.
        /// On success the text is also stored in General.SystemID. On a native error or an
        /// exception the method returns "" and leaves General.SystemID untouched.
        /// </summary>
        public static string GetSystemID()
        {
            int errCode = 0;
            string errInfo = "";
            string sOut = "";
            byte[] id = null;
            try
            {
                //Get System ID from Native Method
                errCode = PkStoreFunction.GetSystemID(ref id);
                if (errCode != 0)
                {
                    errInfo = PkStoreFunction.GetErrorMsg(errCode);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + errInfo);
                    return sOut;
                }
                else
                {
                    //Conver byte to string and store in local and General variable
                    sOut = Encoding.Default.GetString(id);
                    General.SystemID = sOut;
                }
            }
            catch (Exception e)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
            }
            return sOut;
        }
        #endregion

        /// <summary>
        /// Builds the same two-layer registration request as GetSystemConfig and posts it to the
        /// service named by Method. It differs in several ways: no make or model check, level L0,
        /// Apd null, no device certificate, no kgf check before posting, and it does not apply the
        /// reply to stored configuration. Results come back through ErrorCode, ErrorMsg and
        /// _RegDvcRes instead of a return value.
        /// </summary>
        public static void ConvertPublicDeviceToRegisteredDevice(
            string Method,
            string Make,
            string Model,
            string Serial,
            string PcbNo,
            string FwVer,
            ref string ErrorCode,
            ref string ErrorMsg,
            ref RegDvcRes _RegDvcRes
            )
        {
            try
            {
                #region SYSTEM DETAIL SECTION
                ErrorCode = "";
                ErrorMsg = "";

                String id = "";
                String ts = "";
                String os = "";
                String osVer = "";
                String osBit = "";
                String osDomain = "";
                String osUser = "";
                String mac = "";
                String lip = "";
                String pip = "";
                String other = "";

                // As in GetSystemConfig, the cache copy must come before validation, because
                // ValidateSystemConfigResponse_pubtoreg compares SysConfig.Id with _id.
                GetSystemInfo(ref id, ref ts, ref os, ref osVer, ref osBit, ref osDomain, ref osUser, ref mac, ref lip, ref pip, ref other);

                _id = id;
                _os = os;
                _osVer = osVer;
                _osBit = osBit;
                _osDomain = osDomain;
                _osUser = osUser;
                _mac = mac;
                _lip = lip;
                _pip = pip;
                _other = other;

                SysDetail SysDetail = new SysDetail();
                SysDetail.Id = id;
                SysDetail.Os = os;
                SysDetail.osv = osVer;
                SysDetail.osb = osBit;
                SysDetail.osd = osDomain;
                SysDetail.osu = osUser;
                SysDetail.Mac = mac;
                SysDetail.Lip = lip;
                SysDetail.Pip = pip;
                SysDetail.Other = other;
                SysDetail.RdsVer = CommonValues.GetCurrRDSVer();
                // The OS id is taken from the enum here, not from the static OsId field.
                SysDetail.OsId = OSId.WINDOWS.ToString();
                #endregion

                #region DeviceDetail Section

                DvcDetail DvcDetail = new DvcDetail();
                DvcDetail.Sr = Serial;
                DvcDetail.Make = Make;
                DvcDetail.Model = Model;
                DvcDetail.PcbNo = PcbNo;
                DvcDetail.FwVer = FwVer;
                DvcDetail.level = ProviderModelLevel.L0.ToString();
                DvcDetail.HasKey = "0";
                DvcDetail.Apd = null;
                #endregion

                #region TOKEN SECTION
                // Same split as in GetSystemConfig. The first 19 characters of a longer token
                // become SysDetail.Ts, and the remainder is sent.
                string tk = new TSession().GetToken();
                if (tk.Length > 19)
                {
                    string stkTs = tk.Substring(0, 19);
                    tk = tk.Substring(19, (tk.Length - 19));
                    SysDetail.Ts = stkTs;
                }
                #endregion

                #region DISPATCH SECTION
                ReqDvcData reqDvcData = new ReqDvcData();
                reqDvcData.Dyk = General.GetRandomKey(24);
                reqDvcData.SysDetail = SysDetail;
                reqDvcData.DvcDetail = DvcDetail;

                RegDvcReq regDvcReq = new RegDvcReq();
                regDvcReq.Aver = CommonValues.Aver;
                regDvcReq.ReqDvcData = reqDvcData;


                RegReqData regReqData = new RegReqData();
                regReqData.Ver = "2.1";

                string input;
                input = Newtonsoft.Json.JsonConvert.SerializeObject(regDvcReq);
                System.Xml.Linq.XNode node;
                node = Newtonsoft.Json.JsonConvert.DeserializeXNode(input, "RegDvcReq");
                input = node.ToString();
                regReqData.RegDvcReq = Convert.ToBase64String(Encoding.Default.GetBytes(input));

                RegReq regReq = new RegReq();
                regReq.RegReqData = regReqData;

                string jsonInput;
                jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(regReq);
                node = Newtonsoft.Json.JsonConvert.DeserializeXNode(jsonInput, "RegReq");
                jsonInput = node.ToString();

                string result = "";
                ErrorCode = "";
                ErrorMsg = "";
                // The post always runs here. The transport error text, if any, comes back in
                // ErrorMsg.
                result = new ServerInterface().Post(Method, tk, jsonInput, ref ErrorMsg, 60);

                #endregion

                if (!String.IsNullOrEmpty(ErrorMsg))
                {
                    // A timeout is recognised by a substring match on the error text and replaced
                    // with a fixed message. Other transport errors keep their original text, and
                    // both cases use the ServiceError code.
                    if (ErrorMsg.Contains("The operation has timed out"))
                    {
                        ErrorCode = FrameworkErrors.MFS100R_E_ServiceError;
                        ErrorMsg = "The Operation has timed out.";
                    }
                    else
                    {
                        ErrorCode = FrameworkErrors.MFS100R_E_ServiceError;
                    }
                    return;
                }
                ErrorCode = "";
                ErrorMsg = "";
                
                #region VALIDATION RESPONSE XML AND GET LOCAL VARIABLE

                // The validator assigns _RegDvcRes as soon as the inner payload parses, so the
                // caller can receive a non-null object even when a later check fails.
                _RegDvcRes = null;
                if (!ValidateSystemConfigResponse_pubtoreg(result, ref _RegDvcRes, ref ErrorCode, ref ErrorMsg))
                {
                    return;
                }
                // Success is reported only after every check in the validator has passed.
                ErrorCode = FrameworkErrors.Success;
                ErrorMsg = FrameworkErrors.GetErrorDesc(ErrorCode);

                #endregion
            }
            catch (Exception e)
            {
                // Exceptions, including those the validator rethrows, are mapped to
                // UnHandledException. _RegDvcRes keeps whatever the validator had assigned before
                // it threw.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                ErrorCode = FrameworkErrors.MFS100R_E_UnHandledException;
                ErrorMsg = FrameworkErrors.GetErrorDesc(ErrorCode);
            }
        }

        /// <summary>
        /// Checks follow the same opening steps as ValidateSystemConfigResponse: parse, TDES
        /// decrypt, parse again, then ErrInfo, system id and system status. This version does not
        /// touch the policy, does not capture Msg or Link, and has no 401, platform-certificate,
        /// public-key or time checks. It also requires DK.Dc and records DvStatus and AdStatus.
        /// Exceptions are logged and rethrown, as in the other validator.
        /// </summary>
        public static Boolean ValidateSystemConfigResponse_pubtoreg(string xml, ref RegDvcRes regDvcRes, ref string err, ref string errInfo)
        {
            regDvcRes = null;
            err = "";
            errInfo = "";
            try
            {
                #region parse XML to RegRes
                System.Xml.Linq.XElement responseElement = System.Xml.Linq.XElement.Parse(xml);
                // omitRootObject true lets the child elements map straight onto RegRes.
                string fromJson = Newtonsoft.Json.JsonConvert.SerializeXNode(responseElement, Newtonsoft.Json.Formatting.Indented, true);
                RegRes regRes = (RegRes)Newtonsoft.Json.JsonConvert.DeserializeObject(fromJson, typeof(RegRes));

                if ((regRes == null) || (regRes.RegResData == null))
                {
                    err = FrameworkErrors.Response_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                #endregion

                CipherUtil cipherUtil = new CipherUtil();
                string regResData = cipherUtil.DecryptTDES(regRes.RegResData, CommonValues.GetHashDes());


                #region parse XML to regDvcRes
                responseElement = System.Xml.Linq.XElement.Parse(regResData);
                fromJson = Newtonsoft.Json.JsonConvert.SerializeXNode(responseElement, Newtonsoft.Json.Formatting.Indented, true);
                regDvcRes = (RegDvcRes)Newtonsoft.Json.JsonConvert.DeserializeObject(fromJson, typeof(RegDvcRes));

                if ((regDvcRes == null) || (regDvcRes.ResDvcData == null))
                {
                    err = FrameworkErrors.Response_Data_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                #endregion

                ResDvcData _ResDvcData = regDvcRes.ResDvcData;

                if (_ResDvcData.ErrInfo == null)
                {
                    err = FrameworkErrors.Error_Data_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // A non-zero Err is returned with the server's own code and Info text, or
                // Invalid_Error_info when Info is empty.
                if ((_ResDvcData.ErrInfo.Err != null) && (_ResDvcData.ErrInfo.Err != "") && (_ResDvcData.ErrInfo.Err != "0"))
                {
                    if (!String.IsNullOrEmpty(_ResDvcData.ErrInfo.Info))
                    {
                        err = _ResDvcData.ErrInfo.Err;
                        errInfo = _ResDvcData.ErrInfo.Info;
                        return false;
                    }
                    err = FrameworkErrors.Invalid_Error_info;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.SysConfig == null)
                {
                    err = FrameworkErrors.System_Configuration_null;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // Matching follows the same rule as the other validator: the server id must equal
                // the cached _id exactly.
                if (String.IsNullOrEmpty(_ResDvcData.SysConfig.Id) || _ResDvcData.SysConfig.Id != _id)
                {
                    err = FrameworkErrors.System_Id_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                if (_ResDvcData.SysStatus == null)
                {
                    err = FrameworkErrors.System_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                TimeStatus = _ResDvcData.SysStatus.tStatus;
                // sStatus maps exactly as in ValidateSystemConfigResponse. Only "1" continues to
                // the device checks.
                if (String.IsNullOrEmpty(_ResDvcData.SysStatus.sStatus))
                {
                    Status = SystemStatus.CHECKING;
                    err = FrameworkErrors.System_Checking;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.SysStatus.sStatus == "0")
                {
                    Status = SystemStatus.INACTIVE;
                    err = FrameworkErrors.System_Inactive;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.SysStatus.sStatus == "1")
                {
                    Status = SystemStatus.ACTIVE;
                }
                else if (_ResDvcData.SysStatus.sStatus == "2")
                {
                    Status = SystemStatus.BLOCKED;
                    err = FrameworkErrors.System_Blocked;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                else
                {
                    Status = SystemStatus.CHECKING;
                    err = FrameworkErrors.System_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                if (_ResDvcData.DK == null)
                {
                    err = FrameworkErrors.DK_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                // A missing DK.Dc fails as DK_Detail_Invalid before the device status is read.
                if (_ResDvcData.DK.Dc == null)
                {
                    err = FrameworkErrors.DK_Detail_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                // DK.Status sets DvStatus: empty gives INVALID, "0" gives INACTIVE, "1" gives
                // ACTIVE, and "2" gives BLOCKED. Each failing case also returns an error code.
                if (String.IsNullOrEmpty(_ResDvcData.DK.Status))
                {
                    DvStatus = DeviceStatus.INVALID;
                    err = FrameworkErrors.Device_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.Status == "0")
                {
                    DvStatus = DeviceStatus.INACTIVE;
                    err = FrameworkErrors.Device_Inactive;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.Status == "1")
                {
                    DvStatus = DeviceStatus.ACTIVE;
                }
                else if (_ResDvcData.DK.Status == "2")
                {
                    DvStatus = DeviceStatus.BLOCKED;
                    err = FrameworkErrors.Device_Blocked;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }

                #region

                // DK.aStatus sets AdStatus: empty gives INVALID, "0" and "3" give NOTREGISTER, "1"
                // gives REGISTER, and "2" gives BLOCKED.
                if (String.IsNullOrEmpty(_ResDvcData.DK.aStatus))
                {
                    AdStatus = AadharStatus.INVALID;
                    err = FrameworkErrors.Device_Aadhaar_Status_Invalid;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.aStatus == "0")
                {
                    AdStatus = AadharStatus.NOTREGISTER;
                    err = FrameworkErrors.Device_Not_Registered_On_Aadhaar_Server;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                if (_ResDvcData.DK.aStatus == "1")
                {
                    AdStatus = AadharStatus.REGISTER;
                }
                else if (_ResDvcData.DK.aStatus == "2")
                {
                    AdStatus = AadharStatus.BLOCKED;
                    err = FrameworkErrors.Device_Blocked_On_Aadhaar_Server;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                else if (_ResDvcData.DK.aStatus == "3")
                {
                    AdStatus = AadharStatus.NOTREGISTER;
                    err = FrameworkErrors.Device_Not_Registered_On_Aadhaar_Server;
                    errInfo = FrameworkErrors.GetErrorDesc(err);
                    return false;
                }
                #endregion
            }
            catch (Exception e)
            {
                // The exception is logged, err is set to Internal_Error with the message, and a
                // new Exception is thrown. ConvertPublicDeviceToRegisteredDevice catches it and
                // reports UnHandledException.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                err = FrameworkErrors.Internal_Error;
                errInfo = e.Message;
                throw new Exception(e.ToString());
            }
            return true;
        }
    }
}
