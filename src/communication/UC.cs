/*
 * Holds seven string values mapped to '@'-prefixed keys: three pairs sharing the p, s and pp
 * prefixes, each with a Ci and a Pub member, plus actn.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class UC
    {
        string _pCi; string _pPub;
        string _sCi; string _sPub;
        string _ppCi; string _ppPub;
        string _actn;

        /// <summary>
        /// Deserialization sets each member on its own, so one member of a pair can be present
        /// while the other is null; callers check both before treating a pair as complete.
        /// </summary>
        [JsonProperty("@pCi", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string pCi { get => _pCi; set => _pCi = value; }

        [JsonProperty("@pPub", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string pPub { get => _pPub; set => _pPub = value; }

        [JsonProperty("@sCi", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string sCi { get => _sCi; set => _sCi = value; }

        [JsonProperty("@sPub", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string sPub { get => _sPub; set => _sPub = value; }

        [JsonProperty("@ppCi", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ppCi { get => _ppCi; set => _ppCi = value; }

        [JsonProperty("@ppPub", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ppPub { get => _ppPub; set => _ppPub = value; }

        [JsonProperty("@actn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string actn { get => _actn; set => _actn = value; }
    }
}
