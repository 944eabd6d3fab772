/*
 * Declares the records that describe a device and a capture reply, in a form usable by
 * DataContractSerializer (no XML namespace) and by Json.NET. PidData is the reply envelope: Resp
 * carries status and counts, DeviceInfo describes the device and links to AdditionalInfo, and
 * Skey, Hmac and Data come from the data namespace. RDService and Version describe a service and
 * its providers through Interface and ProviderModel lists. '@'-named members are attributes in
 * Json.NET's XML-to-JSON form and plain names are child elements. Every member is text or a nested
 * record that starts as null, so numeric values such as counts and scores need parsing before use.
 */
namespace galvevik.device.reg.aadhaar.framework
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// Device holds seven string attributes and no child elements. A null attribute is left out of
    /// JSON output, and an absent one reads back as null.
    /// </summary>
    [DataContract(Name = "Device", Namespace = "")]
    public class Device
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@type", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string type = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@tid", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string tid = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@dc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@mi", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string mi = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@mc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string mc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@dpId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dpId = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@idHash", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string idHash = null;
    }


    /// <summary>
    /// DeviceInfo repeats dpId, mi, mc and dc from Device and adds rdsId, rdsVer and an
    /// additional_info child. The two classes share no code, so renaming a member in one does not
    /// change the other.
    /// </summary>
    [DataContract(Name = "DeviceInfo", Namespace = "")]
    public class DeviceInfo
    {
        /// <summary>
        /// Private backing field for additional_info. Because the class has [DataContract], both
        /// serializers take only marked members, so this field is not written a second time next to
        /// the property.
        /// </summary>
        AdditionalInfo additionalInfo;
        /// <summary>
        /// The JSON name has no '@' prefix, so additional_info is read and written as a child
        /// object rather than an attribute.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "additional_info", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public AdditionalInfo additional_info { get { return this.additionalInfo; } set { this.additionalInfo = value; } }
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@dpId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dpId = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@rdsId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string rdsId = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@rdsVer", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string rdsVer = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@mi", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string mi = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@mc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string mc = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@dc", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string dc = null;

       
    }

    /// <summary>
    /// Each of the five parts is optional to both serializers. A missing element or JSON key leaves
    /// that member null, so code reading a PidData has to allow for any of them being absent.
    /// </summary>
    [DataContract(Name = "PidData", Namespace = "")]
    public class PidData
    {
        /// <summary>
        /// No DataMember sets an Order, so DataContractSerializer writes these members in
        /// alphabetical order, not in the order they are declared here. The same applies to every
        /// DataContract class in this file.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Resp", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public Resp Resp = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("DeviceInfo", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public DeviceInfo DeviceInfo = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Skey", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public data.Skey Skey = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Hmac", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public data.Hmac Hmac = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("Data", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public data.Data Data = null;
    }

    /// <summary>
    /// One provider entry inside Version: three string attributes and no children.
    /// </summary>
    [DataContract(Name = "ProviderModel", Namespace = "")]
    public class ProviderModel
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@mi", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string mi = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@type", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string type = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("@level", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string level = null;

       
    }

    /// <summary>
    /// One entry in RDService.Interface, pairing an id with a path string.
    /// </summary>
    [DataContract(Name = "Interface", Namespace = "")]
    public class Interface
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@id", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string id = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@path", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string path = null;

       
    }

    /// <summary>
    /// status and info are attributes, while Interface is a repeated child element collected into a
    /// list.
    /// </summary>
    [DataContract(Name = "RDService", Namespace = "")]
    public class RDService
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@status", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string status = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@info", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string info = null;

        /// <summary>
        /// This list has no single-or-array converter, so Json.NET reads it only from a JSON array.
        /// Json.NET's XML conversion turns a single child element into an object, not an array.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "Interface", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public List<Interface> Interface = null;

       
    }

    /// <summary>
    /// This class shares its name with System.Version. Inside this namespace, a bare Version
    /// resolves to this class before any imported type.
    /// </summary>
    [DataContract(Name = "Version", Namespace = "")]
    public class Version
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@rdsVer", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string rdsVer = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@rdsMD5", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string rdsMD5 = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@osId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string osId = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@osVer", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string osVer = null;

        /// <summary>
        /// The array-only rule described for RDService.Interface applies to ProviderModel as well.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty("ProviderModel", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public List<ProviderModel> ProviderModel = null;

      
    }

    /// <summary>
    /// Resp holds an error code and text plus counts, types, a quality score and timeout values,
    /// all as strings. A null member only means the attribute was absent from the input.
    /// </summary>
    [DataContract(Name = "Resp", Namespace = "")]
    public class Resp
    {
        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@errCode", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string errCode = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@errInfo", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string errInfo = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@iCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string iCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@pCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@fCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string fCount = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@fType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string fType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@iType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string iType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@pType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pType = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@nmPoints", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string nmPoints = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@qScore", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string qScore = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@pTimeout", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pTimeout = null;

        [DataMember(EmitDefaultValue = true)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "@pgCount", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate)]
        public string pgCount = null;

       
    }




}
