/*
 * DeviceInfo keeps scanner identity and frame-size values in internal underscore fields. Code in
 * the assembly writes those fields directly, and the properties read them back.
 */
namespace galvevik.device.reg.aadhaar.scanner
{
    class DeviceInfo
    {
        internal string _SerialNo = "";
        public string SerialNo
        {
            get { return _SerialNo; }
        }


        internal string _Make = "";
        public string Make
        {
            get { return _Make; }
        }


        internal string _Model = "";
        public string Model
        {
            get { return _Model; }
        }


        internal int _Width = 0;
        public int Width
        {
            get { return _Width; }
        }


        internal int _Height = 0;
        public int Height
        {
            get { return _Height; }
        }


        /// <summary>
        /// Level starts at -1, while Width and Height start at 0. Only Level and UUID have setters.
        /// They carry the same names as the ref int Level and UUID pointer that MFS100R0Init in Dll
        /// takes.
        /// </summary>
        internal int _Level = -1;
        public int Level
        {
            get { return _Level; }
            set { _Level = value; }
        }

        internal string _UUID = "";
        public string UUID
        {
            get { return _UUID; }
            set { _UUID = value; }
        }
        internal string _PCBNo = "";
        public string PCBNo
        {
            get { return _PCBNo; }
        }
        internal string _FW = "";
        public string FW
        {
            get { return _FW; }
        }

    }
}
