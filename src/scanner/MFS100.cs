/*
 * Wraps a native fingerprint scanner library in a managed class. InitDeviceR opens the device,
 * reads its identity and frame size, and allocates the unmanaged frame buffers, shared bitmap and
 * grey palette that the capture paths reuse. There are three ways to capture. StartCapture starts
 * a polling thread that reports through OnPreview and OnCaptureCompleted. AutoCapture blocks on
 * one native capture and returns a FingerData. MFS100L0AutoCapture marshals request strings into a
 * native call and returns the buffers it fills. StopCapture and the polling thread hand off
 * through the stop flag and an AutoResetEvent, while WMI watchers started by the constructor
 * re-run Init or Uninit when a matching USB device comes or goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Management;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Resources;
using System.Threading;
using galvevik.loger;
namespace galvevik.device.reg.aadhaar.scanner
{
    /// <summary>
    /// Instances own unmanaged buffers and two WMI watchers. Dispose frees the frame buffers and
    /// stops the watchers but does not call the native Uninit, so the device stays initialised
    /// unless Uninit is called separately.
    /// </summary>
    class MFS100 : IDisposable
    {
        /// <summary>
        /// Unlock key kept as Base64 text. The byte[] overloads convert on entry so that InitDevice
        /// can decode the same bytes back with Convert.FromBase64String, and an empty string means
        /// no key.
        /// </summary>
        private string UnLockKey = "";
        /// <summary>
        /// The constructor sets an empty DeviceInfo. Each init sets it to null before trying and
        /// fills it only on native status 0, and Uninit clears it again.
        /// </summary>
        private DeviceInfo deviceInfo = null;
        /// <summary>
        /// Result object shared with the preview paths. ImageCallback and AutoCapture each create a
        /// fresh one at start and fill it as frames arrive.
        /// </summary>
        private FingerData fingerData = null;
        /// <summary>
        /// stop ends the ImageCallback loop; StopCapture sets it, and the thread sets it itself on
        /// timeout, error or an accepted frame. isrunning is true from StartCapture until the
        /// thread's finally block clears it.
        /// </summary>
        private bool stop = false;
        private bool isrunning = false;
        /// <summary>
        /// 256-entry grey ramp built during init, with entry i set to ARGB (255, i, i, i). It is
        /// assigned to every 8-bit bitmap made here, so pixel value 0 shows black and 255 shows
        /// white.
        /// </summary>
        private ColorPalette pal;
        /// <summary>
        /// Frame size taken from the native library after init. _rawSize is _Width * _Height bytes,
        /// one byte per pixel, and all three are zero before init and after Uninit.
        /// </summary>
        private int _Width = 0;
        private int _Height = 0;
        /// <summary>
        /// Unmanaged buffers allocated on a successful init: FinalFrame holds one raw frame of
        /// _rawSize bytes and BitmapImageData has _rawSize + 1078 bytes. Each init frees the
        /// previous pair before allocating a new one.
        /// </summary>
        private IntPtr FinalFrame = IntPtr.Zero;
        private IntPtr BitmapImageData = IntPtr.Zero;
        /// <summary>
        /// Scratch pointers for native output. AutoCapture and the capture thread each allocate
        /// them at the start, then free and zero them when done, so only one of the two may run at
        /// a time.
        /// </summary>
        private IntPtr ptrIsoTemplate = IntPtr.Zero;
        private IntPtr ptrAnsiTemplate = IntPtr.Zero;
        private IntPtr ptrIsoImage = IntPtr.Zero;
        /// <summary>
        /// Set by the native WSQ extraction through a ref parameter rather than allocated here; the
        /// cleanup blocks only reset it to zero.
        /// </summary>
        private IntPtr ptrWsqImage = IntPtr.Zero;
        /// <summary>
        /// Single bitmap reused by every capture. The FingerImage handed to callers is this same
        /// object, so the next capture overwrites the pixels of an image a caller still holds.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Managed staging copy of the current frame, sized _rawSize, used when moving FinalFrame
        /// into the locked bitmap.
        /// </summary>
        private byte[] rawdata;
        private int _rawSize = 0;
        /// <summary>
        /// Set by ImageCallback's finally block whenever the thread ends; StopCapture blocks on it.
        /// </summary>
        private AutoResetEvent myevent;
        /// <summary>
        /// Defaults overwritten by StartCapture. A frame is accepted once its quality reaches
        /// _Quality. _TimeOut is in milliseconds, and a value of 0 or less disables the time limit.
        /// </summary>
        private int _Quality = 60;
        private int _TimeOut = 10000;
        private bool _ShowPreview = false;
        /// <summary>
        /// Measures how long a StartCapture run has taken. It is started only when _TimeOut &gt; 0
        /// and is reset when the thread ends.
        /// </summary>
        private System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        public delegate void OnPreviewDataHandler(FingerData fingerprintData);
        /// <summary>
        /// status is true only for an accepted frame. errorCode is the native or MFS100Exception
        /// code, and fingerprintData is null on every failure or stop.
        /// </summary>
        public delegate void OnCaptureCompletedHandler(bool status, int errorCode, string errorMsg, FingerData fingerprintData);
        public delegate void OnCaptureFeedbackHandler(int errorCode, int FingerNo);
        /// <summary>
        /// These events are raised with Invoke from the capture thread or the native callback, so a
        /// handler must be attached before capturing. With no handler, Invoke throws
        /// NullReferenceException, which the surrounding catch handles.
        /// </summary>
        public event OnPreviewDataHandler OnPreview;
        public event OnCaptureCompletedHandler OnCaptureCompleted;
        public event OnCaptureFeedbackHandler OnCaptureFeedback;
        /// <Description>
        /// Mfs100 class constructor
        /// </Description>
        public MFS100()
        {
            // The watchers start first, then a background thread runs CheckDevice. The constructor
            // therefore returns without waiting for the native connection test, and
            // OnMFS100Attached may fire before or after the caller subscribes.
            UnLockKey = "";
            deviceInfo = new DeviceInfo();
            myevent = new AutoResetEvent(false);
            StartDetectionAddMFS100();
            StartDetectionRemoveMFS100();
            try { new System.Threading.Thread(() => CheckDevice(null)) { IsBackground = true }.Start(); }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <Description>
        /// Mfs100 class constructor with unlocak key
        /// </Description>
        public MFS100(string key)
            : this()
        {
            // Chains to the default constructor first, so the watchers and the device check are
            // already running when the key is stored. A null or empty key gives an empty
            // UnLockKey.
            if (key != null && key.Length > 0) { UnLockKey = key; } else { UnLockKey = ""; }
        }
        /// <Description>
        /// Mfs100 class constructor with unlocak key
        /// </Description>
        public MFS100(byte[] key)
            : this()
        {
            // Stored as Base64 text; for example, the bytes {1, 2, 3} become "AQID".
            if (key != null && key.Length > 0) { UnLockKey = Convert.ToBase64String(key); } else { UnLockKey = ""; }
        }
        /// <Description>
        /// Get the version of the present 
        /// Sdk.
        /// </Description>
        public string GetSDKVersion()
        {
            try
            {
                // Returns the native version value as text. Any failure is logged and rethrown as
                // a plain Exception whose message is the full text of the original exception, the
                // same pattern most methods here use.
                return NativeMethods.MFS100GetSDKVersion().ToString();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        /// <Description>
        /// To check always device connection is valide or not
        /// Scanner device.
        /// </Description>
        public bool IsConnected()
        {
            try
            {
                // The native call reports 0 when the device is present; any other value falls
                // through to false.
                if (NativeMethods.MFS100DeviceConnected() == 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            return false;
        }
        public int Init()
        {
            // All Init overloads go through InitDeviceR, which takes no key argument; the key
            // overloads only update UnLockKey first.
            return InitDeviceR();
        }
        public int Init(byte[] key)
        {
            if (key != null && key.Length > 0) { UnLockKey = Convert.ToBase64String(key); } else { UnLockKey = ""; }
            return InitDeviceR();
        }
        public int Init(string key)
        {
            if (key != null && key.Length > 0) { UnLockKey = key; } else { UnLockKey = ""; }
            return InitDeviceR();
        }
        /// <summary>
        /// Key-aware init. It frees the previous frame buffers, then calls MFS100Init with the
        /// decoded key when UnLockKey is set, or without it otherwise. On status 0 it fills
        /// deviceInfo and rebuilds buffers and palette the same way InitDeviceR does. It returns
        /// the native status, or MFS100_E_INVALID_KEY when UnLockKey is not valid Base64.
        /// </summary>
        int InitDevice()
        {
            IntPtr serialNo = IntPtr.Zero;
            IntPtr make = IntPtr.Zero;
            IntPtr model = IntPtr.Zero;
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            // Cleared first, so after a failed init GetDeviceInfo returns null and
            // RawToBitmapBytes, which reads its size, throws.
            deviceInfo = null;
            try
            {
                // Releases the previous init's buffers so repeated Init calls do not stack
                // allocations. The pointers are zeroed so that every later check sees them as
                // absent.
                if (FinalFrame != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(FinalFrame);
                    FinalFrame = IntPtr.Zero;
                }
                if (BitmapImageData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(BitmapImageData);
                    BitmapImageData = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
            // Output buffers the native call writes text into. They are freed in the finally block
            // on every path, including the early return for a bad key.
            serialNo = Marshal.AllocHGlobal(10);
            make = Marshal.AllocHGlobal(10);
            model = Marshal.AllocHGlobal(10);
            try
            {
                if (UnLockKey != null && UnLockKey.Length > 0)
                {
                    byte[] keydata = null;
                    try
                    {
                        // Bad Base64 returns MFS100_E_INVALID_KEY at once, and the finally block
                        // still frees the three text buffers.
                        keydata = Convert.FromBase64String(UnLockKey);
                    }
                    catch
                    {
                        return MFS100Exception.MFS100_E_INVALID_KEY;
                    }
                    IntPtr licData = Marshal.AllocHGlobal(keydata.Length);
                    Marshal.Copy(keydata, 0, licData, keydata.Length);
                    status = NativeMethods.MFS100Init(serialNo, licData);
                }
                else
                {
                    status = NativeMethods.MFS100Init(serialNo);
                }
                if (status == 0)
                {
                    deviceInfo = new DeviceInfo();
                    NativeMethods.MFS100GetInfo(make, model);
                    // The serial is read as exactly 10 bytes and trimmed; make and model are read
                    // up to their first zero byte.
                    deviceInfo._SerialNo = Marshal.PtrToStringAnsi(serialNo, 10).Trim();
                    deviceInfo._Make = Marshal.PtrToStringAnsi(make).Trim();
                    deviceInfo._Model = Marshal.PtrToStringAnsi(model).Trim();
                    deviceInfo._Width = NativeMethods.MFS100GetWidth();
                    deviceInfo._Height = NativeMethods.MFS100GetHeight();
                    _Width = deviceInfo.Width;
                    _Height = deviceInfo.Height;
                    // Frame size in bytes; for example, a 300 x 400 sensor gives 120000.
                    _rawSize = _Height * _Width;
                    rawdata = new byte[_rawSize];
                    bitmap = new Bitmap(_Width, _Height, PixelFormat.Format8bppIndexed);
                    FinalFrame = Marshal.AllocHGlobal(_rawSize);
                    BitmapImageData = Marshal.AllocHGlobal(_rawSize + 1078);
                    // A throwaway 8-bit bitmap supplies a ColorPalette object, because GDI+ offers
                    // no public constructor for one. Its entries are overwritten below.
                    Bitmap emptyBmp = new Bitmap(_Width, _Height, PixelFormat.Format8bppIndexed);
                    pal = emptyBmp.Palette;
                    emptyBmp.Dispose();
                    // Loops over the palette entries, 256 for an 8-bit format. Each entry is set
                    // to grey level i, and the first 256 bytes of FinalFrame are zeroed, with
                    // _rawSize guarding against a smaller frame.
                    for (int i = 0; i < pal.Entries.Length; i++)
                    {
                        if (i < _rawSize)
                        {
                            Marshal.WriteByte(FinalFrame, i, 0);
                        }
                        pal.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            finally
            {
                try
                {
                    if (serialNo != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(serialNo);
                        serialNo = IntPtr.Zero;
                    }
                    if (make != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(make);
                        make = IntPtr.Zero;
                    }
                    if (model != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(model);
                        model = IntPtr.Zero;
                    }
                }
                catch { }
                GC.Collect();
            }
            return status;
        }
        /// <summary>
        /// Opens the device through MFS100R0Init, which fills the serial, make, model, PCB and
        /// firmware text buffers in one call. On status 0 it builds deviceInfo, reads width and
        /// height, allocates rawdata, bitmap, FinalFrame and BitmapImageData, and builds the grey
        /// palette. A nonzero status is returned with no frame buffers allocated. Exceptions are
        /// logged and rethrown.
        /// </summary>
        int InitDeviceR()
        {
            IntPtr serialNo = IntPtr.Zero;
            IntPtr make = IntPtr.Zero;
            IntPtr model = IntPtr.Zero;
            IntPtr PCBno = IntPtr.Zero;
            IntPtr FWno = IntPtr.Zero;
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            deviceInfo = null;
            try
            {
                if (FinalFrame != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(FinalFrame);
                    FinalFrame = IntPtr.Zero;
                }
                if (BitmapImageData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(BitmapImageData);
                    BitmapImageData = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
            // Buffer sizes given to the native call: 10 bytes each for serial, make and model, 20
            // for the PCB number and 12 for firmware. All five are freed in finally.
            serialNo = Marshal.AllocHGlobal(10);
            make = Marshal.AllocHGlobal(10);
            model = Marshal.AllocHGlobal(10);
            PCBno = Marshal.AllocHGlobal(20);
            FWno = Marshal.AllocHGlobal(12);
            try
            {
                status = NativeMethods.MFS100R0Init(serialNo, make, model, PCBno, FWno);
                if (status == 0)
                {
                    deviceInfo = new DeviceInfo();
                    // Reading exactly 10 bytes can pick up zero bytes, which Trim keeps but the
                    // regex removes along with every other non-digit; for example, " AB1234 "
                    // becomes "1234".
                    deviceInfo._SerialNo = System.Text.RegularExpressions.Regex.Replace(Marshal.PtrToStringAnsi(serialNo, 10).Trim(), "[^0-9]+", string.Empty);
                    deviceInfo._Make = Marshal.PtrToStringAnsi(make).Trim();
                    deviceInfo._Model = Marshal.PtrToStringAnsi(model).Trim();
                    deviceInfo._PCBNo = Marshal.PtrToStringAnsi(PCBno).Trim();
                    deviceInfo._FW = Marshal.PtrToStringAnsi(FWno).Trim();
                    deviceInfo._Width = NativeMethods.MFS100GetWidth();
                    deviceInfo._Height = NativeMethods.MFS100GetHeight();
                    _Width = deviceInfo.Width;
                    _Height = deviceInfo.Height;
                    _rawSize = _Height * _Width;
                    rawdata = new byte[_rawSize];
                    bitmap = new Bitmap(_Width, _Height, PixelFormat.Format8bppIndexed);
                    FinalFrame = Marshal.AllocHGlobal(_rawSize);
                    BitmapImageData = Marshal.AllocHGlobal(_rawSize + 1078);
                    Bitmap emptyBmp = new Bitmap(_Width, _Height, PixelFormat.Format8bppIndexed);
                    pal = emptyBmp.Palette;
                    emptyBmp.Dispose();
                    for (int i = 0; i < pal.Entries.Length; i++)
                    {
                        if (i < _rawSize)
                        {
                            Marshal.WriteByte(FinalFrame, i, 0);
                        }
                        pal.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            finally
            {
                try
                {
                    if (serialNo != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(serialNo);
                        serialNo = IntPtr.Zero;
                    }
                    if (make != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(make);
                        make = IntPtr.Zero;
                    }
                    if (model != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(model);
                        model = IntPtr.Zero;
                    }
                    if (PCBno != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(PCBno);
                        PCBno = IntPtr.Zero;
                    }
                    if (FWno != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(FWno);
                        FWno = IntPtr.Zero;
                    }
                }
                catch { }
                GC.Collect();
            }
            return status;
        }
        /// <summary>
        /// Validates the input, then passes the first 36 bytes of dc and the level to
        /// MFS100R0SetRegParam. level must be 0 or 1 and dc must be 36 characters after trimming,
        /// otherwise MFS100_E_INVALIDPARAM is returned. A null dc throws in Trim and is rethrown as
        /// a plain Exception.
        /// </summary>
        public int SetRegParam(string dc,int level)
        {
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            try
            {
                if (level < 0 || level > 1 || dc.Trim().Length != 36)
                {
                    return MFS100Exception.MFS100_E_INVALIDPARAM;
                }
                // The 37-byte buffer receives 36 copied bytes and is freed right after the native
                // call returns.
                var dcptr = Marshal.AllocHGlobal(37);
                // Encoding.Default is the system ANSI code page on .NET Framework. A dc with
                // non-ASCII characters can encode to more than 36 bytes, and only the first 36 are
                // copied.
                var dcBytes = Encoding.Default.GetBytes(dc);
                Marshal.Copy(dcBytes, 0, dcptr, 36);
                status = NativeMethods.MFS100R0SetRegParam(dcptr, level);
                Marshal.FreeHGlobal(dcptr);
                return status;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            
        }
        /// <Description>
        /// Get the MFS100Info Class object with the 
        /// values of device info like Serialno, Make,
        /// Model and FirmWare version.
        /// </Description>
        public DeviceInfo GetDeviceInfo()
        {
            // Returns the live object, not a copy. It is null before a successful init and after
            // Uninit.
            return deviceInfo;
        }
        /// <Description>
        /// Uninitlize the device.
        /// </Description>
        public int Uninit()
        {
            // Managed state is cleared and the frame buffers are freed before the native uninit.
            // Errors in this first block are only logged, so MFS100Uninit is still attempted.
            try
            {
                fingerData = null;
                deviceInfo = null;
                rawdata = null;
                _rawSize = 0;
                _Width = 0;
                _Height = 0;
                bitmap.Dispose();
                pal = null;
                if (FinalFrame != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(FinalFrame);
                    FinalFrame = IntPtr.Zero;
                }
                if (BitmapImageData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(BitmapImageData);
                    BitmapImageData = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally { GC.Collect(); }
            try
            {
                // The native status is returned unchanged; only an exception is rethrown.
                return NativeMethods.MFS100Uninit();
            }
            catch (Exception ex) 
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        /// <Description>
        /// Start capture asynchronously in MFS100
        /// OnImageReceived event return the MFS100Data object.
        /// </Description>
        public int StartCapture(int Quality = 60, int TimeOut = 10000, bool ShowPreview = false)
        {
            // Non-blocking: stores the parameters, starts the native scan, and on status 0
            // launches ImageCallback on a background thread. Results arrive through OnPreview and
            // OnCaptureCompleted. A nonzero native status is returned and no thread is started.
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            _Quality = Quality;
            _TimeOut = TimeOut;
            _ShowPreview = ShowPreview;
            try
            {
                // Reset before the native start so elapsed time counts from this capture only. It
                // starts after a successful start, and only when TimeOut > 0.
                watch.Stop();
                watch.Reset();
                status = NativeMethods.MFS100StartXcan();
                if (status == 0)
                {
                    if (_TimeOut > 0)
                    {
                        watch.Start();
                    }
                    stop = false;
                    // A capture that ended by itself leaves the event signalled, and a StopCapture
                    // made before the thread runs must still find the capture running.
                    myevent.Reset();
                    isrunning = true;
                    Thread imageThread = new Thread(new ThreadStart(ImageCallback));
                    imageThread.IsBackground = true;
                    imageThread.Start();
                }
            }
            catch (Exception ex) 
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
            return status;
        }
        /// <Description>
        /// Stop capture in MFS100.
        /// </Description>
        public int StopCapture()
        {
            // Signals the loop to end and blocks until ImageCallback's finally block sets myevent.
            // It then stops the native scan and raises OnCaptureCompleted with
            // MFS100_E_CAPTURING_STOPPED. If no capture is running, including one that already
            // ended by itself, it returns MFS100_E_ALREADY_START_STOP; otherwise it returns 0.
            try
            {
                if (isrunning)
                {
                    stop = true;
                    // Waits until the thread has left its loop, so the native stop and the
                    // completion event come after any frame work the thread was doing.
                    myevent.WaitOne();
                    NativeMethods.MFS100StopXcan();
                    OnCaptureCompleted.Invoke(false, MFS100Exception.MFS100_E_CAPTURING_STOPPED, MFS100Exception.GetErrorString(MFS100Exception.MFS100_E_CAPTURING_STOPPED), null);
                }
                else { return MFS100Exception.MFS100_E_ALREADY_START_STOP; }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            return 0;
        }
        /// <Description>
        /// Syncronously capture of single fingerprint
        /// from MFS100 device, This function returns the MFS100Data Object. 
        /// </Description>
        public int AutoCapture(ref FingerData fingerprintData, int TimeOut = 10000, bool ShowPreview = false,bool Detect_Finger=false)
        {
            // Blocking capture. The native MFS100AutoCapture runs until a frame is taken or
            // TimeOut ms pass, calling MFS100AutoCaptureCallback for preview frames meanwhile. On
            // status 0 a new FingerData receives the raw frame, the bitmap, image metrics, the ISO
            // template and, if extraction succeeds, the ISO image. On any other status
            // fingerprintData stays null and the status is returned.
            fingerData = new FingerData();
            fingerprintData = null;
            int errorStatus = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            _TimeOut = TimeOut;
            _ShowPreview = ShowPreview;
            int IsoTemplateLen = 0;
            int IsoImageLen = 0;
            int AnsiTemplateLen = 0;
            int nfiq = 0;
            int quality = 0;
            // Output buffers for the native call, held in the shared pointer fields and freed in
            // finally: 1566 bytes per template and _rawSize + 48 bytes for the ISO image.
            ptrIsoTemplate = Marshal.AllocHGlobal(1566);
            ptrAnsiTemplate = Marshal.AllocHGlobal(1566);
            ptrIsoImage = Marshal.AllocHGlobal(_rawSize + 48);
            try
            {
                int _detectFinger = 0;
                // The native call takes finger detection as an int: 1 for on, 0 for off.
                if (Detect_Finger)
                { _detectFinger = 1; }
                errorStatus = NativeMethods.MFS100AutoCapture(new NativeMethods.MFS100AutoCaptureCallback(MFS100AutoCaptureCallback), TimeOut, FinalFrame, BitmapImageData, ptrIsoTemplate, ref IsoTemplateLen, ptrAnsiTemplate, ref AnsiTemplateLen, ref quality, ref nfiq, _detectFinger);
                if (errorStatus == 0)
                {
                    fingerprintData = new FingerData();
                    fingerprintData._Quality = quality;
                    fingerprintData._Nfiq = nfiq;
                    fingerprintData._RawData = new byte[_rawSize];
                    // The frame in FinalFrame is copied into a new array that the result owns, and
                    // from there into the locked bitmap. The copy of _rawSize bytes from Scan0
                    // treats the frame as rows laid end to end, one byte per pixel.
                    Marshal.Copy(FinalFrame, fingerprintData._RawData, 0, _rawSize);
                    BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                    Marshal.Copy(fingerprintData._RawData, 0, bitmapData.Scan0, _rawSize);
                    bitmap.UnlockBits(bitmapData);
                    // Palette and 500 dpi are applied to the shared bitmap, which is then handed
                    // out as FingerImage. The metrics below read its pixel format, size and
                    // resolution.
                    bitmap.Palette = pal;
                    bitmap.SetResolution(500, 500);
                    fingerprintData._FingerImage = bitmap;

                    fingerprintData._Bpp = info.getBpp(fingerprintData.FingerImage.PixelFormat);
                    fingerprintData._GrayScale = info.getGrayScale(fingerprintData._Bpp);
                    fingerprintData._InWidth = info.getIntch(fingerprintData.FingerImage.Width, fingerprintData.FingerImage.HorizontalResolution);
                    fingerprintData._InHeight = info.getIntch(fingerprintData.FingerImage.Height, fingerprintData.FingerImage.VerticalResolution);
                    fingerprintData._InArea = info.getArea(fingerprintData._InWidth, fingerprintData._InHeight);
                    fingerprintData._Resolution = info.getResolution(fingerprintData._FingerImage);

                    fingerprintData._ISOTemplate = new byte[IsoTemplateLen];
                    Marshal.Copy(ptrIsoTemplate, fingerprintData._ISOTemplate, 0, IsoTemplateLen);
                    // Byte 27 of the ISO template is read as the minutiae count; a template
                    // shorter than 28 bytes throws here and is rethrown.
                    fingerprintData._minutiae = Convert.ToInt32(fingerprintData.ISOTemplate[27]);

                    // A failed ISO image extraction leaves _ISOImage unset but does not change the
                    // returned status.
                    int iErrISoi = NativeMethods.MFS100ExtractISOImage(FinalFrame, ptrIsoImage, ref IsoImageLen, 0);
                    if (iErrISoi == 0)
                    {
                        fingerprintData._ISOImage = new byte[IsoImageLen];
                        Marshal.Copy(ptrIsoImage, fingerprintData._ISOImage, 0, IsoImageLen);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                errorStatus = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION; throw new Exception(ex.ToString());
            }
            finally
            {
                try
                {
                    if (ptrIsoTemplate != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrIsoTemplate);
                        ptrIsoTemplate = IntPtr.Zero;
                    }
                    if (ptrAnsiTemplate != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrAnsiTemplate);
                        ptrAnsiTemplate = IntPtr.Zero;
                    }
                    if (ptrIsoImage != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrIsoImage);
                        ptrIsoImage = IntPtr.Zero;
                    }
                    // This method never sets ptrWsqImage, so it is only reset.
                    if (ptrWsqImage != IntPtr.Zero)
                    {
                        ptrWsqImage = IntPtr.Zero;
                    }
                }
                catch { }
                GC.Collect();
            }
            return errorStatus;
        }
        /// <summary>
        /// Returns the native status. On 0, encPidBytes, encHmacBytes and encSkeyBytes are sized by
        /// the lengths the native call wrote, and ci is read from its 10-byte buffer. Unlike most
        /// methods here, exceptions are logged and turned into MFS100_E_UNHANDLEDEXCEPTION instead
        /// of being rethrown.
        /// </summary>
        public int MFS100L0AutoCapture(int Timeout,
                                        int NoofFingers,
                                        NativeMethods.AutoCaptureData[] data,
                                        int Detect_Finger,
                                        ref byte[] encPidBytes,
                                        ref byte[] encHmacBytes,
                                        ref byte[] encSkeyBytes,
                                        ref string ci,
                                        string dpId,
                                        string rdsId,
                                        string mi,
                                        string rdsVer,
                                        string wadh,
                                        NativeMethods.Demo_Pv_Data demopvdata,
                                        string demo_xml,
                                        string otp_xml,
                                        int proto,
                                        string RegFDC,
                                        string Env,
                                        NativeMethods.MFS100AutoCaptureFeedback feedbackPointer)
        {
            // Every unmanaged pointer starts at zero, so the finally block can free only those
            // that were actually allocated before any failure.
            IntPtr ptrAuthKey = IntPtr.Zero;
            IntPtr ptrPublicKey = IntPtr.Zero;
            IntPtr ptrPidBytes = IntPtr.Zero;
            IntPtr ptrHmacBytes = IntPtr.Zero;
            IntPtr ptrSkeyBytes = IntPtr.Zero;
            IntPtr ptrCi = IntPtr.Zero;
            IntPtr ptrDpId = IntPtr.Zero;
            IntPtr ptrRdsId = IntPtr.Zero;
            IntPtr ptrMi = IntPtr.Zero;
            IntPtr ptrRdsVer = IntPtr.Zero;
            IntPtr ptrWadh = IntPtr.Zero;
            IntPtr ptrAppId = IntPtr.Zero;
            IntPtr ptrDemoXml = IntPtr.Zero;
            IntPtr ptrRegFDC = IntPtr.Zero;
            IntPtr ptrOtpXml = IntPtr.Zero;
            IntPtr ptrEnv = IntPtr.Zero;
            try
            {
                // Outputs are cleared first so that callers see null on every failure path.
                encPidBytes = null;
                encHmacBytes = null;
                encSkeyBytes = null;
                ci = null;
                // Fixed values: an empty auth key, given a 1-byte buffer, and the app id "0",
                // given length + 1 bytes.
                byte[] AuthKey = new byte[0];
                string appid="0";
                ptrAuthKey = Marshal.AllocHGlobal(AuthKey.Length + 1);
                Marshal.Copy(AuthKey, 0, ptrAuthKey, AuthKey.Length);
                if (!string.IsNullOrEmpty(appid))
                {
                    ptrAppId = Marshal.AllocHGlobal(appid.Length + 1);
                }
                else
                {
                    ptrAppId = Marshal.AllocHGlobal(4);
                }
                Marshal.Copy(Encoding.Default.GetBytes(appid), 0, ptrAppId, appid.Length);

                // The output size depends on the first request entry: 200000 bytes when its
                // m_DataType is "FMR", otherwise 2000000. A null or empty data array takes the
                // larger size.
                if (data != null && data.Length > 0 && data[0].m_DataType == "FMR")
                {
                    ptrPidBytes = Marshal.AllocHGlobal(200000);
                }
                else
                {
                    ptrPidBytes = Marshal.AllocHGlobal(2000000);
                }
                ptrHmacBytes = Marshal.AllocHGlobal(500);
                ptrSkeyBytes = Marshal.AllocHGlobal(500);
                ptrCi = Marshal.AllocHGlobal(10);
                // Each required string gets length + 1 bytes with its Encoding.Default bytes
                // copied in. A null dpId, rdsId, mi or rdsVer throws on .Length and ends in
                // MFS100_E_UNHANDLEDEXCEPTION. The lengths passed to native are string lengths,
                // which equal the byte counts for ASCII text.
                ptrDpId = Marshal.AllocHGlobal(dpId.Length + 1);
                ptrRdsId = Marshal.AllocHGlobal(rdsId.Length + 1);
                ptrMi = Marshal.AllocHGlobal(mi.Length + 1);
                ptrRdsVer = Marshal.AllocHGlobal(rdsVer.Length + 1);
                Marshal.Copy(Encoding.Default.GetBytes(dpId), 0, ptrDpId, dpId.Length);
                Marshal.Copy(Encoding.Default.GetBytes(rdsId), 0, ptrRdsId, rdsId.Length);
                Marshal.Copy(Encoding.Default.GetBytes(mi), 0, ptrMi, mi.Length);
                Marshal.Copy(Encoding.Default.GetBytes(rdsVer), 0, ptrRdsVer, rdsVer.Length);
                int WadhLen=0;
                // Optional strings (wadh, demo_xml, RegFDC, Env, otp_xml): null or empty passes a
                // zero pointer with length 0; otherwise a buffer is filled in the same way as the
                // required strings.
                if (string.IsNullOrEmpty(wadh))
                {
                    ptrWadh = new IntPtr();
                }
                else
                {
                    WadhLen = wadh.Length;
                    ptrWadh = Marshal.AllocHGlobal(WadhLen + 1);
                    Marshal.Copy(Encoding.Default.GetBytes(wadh), 0, ptrWadh, WadhLen);
                }
                int DemoXmlLen = 0;
                if (string.IsNullOrEmpty(demo_xml))
                {
                    ptrDemoXml = new IntPtr();
                }
                else
                {
                    DemoXmlLen = demo_xml.Length;
                    ptrDemoXml = Marshal.AllocHGlobal(DemoXmlLen + 1);
                    Marshal.Copy(Encoding.Default.GetBytes(demo_xml), 0, ptrDemoXml, DemoXmlLen);
                }
                int RegLen = 0;
                if (string.IsNullOrEmpty(RegFDC))
                {
                    ptrRegFDC = new IntPtr();
                }
                else
                {
                    RegLen = RegFDC.Length;
                    ptrRegFDC = Marshal.AllocHGlobal(RegLen + 1);
                    Marshal.Copy(Encoding.Default.GetBytes(RegFDC), 0, ptrRegFDC, RegLen);
                }
                int EnvLen = 0;
                if (string.IsNullOrEmpty(Env))
                {
                    ptrEnv = new IntPtr();
                }
                else
                {
                    EnvLen = Env.Length;
                    ptrEnv = Marshal.AllocHGlobal(EnvLen + 1);
                    Marshal.Copy(Encoding.Default.GetBytes(Env), 0, ptrEnv, EnvLen);
                }
                int OtpXmlLen = 0;
                if (string.IsNullOrEmpty(otp_xml))
                {
                    ptrOtpXml = new IntPtr();
                }
                else
                {
                    OtpXmlLen = otp_xml.Length;
                    ptrOtpXml = Marshal.AllocHGlobal(OtpXmlLen + 1);
                    Marshal.Copy(Encoding.Default.GetBytes(otp_xml), 0, ptrOtpXml, OtpXmlLen);
                }
                int SkeyLen = 0;
                int HmacLen = 0;
                int PidLen = 0;
                // Passed as the native call's second detection argument, fixed at 1 regardless of
                // Detect_Finger.
                int nDetectfinger = 1;
                var retValue = NativeMethods.MFS100L0AutoCapture(
                                        Timeout,
                                        NoofFingers,
                                        data,
                                        Detect_Finger,
                                        ptrPidBytes,
                                        ref PidLen,
                                        ptrHmacBytes,
                                        ref HmacLen,
                                        ptrSkeyBytes,
                                        ref SkeyLen,
                                        ptrCi,
                                        ptrDpId,
                                        dpId.Length,
                                        ptrRdsId,
                                        rdsId.Length,
                                        ptrMi,
                                        mi.Length,
                                        ptrRdsVer,
                                        rdsVer.Length,
                                        ptrWadh,
                                        WadhLen,
                                        DemoXmlLen,
                                        OtpXmlLen,
                                        ref demopvdata,
                                        proto,
                                        ptrAppId,
                                        appid.Length,
                                        ptrAuthKey,//authkeey
                                        AuthKey.Length, //authkey_len
                                        ptrRegFDC, 
                                        RegLen, 
                                        ptrEnv,
                                        EnvLen, 
                                        nDetectfinger, 
                                        feedbackPointer);
                // Output arrays are sized from the lengths the native call returned; for example,
                // PidLen 5120 gives a 5120-byte encPidBytes copied from ptrPidBytes.
                if (retValue == 0)
                {
                    ci = null;
                    encPidBytes = new byte[PidLen];
                    encSkeyBytes = new byte[SkeyLen];
                    encHmacBytes = new byte[HmacLen];

                    ci = Intptr_to_String(ptrCi, 8); // 8 bytes for ci text data
                    Marshal.Copy(ptrPidBytes, encPidBytes, 0, PidLen);
                    Marshal.Copy(ptrHmacBytes, encHmacBytes, 0, HmacLen);
                    Marshal.Copy(ptrSkeyBytes, encSkeyBytes, 0, SkeyLen);

                }
                return retValue;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                return MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            }
            finally
            {
                // Every nonzero pointer is freed and then zeroed; the zeroing makes the second
                // ptrAuthKey check at the end a no-op. Errors during cleanup are swallowed so the
                // computed return value stands.
                try
                {
                    if (ptrAuthKey != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrAuthKey);
                        ptrAuthKey = IntPtr.Zero;
                    }
                    if (ptrPublicKey != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrPublicKey);
                        ptrPublicKey = IntPtr.Zero;
                    }
                    if (ptrPidBytes != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrPidBytes);
                        ptrPidBytes = IntPtr.Zero;
                    }
                    if (ptrHmacBytes != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrHmacBytes);
                        ptrHmacBytes = IntPtr.Zero;
                    }
                    if (ptrSkeyBytes != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrSkeyBytes);
                        ptrSkeyBytes = IntPtr.Zero;
                    }
                    if (ptrCi != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrCi);
                        ptrCi = IntPtr.Zero;
                    }
                    if (ptrDpId != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrDpId);
                        ptrDpId = IntPtr.Zero;
                    }
                    if (ptrRdsId != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrRdsId);
                        ptrRdsId = IntPtr.Zero;
                    }
                    if (ptrMi != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrMi);
                        ptrMi = IntPtr.Zero;
                    }
                    if (ptrRdsVer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrRdsVer);
                        ptrRdsVer = IntPtr.Zero;
                    }
                    if (ptrWadh != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrWadh);
                        ptrWadh = IntPtr.Zero;
                    }
                    if (ptrDemoXml != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrDemoXml);
                        ptrDemoXml = IntPtr.Zero;
                    }
                    if (ptrOtpXml != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrOtpXml);
                        ptrOtpXml = IntPtr.Zero;
                    }
                    if (ptrRegFDC != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrRegFDC);
                        ptrRegFDC = IntPtr.Zero;
                    }
                    if (ptrEnv != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrEnv);
                        ptrEnv = IntPtr.Zero;
                    }
                    if (ptrAppId != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrAppId);
                        ptrAppId = IntPtr.Zero;
                    }
                    if (ptrAuthKey != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrAuthKey);
                        ptrAuthKey = IntPtr.Zero;
                    }
                }
                catch (Exception ex) { }
            }
        }
        /// <summary>
        /// Decodes exactly arraysize bytes with Encoding.Default, so any zero bytes stay in the
        /// string as '\0' characters. On a copy failure it logs and returns an empty string.
        /// </summary>
        private string Intptr_to_String(IntPtr IntPtrarray, int arraysize)
        {
            string resultData = "";
            try
            {
                byte[] byteArray = new byte[arraysize];
                Marshal.Copy(IntPtrarray, byteArray, 0, arraysize);

                resultData = Encoding.Default.GetString(byteArray);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return resultData;
        }
        public int MatchISO(byte[] probeISO, byte[] galleryISO, ref int score)
        {
            // Copies both templates to unmanaged memory and returns the native match status, with
            // the score written through ref. A null or empty template returns
            // MFS100_E_NULL_TEMPLATE with score 0 before anything is allocated. The value 180 is
            // passed as the native call's third argument.
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            score = 0;
            if (probeISO == null || probeISO.Length == 0 || galleryISO == null || galleryISO.Length == 0)
            {
                return MFS100Exception.MFS100_E_NULL_TEMPLATE;
            }
            IntPtr ptrProbeISO = Marshal.AllocHGlobal(probeISO.Length);
            IntPtr ptrGalleryISO = Marshal.AllocHGlobal(galleryISO.Length);
            try
            {
                Marshal.Copy(probeISO, 0, ptrProbeISO, probeISO.Length);
                Marshal.Copy(galleryISO, 0, ptrGalleryISO, galleryISO.Length);
                return NativeMethods.MFS100MatchISO(ptrProbeISO, ptrGalleryISO, 180, ref score);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            finally
            {
                try
                {
                    if (ptrProbeISO != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrProbeISO);
                        ptrProbeISO = IntPtr.Zero;
                    }
                    if (ptrGalleryISO != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrGalleryISO);
                        ptrGalleryISO = IntPtr.Zero;
                    }
                }
                catch { }
                GC.Collect();
            }
        }
        /// <Description>
        /// Perform one to one match ANSI templates(Match 1 ANSI template with another ANSI template)
        /// </Description>
        public int MatchANSI(byte[] probeANSI, byte[] galleryANSI, ref int score)
        {
            // Same flow as MatchISO, but calls MFS100MatchANSI: empty input gives
            // MFS100_E_NULL_TEMPLATE and score 0, and the native status is returned otherwise.
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            score = 0;
            if (probeANSI == null || probeANSI.Length == 0 || galleryANSI == null || galleryANSI.Length == 0)
            {
                return MFS100Exception.MFS100_E_NULL_TEMPLATE;
            }
            IntPtr ptrProbeANSI = Marshal.AllocHGlobal(probeANSI.Length);
            IntPtr ptrGalleryANSI = Marshal.AllocHGlobal(galleryANSI.Length);
            try
            {
                Marshal.Copy(probeANSI, 0, ptrProbeANSI, probeANSI.Length);
                Marshal.Copy(galleryANSI, 0, ptrGalleryANSI, galleryANSI.Length);
                return NativeMethods.MFS100MatchANSI(ptrProbeANSI, ptrGalleryANSI, 180, ref score);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
                throw new Exception(ex.ToString());
            }
            finally
            {
                try
                {
                    if (ptrProbeANSI != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrProbeANSI);
                        ptrProbeANSI = IntPtr.Zero;
                    }
                    if (ptrGalleryANSI != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrGalleryANSI);
                        ptrGalleryANSI = IntPtr.Zero;
                    }
                }
                catch { }
                GC.Collect();
            }
        }
        /// <Description>
        /// RotateImage Image in Left or Rights side(with 90 Degree).
        /// </Description>
        public bool RotateImage(int Direction)
        {
            try
            {
                // Returns true whenever the native call does not throw; its return value is not
                // read.
                NativeMethods.MFS100RotateImage(Direction);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        /// <Description>
        /// Convert Color, Grey Scale or Bitmap Image to Bitmap bytes
        /// </Description>
        public byte[] BitmapToBytes(Image image)
        {
            try
            {
                // Encodes any Image as a BMP file in memory. ToArray still works after Close
                // because a MemoryStream keeps its buffer.
                byte[] bitmapBytes = new byte[0];
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, ImageFormat.Bmp);
                    ms.Close();
                    bitmapBytes = ms.ToArray();
                }
                return bitmapBytes;
            }
            catch (Exception ex) 
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
        /// <Description>
        /// Convert RAW image data to Bitmap bytes.
        /// </Description>
        public byte[] RawToBitmapBytes(byte[] RawData)
        {
            try
            {
                // Needs a successful init: the size comes from deviceInfo, which is null otherwise
                // and makes this throw, and the colours come from pal. RawData must hold at least
                // width * height bytes; for a 300 x 400 device it copies 120000 bytes and returns
                // a grey 500 dpi BMP file.
                Bitmap grayImage = new Bitmap(deviceInfo._Width, deviceInfo._Height, PixelFormat.Format8bppIndexed);
                BitmapData bitmapData = grayImage.LockBits(new Rectangle(0, 0, deviceInfo._Width, deviceInfo._Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                Marshal.Copy(RawData, 0, bitmapData.Scan0, deviceInfo._Width * deviceInfo._Height);
                grayImage.UnlockBits(bitmapData);
                grayImage.Palette = pal;
                grayImage.SetResolution(500, 500);
                byte[] BitmapBytes = BitmapToBytes(grayImage);
                grayImage.Dispose();
                return BitmapBytes;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
        /// <Description>
        /// Convert Bitmap bytes to Bitmap Image.
        /// </Description>
        public Bitmap BytesToBitmap(byte[] bitmapBytes)
        {
            try
            {
                // The stream is left open because a Bitmap loaded from a stream needs it for the
                // bitmap's lifetime. The result's dpi is forced to 500 whatever the file held.
                MemoryStream ms = new MemoryStream(bitmapBytes);
                Bitmap image = new Bitmap(ms);
                image.SetResolution(500, 500);
                return image;
            }
            catch (Exception ex) 
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
        /// <Description>
        /// Get the error message for MFS100 error code.
        /// </Description>
        public string GetErrorMsg(int errorCode)
        {
            return MFS100Exception.GetErrorString(errorCode);
        }
        public string GetCertification()
        {
            // Returns the certification text only once a device with a non-empty serial is known;
            // otherwise it returns an empty string.
            if (deviceInfo != null && deviceInfo.SerialNo != null && deviceInfo.SerialNo.Length > 0)
            {
                return info.getCertification();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Runs once on the constructor's background thread. It raises OnMFS100Attached when the
        /// device is already connected at startup, without calling Init. Any exception, including
        /// one from a missing subscriber, is only logged.
        /// </summary>
        private void CheckDevice(object state)
        {
            try
            {
                if (IsConnected())
                {
                    OnMFS100Attached();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Native preview callback during AutoCapture. When previews are on, it wraps the native
        /// frame (stride = width) in a temporary bitmap, copies it, reads the frame's quality and
        /// raises OnPreview with the shared fingerData. Errors are logged here so they do not
        /// propagate back into the native caller.
        /// </summary>
        private void MFS100AutoCaptureCallback(IntPtr _intrawData)
        {
            try
            {
                if (_ShowPreview)
                {
                    Bitmap img = new Bitmap(deviceInfo.Width, deviceInfo.Height,
                        deviceInfo.Width,
                        PixelFormat.Format8bppIndexed, _intrawData);
                    img.Palette = pal;
                    img.SetResolution(500, 500);
                    // new Bitmap(img) makes an independent copy, which lets img and its pointer
                    // into native memory be disposed right afterwards.
                    fingerData._FingerImage = new Bitmap(img);
                    img.Dispose();
                    int quality = 0;
                    int nfiq=0;
                    int detectFinger = 0;
                    NativeMethods.MFS100GetQuality(_intrawData, ref quality, ref detectFinger, ref nfiq);
                    fingerData._Quality = quality;
                    OnPreview.Invoke(fingerData);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        private void MFS100AutoCaptureFeedback(int ErrorCode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Capture loop run on the StartCapture thread. On each pass, under lock(this), it checks
        /// the timeout, pulls a frame into FinalFrame and scores it. An accepted frame stops the
        /// native scan, fills fingerData with the frame, ISO and ANSI templates, ISO image and WSQ
        /// image, then raises OnCaptureCompleted(true, ...). A weaker frame goes to OnPreview when
        /// previews are on. Every exit runs finally, which resets the stopwatch, frees scratch
        /// buffers and sets myevent.
        /// </summary>
        private void ImageCallback()
        {
            int status = MFS100Exception.MFS100_E_UNHANDLEDEXCEPTION;
            bool IsGetFrame = false;
            int quality = 0;
            int nfiq = 0;
            int detectfinger = 0;
            // A new FingerData per capture, so the object passed to an earlier OnCaptureCompleted
            // is not changed by this run; its FingerImage is still the shared bitmap.
            fingerData = new FingerData();
            try
            {
                isrunning = true;
                while (!stop)
                {
                    // lock(this) serialises each pass against other code that locks the same
                    // instance. In this method the shared FinalFrame, rawdata and bitmap are only
                    // touched inside the lock.
                    lock (this)
                    {
                        if (!IsGetFrame)
                        {
                            IsGetFrame = true;
                            // The timeout is checked before each frame. With _TimeOut 10000, the
                            // first pass after 10 s stops the scan and reports MFS100_E_TIMEOUT;
                            // with _TimeOut 0, the loop runs until a good frame, an error or
                            // StopCapture.
                            if (_TimeOut > 0 && watch.ElapsedMilliseconds >= _TimeOut)
                            {
                                stop = true;
                                status = MFS100Exception.MFS100_E_TIMEOUT;
                                NativeMethods.MFS100StopXcan();
                                OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                return;
                            }
                            status = NativeMethods.MFS100GetFrame(FinalFrame);
                            // Any native error in the frame grab, quality or extraction steps
                            // stops the loop, reports failure through OnCaptureCompleted with that
                            // code, and returns into the finally block.
                            if (status != 0)
                            {
                                stop = true;
                                NativeMethods.MFS100StopXcan();
                                OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                return;
                            }
                            quality = 0;
                            nfiq = 0;
                            detectfinger = 0;
                            status = NativeMethods.MFS100GetQuality(FinalFrame, ref quality, ref detectfinger, ref nfiq);
                            if (status != 0)
                            {
                                stop = true;
                                NativeMethods.MFS100StopXcan();
                                OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                return;
                            }
                            // Acceptance test. With _Quality 60, a frame scoring 72 with a detect
                            // value of 100 is accepted, while a score of 55 keeps the loop going.
                            if (quality >= _Quality && detectfinger < 240)
                            {
                                // stop is set first so the loop ends after this pass whatever
                                // happens in the extraction steps.
                                stop = true;
                                status = NativeMethods.MFS100StopXcan();
                                // The accepted frame is copied twice: into rawdata to fill the
                                // bitmap, and into a fresh _RawData array that belongs to the
                                // result.
                                Marshal.Copy(FinalFrame, rawdata, 0, _rawSize);
                                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                                Marshal.Copy(rawdata, 0, bitmapData.Scan0, _rawSize);
                                bitmap.UnlockBits(bitmapData);
                                bitmap.Palette = pal;
                                bitmap.SetResolution(500, 500);
                                fingerData._FingerImage = bitmap;

                                fingerData._Quality = quality;
                                fingerData._Nfiq = nfiq;
                                fingerData._RawData = new byte[_rawSize];
                                Marshal.Copy(FinalFrame, fingerData._RawData, 0, _rawSize);

                                int ISOTemplateLen = 0;
                                // Template buffers of 1000 bytes each go into the shared pointer
                                // fields; the finally block frees them on every exit path.
                                ptrIsoTemplate = Marshal.AllocHGlobal(1000);
                                status = NativeMethods.MFS100ExtractISOTemplate(FinalFrame, ptrIsoTemplate, ref ISOTemplateLen);
                                if (status == 0)
                                {
                                    fingerData._ISOTemplate = new byte[ISOTemplateLen];
                                    Marshal.Copy(ptrIsoTemplate, fingerData._ISOTemplate, 0, ISOTemplateLen);
                                    // Byte 27 of the ISO template gives Minutiae, as in
                                    // AutoCapture.
                                    fingerData.Minutiae= Convert.ToInt32(fingerData.ISOTemplate[27]);
                                }
                                else
                                {
                                    OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                    return;
                                }
                                int ANSISize = 0;
                                ptrAnsiTemplate = Marshal.AllocHGlobal(1000);
                                status = NativeMethods.MFS100ExtractANSITemplate(FinalFrame, ptrAnsiTemplate, ref ANSISize);
                                if (status == 0)
                                {
                                    fingerData._ANSITemplate = new byte[ANSISize];
                                    Marshal.Copy(ptrAnsiTemplate, fingerData._ANSITemplate, 0, ANSISize);
                                }
                                else
                                {
                                    OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                    return;
                                }
                                int ISOImageSize = 0;
                                ptrIsoImage = Marshal.AllocHGlobal(_rawSize + 48);
                                status = NativeMethods.MFS100ExtractISOImage(FinalFrame, ptrIsoImage, ref ISOImageSize, 0);
                                if (status == 0)
                                {
                                    fingerData._ISOImage = new byte[ISOImageSize];
                                    Marshal.Copy(ptrIsoImage, fingerData._ISOImage, 0, ISOImageSize);
                                }
                                else
                                {
                                    OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                    return;
                                }
                                // The WSQ call sets ptrWsqImage and the size through ref
                                // parameters; ISOImageSize is reused to hold the WSQ length.
                                status = NativeMethods.MFS100ExtractWSQImage(FinalFrame, ref ptrWsqImage, ref ISOImageSize, 1.00F);
                                if (status == 0)
                                {
                                    fingerData._WSQImage = new byte[ISOImageSize];
                                    Marshal.Copy(ptrWsqImage, fingerData._WSQImage, 0, ISOImageSize);
                                }
                                else
                                {
                                    OnCaptureCompleted.Invoke(false, status, MFS100Exception.GetErrorString(status), null);
                                    return;
                                }

                                fingerData._Bpp = info.getBpp(fingerData.FingerImage.PixelFormat);
                                fingerData._GrayScale = info.getGrayScale(fingerData._Bpp);
                                fingerData._InWidth = info.getIntch(fingerData.FingerImage.Width, fingerData.FingerImage.HorizontalResolution);
                                fingerData._InHeight = info.getIntch(fingerData.FingerImage.Height, fingerData.FingerImage.VerticalResolution);
                                fingerData._InArea = info.getArea(fingerData._InWidth, fingerData._InHeight);
                                fingerData._Resolution = info.getResolution(fingerData._FingerImage);

                                // The compression ratio is a fixed 10.0. The success event reports
                                // the WSQ call's status, which is 0 on this path.
                                fingerData._WSQCompressRatio = 10.0;
                                fingerData._WSQInfo = info.GetWSQEncodingInfo();
                                OnCaptureCompleted.Invoke(true, status, MFS100Exception.GetErrorString(status), fingerData);
                            }
                            else
                            {
                                // Preview path: the frame goes through rawdata into the shared
                                // bitmap, and OnPreview gets fingerData with the quality and raw
                                // bytes. Any failure, including a missing handler, is swallowed so
                                // the loop keeps capturing.
                                if (_ShowPreview)
                                {
                                    try
                                    {
                                        Marshal.Copy(FinalFrame, rawdata, 0, _rawSize);
                                        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                                        Marshal.Copy(rawdata, 0, bitmapData.Scan0, _rawSize);
                                        bitmap.UnlockBits(bitmapData);
                                        bitmap.Palette = pal;
                                        bitmap.SetResolution(500, 500);
                                        fingerData._FingerImage = bitmap;
                                        fingerData._Quality = quality;
                                        fingerData._RawData = new byte[_rawSize];
                                        Marshal.Copy(FinalFrame, fingerData._RawData, 0, _rawSize);
                                        OnPreview.Invoke(fingerData);
                                    }
                                    catch { }
                                }
                            }
                            IsGetFrame = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                try
                {
                    // The stopwatch is reset in its own try so that a failure there cannot skip
                    // the buffer cleanup and myevent.Set below.
                    watch.Stop();
                    watch.Reset();
                }catch { }
                try
                {
                    if (ptrIsoTemplate != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrIsoTemplate);
                        ptrIsoTemplate = IntPtr.Zero;
                    }
                    if (ptrAnsiTemplate != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrAnsiTemplate);
                        ptrAnsiTemplate = IntPtr.Zero;
                    }
                    if (ptrIsoImage != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrIsoImage);
                        ptrIsoImage = IntPtr.Zero;
                    }
                    if (ptrWsqImage != IntPtr.Zero)
                    {
                        ptrWsqImage = IntPtr.Zero;
                    }
                }
                catch { }
                // myevent is set before isrunning is cleared, which releases a StopCapture that is
                // waiting. This runs on every exit, including the early returns and caught
                // exceptions.
                myevent.Set();
                isrunning = false;
                GC.Collect();
            }
        }
        /// <summary>
        /// Writes two native libraries from the calling assembly's embedded resources into the
        /// application directory, choosing the 64-bit resource names when IntPtr.Size is 8. Both
        /// bitnesses are written to the same file names. Each write has its own try, so one missing
        /// resource or locked file does not stop the other; failures are only logged.
        /// </summary>
        private void ExtractNativeLibs()
        {
            Assembly myAssembly = null;
            ResourceManager myResourceManager = null;
            try
            {
                string myApplicationPath = GetApplicationDirPath();
                string mfs100Dll = "";
                string isoEngine = "";
                string mfs100SampleLibFile = myApplicationPath + "MFS100Dll.dll";
                string isoEngineFile = myApplicationPath + "iengine_ansi_iso.dll";
                myAssembly = Assembly.GetCallingAssembly();
                myResourceManager = new ResourceManager("galvevik.device.reg.aadhaar.NativeResources", myAssembly);
                if (IntPtr.Size == 8)
                {
                    mfs100Dll = "MFS100Dll64";
                    isoEngine = "iengine_ansi_iso64";
                }
                else
                {
                    mfs100Dll = "MFS100Dll";
                    isoEngine = "iengine_ansi_iso";
                }
                byte[] libBytes;
                try
                {
                    libBytes = (byte[])myResourceManager.GetObject(mfs100Dll);
                    File.WriteAllBytes(mfs100SampleLibFile, libBytes);
                }
                catch (Exception ex)
                {
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex1: " + ex.ToString());
                }
                try
                {
                    libBytes = (byte[])myResourceManager.GetObject(isoEngine);
                    File.WriteAllBytes(isoEngineFile, libBytes);
                }
                catch (Exception ex)
                {
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex2: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                myResourceManager = null;
                myAssembly = null;
            }
        }
        /// <summary>
        /// Tries the web application's bin folder, then the WinForms startup path; a successful
        /// second lookup overwrites the first. A non-empty result gets a trailing '/'. If both
        /// lookups fail, the empty string is returned and file names built from it are relative to
        /// the current directory.
        /// </summary>
        private string GetApplicationDirPath()
        {
            string str = "";
            try
            {
                str = System.Web.HttpContext.Current.Server.MapPath("~/bin");
            }
            catch { }
            try
            {
                str = System.Windows.Forms.Application.StartupPath;
            }
            catch { }
            if (str.Trim().Length > 0)
            {
                if (!str.EndsWith("/"))
                {
                    str += "/";
                }
            }
            return str;
        }

        /// <summary>
        /// Raised from the WMI watcher threads or from the constructor's check thread, never on the
        /// caller's thread.
        /// </summary>
        public delegate void OnMFS100AttachedHandler();
        public event OnMFS100AttachedHandler OnMFS100Attached;
        public delegate void OnMFS100DetachedHandler();
        public event OnMFS100DetachedHandler OnMFS100Detached;
        /// <summary>
        /// Watchers created by the constructor and stopped in Dispose. USBDeviceName and
        /// DeviceHwdId are scratch fields written by both handlers.
        /// </summary>
        ManagementEventWatcher m_MediaConnectWatcher = null;
        ManagementEventWatcher m_MediaDisconnectWatcher = null;
        string USBDeviceName = "";
        string[] DeviceHwdId = null;
        /// <summary>
        /// Subscribes to WMI creation events for every Win32_PnPEntity, polled every 2 seconds;
        /// filtering down to the scanner happens in the handler. A failure is logged and leaves the
        /// attach watcher unset.
        /// </summary>
        private void StartDetectionAddMFS100()
        {
            try
            {
                WqlEventQuery q;
                q = new WqlEventQuery();
                q.EventClassName = "__InstanceCreationEvent";
                q.WithinInterval = new TimeSpan(0, 0, 2);
                q.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";
                m_MediaConnectWatcher = new ManagementEventWatcher();
                m_MediaConnectWatcher.EventArrived +=
                    new EventArrivedEventHandler(m_MediaConnectWatcher_EventDeviceAttached);
                m_MediaConnectWatcher.Query = q;
                m_MediaConnectWatcher.Start();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same setup as StartDetectionAddMFS100, but for deletion events, which are routed to
        /// m_MediaDisconnectWatcher_EventDeviceRemoved.
        /// </summary>
        private void StartDetectionRemoveMFS100()
        {
            try
            {
                WqlEventQuery q2;
                q2 = new WqlEventQuery();
                q2.EventClassName = "__InstanceDeletionEvent";
                q2.WithinInterval = new TimeSpan(0, 0, 2);
                q2.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";
                m_MediaDisconnectWatcher = new ManagementEventWatcher();
                m_MediaDisconnectWatcher.EventArrived +=
                    new EventArrivedEventHandler(m_MediaDisconnectWatcher_EventDeviceRemoved);
                m_MediaDisconnectWatcher.Query = q2;
                m_MediaDisconnectWatcher.Start();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs on a WMI thread for each new PnP entity. It parses the entity's hardware ID and,
        /// for a matching vendor and product pair, re-initialises the device and raises
        /// OnMFS100Attached. Parsing errors for unrelated devices are caught and logged.
        /// </summary>
        private void m_MediaConnectWatcher_EventDeviceAttached(
            object sender, EventArrivedEventArgs e)
        {
            try
            {
                //0x04B4,0x1005
                ManagementBaseObject eventClass = null;
                ManagementBaseObject targetInstance = null;
                eventClass = e.NewEvent;
                targetInstance = (ManagementBaseObject)eventClass["TargetInstance"];
                switch (eventClass.ClassPath.ClassName)
                {
                    case "__InstanceCreationEvent":
                        // Takes the second HardwareID entry. For example, "USB\VID_04B4&PID_1005"
                        // becomes "04b4&1005" and splits into {"04b4", "1005"}, which matches
                        // below after ToUpper. An entity with fewer than two IDs throws here and
                        // is logged.
                        DeviceHwdId = (string[])targetInstance.Properties["HardwareID"].Value;
                        USBDeviceName = DeviceHwdId[1].ToLower();
                        USBDeviceName = USBDeviceName.Replace("usb\\", "").Replace("vid_", "").Replace("pid_", "");
                        DeviceHwdId = USBDeviceName.Split('&');
                        if (DeviceHwdId.Length > 1)
                        {
                            // The vendor part is compared against three accepted spellings and the
                            // product part against "1005"; only a match initialises the device and
                            // raises the event.
                            if ((DeviceHwdId[0].ToUpper() == "2C0F" || DeviceHwdId[0].ToUpper() == "04B4"|| DeviceHwdId[0].ToUpper() == "4B4") && DeviceHwdId[1].ToUpper() == "1005")
                            {
                                try
                                {
                                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + " MFS100.m_MediaConnectWatcher_EventDeviceAttached: MFS100 Attached");
                                    // Init failures are swallowed so OnMFS100Attached is still
                                    // raised; handlers cannot assume the init succeeded.
                                    try { Init(); } catch {}
                                    OnMFS100Attached.Invoke();
                                }
                                catch { }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Mirror of the attach handler. On a matching deletion it calls Uninit, ignoring its
        /// errors, and then raises OnMFS100Detached.
        /// </summary>
        private void m_MediaDisconnectWatcher_EventDeviceRemoved(
            object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject eventClass = null;
                ManagementBaseObject targetInstance = null;
                eventClass = e.NewEvent;
                targetInstance = (ManagementBaseObject)eventClass["TargetInstance"];
                switch (eventClass.ClassPath.ClassName)
                {
                    case "__InstanceDeletionEvent":
                        DeviceHwdId = (string[])targetInstance.Properties["HardwareID"].Value;
                        USBDeviceName = DeviceHwdId[1].ToLower();
                        USBDeviceName = USBDeviceName.Replace("usb\\", "").Replace("vid_", "").Replace("pid_", "");
                        DeviceHwdId = USBDeviceName.Split('&');
                        if (DeviceHwdId.Length > 1)
                        {
                            if ((DeviceHwdId[0].ToUpper() == "2C0F" || DeviceHwdId[0].ToUpper() == "04B4" || DeviceHwdId[0].ToUpper() == "4B4") && DeviceHwdId[1].ToUpper() == "1005")
                            {
                                try
                                {
                                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + " MFS100.m_MediaDisconnectWatcher_EventDeviceRemoved: MFS100 Removed ");
                                    try
                                    {
                                        Uninit();
                                    }
                                    catch { }
                                    OnMFS100Detached.Invoke();
                                }
                                catch { }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Frees the frame and bitmap buffers that an init without Uninit left, and clears the
        /// pointer fields. The capture methods release their own buffers. The watchers are then
        /// stopped and disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Pointers are zeroed after freeing so that a later Uninit or a second Dispose
                // finds nothing left to free.
                if (FinalFrame != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(FinalFrame);
                }
                if (BitmapImageData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(BitmapImageData);
                }
                FinalFrame = IntPtr.Zero;
                BitmapImageData = IntPtr.Zero;
                ptrIsoTemplate = IntPtr.Zero;
                ptrAnsiTemplate = IntPtr.Zero;
                ptrIsoImage = IntPtr.Zero;
                ptrWsqImage = IntPtr.Zero;
            }
            catch (Exception EX)
            { }

            // Both watchers are unhooked and stopped even if the buffer cleanup above failed.
            DisposeMediaDisconnectWatcher();
            DisposeMediaConnectWatcher();
        }
        /// <summary>
        /// Removing the handler with a new delegate instance works because delegates compare equal
        /// on target and method. The handler is detached before Stop, and each step has its own try
        /// so a failure in one is logged without skipping the other.
        /// </summary>
        private void DisposeMediaDisconnectWatcher()
        {
            try
            {
                if (m_MediaDisconnectWatcher != null)
                {
                    m_MediaDisconnectWatcher.EventArrived -=
                        new EventArrivedEventHandler(m_MediaDisconnectWatcher_EventDeviceRemoved);
                }
            }
            catch (Exception Ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
            }
            try
            {
                if (m_MediaDisconnectWatcher != null)
                {
                    m_MediaDisconnectWatcher.Stop();
                    m_MediaDisconnectWatcher.Dispose();
                }
            }
            catch (Exception Ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
            }

        }
        /// <summary>
        /// Same steps as DisposeMediaDisconnectWatcher, applied to the attach watcher and its
        /// handler.
        /// </summary>
        private void DisposeMediaConnectWatcher()
        {
            try
            {
                if (m_MediaConnectWatcher != null)
                {
                    m_MediaConnectWatcher.EventArrived -=
                        new EventArrivedEventHandler(m_MediaConnectWatcher_EventDeviceAttached);
                }
            }
            catch (Exception Ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
            }
            try
            {
                if (m_MediaConnectWatcher != null)
                {
                    m_MediaConnectWatcher.Stop();
                    m_MediaConnectWatcher.Dispose();
                }
            }
            catch (Exception Ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name) + ".ex: " + Ex.ToString());
            }

        }
        /// <summary>
        /// Parses a hex string into big-endian bytes right-aligned in a len-byte array. For "1A2B3"
        /// with len 6: the odd length gives ret[0] = 0x01, then "A2" and "B3" follow, so ret = {01,
        /// A2, B3} and the output is {00, 00, 00, 01, A2, B3}.
        /// </summary>
        private byte[] ConvertHexToBytes(string input, int len)
        {
            byte[] ret = new byte[(input.Length + 1) / 2];
            byte[] output = new byte[len];
            int pos = 0;
            if (input.Length % 2 == 1)
            {
                ret[0] = (byte)Convert.ToUInt32(input[0] + "", 16);
                pos = 1;
            }
            for (int i = 0; i < input.Length / 2; i++)
            {
                ret[i + pos] = (byte)Convert.ToUInt32(input.Substring(i * 2 + pos, 2), 16);

            }
            // The bytes land at the end of the array with the leading bytes zero; a value needing
            // more than len bytes makes CopyTo throw.
            ret.CopyTo(output, len - ret.Length);
            return output;
        }
        /// <summary>
        /// Builds an image record as a 46-byte header followed by the raw pixels; IsoImage is
        /// replaced with a new array of RawImage.Length + 46 bytes. Width, height and the two
        /// length fields are written big-endian through ConvertHexToBytes, and the other header
        /// bytes are constants.
        /// </summary>
        public void CreateISOImage(byte[] RawImage, int ImageWidth, int ImageHeight, ref byte[] IsoImage)
        {
            int len;
            int res = 0;
            byte[] header = new byte[46];
            IsoImage = new byte[RawImage.Length + 46];
            //FIR marker  - 0
            header[0] = 0x46;
            header[1] = 0x49;
            header[2] = 0x52;
            header[3] = 0x00;
            //Version - 4
            header[4] = 0x30;
            header[5] = 0x31;
            header[6] = 0x30;
            header[7] = 0x00;
            //Total record length - 8
            len = (ImageWidth * ImageHeight) + 46;
            var hex = len.ToString("X2");
            ConvertHexToBytes(hex, 6).CopyTo(header, 8);
            //Certification flag - 14
            header[14] = 0x01;
            //Capture Equipment Type - 15
            header[15] = 0x02;
            //Size of width - 16
            header[16] = 0x00;
            header[17] = 0x1E;
            //Size of height - 18
            header[18] = 0x01;
            header[19] = 0x01;
            //X -axis Resolution - 20
            header[20] = 0x01;
            header[21] = 0xF4;
            //Y axis resolution - 22
            header[22] = 0x01;
            header[23] = 0xF4;
            //Number of finger print views - 24
            header[24] = 0x01;
            header[25] = 0xF4;
            //Reserved - 26
            header[26] = 0x01;
            header[27] = 0xF4;
            //Number of bits - quality - 28
            header[28] = 0x08;
            //Compression type - 29
            header[29] = 0x00;
            //Total length - 30
            header[30] = 0x00;
            header[31] = 0x00;
            //Width ; 32
            len = (ImageWidth * ImageHeight) + 14;
            hex = len.ToString("X2");
            ConvertHexToBytes(hex, 4).CopyTo(header, 32);
            //Finger Position - 36
            if (res == 0) header[36] = 0x00;
            if (res == 1) header[36] = 0x01;
            if (res == 2) header[36] = 0x02;
            if (res == 3) header[36] = 0x03;
            if (res == 4) header[36] = 0x04;
            if (res == 5) header[36] = 0x05;
            if (res == 6) header[36] = 0x06;
            if (res == 7) header[36] = 0x07;
            if (res == 8) header[36] = 0x08;
            if (res == 9) header[36] = 0x09;
            if (res == 10) header[36] = 0x0A;
            //Count of views - 37
            header[37] = 0x01;
            //View Number - 38
            header[38] = 0x01;
            //Image quality - 39
            header[39] = 100;
            //Impression Type - 40
            header[40] = 0x00;
            //Horizontal Pixel Dimensions - 41
            len = (ImageWidth);
            // Width and height go in 2-byte big-endian fields; width 100 = 0x64 is stored as 00
            // 64. A dimension above 65535 needs three bytes and makes ConvertHexToBytes throw.
            hex = len.ToString("X2");
            ConvertHexToBytes(hex, 2).CopyTo(header, 41);
            //Vertical Pixel Dimensions - 43
            len = (ImageHeight);
            hex = len.ToString("X2");
            ConvertHexToBytes(hex, 2).CopyTo(header, 43);
            //Reserved - 45                   
            header[45] = 0x00;
            //Image copy to right buffer.
            header.CopyTo(IsoImage, 0);
            // The raw pixels follow the header unchanged, starting at offset 46.
            RawImage.CopyTo(IsoImage, 46);
        }
    }
}
