/*
 * Holds string attributes carried in a JSON object with '@'-prefixed keys, which is Json.NET's
 * form for XML attributes. The keys in the JsonProperty attributes, not the C# property names,
 * decide the mapping, so renaming a property is safe but changing a key is not.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class DK
    {
        [JsonProperty("@apd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Apd { get; set; }

        [JsonProperty("@pub", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Pub { get; set; }

        [JsonProperty("@pri", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Pri { get; set; }

        [JsonProperty("@level", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string level { get; set; }

        [JsonProperty("@pe", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Pe { get; set; }

        [JsonProperty("@pm", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Pm { get; set; }

        [JsonProperty("@status", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Status { get; set; }

        [JsonProperty("@dc", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Dc { get; set; }

        [JsonProperty("@rnd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string rnd { get; set; }

        [JsonProperty("@aStatus", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string aStatus { get; set; }

        [JsonProperty("@ck", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string CK { get; set; }
    }
}
