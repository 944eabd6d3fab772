using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using galvevik.loger;
using galvevik.device.reg.aadhaar.data;
using galvevik.device.reg.aadhaar.exceptions;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.pid;
using galvevik.device.reg.aadhaar.scanner;
using galvevik.device.reg.aadhaar.security;
using galvevik.device.reg.aadhaar.service;
using DeviceInfo = galvevik.device.reg.aadhaar.framework.DeviceInfo;

namespace galvevik.device.reg.aadhaar.common
{
    /// <summary>
    /// Drives the attached MFS100: registers it with the management server when it is attached,
    /// and answers the DEVICEINFO and CAPTURE requests.
    /// </summary>
    internal class DeviceHandler
    {
        #region =================================================================  Varibles
        private MFS100 mfs100 = null;
        private readonly object attachLock = new object();
        private readonly object captureLock = new object();
        private bool attached = false;
        #endregion

        public DeviceHandler()
        {
            try
            {
                mfs100 = new MFS100();
                mfs100.OnMFS100Attached += OnMFS100Attached;
                mfs100.OnMFS100Detached += OnMFS100Detached;
                // MFS100's constructor raises the first attach on its own thread, possibly before
                // the handlers above were added; OnMFS100Attached runs its flow once either way.
                if (mfs100.IsConnected())
                {
                    new Thread(OnMFS100Attached) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        #region =================================================================  ATTACH AND DETACH
        private void OnMFS100Attached()
        {
            lock (attachLock)
            {
                if (attached)
                {
                    return;
                }
                attached = true;
            }
            try
            {
                CommonValues.SetRDStatus(RDStatus.NOTREADY);
                int ret = mfs100.Init();
                if (ret != 0)
                {
                    General.CallExeNew(ExeCommands.mess, "", new string[] { "Err: " + ret + " (" + mfs100.GetErrorMsg(ret) + ")" });
                    return;
                }
                scanner.DeviceInfo info = mfs100.GetDeviceInfo();
                CurrentDeviceValue.SetDeviceSerial(info.SerialNo);
                DeviceKeyUtil.GetDevicedcl(info.SerialNo, info.Model);
                if (!DeviceKeyUtil.DoFinal(info.SerialNo))
                {
                    General.CallExeNew(ExeCommands.mess, "", new string[] { "Err: " + FrameworkErrors.Device_needs_to_be_re_initialized + " (" + FrameworkErrors.GetErrorDesc(FrameworkErrors.Device_needs_to_be_re_initialized) + ")" });
                    return;
                }
                CommonValues.SetRDStatus(RDStatus.VALIDATING);
                string errorCode = "";
                string errorInfo = "";
                SysInformation.GetSystemConfig(info.Make, info.Model, info.SerialNo, info.PCBNo, info.FW, ref errorCode, ref errorInfo);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                // GetSystemConfig sets READY on success; every other way out leaves NOTREADY.
                if (CommonValues.GetRDStatus() != RDStatus.READY)
                {
                    CommonValues.SetRDStatus(RDStatus.NOTREADY);
                }
                LogWriter.Write_GALVEVIK_RDService("RD status: " + CommonValues.GetRDStatus().ToString());
            }
        }

        /// <summary>
        /// MFS100 has already uninitialised the scanner when it raises this.
        /// </summary>
        private void OnMFS100Detached()
        {
            lock (attachLock)
            {
                attached = false;
            }
            CommonValues.SetRDStatus(RDStatus.NOTREADY);
        }
        #endregion

        #region =================================================================  DEVICEINFO
        public DeviceInfo GetDeviceDriverInfo()
        {
            DeviceInfo r = new DeviceInfo();
            try
            {
                r.dpId = CommonValues.GetDpId();
                r.rdsId = CommonValues.GetRdsId();
                r.rdsVer = CommonValues.GetCurrRDSVer();
                r.mi = CommonValues.GetMi();
                r.mc = CurrentDeviceValue.GetDeviceKey() == null ? "" : Convert.ToBase64String(CurrentDeviceValue.GetDeviceKey());
                r.dc = CurrentDeviceValue.GetDC();
                r.additional_info = new AdditionalInfo();
                r.additional_info.Param = new List<Param>()
                {
                    new Param() { name = "srno", value = CurrentDeviceValue.GetDeviceSerial() },
                    new Param() { name = "sysid", value = General.SystemID },
                    new Param() { name = "ts", value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") }
                };
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return r;
        }
        #endregion

        #region =================================================================  CAPTURE
        /// <summary>
        /// Captures the fingers the options ask for and answers the PidData XML: the encrypted PID
        /// block, or a Resp with the error code alone.
        /// </summary>
        public string Capture(PidOptions options)
        {
            PidData pidData = new PidData();
            pidData.Resp = new Resp();
            bool used = false;
            string err = FrameworkErrors.Internal_Error;
            try
            {
                err = ValidatePidOptions(options);
                if (err == FrameworkErrors.Success)
                {
                    lock (captureLock)
                    {
                        RDStatus status = CommonValues.GetRDStatus();
                        if (status == RDStatus.USED)
                        {
                            err = FrameworkErrors.RdStatus_USED;
                        }
                        else if (status == RDStatus.VALIDATING)
                        {
                            err = FrameworkErrors.RdStatus_VALIDATING;
                        }
                        else if (status != RDStatus.READY)
                        {
                            err = FrameworkErrors.RdStatus_NOTREADY;
                        }
                        else
                        {
                            CommonValues.SetRDStatus(RDStatus.USED);
                            used = true;
                        }
                    }
                }
                if (err == FrameworkErrors.Success)
                {
                    err = CaptureAndEncrypt(options, pidData);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                err = FrameworkErrors.Capture_failed;
            }
            finally
            {
                if (used && CommonValues.GetRDStatus() == RDStatus.USED)
                {
                    CommonValues.SetRDStatus(RDStatus.READY);
                }
            }
            if (err != FrameworkErrors.Success)
            {
                pidData = new PidData() { Resp = new Resp() };
            }
            pidData.Resp.errCode = err;
            pidData.Resp.errInfo = FrameworkErrors.GetErrorDesc(err);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(pidData);
            return Newtonsoft.Json.JsonConvert.DeserializeXNode(json, "PidData").ToString();
        }

        /// <summary>
        /// The option rules, in the order they are checked. Returns the FrameworkErrors code of the
        /// first rule broken, or Success.
        /// </summary>
        public static string ValidatePidOptions(PidOptions options)
        {
            int fCount = 0;
            int iCount = 0;
            int pCount = 0;
            int timeout = 0;
            if (options == null || options.Opts == null)
            {
                return FrameworkErrors.Invalid_Input_XML;
            }
            if (options.ver != "1.0")
            {
                return FrameworkErrors.Invalid_PidOptions_Version;
            }
            Opts opts = options.Opts;
            if (!int.TryParse(opts.fCount ?? "0", out fCount) || fCount < 0 || fCount > 10)
            {
                return FrameworkErrors.Invalid_FCount;
            }
            if (!int.TryParse(opts.iCount ?? "0", out iCount) || iCount < 0)
            {
                return FrameworkErrors.Invalid_ICount;
            }
            if (iCount > 0)
            {
                return FrameworkErrors.ICount_Not_Support;
            }
            if (!int.TryParse(opts.pCount ?? "0", out pCount) || pCount < 0)
            {
                return FrameworkErrors.Invalid_PCount;
            }
            if (pCount > 0)
            {
                return FrameworkErrors.PCount_Not_Support;
            }
            if (fCount == 0)
            {
                return FrameworkErrors.Invalid_FCount;
            }
            if ((opts.fType ?? "0") != "0" && opts.fType != "1")
            {
                return FrameworkErrors.Invalid_FType;
            }
            if (opts.format == "1")
            {
                return FrameworkErrors.Protobuff_Not_Supported;
            }
            if ((opts.format ?? "0") != "0")
            {
                return FrameworkErrors.Invalid_Format;
            }
            if (opts.pidVer != "2.0")
            {
                return FrameworkErrors.Invalid_Pid_Ver;
            }
            if (opts.timeout != null && (!int.TryParse(opts.timeout, out timeout) || timeout <= 0))
            {
                return FrameworkErrors.Invalid_Timeout;
            }
            if (!Enum.GetNames(typeof(EnvPlatForm)).Contains(opts.env))
            {
                return FrameworkErrors.Invalid_env;
            }
            if (!string.IsNullOrEmpty(opts.posh) && opts.posh.Split(',').Any(n => !Enum.GetNames(typeof(BiometricPosition)).Contains(n.Trim())))
            {
                return FrameworkErrors.Invalid_Posh;
            }
            if (options.Demo != null && options.Demo.Pi == null && options.Demo.Pa == null && options.Demo.Pfa == null)
            {
                return FrameworkErrors.Invalid_Demo_Structure;
            }
            return FrameworkErrors.Success;
        }

        /// <summary>
        /// One AutoCapture per finger, then the PID block encrypted for the env's certificate: a new
        /// session key, Data and Hmac under it with the PID's ts, and the key under the certificate.
        /// </summary>
        private string CaptureAndEncrypt(PidOptions options, PidData pidData)
        {
            Opts opts = options.Opts;
            int fCount = Convert.ToInt32(opts.fCount);
            int timeout = opts.timeout == null ? 10000 : Convert.ToInt32(opts.timeout);
            string type = opts.fType == "1" ? BiometricType.FIR.ToString() : BiometricType.FMR.ToString();
            string[] posh = string.IsNullOrEmpty(opts.posh) ? new string[0] : opts.posh.Split(',');
            List<Bio> bios = new List<Bio>();
            List<string> nmPoints = new List<string>();
            List<string> qScores = new List<string>();
            for (int i = 0; i < fCount; i++)
            {
                FingerData fingerData = null;
                int ret = mfs100.AutoCapture(ref fingerData, timeout, false, false);
                if (ret == MFS100Exception.MFS100_E_TIMEOUT)
                {
                    return FrameworkErrors.Capture_timed_out;
                }
                byte[] value = fingerData == null ? null : (type == BiometricType.FIR.ToString() ? fingerData.ISOImage : fingerData.ISOTemplate);
                if (ret != 0 || value == null)
                {
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".errInfo: " + ret + " " + mfs100.GetErrorMsg(ret));
                    return FrameworkErrors.Capture_failed;
                }
                bios.Add(new Bio() { type = type, posh = i < posh.Length ? posh[i].Trim() : BiometricPosition.UNKNOWN.ToString(), value = Convert.ToBase64String(value) });
                nmPoints.Add(fingerData.Minutiae.ToString());
                qScores.Add(fingerData.Quality.ToString());
            }

            Pid pid = new Pid();
            pid.ts = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            pid.ver = opts.pidVer;
            pid.wadh = opts.wadh;
            pid.Bios = new Bios() { Bio = bios };
            pid.Demo = options.Demo;
            pid.Pv = string.IsNullOrEmpty(opts.otp) ? null : new Pv() { otp = opts.otp };
            string pidXml = Newtonsoft.Json.JsonConvert.DeserializeXNode(Newtonsoft.Json.JsonConvert.SerializeObject(pid), "Pid").ToString();

            PlatForm platForm = PlatForms.lstPlatForm == null ? null : PlatForms.lstPlatForm.Find(n => n.env == opts.env);
            if (platForm == null || platForm.uPub == null)
            {
                return FrameworkErrors.Pid_Encryption_Failed;
            }
            try
            {
                EncrypterReg encrypter = new EncrypterReg(platForm.uPub);
                byte[] sessionKey = encrypter.generateSessionKey();
                byte[] pidBytes = Encoding.UTF8.GetBytes(pidXml);
                // The receiver needs the ts for the nonce and associated data: Data carries it in the clear in front of the GCM output.
                byte[] encrypted = encrypter.encryptUsingSessionKey(sessionKey, pidBytes, pid.ts);
                pidData.Data = new Data() { type = DataType.X.ToString(), value = Convert.ToBase64String(Encoding.UTF8.GetBytes(pid.ts).Concat(encrypted).ToArray()) };
                pidData.Hmac = new Hmac() { value = Convert.ToBase64String(encrypter.encryptUsingSessionKey(sessionKey, encrypter.generateSha256Hash(pidBytes), pid.ts)) };
                pidData.Skey = new Skey() { ci = encrypter.getCertificateIdentifier(), value = Convert.ToBase64String(encrypter.encryptUsingPublicKey(sessionKey)) };
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                return FrameworkErrors.Pid_Encryption_Failed;
            }

            pidData.DeviceInfo = GetDeviceDriverInfo();
            pidData.Resp.fCount = opts.fCount;
            pidData.Resp.fType = opts.fType ?? "0";
            pidData.Resp.iCount = "0";
            pidData.Resp.pCount = "0";
            pidData.Resp.nmPoints = string.Join(",", nmPoints);
            pidData.Resp.qScore = string.Join(",", qScores);
            return FrameworkErrors.Success;
        }
        #endregion
    }
}
