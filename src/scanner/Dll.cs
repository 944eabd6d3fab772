/*
 * Dll declares P/Invoke entry points into two native libraries. DllNameWrapper covers connection,
 * scanner setup, capture with PID output, system identity and key or certificate handling. DllName
 * covers init, frames, quality, templates, images, matching and registration parameters. Each
 * method only marshals its arguments across. Callers allocate the unmanaged memory behind every
 * IntPtr, read most outcomes from the int return value, the ref values and those buffers, and keep
 * callback delegates alive. Both constants are bare file names, so each library is located through
 * the normal DLL search order on first call.
 */
using System;
using System.Runtime.InteropServices;

namespace galvevik.device.reg.aadhaar.scanner
{
    class Dll
    {
        /// <summary>
        /// These two constants are the only places the library files are named, and every import
        /// below uses one of them. Renaming a file means changing just its constant.
        /// </summary>
        const string DllName = "MFS100R0.dll";
        const string DllNameWrapper = "mBroker.dll";
        /// <summary>
        /// Imports without a CallingConvention use the DllImport default, which is StdCall on
        /// 32-bit Windows. On x64 there is a single convention, so the explicit Cdecl marks further
        /// down only matter in a 32-bit process.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "IsDeviceConnected")]
        public static extern int IsDeviceConnected();


        /// <summary>
        /// InitScanner takes five caller-allocated buffers named for serial, make, model, PCB
        /// number and firmware. These are the same values DeviceInfo holds in SerialNo, Make,
        /// Model, PCBNo and FW. There are no length arguments, so each buffer must be big enough
        /// for whatever the library puts there.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "InitScanner")]
        public static extern int InitScanner(IntPtr SrNo, IntPtr Make, IntPtr Model, IntPtr PCBNo, IntPtr FW);


        [DllImport(DllNameWrapper, EntryPoint = "UnInitScanner")]
        public static extern Int32 UnInitScanner();


        /// <summary>
        /// The AutoCaptureData array is marked [In, Out], so values the library writes into its
        /// elements are copied back into the managed array after the call. The PID XML, HMAC and
        /// SKEY lengths are passed by address, so the library sees the value held on entry and may
        /// overwrite it. The callback is marshalled as a function pointer, so its delegate must
        /// stay referenced as long as native code may call it, or the garbage collector can reclaim
        /// it.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "DeviceCapture", CallingConvention = CallingConvention.StdCall)]
        public static extern int DeviceCapture(int nTimeoutInMilliSeconds, int nNoOfFingers,
                    [In, Out] NativeMethods.AutoCaptureData[] data, int nDetect_Finger, IntPtr pPidXML, ref int nPidXML_len, IntPtr pHMAC, ref int nHMAC_len,
                   IntPtr pSKEY, ref int nSKEY_len, IntPtr pIdentifier, IntPtr pDPID, int nDPID_LEN, IntPtr pRDSID, int nRDSID_LEN, IntPtr pMI, int nMI_LEN,
                   IntPtr pRDSVER, int nRDSVER_LEN, IntPtr pWadh, int nWadh_len, int nDemo_xml_len, int nOtp_xml_len, ref NativeMethods.Demo_Pv_Data demopvdata,
                   int nProto, IntPtr pFaceType, int nFaceTypeLength, IntPtr pFaceData, int nFaceDataLength,
                   IntPtr pFDC, int nFDCLen, IntPtr pENV, int nENV_LEN, int CompressionType, [MarshalAs(UnmanagedType.FunctionPtr)] NativeMethods.MFS100AutoCaptureFeedback callbackPointer);

        /// <summary>
        /// The serial number is passed as a raw pointer. MFS100InitWithKey takes the same pointer
        /// plus a second one for the unlock key.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100Init")]
        public static extern int MFS100Init(IntPtr serialno);




        [DllImport(DllName, EntryPoint = "MFS100InitWithKey")]
        public static extern int MFS100InitWithKey(IntPtr serialno, IntPtr unlockkey);


        [DllImport(DllName, EntryPoint = "MFS100Uninit")]
        public static extern int MFS100Uninit();


