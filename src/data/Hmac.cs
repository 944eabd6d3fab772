/*
 * Carries a text value and a name attribute, with the same Json.NET and DataContract mapping as
 * Data.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.data
{
    [DataContract(Name = "Hmac", Namespace = "")]
    public class Hmac
    {
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("#text", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string value = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("@name", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string name = null;
    }
}
