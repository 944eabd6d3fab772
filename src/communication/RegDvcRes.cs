/*
 * Maps a response holding a nested ResDvcData object plus '@aver' and '@ts' strings; the nested
 * object is null when 'ResDvcData' is absent, so callers check it before reading its members.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class RegDvcRes
    {
        ResDvcData _ResDvcData;
        string _Aver; string _Ts;

        [JsonProperty("ResDvcData", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public  ResDvcData ResDvcData { get => _ResDvcData; set => _ResDvcData = value; }

        [JsonProperty("@aver", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public  string Aver { get => _Aver; set => _Aver = value; }

        [JsonProperty("@ts", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public  string Ts { get => _Ts; set => _Ts = value; }
    }
}
