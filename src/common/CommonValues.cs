using System;
using galvevik.loger;
using galvevik.device.reg.aadhaar.driver;
using galvevik.device.reg.aadhaar.framework;

namespace galvevik.device.reg.aadhaar.common
{
    /// <summary>
    /// The service's state and the values the management server hands back at registration.
    /// </summary>
    internal static class CommonValues
    {
        #region =================================================================  Varibles
        private static RDStatus _RDStatus = RDStatus.NOTREADY;
        private static IsForceUpdate _IsForceUpdate = IsForceUpdate.n;
        private static string _ProviderCode = "";
        private static string _Mi = "";
        private static string _DpId = "";
        private static string _RdsId = "";
        private static string _SerRdVer = "";
        public static string Aver = GetCurrAssemblyVer();
        #endregion

        public static RDStatus GetRDStatus() { return _RDStatus; }
        public static void SetRDStatus(RDStatus status) { _RDStatus = status; }
        public static void SetIsForceUpdate(IsForceUpdate isForceUpdate) { _IsForceUpdate = isForceUpdate; }
        public static string GetProviderCode() { return _ProviderCode; }
        public static void SetProviderCode(string providerCode) { _ProviderCode = providerCode; }
        public static string GetMi() { return _Mi; }
        public static void SetMi(string mi) { _Mi = mi; }
        public static string GetDpId() { return _DpId; }
        public static void SetDpId(string dpId) { _DpId = dpId; }
        public static string GetRdsId() { return _RdsId; }
        public static void SetRdsId(string rdsId) { _RdsId = rdsId; }

        /// <summary>
        /// The RD application version the server reports as current.
        /// </summary>
        public static string GetSerRdVer() { return _SerRdVer; }
        public static void SetSerRdVer(string serRdVer) { _SerRdVer = serRdVer; }

        /// <summary>
        /// This RD service's version, the first three parts of the assembly version.
        /// </summary>
        public static string GetCurrRDSVer()
        {
            return AvdmInfo.Version.ToString(3);
        }

        public static string GetCurrAssemblyVer()
        {
            return AvdmInfo.Version.ToString();
        }

        /// <summary>
        /// True when version a is newer than version b. Text that is not a version gives false.
        /// </summary>
        public static bool CheckVer(string a, string b)
        {
            try
            {
                return new System.Version(a) > new System.Version(b);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// The TDES key shared with the management server.
        /// </summary>
        public static string GetHashDes()
        {
            return GetSetting.Get("hashdes");
        }
    }
}
