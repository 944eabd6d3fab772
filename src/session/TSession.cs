/*
 * Gets a session token from PkStoreFunction as raw bytes and returns them as a string. Any
 * failure, whether a nonzero result code or a thrown exception, is logged with this method's full
 * name and returns null.
 */
using System;
using System.Reflection;
using galvevik.device.reg.aadhaar.security;
using galvevik.loger;

namespace galvevik.device.reg.aadhaar.session
{
    /// <summary>
    /// Represents a session of user activities
    /// </summary>
    public class TSession
    {
        /// <summary> Generates session token 
        /// <para>Returns token of 16 byte length</para></summary>
        public string GetToken()
        {
            int nResult = 0;

            string strErrInfo = "";
            try
            {
                byte[] token = null;
                // A result of 0 means success; any other value is an error code that GetErrorMsg
                // turns into text.
                nResult = PkStoreFunction.GetToken(ref token);

                if (nResult != 0)
                {                    
                    strErrInfo = PkStoreFunction.GetErrorMsg(nResult);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}",
                                            MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                            MethodBase.GetCurrentMethod().Name) + $".errInfo: {strErrInfo}");
                    return null;
                }
                // The bytes are decoded with the machine's default encoding, so the resulting
                // characters depend on system settings.
                return System.Text.Encoding.Default.GetString(token);
            }
            catch (Exception ex)
            {     
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}",
                                                MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                MethodBase.GetCurrentMethod().Name) + $".ex: {ex.ToString()}");
                return null;
            }
        }
    } 
}
