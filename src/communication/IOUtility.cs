/*
 * Request and log payloads that are serialized to JSON with Newtonsoft. RegDvcReq wraps
 * ReqDvcData, which combines system details, device details and one string. VerGetReq and
 * VerChkReq carry version and level strings alongside system details, KeyStoreLog is a flat record
 * of one access event, and RegReq wraps RegReqData, which holds a version and a text body. Every
 * property uses IgnoreAndPopulate, so any member left null is dropped from the output. Names
 * starting with @, and the name #text, follow Newtonsoft's convention for XML attributes and
 * element text when the JSON is converted to XML.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using galvevik.device.reg.aadhaar.communication;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System.Runtime.Serialization.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class RegDvcReq
    {
        private string _Aver = null;
        private ReqDvcData _ReqDvcData = null;

        /// <summary>
        /// A null version is omitted, not written as an empty attribute, so receivers cannot tell
        /// an unset version from a missing one.
        /// </summary>
        [JsonProperty("@aver", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Aver { get => _Aver; set => _Aver = value; }

        /// <summary>
        /// Serialized as a nested object under the key ReqDvcData; it becomes a child element, not
        /// an attribute, because the key has no @ prefix.
        /// </summary>
        [JsonProperty("ReqDvcData", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public ReqDvcData ReqDvcData { get => _ReqDvcData; set => _ReqDvcData = value; }
    }

    /// <summary>
    /// Body of RegDvcReq. The two detail objects become child elements, and Dyk becomes an
    /// attribute on the same element.
    /// </summary>
    public class ReqDvcData
    {
        private SysDetail _SysDetail = null;
        private DvcDetail _DvcDetail = null;
        private string _Dyk = null;

        [JsonProperty("SysDetail", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public SysDetail SysDetail { get => _SysDetail; set => _SysDetail = value; }

        [JsonProperty("DvcDetail", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public DvcDetail DvcDetail { get => _DvcDetail; set => _DvcDetail = value; }

        /// <summary>
        /// Held as an opaque string and written exactly as assigned; no encoding or validation
        /// happens here.
        /// </summary>
        [JsonProperty("@dyk", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Dyk { get => _Dyk; set => _Dyk = value; }
    }

    /// <summary>
    /// Device identity fields, all stored as strings and all serialized as @ attributes of a single
    /// element. A field left null does not appear at all, so the set of attributes in the output
    /// depends on which setters were called.
    /// </summary>
    public class DvcDetail
    {
        private string _Sr = null;
        private string _Make = null;
        private string _Model = null;
        private string _Dkp = null;
        private string _level = null;
        private string _HasKey = null;
        private string _Apd = null;
        private string _DvcCert = null;
        private string _PcbNo = null;
        private string _FwVer = null;

        [JsonProperty("@sr", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Sr { get => _Sr; set => _Sr = value; }

        [JsonProperty("@make", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Make { get => _Make; set => _Make = value; }

        [JsonProperty("@model", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Model { get => _Model; set => _Model = value; }

        [JsonProperty("@dkp", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Dkp { get => _Dkp; set => _Dkp = value; }

        [JsonProperty("@level", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string level { get => _level; set => _level = value; }

        /// <summary>
        /// Kept as a string, not a bool, so whatever text the caller assigns is written verbatim;
        /// nothing here checks the value.
        /// </summary>
        [JsonProperty("@hasKey", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string HasKey { get => _HasKey; set => _HasKey = value; }

        [JsonProperty("@apd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Apd { get => _Apd; set => _Apd = value; }

        /// <summary>
        /// Any certificate text must already be in string form before assignment, because this
        /// class performs no conversion.
        /// </summary>
        [JsonProperty("@dvcCert", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DvcCert { get => _DvcCert; set => _DvcCert = value; }

        [JsonProperty("@pcbno", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string PcbNo { get => _PcbNo; set => _PcbNo = value; }

        [JsonProperty("@fwver", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string FwVer { get => _FwVer; set => _FwVer = value; }
    }

    /// <summary>
    /// Request that combines three attribute strings with two nested objects. Dyk and Aver use the
    /// same JSON names as in ReqDvcData and RegDvcReq, so the same serialized shape is produced for
    /// those fields.
    /// </summary>
    public class VerGetReq
    {
        private string _Dyk = null;
        private string _Aver = null;
        private string _RegLevel = null;

        private LFiles _lFiles = null;
        private SysDetail _SysDetail = null;

        [JsonProperty("@dyk", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Dyk { get => _Dyk; set => _Dyk = value; }

        [JsonProperty("@aver", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Aver { get => _Aver; set => _Aver = value; }

        [JsonProperty("@regLevel", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RegLevel { get => _RegLevel; set => _RegLevel = value; }

        /// <summary>
        /// Written under the lowercase key lFiles, which differs in case from the other nested
        /// members; receivers matching on key names need this exact spelling.
        /// </summary>
        [JsonProperty("lFiles", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public LFiles lFiles { get => _lFiles; set => _lFiles = value; }

        [JsonProperty("SysDetail", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public SysDetail SysDetail { get => _SysDetail; set => _SysDetail = value; }
    }

    /// <summary>
    /// Like VerGetReq, but without the Dyk string or the file list; only the version, the level and
    /// the system details are sent.
    /// </summary>
    public class VerChkReq
    {
        private string _Aver = null;
        private string _RegLevel = null;
        private SysDetail _SysDetail = null;

        [JsonProperty("@aver", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Aver { get => _Aver; set => _Aver = value; }

        [JsonProperty("@regLevel", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RegLevel { get => _RegLevel; set => _RegLevel = value; }

        [JsonProperty("SysDetail", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public SysDetail SysDetail { get => _SysDetail; set => _SysDetail = value; }
    }

    /// <summary>
    /// Flat log record of fifteen string fields, each written as an @ attribute named exactly like
    /// its property. Times and IP addresses are plain strings, so their format is whatever the
    /// caller puts in.
    /// </summary>
    public class KeyStoreLog
    {
        private string _SysID = null;
        private string _OSType = null;
        private string _DeviceMake = null;
        private string _DeviceModel = null;
        private string _DeviceLevel = null;
        private string _DeviceSerial = null;
        private string _KeySerial = null;
        private string _PublicIP = null;
        private string _LocalIP = null;
        /// <summary>
        /// SysTime and AccessTime are separate fields; this class sets neither of them and does not
        /// relate one to the other.
        /// </summary>
        private string _SysTime = null;
        private string _AccessType = null;
        private string _AccessTime = null;
        private string _AccessStatus = null;
        private string _AccessError = null;
        private string _OtherOSInfo = null;


        [JsonProperty("@SysID", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string SysID { get => _SysID; set => _SysID = value; }

        [JsonProperty("@OSType", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string OSType { get => _OSType; set => _OSType = value; }

        [JsonProperty("@DeviceMake", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DeviceMake { get => _DeviceMake; set => _DeviceMake = value; }

        [JsonProperty("@DeviceModel", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DeviceModel { get => _DeviceModel; set => _DeviceModel = value; }

        [JsonProperty("@DeviceLevel", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DeviceLevel { get => _DeviceLevel; set => _DeviceLevel = value; }

        [JsonProperty("@DeviceSerial", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DeviceSerial { get => _DeviceSerial; set => _DeviceSerial = value; }

        [JsonProperty("@KeySerial", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeySerial { get => _KeySerial; set => _KeySerial = value; }

        [JsonProperty("@PublicIP", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string PublicIP { get => _PublicIP; set => _PublicIP = value; }

        [JsonProperty("@LocalIP", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string LocalIP { get => _LocalIP; set => _LocalIP = value; }

        [JsonProperty("@SysTime", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string SysTime { get => _SysTime; set => _SysTime = value; }

        [JsonProperty("@AccessType", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string AccessType { get => _AccessType; set => _AccessType = value; }

        [JsonProperty("@AccessTime", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string AccessTime { get => _AccessTime; set => _AccessTime = value; }

        [JsonProperty("@AccessStatus", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string AccessStatus { get => _AccessStatus; set => _AccessStatus = value; }

        [JsonProperty("@AccessError", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string AccessError { get => _AccessError; set => _AccessError = value; }

        [JsonProperty("@OtherOSInfo", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string OtherOSInfo { get => _OtherOSInfo; set => _OtherOSInfo = value; }
    }

    /// <summary>
    /// Outer envelope whose only member is RegReqData; when that member is null, serialization
    /// yields an empty object.
    /// </summary>
    public class RegReq
    {
        private RegReqData _RegReqData = null;

        [JsonProperty("RegReqData", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public RegReqData RegReqData { get => _RegReqData; set => _RegReqData = value; }
    }

    /// <summary>
    /// Pairs a version attribute with a text body. In the XML form, the body becomes the element's
    /// inner text, not a nested object.
    /// </summary>
    public class RegReqData
    {
        private string _Ver = null;
        private string _RegDvcReq = null;

        [JsonProperty("@ver", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Ver { get => _Ver; set => _Ver = value; }

        /// <summary>
        /// Despite its name, this holds a string, not a RegDvcReq object. A caller must serialize
        /// any request to text before assigning it, and that text is then written as element
        /// content under the #text key.
        /// </summary>
        [JsonProperty("#text", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RegDvcReq { get => _RegDvcReq; set => _RegDvcReq = value; }
    }
}
