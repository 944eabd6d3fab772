/*
 * Dll64 repeats Dll's imports with the same entry points, parameter lists, calling conventions and
 * library constants, only listed with UnInitScanner first. Both classes name the same files, so
 * the loader resolves them through the same search. A signature changed in one class has to be
 * changed in the other to keep them in step.
 */
using System;
using System.Runtime.InteropServices;

namespace galvevik.device.reg.aadhaar.scanner
{
    class Dll64
    {
        /// <summary>
        /// Every import in this class refers to one of these two file-name constants. They must
        /// match the constants in Dll for both classes to load the same libraries.
        /// </summary>
        const string DllName = "MFS100R0.dll";
        const string DllNameWrapper = "mBroker.dll";

        /// <summary>
        /// Entries with no CallingConvention fall back to the DllImport default, StdCall on 32-bit
        /// Windows. On x64 the convention setting has no effect.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "UnInitScanner")]
        public static extern Int32 UnInitScanner();


        [DllImport(DllNameWrapper, EntryPoint = "IsDeviceConnected")]
        public static extern int IsDeviceConnected();


        /// <summary>
        /// The five pointers must be unmanaged buffers allocated by the caller for serial, make,
        /// model, PCB number and firmware. Nothing in the signature tells the library their sizes.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "InitScanner")]
        public static extern int InitScanner(IntPtr SrNo, IntPtr Make, IntPtr Model, IntPtr PCBNo, IntPtr FW);


        /// <summary>
        /// [In, Out] on the AutoCaptureData array makes the marshaller copy the elements back after
        /// the call, so native writes show up in the managed array. The ref lengths for PID XML,
        /// HMAC and SKEY let the library read and replace their values. The function-pointer
        /// callback delegate must stay reachable from managed code for as long as the library may
        /// call it.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "DeviceCapture", CallingConvention = CallingConvention.StdCall)]
        public static extern int DeviceCapture(int nTimeoutInMilliSeconds, int nNoOfFingers,
                    [In, Out] NativeMethods.AutoCaptureData[] data, int nDetect_Finger, IntPtr pPidXML, ref int nPidXML_len, IntPtr pHMAC, ref int nHMAC_len,
                   IntPtr pSKEY, ref int nSKEY_len, IntPtr pIdentifier, IntPtr pDPID, int nDPID_LEN, IntPtr pRDSID, int nRDSID_LEN, IntPtr pMI, int nMI_LEN,
                   IntPtr pRDSVER, int nRDSVER_LEN, IntPtr pWadh, int nWadh_len, int nDemo_xml_len, int nOtp_xml_len, ref NativeMethods.Demo_Pv_Data demopvdata,
                   int nProto, IntPtr pFaceType, int nFaceTypeLength, IntPtr pFaceData, int nFaceDataLength,
                   IntPtr pFDC, int nFDCLen, IntPtr pENV, int nENV_LEN, int CompressionType, [MarshalAs(UnmanagedType.FunctionPtr)] NativeMethods.MFS100AutoCaptureFeedback callbackPointer);

        [DllImport(DllName, EntryPoint = "MFS100Init")]
        public static extern int MFS100Init(IntPtr serialno);




        /// <summary>
        /// MFS100InitWithKey takes the serial pointer that MFS100Init takes, plus an extra pointer
        /// for the unlock key.
        /// </summary>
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
        /// Only a pointer is passed here, so the library has no way through this signature to know
        /// the buffer's size. The caller must allocate enough.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100GetFrame")]
        public static extern int MFS100GetFrame(IntPtr FinalFrame);


        /// <summary>
        /// This import returns nothing, unlike every other one in the class, so it reports no
        /// status.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100RotateImage")]
        public static extern void MFS100RotateImage(int Direction);


        /// <summary>
        /// The three ref ints are written through their addresses, so after the call they hold
        /// whatever the library stored.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100GetQuality")]
        public static extern int MFS100GetQuality(IntPtr RawImage, ref Int32 Quality, ref Int32 Contrast, ref Int32 NFIQ);


        [DllImport(DllName, EntryPoint = "MFS100ExtractISOTemplate")]
        public static extern int MFS100ExtractISOTemplate(IntPtr RawImage, IntPtr Iso_19794_2_Template,
                                                          ref Int32 TemplateLength);


        /// <summary>
        /// This import uses the MFS100AutoCaptureCallback delegate type, not the
        /// MFS100AutoCaptureFeedback taken by DeviceCapture and MFS100L0AutoCapture. Its delegate
        /// likewise has to stay referenced while the library may call it.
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
        /// Because the WSQImage pointer is passed by ref, the library can set it to memory of its
        /// own and report the length in WSQImageSize. The caller does not allocate this buffer
        /// beforehand.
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
        /// Like Dll, the R0 and L0 imports state Cdecl explicitly. In a 32-bit process a convention
        /// that differs from the export corrupts the stack on return.
        /// </summary>
        [DllImport(DllName, EntryPoint = "MFS100R0Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0Init(IntPtr serialno, ref int Level, IntPtr UUID);


        [DllImport(DllName, EntryPoint = "MFS100R0SetRegParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0SetRegParam(IntPtr UUID, int level);


        [DllImport(DllName, EntryPoint = "MFS100R0GetRegParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MFS100R0GetRegParam(IntPtr PUB, ref int PublicKeySize, IntPtr PKE, IntPtr PKM, IntPtr apply_date);


        /// <summary>
        /// Beyond DeviceCapture's inputs, this capture takes DP_KEY, PUBLIC_KEY and PID_VER buffers
        /// with their lengths, and it has no FDC, ENV or compression arguments. Each length must
        /// describe its own buffer.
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
        /// The managed name GetSystemInfo maps to the export GetSysInfo through EntryPoint. That
        /// string must match the export, whatever the method is called.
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
        /// ErrorDesc comes with no length, so the supplied buffer has to be large enough for any
        /// description written there.
        /// </summary>
        [DllImport(DllNameWrapper, EntryPoint = "GetRDErrorDescription")]
        public static extern int GetRDErrorDescription(int ErrorCode, IntPtr ErrorDesc);
    }
}
