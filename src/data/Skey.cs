/*
 * Maps an element with ci and ki attributes and text content, for both Json.NET and
 * DataContractSerializer.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.data
{
    [DataContract(Name = "Skey", Namespace = "")]
    public class Skey
    {
        [JsonProperty("@ci", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DataMember(EmitDefaultValue = true)]
        public string ci = null;

        [JsonProperty("@ki", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DataMember(EmitDefaultValue = true)]
        public string ki = null;

        /// <summary>
        /// DataContractSerializer cannot write XML attributes, so under that serializer all three
        /// members become child elements, in alphabetical order because no Order is set.
        /// </summary>
        [JsonProperty("#text", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DataMember(EmitDefaultValue = true)]
        public string value = null;
    }
}
