/*
 * Collects the parts of a device-data response, each under a key equal to its property name: an
 * ErrInfo block plus SysConfig, SysStatus, UC and DK objects. Any part absent from the JSON stays
 * null, so readers null-check each one before use.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class ResDvcData
    {
        ErrInfo _ErrInfo; SysConfig _SysConfig;
        SysStatus _SysStatus;
        UC _UC;
        DK _DK;

        [JsonProperty("ErrInfo", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ErrInfo ErrInfo { get => _ErrInfo; set => _ErrInfo = value; }

        [JsonProperty("SysConfig", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public SysConfig SysConfig { get => _SysConfig; set => _SysConfig = value; }

        [JsonProperty("SysStatus", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public SysStatus SysStatus { get => _SysStatus; set => _SysStatus = value; }

        [JsonProperty("UC", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public UC UC { get => _UC; set => _UC = value; }

        [JsonProperty("DK", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DK DK { get => _DK; set => _DK = value; }
    }
}
