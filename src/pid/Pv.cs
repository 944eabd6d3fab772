/*
 * Pv holds two optional strings. DataContractSerializer writes them as a Pv element with otp
 * before pin. Json.NET writes them as @otp and @pin and leaves out either one when it is null.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace galvevik.device.reg.aadhaar.pid
{
    [DataContract(Namespace = "", Name = "Pv")]
    public class Pv
    {
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@otp")]
        public String otp = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, PropertyName = "@pin")]
        public String pin = null;
    }
}
