/*
 * Routes each native scanner call to one of two import classes: Dll64 when the process is 64-bit
 * (IntPtr.Size is 8) and Dll otherwise, so callers never pick the bitness themselves. It also
 * declares the callback delegates and marshaled structures those calls exchange. Most wrappers
 * pass their arguments, buffers and ref parameters straight through and return the native status
 * code unchanged. GetPubKey is the exception: it allocates and frees its own unmanaged buffer,
 * turns the result into a string and logs any exception through LogWriter.
 */
using galvevik.loger;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace galvevik.device.reg.aadhaar.scanner
{
    /// <summary>
    /// Has no state. Every method re-checks IntPtr.Size on each call, and that value is fixed for
    /// the life of the process, so all calls in one run go to the same import class.
    /// </summary>
    internal static class NativeMethods
    {
        #region Delegates
        /// <summary>
        /// Marshaled as a StdCall function pointer that the library calls during capture with a
        /// pointer to raw image data. The caller must keep the delegate instance referenced for as
        /// long as the library may call it, because the garbage collector can otherwise collect it
        /// and leave the native pointer dangling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MFS100AutoCaptureCallback(IntPtr RawImage);
        /// <summary>
        /// Feedback callback that reports an error code and a finger number while a capture is
        /// running. The same rule applies here: keep the delegate referenced while the library
        /// holds the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MFS100AutoCaptureFeedback(int ErrorCode, int FingerNo);


        #endregion

        #region Structures

        /// <summary>
        /// Pack = 1 removes padding, and the default Ansi charset makes each ByValTStr one byte per
        /// character. The layout is 256+32+4+16+24+32 = 364 bytes of text plus a 4-byte int, 368
        /// bytes in all. The native side must use the same size and order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SystemInformation
        {
            /// <summary>
            /// ByValTStr counts the terminating null in SizeConst, so a field declared with 256
            /// holds at most 255 characters. The same rule applies to every fixed string below.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_OSName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_OSVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string m_OSBit;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string m_IPAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string m_MacAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_SystemStartup;
            public int m_CurrentMemory;
        }

        /// <summary>
        /// Has no StructLayout attribute, so it gets the C# struct default: sequential layout with
        /// natural packing. The two text fields take 6+13 = 19 bytes, one padding byte aligns the
        /// first int to offset 20, and the four ints end at 36 bytes per element.
        /// </summary>
        public struct AutoCaptureData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string m_DataType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
            public string m_FingerName;
            public int m_FingerIndexLen;
            public int m_ErrorCode;
            public int m_Quality;
            public int m_Minutiae;
        }
        /// <summary>
        /// Each LPStr field is marshaled as a pointer to an ANSI string, not as inline characters.
        /// The int fields sit between those pointers in the order declared, so reordering fields
        /// changes what the library reads.
        /// </summary>
        public struct Demo_Pv_Data
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string demo_lang;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_ms;
            public int pi_mv;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_lname;
            public int pi_lmv;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_gender;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_dob;
            public int pi_dob_date;
            public int pi_dob_month;
            public int pi_dob_year;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_dobt;
            public int pi_age;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_phone;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pi_email;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_ms;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_co;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_house;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_street;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_lm;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_loc;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_vtc;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_subdist;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_dist;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_state;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_country;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_pc;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pa_po;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pfa_ms;
            public int pfa_mv;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pfa_av;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pfa_lav;
            public int pfa_lmv;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pv_otp;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pv_pin;
        }

        #endregion

        /// <summary>
        /// Overload without an unlock key. It maps to MFS100Init, while the two-argument overload
        /// maps to MFS100InitWithKey.
        /// </summary>
        public static int MFS100Init(IntPtr serialno)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100Init(serialno));
            }
            return Dll.MFS100Init(serialno);
        }
        public static int MFS100Init(IntPtr serialno, IntPtr unlockkey)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100InitWithKey(serialno, unlockkey));
            }
            return Dll.MFS100InitWithKey(serialno, unlockkey);
        }
        /// <summary>
        /// Counterpart of the MFS100Init overloads. Its status code is returned as-is and is not
        /// checked here.
        /// </summary>
        public static int MFS100Uninit()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100Uninit());
            }
            return Dll.MFS100Uninit();
        }

        /// <summary>
        /// Returns the image width straight from the library. MFS100GetHeight below does the same
        /// for height. Nothing is cached, so each call crosses into native code.
        /// </summary>
        public static int MFS100GetWidth()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetWidth());
            }
            return Dll.MFS100GetWidth();
        }
        public static int MFS100GetHeight()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetHeight());
            }
            return Dll.MFS100GetHeight();
        }
        /// <summary>
        /// Starts a scan in the library. MFS100StopXcan is its counterpart, and this class does not
        /// enforce the order of the two calls.
        /// </summary>
        public static int MFS100StartXcan()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100StartXcan());
            }
            return Dll.MFS100StartXcan();
        }
        public static int MFS100StopXcan()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100StopXcan());
            }
            return Dll.MFS100StopXcan();
        }

        public static int MFS100DeviceConnected()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100DeviceConnected());
            }
            return Dll.MFS100DeviceConnected();
        }
        /// <summary>
        /// FinalFrame is a buffer the caller allocates and the library fills. This method neither
        /// allocates nor sizes it.
        /// </summary>
        public static int MFS100GetFrame(IntPtr FinalFrame)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetFrame(FinalFrame));
            }
            return Dll.MFS100GetFrame(FinalFrame);
        }
        /// <summary>
        /// The only wrapper with no return value, so the if/else only dispatches and no status
        /// reaches the caller.
        /// </summary>
        public static void MFS100RotateImage(int Direction)
        {
            if (IntPtr.Size == 8)
            {
                Dll64.MFS100RotateImage(Direction);
            }
            else
            {
                Dll.MFS100RotateImage(Direction);
            }
        }
        /// <summary>
        /// Quality, Contrast and NFIQ are passed by ref so the library can write all three
        /// measurements back. The int return carries only the status.
        /// </summary>
        public static int MFS100GetQuality(IntPtr RawImage, ref int Quality, ref int Contrast, ref int NFIQ)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetQuality(RawImage, ref Quality, ref Contrast, ref NFIQ));
            }
            return Dll.MFS100GetQuality(RawImage, ref Quality, ref Contrast, ref NFIQ);
        }
        /// <summary>
        /// TemplateLength is by ref, so the library can report back how many template bytes it
        /// wrote into the caller's buffer.
        /// </summary>
        public static int MFS100ExtractISOTemplate(IntPtr RawImage, IntPtr Iso_19794_2_Template, ref int TemplateLength)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100ExtractISOTemplate(RawImage, Iso_19794_2_Template, ref TemplateLength));
            }
            return Dll.MFS100ExtractISOTemplate(RawImage, Iso_19794_2_Template, ref TemplateLength);
        }
        /// <summary>
        /// A single call returns several outputs. The frame, bitmap and both template buffers are
        /// caller-owned pointers, while the template lengths, Quality and NFIQ come back through
        /// ref ints. The callback is only as valid as the delegate's lifetime.
        /// </summary>
        public static int MFS100AutoCapture([MarshalAs(UnmanagedType.FunctionPtr)] MFS100AutoCaptureCallback callbackPointer, int Timeout, IntPtr Final_frame_500DPI, IntPtr BitmapImageData, IntPtr Iso_19794_2_Template, ref int ISO_TemplateLength, IntPtr Ansi_378_2004_Template, ref int ANSI_TemplateLength, ref int Quality, ref int NFIQ, int Detect_Finger)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100AutoCapture(callbackPointer, Timeout, Final_frame_500DPI, BitmapImageData, Iso_19794_2_Template, ref ISO_TemplateLength, Ansi_378_2004_Template, ref ANSI_TemplateLength, ref Quality, ref NFIQ, Detect_Finger));
            }
            return Dll.MFS100AutoCapture(callbackPointer, Timeout, Final_frame_500DPI, BitmapImageData, Iso_19794_2_Template, ref ISO_TemplateLength, Ansi_378_2004_Template, ref ANSI_TemplateLength, ref Quality, ref NFIQ, Detect_Finger);
        }
        public static int MFS100ExtractANSITemplate(IntPtr RawImage, IntPtr Ansi_19794_2_Template, ref int TemplateLength)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100ExtractANSITemplate(RawImage, Ansi_19794_2_Template, ref TemplateLength));
            }
            return Dll.MFS100ExtractANSITemplate(RawImage, Ansi_19794_2_Template, ref TemplateLength);
        }
        public static int MFS100ExtractISOImage(IntPtr RawImage, IntPtr ISOImage, ref int ISOImageSize, byte FingerPosition)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100ExtractISOImage(RawImage, ISOImage, ref ISOImageSize, FingerPosition));
            }
            return Dll.MFS100ExtractISOImage(RawImage, ISOImage, ref ISOImageSize, FingerPosition);
        }
        /// <summary>
        /// Unlike the other extract calls, WSQImage is passed by ref as an IntPtr, so the library
        /// hands back a pointer value rather than only filling a buffer it was given.
        /// </summary>
        public static int MFS100ExtractWSQImage(IntPtr FinalFrame, ref IntPtr WSQImage, ref int WSQImageSize, float compressionRatio)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100ExtractWSQImage(FinalFrame, ref WSQImage, ref WSQImageSize, compressionRatio));
            }
            return Dll.MFS100ExtractWSQImage(FinalFrame, ref WSQImage, ref WSQImageSize, compressionRatio);
        }
        /// <summary>
        /// Compares a probe template with a gallery template and writes the result to score. The
        /// status code and score are separate, so callers need both.
        /// </summary>
        public static int MFS100MatchISO(IntPtr probeTemplate, IntPtr galleryTemplate, int maxRotation, ref int score)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100MatchISO(probeTemplate, galleryTemplate, maxRotation, ref score));
            }
            return Dll.MFS100MatchISO(probeTemplate, galleryTemplate, maxRotation, ref score);
        }
        public static int MFS100MatchANSI(IntPtr probeTemplate, IntPtr galleryTemplate, int maxRotation, ref int score)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100MatchANSI(probeTemplate, galleryTemplate, maxRotation, ref score));
            }
            return Dll.MFS100MatchANSI(probeTemplate, galleryTemplate, maxRotation, ref score);
        }
        /// <summary>
        /// The arguments are height before width (ht, wd), the reverse of the GetWidth/GetHeight
        /// order above, so swapping them passes the wrong dimensions unnoticed.
        /// </summary>
        public static int MFS100ConvertRawToBmp(IntPtr frame, IntPtr Imagedata, int ht, int wd)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100ConvertRawToBmp(frame, Imagedata, ht, wd));
            }
            return Dll.MFS100ConvertRawToBmp(frame, Imagedata, ht, wd);
        }
        public static int MFS100GetSDKVersion()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetSDKVersion());
            }
            return Dll.MFS100GetSDKVersion();
        }
        public static int MFS100GetInfo(IntPtr Make, IntPtr Model)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100GetInfo(Make, Model));
            }
            return Dll.MFS100GetInfo(Make, Model);
        }
        /// <summary>
        /// threshold goes in by value, and score comes back by ref next to the status code.
        /// </summary>
        public static int MFS100IsLive(IntPtr FinalFrame, int threshold, ref int score)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100IsLive(FinalFrame, threshold, ref score));
            }
            return Dll.MFS100IsLive(FinalFrame, threshold, ref score);
        }
        /// <summary>
        /// The wrapper name differs from the import it calls, InitScanner. Search for that name
        /// when tracing into the import classes.
        /// </summary>
        public static int MFS100R0Init(IntPtr serialno, IntPtr make, IntPtr model, IntPtr PCBNo, IntPtr FW)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.InitScanner(serialno, make, model, PCBNo, FW));
            }
            return Dll.InitScanner(serialno, make, model, PCBNo, FW);
        }
        public static int MFS100R0SetRegParam(IntPtr UUID, int level)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.MFS100R0SetRegParam(UUID, level));
            }
            return Dll.MFS100R0SetRegParam(UUID, level);
        }
        /// <summary>
        /// This wrapper maps to DeviceCapture. Input buffers such as DPID, RDSID, MI, RDSVER, wadh,
        /// FaceType, FaceData, RegFDC and ENV take their lengths by value. The outputs PidXML, HMAC
        /// and SKEY take their lengths by ref, so the library can report how much it wrote.
        /// demopvdata is passed by ref with its LPStr fields marshaled as pointers.
        /// </summary>
        public static int MFS100L0AutoCapture(int Timeout, int NoofFingers, AutoCaptureData[] data, int Detect_Finger, IntPtr PidXML, ref int PidXML_len, IntPtr HMAC, ref int HMAC_len, IntPtr SKEY, ref int SKEY_len, IntPtr Identifier, IntPtr DPID, int DPID_LEN, IntPtr RDSID, int RDSID_LEN, IntPtr MI, int MI_LEN, IntPtr RDSVER, int RDSVER_LEN, IntPtr wadh, int wadh_len, int demo_xml_len, int otp_xml_len, ref Demo_Pv_Data demopvdata, int proto, IntPtr FaceType, int FaceType_Length, IntPtr FaceData, int FaceData_Length, IntPtr RegFDC, int RegFDC_Length, IntPtr ENV, int ENV_LEN, int CompressionType, [MarshalAs(UnmanagedType.FunctionPtr)] MFS100AutoCaptureFeedback feedbackPointer)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.DeviceCapture(Timeout, NoofFingers, data, Detect_Finger, PidXML, ref PidXML_len, HMAC, ref HMAC_len, SKEY, ref SKEY_len,
                Identifier, DPID, DPID_LEN, RDSID, RDSID_LEN, MI, MI_LEN, RDSVER, RDSVER_LEN, wadh, wadh_len, demo_xml_len, otp_xml_len, ref demopvdata, proto,
                FaceType, FaceType_Length, FaceData, FaceData_Length, RegFDC, RegFDC_Length, ENV, ENV_LEN, CompressionType, feedbackPointer));
            }
            return (Dll.DeviceCapture(Timeout, NoofFingers, data, Detect_Finger, PidXML, ref PidXML_len, HMAC, ref HMAC_len, SKEY, ref SKEY_len,
            Identifier, DPID, DPID_LEN, RDSID, RDSID_LEN, MI, MI_LEN, RDSVER, RDSVER_LEN, wadh, wadh_len, demo_xml_len, otp_xml_len, ref demopvdata, proto,
            FaceType, FaceType_Length, FaceData, FaceData_Length, RegFDC, RegFDC_Length, ENV, ENV_LEN, CompressionType, feedbackPointer));
        }
        /// <summary>
        /// SysID_len is in/out: it goes in as the buffer capacity and comes back with the length the
        /// library wrote.
        /// </summary>
        public static int GetSystemID(IntPtr SysID, ref int SysID_len)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.GetSystemID(SysID, ref SysID_len));
            }
            return Dll.GetSystemID(SysID, ref SysID_len);
        }
        /// <summary>
        /// Same shape as GetSystemID: a caller buffer plus a length passed by ref.
        /// </summary>
        public static int GetToken(IntPtr Token, ref int Token_len)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.GetToken(Token, ref Token_len));
            }
            return Dll.GetToken(Token, ref Token_len);
        }
        /// <summary>
        /// The struct is passed by ref, so the library fills the fixed-size fields laid out in
        /// SystemInformation above.
        /// </summary>
        public static int GetSystemInfo(ref SystemInformation ObjSystemInformation)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.GetSystemInfo(ref ObjSystemInformation));
            }
            return Dll.GetSystemInfo(ref ObjSystemInformation);
        }
        /// <summary>
        /// Validity is a C# long, a 64-bit value, and the native signature must match that width.
        /// </summary>
        public static int GeneratePKCS12Cert(long Validity)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.GeneratePKCS12Cert(Validity));
            }
            return Dll.GeneratePKCS12Cert(Validity);
        }
        public static int ChangeSecretKeyToKeyStore(int Hours)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.ChangeSecretKeyToKeyStore(Hours));
            }
            return Dll.ChangeSecretKeyToKeyStore(Hours);
        }
        /// <summary>
        /// The certificate text comes back through a 2,000,000-byte unmanaged buffer. The finally
        /// block frees it on every exit path: a normal finish or an exception.
        /// </summary>
        public static int GetPubKey(ref String PubCert)
        {
            // Starts as the unhandled-exception code. If an exception is thrown before the library
            // returns, this is what the catch block returns. If the library returned first, ret
            // already holds the library's status.
            int ret = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            // Passed by ref so the library can set it. The string conversion below does not use
            // it.
            int PubCert_Len = 0;
            // A fixed 2,000,000-byte buffer. AllocHGlobal throws when memory cannot be allocated,
            // and that happens before the try block, so the catch and finally blocks do not see
            // it.
            IntPtr PubCert_ptr = Marshal.AllocHGlobal(2000000);
            try
            {
                if (IntPtr.Size == 8)
                {
                    ret = Dll64.GetPubKey(PubCert_ptr, ref PubCert_Len);
                }
                else
                {
                    ret = Dll.GetPubKey(PubCert_ptr, ref PubCert_Len);
                }
                // Both branches read the text. PtrToStringAnsi reads up to the first null byte, so
                // the library must null-terminate the text inside the buffer. Trim removes
                // surrounding whitespace.
                PubCert = Marshal.PtrToStringAnsi(PubCert_ptr).Trim();
            }
            catch (Exception ex){
                // Logs the declaring type and method name with the full exception text, then
                // returns the status in ret. When this path is taken, PubCert keeps the value the
                // caller passed in.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                return ret; }
            finally
            {
                // The pointer is always non-zero by this point because AllocHGlobal either
                // succeeded or threw. Zeroing it after the free keeps the local from pointing at
                // released memory.
                if (PubCert_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(PubCert_ptr);
                    PubCert_ptr = IntPtr.Zero;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the library's status for the stored PKCS12 data as-is.
        /// </summary>
        public static int IsValidPKCS12()
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.IsValidPKCS12());
            }
            return Dll.IsValidPKCS12();
        }
        /// <summary>
        /// ErrorDesc is a caller buffer with no length argument, so the call gives no size
        /// information to the library.
        /// </summary>
        public static int GetRDErrorDescription(int ErrorCode, IntPtr ErrorDesc)
        {
            if (IntPtr.Size == 8)
            {
                return (Dll64.GetRDErrorDescription(ErrorCode, ErrorDesc));
            }
            return Dll.GetRDErrorDescription(ErrorCode, ErrorDesc);
        }
    }
}
