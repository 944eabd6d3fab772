/*
 * Holds the '@err', '@info', '@msg' and '@link' values of an error block as strings; Ignore leaves
 * any member that is still null out when the object is written back to JSON.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class ErrInfo
    {
        string _Err;
        string _Info;
        string _Msg;
        string _Link;

        [JsonProperty("@err", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Err { get => _Err; set => _Err = value; }

        [JsonProperty("@info", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Info { get => _Info; set => _Info = value; }

        [JsonProperty("@msg", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Msg { get => _Msg; set => _Msg = value; }

        [JsonProperty("@link", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public  string Link { get => _Link; set => _Link = value; }
    }
}
