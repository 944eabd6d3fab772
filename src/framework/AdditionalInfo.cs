/*
 * Declares the option records that go into a capture request. They are shaped for both
 * DataContractSerializer, which uses no XML namespace, and Json.NET. PidOptions is the root: it
 * holds an Opts set of attributes, an optional Demo block and CustOpts name/value pairs.
 * AdditionalInfo carries a Param list for DeviceInfo. Members with '@'-prefixed JSON names match
 * the way Json.NET's XML-to-JSON conversion names attributes, while plain names such as Opts or
 * Param are child elements. SingleOrArrayConverter lets CustOpts read Param whether the JSON holds
 * one object or an array.
 */
namespace galvevik.device.reg.aadhaar.framework
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [DataContract(Name ="AdditionalInfo", Namespace ="")]
    public class AdditionalInfo
    {
        /// <summary>
        /// Param here is an IList with no single-or-array converter, so Json.NET reads it only from
        /// a JSON array, unlike CustOpts.Param.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Param", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public IList<Param> Param { get; set; }
    }

    /// <summary>
    /// CustOpts carries no DataContract attribute, unlike its neighbours. Its Param field goes
    /// through SingleOrArrayConverter, so one converted &lt;Param&gt; element (a JSON object) and
    /// several (a JSON array) both end up as a List.
    /// </summary>
    public class CustOpts
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Param", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        [JsonConverter(typeof(SingleOrArrayConverter<Param>))]
        public List<Param> Param = null;
    }
    [DataContract(Name = "Opts", Namespace = "")]
    public class Opts
    {
        /// <summary>
        /// With IgnoreAndPopulate and no DefaultValue attribute, null is the default Json.NET
        /// compares against. A null field is left out when writing, and a missing '@...' key is set
        /// to null when reading. The same holds for every Opts field except env.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@fCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string fCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@fType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string fType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@iCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string iCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@iType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string iType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@format", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string format = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pidVer", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pidVer = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@timeout", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string timeout = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@otp", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string otp = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@wadh", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string wadh = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@posh", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string posh = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@env")]
        public string env = "P";

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pTimeout", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pTimeout = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@pgCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pgCount = null;
    }

    [DataContract(Name = "Param", Namespace = "")]
    public class Param
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@name", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string name = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@value", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string value = null;
    }

    [DataContract(Name = "PidOptions", Namespace = "")]
    public class PidOptions
    {
        /// <summary>
        /// ver also lacks DefaultValueHandling, so it is always written and keeps "1.0" when the
        /// input omits it.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@ver")]
        public string ver = "1.0";

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Opts", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public Opts Opts = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Demo", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public pid.Demo Demo = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("CustOpts", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public CustOpts CustOpts = null;
    }

    /// <summary>
    /// Json.NET converter that reads either one JSON value or an array into a List&lt;T&gt;. It
    /// handles reading only.
    /// </summary>
    class SingleOrArrayConverter<T> : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only an exact List<T> qualifies; an IList<T> or an array type does not match this
            // check.
            return objectType == typeof(List<T>);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Loading the whole token first lets the method look at its shape before choosing what
            // to convert it into.
            Newtonsoft.Json.Linq.JToken token = Newtonsoft.Json.Linq.JToken.Load(reader);
            if (token.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            {
                // For example, [{"@name":"a"},{"@name":"b"}] becomes a two-item list.
                return token.ToObject<List<T>>();
            }
            // Any non-array token, e.g. {"@name":"a","@value":"1"}, is converted to one T and
            // wrapped, giving a one-item list. A JSON null is not an array either and also takes
            // this path.
            return new List<T> { token.ToObject<T>() };
        }

        /// <summary>
        /// With CanWrite false, Json.NET writes the list with its normal array handling and does
        /// not route it through this converter, so WriteJson is not reached that way.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
