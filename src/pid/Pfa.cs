/*
 * Pfa holds five optional strings. DataContractSerializer writes them as child elements of a Pfa
 * element with no namespace. Json.NET writes them under @-prefixed names, which is the form its
 * XML converter turns into attributes.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.pid
{
    [DataContract(Namespace = "", Name = "Pfa")]
    public class Pfa
    {
        /// <summary>
        /// Every field starts null. Json.NET leaves a null field out of its output and keeps it
        /// null when the member is missing on input. DataContract output still writes it as a nil
        /// element. With no Order set, DataContract writes the fields alphabetically: av, lav, lmv,
        /// ms, mv.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@ms")]
        public String ms;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@mv")]
        public String mv = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@av")]
        public String av = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@lav")]
        public String lav = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@lmv")]
        public String lmv = null;

    }
}
