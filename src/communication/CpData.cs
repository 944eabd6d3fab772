/*
 * Maps a flat JSON object whose keys all begin with '@' onto string properties. This is the form
 * Json.NET gives XML attributes when it converts XML to JSON, so each property stands for one
 * attribute of a single element. Every property uses IgnoreAndPopulate: a null value is left out
 * when serializing, and a missing key deserializes to null.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class CpData 
    {
        [JsonProperty("@actn", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Actn { get; set; }

        [JsonProperty("@sr", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Sr { get; set; }

        [JsonProperty("@make", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Make { get; set; }

        [JsonProperty("@model", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Model { get; set; }

        [JsonProperty("@qty", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Qty { get; set; }

        [JsonProperty("@nfiq", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Nfiq { get; set; }

        [JsonProperty("@cons", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Cons { get; set; }

        [JsonProperty("@mnp", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Mnp { get; set; }

        [JsonProperty("@cts", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Cts { get; set; }

        [JsonProperty("@status", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Status { get; set; }

        [JsonProperty("@err", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string err { get; set; }

        [JsonProperty("@errInfo", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string ErrInfo { get; set; }
    }
}
