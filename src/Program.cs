using System;
using System.Reflection;
using galvevik.loger;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.communication;
using galvevik.device.reg.aadhaar.exceptions;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.scanner;
using galvevik.device.reg.aadhaar.security;
using galvevik.device.reg.aadhaar.service;

namespace galvevik.device.reg.aadhaar
{
    static class Program
    {
        /// <summary>
        /// With no argument: the TLS certificate, the device handler and its scanner, then the
        /// listener on 127.0.0.1, which runs until the process ends. With "pubtoreg": converts the
        /// attached public scanner into a registered one and exits.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0].Trim().ToLower() == ExeCommands.pubtoreg.ToString())
                {
                    Environment.ExitCode = PubToReg() == FrameworkErrors.Success ? 0 : 1;
                    return;
                }
                SvcMethods.sslCert = General.cipherUtil.GenerateSelfSignedCertificate(525600);
                General.deviceHandler = new DeviceHandler();
                new RDHttpServer().Listen();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the management server to register the attached scanner, writes the device code and
        /// level it assigns into the scanner, and keeps them for the next registration.
        /// </summary>
        private static string PubToReg()
        {
            string errorCode = FrameworkErrors.MFS100R_E_UnHandledException;
            string errorMsg = "";
            MFS100 mfs100 = null;
            try
            {
                mfs100 = new MFS100();
                if (!mfs100.IsConnected() || mfs100.Init() != 0)
                {
                    errorCode = FrameworkErrors.MFS100R_E_Invalid_Dvc_Info;
                }
                else
                {
                    scanner.DeviceInfo info = mfs100.GetDeviceInfo();
                    DeviceKeyUtil.GetDevicedcl(info.SerialNo, info.Model);
                    if (DeviceKeyUtil.CurrentDevicedcl != null && !string.IsNullOrEmpty(DeviceKeyUtil.CurrentDevicedcl.DC))
                    {
                        errorCode = FrameworkErrors.MFS100R_E_AlreadyReg;
                    }
                    else
                    {
                        RegDvcRes regDvcRes = null;
                        SysInformation.ConvertPublicDeviceToRegisteredDevice(ExeCommands.pubtoreg.ToString(), info.Make, info.Model, info.SerialNo, info.PCBNo, info.FW, ref errorCode, ref errorMsg, ref regDvcRes);
                        if (errorCode == FrameworkErrors.Success)
                        {
                            DK dk = regDvcRes.ResDvcData.DK;
                            if (mfs100.SetRegParam(dk.Dc, Convert.ToInt32(dk.level)) != 0 ||
                                !DeviceKeyUtil.SetDevicedcl(SysInformation._id, info.SerialNo, info.Model, dk.Dc, dk.level))
                            {
                                errorCode = FrameworkErrors.MFS100R_E_SetParam;
                                errorMsg = "";
                            }
                        }
                        else if (!errorCode.StartsWith("-400"))
                        {
                            errorMsg = FrameworkErrors.GetErrorDesc(FrameworkErrors.MFS100R_E_PubToReg) + ": " + errorCode + " " + errorMsg;
                            errorCode = FrameworkErrors.MFS100R_E_PubToReg;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                errorCode = FrameworkErrors.MFS100R_E_UnHandledException;
                errorMsg = "";
            }
            finally
            {
                if (mfs100 != null)
                {
                    mfs100.Dispose();
                }
            }
            string result = ExeCommands.pubtoreg.ToString() + ": " + errorCode + " (" + (string.IsNullOrEmpty(errorMsg) ? FrameworkErrors.GetErrorDesc(errorCode) : errorMsg) + ")";
            Console.WriteLine(result);
            LogWriter.Write_GALVEVIK_RDService(result);
            return errorCode;
        }
    }
}
