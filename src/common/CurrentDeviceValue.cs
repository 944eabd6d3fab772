using System;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.security;

namespace galvevik.device.reg.aadhaar.common
{
    /// <summary>
    /// The attached scanner's values: its serial, and the device code and key from registration.
    /// </summary>
    internal static class CurrentDeviceValue
    {
        #region =================================================================  Varibles
        private static string _DeviceSerial = "";
        private static string _DC = "";
        private static byte[] _DeviceKey = null;
        private static string _IdHash = "";
        private static string _UnlockKey = "";
        #endregion

        public static string GetDeviceSerial() { return _DeviceSerial; }
        public static void SetDeviceSerial(string serial) { _DeviceSerial = serial; }
        public static string GetDC() { return _DC; }
        public static void SetDC(string dc) { _DC = dc; }
        public static byte[] GetDeviceKey() { return _DeviceKey; }
        public static void SetIdHash(string idHash) { _IdHash = idHash; }
        public static void SetUnlockKey(string unlockKey) { _UnlockKey = unlockKey; }

        /// <summary>
        /// The device certificate and the device code the management server holds for it.
        /// </summary>
        public static void SetDeviceKey(byte[] deviceKey, string dc)
        {
            _DeviceKey = deviceKey;
            _DC = dc;
        }

        /// <summary>
        /// The level stored for this scanner by pubtoreg ("1" or "L1"), else L0.
        /// </summary>
        public static string GetProviderModelLevel()
        {
            try
            {
                if (DeviceKeyUtil.CurrentDevicedcl != null && !string.IsNullOrEmpty(DeviceKeyUtil.CurrentDevicedcl.Level))
                {
                    return ((ProviderModelLevel)Enum.Parse(typeof(ProviderModelLevel), DeviceKeyUtil.CurrentDevicedcl.Level)).ToString();
                }
            }
            catch (Exception ex)
            {
                galvevik.loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return ProviderModelLevel.L0.ToString();
        }
    }
}
