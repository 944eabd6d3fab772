/*
 * Holds ten policy values, each a string mapped to the '@'-prefixed key of the same name; none is
 * parsed or validated here, so any numeric or flag meaning is left for the caller to read out.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class SysPolicy
    {
        string _kr; string _il; string _kgf; string _rit; string _kspc; string _pt; 
        string _dkv; string _iUser; string _iUsD; string _iUsDLast;

        /// <summary>
        /// A member stays null when its key is missing from the JSON, and Ignore drops null members
        /// again when the object is written back, so a round trip keeps absent keys absent.
        /// </summary>
        [JsonProperty("@kr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string kr { get => _kr; set => _kr = value; }

        [JsonProperty("@il", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string il { get => _il; set => _il = value; }

        [JsonProperty("@kgf", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string kgf { get => _kgf; set => _kgf = value; }

        [JsonProperty("@rit", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string rit { get => _rit; set => _rit = value; }

        [JsonProperty("@kspc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string kspc { get => _kspc; set => _kspc = value; }

        [JsonProperty("@pt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string pt { get => _pt; set => _pt = value; }

        [JsonProperty("@dkv", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string dkv { get => _dkv; set => _dkv = value; }

        [JsonProperty("@iUser", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string iUser { get => _iUser; set => _iUser = value; }

        [JsonProperty("@iUsD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string iUsD { get => _iUsD; set => _iUsD = value; }

        [JsonProperty("@iUsDLast", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string iUsDLast { get => _iUsDLast; set => _iUsDLast = value; }
    }
}
