/*
 * Pi holds eleven optional strings. DataContractSerializer writes them as a Pi element with no
 * namespace, and Json.NET writes them as @-prefixed members, the prefix its XML converter maps to
 * attributes. Every field starts null and stays null when absent from input.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.pid
{
    [DataContract(Namespace = "", Name = "Pi")]
    public class Pi
    {
        /// <summary>
        /// ms, gender and dobt have no initializer, but like the fields set to null they still
        /// start as null. Both serializers treat them the same as the rest.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@ms")]
        public String ms;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@gender")]
        public String gender;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@dobt")]
        public String dobt;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@mv")]
        public String mv = null;

        /// <summary>
        /// With no Order given, DataContractSerializer writes members sorted by name: age, dob,
        /// dobt, email, gender, lmv, lname, ms, mv, name, phone. Moving fields around in this class
        /// does not change its output.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@name")]
        public String name = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@lname")]
        public String lname = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@lmv")]
        public String lmv = null;

        /// <summary>
        /// Under IgnoreAndPopulate, Json.NET skips any member that is null when writing.
        /// EmitDefaultValue = true makes DataContract output keep that member as a nil element.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@dob")]
        public String dob = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@age")]
        public String age = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@phone")]
        public String phone = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@email")]
        public String email = null;
    }
}