        [DllImport(DllName, EntryPoint = "MFS100GetWidth")]
        public static extern int MFS100GetWidth();


        [DllImport(DllName, EntryPoint = "MFS100GetHeight")]
        public static extern int MFS100GetHeight();


        [DllImport(DllName, EntryPoint = "MFS100StartXcan")]
        public static extern int MFS100StartXcan();


        [DllImport(DllName, EntryPoint = "MFS100StopXcan")]
        public static extern int MFS100StopXcan();


        [DllImport(DllName, EntryPoint = "MFS100DeviceConnected")]
        public static extern int MFS100DeviceConnected();


        /// <summary>
        /// MFS100GetFrame receives only a pointer with no length, so the native side cannot check
        /// the buffer size through this signature. The caller must size it.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100GetFrame")]
        public static extern int MFS100GetFrame(IntPtr FinalFrame);


        /// <summary>
        /// MFS100RotateImage is the only import here with no return value, so there is no status to
        /// check after it.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100RotateImage")]
        public static extern void MFS100RotateImage(int Direction);


        /// <summary>
        /// Quality, Contrast and NFIQ are passed by reference, so the library can write all three
        /// through their addresses. Each must be an assignable variable.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100GetQuality")]
        public static extern int MFS100GetQuality(IntPtr RawImage, ref Int32 Quality, ref Int32 Contrast, ref Int32 NFIQ);


        [DllImport(DllName, EntryPoint = "MFS100ExtractISOTemplate")]
        public static extern int MFS100ExtractISOTemplate(IntPtr RawImage, IntPtr Iso_19794_2_Template,
                                                          ref Int32 TemplateLength);


        /// <summary>
        /// MFS100AutoCapture takes an MFS100AutoCaptureCallback, a different delegate type from the
        /// MFS100AutoCaptureFeedback used by DeviceCapture and MFS100L0AutoCapture. The same rule
        /// applies: keep the delegate referenced while the library may invoke it.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100AutoCapture")]
        public static extern int MFS100AutoCapture([MarshalAs(UnmanagedType.FunctionPtr)] NativeMethods.MFS100AutoCaptureCallback callbackPointer,
                                                    Int32 Timeout, IntPtr Final_frame_500DPI, IntPtr BitmapImageData, IntPtr Iso_19794_2_Template, ref Int32 ISO_TemplateLength,
                                                   IntPtr Ansi_378_2004_Template, ref Int32 ANSI_TemplateLength, ref Int32 Quality, ref Int32 NFIQ, Int32 Detect_Finger);


        [DllImport(DllName, EntryPoint = "MFS100ExtractANSITemplate")]
        public static extern int MFS100ExtractANSITemplate(IntPtr RawImage, IntPtr Ansi_19794_2_Template,
                                                           ref Int32 TemplateLength);


        [DllImport(DllName, EntryPoint = "MFS100ExtractISOImage")]
        public static extern int MFS100ExtractISOImage(IntPtr RawImage, IntPtr ISOImage, ref Int32 ISOImageSize, byte FingerPosition);


        [DllImport(DllName, EntryPoint = "MFS100MatchISO")]
        public static extern int MFS100MatchISO(IntPtr probeTemplate, IntPtr galleryTemplate, int maxRotation, ref Int32 score);


        [DllImport(DllName, EntryPoint = "MFS100MatchANSI")]
        public static extern int MFS100MatchANSI(IntPtr probeTemplate, IntPtr galleryTemplate, int maxRotation, ref Int32 score);


        /// <summary>
        /// The WSQImage pointer itself is passed by ref. This lets the library return a buffer
        /// address of its own, with its size in WSQImageSize, instead of filling one the caller
        /// allocated.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100ExtractWSQImage")]
        public static extern int MFS100ExtractWSQImage(IntPtr FinalFrame, ref IntPtr WSQImage, ref Int32 WSQImageSize, float compressionRatio);


        [DllImport(DllName, EntryPoint = "MFS100ConvertRawToBmp")]
        public static extern int MFS100ConvertRawToBmp(IntPtr frame, IntPtr Imagedata, Int32 ht, Int32 wd);


