/*
 * Declares parts of the capture payload. Bios wraps a list of Bio entries with a dih attribute.
 * Demo groups Pi, Pa and Pfa child blocks under a lang attribute, and Pa holds the address parts
 * as string attributes. Demo is also the type of PidOptions.Demo, so the same block appears in
 * both the request options and a Pid. Every member is optional: missing JSON keys read as null,
 * and null members are left out of JSON output.
 */
namespace galvevik.device.reg.aadhaar.pid
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// Bio's four fields have no initializer, but as reference fields they start null like the
    /// rest. value is carried as an attribute string, not as element text.
    /// </summary>
    [DataContract(Name = "Bio", Namespace = "")]
    public class Bio
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@type", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string type;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@posh", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string posh;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@value", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string value;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@bs", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string bs;

    }

    [DataContract(Name = "Bios", Namespace = "")]
    public class Bios
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@dih", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dih = null;

        /// <summary>
        /// The Bio list has no SingleOrArrayConverter, so Json.NET reads it only from a JSON array.
        /// XML with a single &lt;Bio&gt; child converts to an object, which this member will not
        /// take as a list.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Bio", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public List<Bio> Bio = null;
    }

    [DataContract(Name = "Demo", Namespace = "")]
    public class Demo
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@lang", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string lang = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Pi", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public Pi Pi = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Pa", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public Pa Pa = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Pfa", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public Pfa Pfa = null;
    }

    /// <summary>
    /// Pa keeps thirteen address parts as attributes, each null unless set. ms is declared without
    /// an initializer but starts null in the same way.
    /// </summary>
    [DataContract(Name = "Pa", Namespace = "")]
    public class Pa
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@ms", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string ms;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@co", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string co = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@house", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string house = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@street", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string street = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@lm", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string lm = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@loc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string loc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@vtc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string vtc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@subdist", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string subdist = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@dist", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dist = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@state", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string state = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@po", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string po = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@country", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string country = null;
    }


}
