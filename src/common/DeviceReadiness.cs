/*
 * Plain data holders for platform and policy settings. PlatForm pairs an environment string with
 * another string and a byte array, and PlatForms keeps one process-wide list of them. Policy
 * carries three strings whose JSON names begin with @, so Newtonsoft treats them as attributes
 * when the JSON is converted to XML.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Management;
using System.Runtime.Serialization;
using galvevik.device.reg.aadhaar.communication;
using System.Security.Cryptography.X509Certificates;

namespace galvevik.device.reg.aadhaar.common
{
    internal class PlatForm
    {
        private string _env = null;
        private string _uCi = null;
        private byte[] _uPub = null;

        public string env { get => _env; set => _env = value; }
        public string uCi { get => _uCi; set => _uCi = value; }
        public byte[] uPub { get => _uPub; set => _uPub = value; }
    }

    internal static class PlatForms
    {
        /// <summary>
        /// Static and shared by every caller in the process. It stays null until some code assigns
        /// a list, so readers must check for null before iterating.
        /// </summary>
        public static List<PlatForm> lstPlatForm = null;
    }

    internal class Policy
    {
        /// <summary>
        /// Because of IgnoreAndPopulate, Newtonsoft leaves this field out of the output while it is
        /// null; the same holds for the next two fields.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("@spcg", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string spcg = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("@dpcg", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string dpcg = null;

        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("@dvcrt", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string dvcrt = null;
    }  
}
