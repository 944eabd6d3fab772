/*
 * Describes one entry of a file list through five string members mapped to '@fn', '@fv', '@fs',
 * '@fupd' and '@fb'; no member is parsed or checked, so each stays null when its key is absent
 * from the JSON.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
   public class LFile
    {
        string _Fn; string _Fv; string _Fs; string _Fupd; string _Fb;
        [JsonProperty("@fn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Fn { get => _Fn; set => _Fn = value; }

        [JsonProperty("@fv", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Fv { get => _Fv; set => _Fv = value; }

        [JsonProperty("@fs", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Fs { get => _Fs; set => _Fs = value; }

        [JsonProperty("@fupd", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Fupd { get => _Fupd; set => _Fupd = value; }

        [JsonProperty("@fb", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Fb { get => _Fb; set => _Fb = value; }
    }
}
