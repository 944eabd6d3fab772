using System;
using Newtonsoft.Json;
namespace galvevik.device.reg.aadhaar.communication
{
    /// <summary>
    /// Host description sent to the registration service. Every member is a string, so nothing here
    /// checks format or range. Any parsing of these values is left to the code that reads them.
    /// IgnoreAndPopulate leaves a null property out of the JSON, but an empty string is still
    /// written. A missing member reads back as null. The wire names come from the attributes, not
    /// the C# names. Renaming osv or osb is safe, but editing an "@..." string changes what the
    /// service sees.
    /// </summary>
    public class SysDetail
    {

        /// <summary>
        /// Machi ne Unique Id
        /// </summary>
        [JsonProperty("@id",DefaultValueHandling=DefaultValueHandling.IgnoreAndPopulate)]
        public string Id { get; set; }
        /// <summary>
        /// Time stamp
        /// </summary>
        [JsonProperty("@ts", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Ts { get; set; }
        /// <summary>
        /// OS Type (Win 7/8/XP etc)
        /// </summary>
        [JsonProperty("@os", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Os { get; set; }
        /// <summary>
        /// OS Version
        /// </summary>
        [JsonProperty("@osv", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string osv { get; set; }
        /// <summary>
        /// OS Build No 
        /// </summary>
        [JsonProperty("@osb", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string osb { get; set; }
        /// <summary>
        /// OS Distributer
        /// </summary>
        [JsonProperty("@osd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string osd { get; set; }
        /// <summary>
        /// OS Update status
        /// </summary>
        [JsonProperty("@osu", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string osu { get; set; }
        /// <summary>
        /// MAC Address corresponding to place front end connecting
        /// </summary>
        [JsonProperty("@mac", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Mac { get; set; }
        /// <summary>
        /// Local IP Address
        /// </summary>
        [JsonProperty("@lip", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Lip { get; set; }
        /// <summary>
        /// Public IP Address
        /// </summary>
        [JsonProperty("@pip", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Pip { get; set; }
        /// <summary>
        /// Other Identification attribute Can customize depends on client app
        /// </summary>
        [JsonProperty("@other", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Other { get; set; }
        /// <summary>
        /// RDService Version
        /// </summary>
        [JsonProperty("@rdsVer", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdsVer { get; set; }
        /// <summary>
        /// Win device Id to get unique HardDrive (SN, PN, FB, Cap, Type
        /// All this mean to calculate os level fingerprint Base64 encode it add to string os
        /// </summary>
        [JsonProperty("@osId", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string OsId { get; set; }
    }
}
