/*
 * Holds four string status fields that map to JSON keys with an '@' prefix, which Json.NET's
 * XML-to-JSON conversion uses for attributes.
 */
using Newtonsoft.Json;


namespace galvevik.device.reg.aadhaar.communication
{
    public class SysStatus
    {
        /// <summary>
        /// IgnoreAndPopulate leaves a null value out when serializing and sets a missing key to
        /// null when deserializing; all four properties use this setting.
        /// </summary>
        [JsonProperty("@sStatus", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string sStatus { get; set; }

        [JsonProperty("@tStatus", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string tStatus { get; set; }

        [JsonProperty("@iUser", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string iUser { get; set; }

        [JsonProperty("@iUsD", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string iUsD { get; set; }
    }
}
