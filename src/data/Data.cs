/*
 * Describes one element's text and type attribute for two serializers: Json.NET through the
 * JsonProperty names, and DataContractSerializer through the contract attributes.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace galvevik.device.reg.aadhaar.data
{
    [DataContract(Name = "Data", Namespace = "")]
    public class Data
    {
        /// <summary>
        /// EmitDefaultValue keeps null members in DataContract output, while Json.NET's
        /// IgnoreAndPopulate drops them.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("#text", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string value = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("@type", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string type;
    }
}