        [DllImport(DllName, EntryPoint = "MFS100GetSDKVersion")]
        public static extern int MFS100GetSDKVersion();


        [DllImport(DllName, EntryPoint = "MFS100GetInfo")]
        public static extern int MFS100GetInfo(IntPtr Make, IntPtr Model);


        [DllImport(DllName, EntryPoint = "MFS100IsLive")]
        public static extern int MFS100IsLive(IntPtr FinalFrame, int threshold, ref Int32 score);

        /// <summary>
        /// The four R0 and L0 imports below declare Cdecl explicitly, while the rest use the
        /// default. In a 32-bit process, a convention that differs from the export unbalances the
        /// stack on return, so these marks must match the native side.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100R0Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0Init(IntPtr serialno, ref int Level, IntPtr UUID);


        [DllImport(DllName, EntryPoint = "MFS100R0SetRegParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0SetRegParam(IntPtr UUID, int level);


        [DllImport(DllName, EntryPoint = "MFS100R0GetRegParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0GetRegParam(IntPtr PUB, ref int PublicKeySize, IntPtr PKE, IntPtr PKM, IntPtr apply_date);


        /// <summary>
        /// Compared with DeviceCapture, MFS100L0AutoCapture adds DP_KEY, PUBLIC_KEY and PID_VER
        /// buffers with explicit lengths and has no FDC, ENV or compression parameters. Each
        /// pointer and its length argument must describe the same buffer.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100L0AutoCapture", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100L0AutoCapture(Int32 Timeout, int NoofFingers, NativeMethods.AutoCaptureData[] data, int Detect_Finger,
                                                    IntPtr DP_KEY, int DP_KEY_LEN, IntPtr PUBLIC_KEY, int PUBLIC_KEY_LEN,
                                                    IntPtr PidXML, ref int PidXML_len, IntPtr HMAC, ref int HMAC_len, IntPtr SKEY, ref int SKEY_len,
                                                    IntPtr Identifier, IntPtr DPID, int DPID_LEN, IntPtr RDSID, int RDSID_LEN, IntPtr MI, int MI_LEN,
                                                    IntPtr RDSVER, int RDSVER_LEN, IntPtr PID_VER, int PID_VER_LEN, IntPtr wadh, int wadh_len, int demo_xml_len, int otp_xml_len, ref NativeMethods.Demo_Pv_Data demopvdata,
                                                    int protobuf, IntPtr FaceType, int FaceType_Length, IntPtr FaceData, int FaceData_Length, [MarshalAs(UnmanagedType.FunctionPtr)] NativeMethods.MFS100AutoCaptureFeedback callbackPointer);


        [DllImport(DllNameWrapper, EntryPoint = "GetSystemID")]
        public static extern int GetSystemID(IntPtr SysID, ref int SysID_len);


        [DllImport(DllNameWrapper, EntryPoint = "GetToken")]
        public static extern int GetToken(IntPtr Token, ref int Token_len);


        /// <summary>
        /// The C# name GetSystemInfo differs from the exported GetSysInfo. Only the EntryPoint
        /// string has to match the export, so the method can be renamed but that string cannot.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "GetSysInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSystemInfo(ref NativeMethods.SystemInformation ObjSystemInformation);


        [DllImport(DllNameWrapper, EntryPoint = "GeneratePKCS12Cert")]
        public static extern int GeneratePKCS12Cert(long Validity);


        [DllImport(DllNameWrapper, EntryPoint = "ChangeSecretKeyToKeyStore")]
        public static extern int ChangeSecretKeyToKeyStore(int Hours);


        [DllImport(DllNameWrapper, EntryPoint = "GetPubKey")]
        public static extern int GetPubKey(IntPtr ptr_PubKey, ref int pLength);


        [DllImport(DllNameWrapper, EntryPoint = "IsValidPKCS12")]
        public static extern int IsValidPKCS12();


        /// <summary>
        /// ErrorDesc is passed with no length argument, so the caller's buffer has to hold any
        /// description the library returns.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "GetRDErrorDescription")]
        public static extern int GetRDErrorDescription(int ErrorCode, IntPtr ErrorDesc);
    }
}
