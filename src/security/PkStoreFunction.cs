/*
 * Static wrappers around NativeMethods calls that fetch a token, a system ID and system
 * information, generate and check a PKCS#12 certificate, update a key store and read a public
 * certificate. Each wrapper returns the native integer status. Calls that return bytes give the
 * native side a fixed-size unmanaged buffer and a length slot. They then copy that many bytes into
 * a new managed array and free the buffer in finally. Exceptions are logged and turned into
 * MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION. IsValidPKCS12 instead shows a message box and
 * returns its initial value.
 */
using galvevik.device.reg.aadhaar.scanner;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace galvevik.device.reg.aadhaar.security
{
    internal static class PkStoreFunction
    {
        public static int GetToken(ref byte[] encTokenBytes)
        {
            IntPtr strByte = IntPtr.Zero;
            int retVal = -100;
            try
            {
                ////// Allocate memory for strByte  
                strByte = Marshal.AllocHGlobal(500);
                int tokenlen = 0;
                // The native side fills the buffer and reports the byte count through tokenlen.
                retVal = NativeMethods.GetToken(strByte, ref tokenlen);
                // A returned length of zero gives an empty array. A negative length makes this
                // line throw, and the catch returns the unhandled-exception code.
                encTokenBytes = new byte[tokenlen];
                // Only tokenlen bytes are copied, whatever retVal says about success.
                Marshal.Copy(strByte, encTokenBytes, 0, tokenlen);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }
            finally
            {
                // This runs on every path, including the early return in catch, so the block is
                // freed exactly once.
                if (strByte != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(strByte);
                    strByte = IntPtr.Zero;
                }
            }
            return retVal;
        }

        public static int GetSystemID(ref byte[] encSysIDBytes)
        {
            IntPtr strByte = IntPtr.Zero;
            int retVal = -100;
            try
            {
                ////// Allocate memory for strByte  
                strByte = Marshal.AllocHGlobal(100);
                int sysLen = 0;
                // sysLen receives the byte count the native side wrote, and only that many bytes
                // are copied.
                retVal = NativeMethods.GetSystemID(strByte, ref sysLen);
                encSysIDBytes = new byte[sysLen];
                Marshal.Copy(strByte, encSysIDBytes, 0, sysLen);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }
            finally
            {
                if (strByte != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(strByte);
                    strByte = IntPtr.Zero;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The structure is passed by reference so the native call can fill its fields in place.
        /// </summary>
        public static int GetSystemInfo(ref NativeMethods.SystemInformation ObjSystemInformation)
        {

            int retVal = -100;
            try
            {
                retVal = NativeMethods.GetSystemInfo(ref ObjSystemInformation);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }

            return retVal;
        }
        public static int GeneratePKCS12Cert(long Validity)
        {

            int retVal = -100;
            try
            {
                // Validity is passed to the native call unchanged.
                retVal = NativeMethods.GeneratePKCS12Cert(Validity);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }

            return retVal;

        }
        public static int ChangeSecretKeyToKeyStore(int Hours)
        {
            int retVal = -100;
            try
            {
                // Hours is passed to the native call unchanged.
                retVal = NativeMethods.ChangeSecretKeyToKeyStore(Hours);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }
            return retVal;
        }

        /// <summary>
        /// The native call fills PubCert directly.
        /// </summary>
        public static int GetPubKey(ref string PubCert)
        {
            int retVal = -100;
            try
            {
                retVal = NativeMethods.GetPubKey(ref PubCert);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }
            return retVal;
        }

        public static int IsValidPKCS12()
        {
            int retVal = -100;
            try
            {
                retVal = NativeMethods.IsValidPKCS12();
            }
            catch (Exception Ex)
            {
                // Failures here are shown to the user rather than logged. retVal keeps its initial
                // value, since the assignment never ran.
                MessageBox.Show(Ex.Message);

            }
            return retVal;
        }

        /// <summary>
        /// Copies arraysize bytes from unmanaged memory and decodes them with the default code
        /// page. It logs a failure and returns an empty string.
        /// </summary>
        private static String Intptr_to_String(IntPtr IntPtrarray, int arraysize)
        {
            string result = "";
            try
            {
                byte[] bytes = new byte[arraysize];
                Marshal.Copy(IntPtrarray, bytes, 0, arraysize);
                result = System.Text.Encoding.Default.GetString(bytes);
            }
            catch (Exception Ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
            }
            return result;
        }

        public static string GetErrorMsg(int errorCode)
        {
            string csErrorMsg = "";
            try
            {
                // Any exception from the lookup yields an empty string and is not logged.
                csErrorMsg = MFS100Exception.GetErrorString(errorCode);
            }
            catch (Exception)
            {
                csErrorMsg = "";
            }
            return csErrorMsg;
        }

    }
}
