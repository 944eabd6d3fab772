/*
 * Holds proxy connection settings and a sound flag as strings for DataContract and Json.NET
 * serialization.
 */
namespace galvevik.device.reg.aadhaar.framework
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [DataContract(Name = "ProxySettings", Namespace = "")]
    public class ProxySettings
    {

        /// <summary>
        /// The "" defaults are written to JSON because only null is skipped. However, a key that is
        /// missing on read sets the field to null, not "".
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@ProxyServer", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string ProxyServer = "";

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@ProxyPort", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string ProxyPort = "";

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@UserName", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string UserName = "";

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@Password", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string Password = "";

        /// <summary>
        /// FaceSound has no DefaultValueHandling, so it is always written and keeps "1" when the
        /// input omits it.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@FaceSound")]
        public string FaceSound = "1";
    }
}
