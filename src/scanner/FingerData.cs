/*
 * FingerData groups a Bitmap, int quality values, byte arrays for raw data, templates and images,
 * and double size values. Each value sits in an internal underscore field that code in the
 * assembly writes directly, behind a property that reads it back.
 */
namespace galvevik.device.reg.aadhaar.scanner
{
    class FingerData
    {
        /// <summary>
        /// Minutiae and WSQInfo are the only properties with setters. Every other value changes
        /// only through its internal field.
        /// </summary>
        internal int _minutiae = 0;
        public int Minutiae
        {
            get { return _minutiae; }
            set { _minutiae = value; }
        }
        /// <summary>
        /// The getter returns the stored Bitmap instance itself, so disposing it through any
        /// reference affects every holder of this object.
        /// </summary>
        internal System.Drawing.Bitmap _FingerImage = null;
        public System.Drawing.Bitmap FingerImage
        {
            get { return _FingerImage; }
        }


        internal int _Quality = 0;
        public int Quality
        {
            get { return _Quality; }
        }


        internal int _Nfiq = 0;
        public int Nfiq
        {
            get { return _Nfiq; }
        }


        /// <summary>
        /// Each array getter returns the stored array, not a copy, so changing its bytes changes
        /// what every other reader sees. A value is null until its field is assigned.
        /// </summary>
        internal byte[] _RawData = null;
        public byte[] RawData
        {
            get { return _RawData; }
        }


        internal byte[] _ISOTemplate = null;
        public byte[] ISOTemplate
        {
            get { return _ISOTemplate; }
        }


        internal byte[] _ISOImage = null;
        public byte[] ISOImage
        {
            get { return _ISOImage; }
        }


        internal byte[] _ANSITemplate = null;
        public byte[] ANSITemplate
        {
            get { return _ANSITemplate; }
        }


        internal byte[] _WSQImage = null;
        public byte[] WSQImage
        {
            get { return _WSQImage; }
        }


        /// <summary>
        /// The doubles and ints start at 0 and WSQInfo starts empty. A zero here is the starting
        /// value, not necessarily a measured one.
        /// </summary>
        internal double _InWidth = 0;
        public double InWidth
        {
            get { return _InWidth; }
        }


        internal double _InHeight = 0;
        public double InHeight
        {
            get { return _InHeight; }
        }


        internal double _InArea = 0;
        public double InArea
        {
            get { return _InArea; }
        }


        internal double _Resolution = 0;
        public double Resolution
        {
            get { return _Resolution; }
        }


        internal int _GrayScale = 0;
        public int GrayScale
        {
            get { return _GrayScale; }
        }


        internal int _Bpp = 0;
        public int Bpp
        {
            get { return _Bpp; }
        }


        internal double _WSQCompressRatio = 0;
        public double WSQCompressRatio
        {
            get { return _WSQCompressRatio; }
        }


        internal string _WSQInfo = "";
        public string WSQInfo
        {
            get { return _WSQInfo; }
            set { _WSQInfo = value; }
        }
    }
}
