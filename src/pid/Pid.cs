/*
 * Pid is the root record of a capture payload. It joins the Bios list, an optional Demo block and
 * a Pv child with the ts, ver and wadh attributes, for both DataContract and Json.NET
 * serialization.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.pid
{
    [DataContract(Namespace = "", Name = "Pid")]
    public class Pid
    {
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName="Bios")]
        public Bios Bios;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@ts")]
        public String ts = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@ver")]
        public String ver = "2.0";

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@wadh")]
        public String wadh = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "Demo")]
        public Demo Demo = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "Pv")]
        public Pv Pv = null;
    }
}
