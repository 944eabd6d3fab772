using System;
using System.Linq;
using Newtonsoft.Json;
namespace galvevik.device.reg.aadhaar.communication
{
    public class SysConfig
    {

        /// <summary>
        /// Machine Id
        /// </summary>
        [JsonProperty("@id", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Id { get; set; }
        /// <summary>
        /// Time Stamp
        /// </summary>
        [JsonProperty("@ts", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Ts { get; set; }
        /// <summary>
        /// Device Version
        /// </summary>
        [JsonProperty("@rdsVer", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdsVer { get; set; }
        /// <summary>
        /// CA RD Version
        /// </summary>
        [JsonProperty("@cRdsVer", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string cRdsVer { get; set; }
        /// <summary>
        /// Cache Public Key
        /// </summary>
        [JsonProperty("@pc", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string pc { get; set; }
        /// <summary>
        /// Cache Machine Id
        /// </summary>
        [JsonProperty("@mi", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Mi { get; set; }
        /// <summary>
        /// DP Id
        /// </summary>
        [JsonProperty("@dpId", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DpId { get; set; }
        /// <summary>
        /// RDS Id
        /// </summary>
        [JsonProperty("@rdsId", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdsId { get; set; }
        /// <summary>
        /// RD Service MD5 to get update
        /// </summary>
        [JsonProperty("@rdsMD5", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdsMD5 { get; set; }
        /// <summary>
        /// Key Resign Flag - if key is generated from old cert need to resign existing cert with SHA256 if RD is SH1 Base - UKC #68662
        /// </summary>
        [JsonProperty("@keyResign", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeyResign { get; set; }
        /// <summary>
        /// Is Logging Enabled
        /// </summary>
        [JsonProperty("@isLog", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string IsLog { get; set; }
        /// <summary>
        /// Key Generate from
        /// </summary>
        [JsonProperty("@keyGenFrom", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeyGenFrom { get; set; }
        /// <summary>
        /// Device ReInit time
        /// </summary>
        [JsonProperty("@reinitTime", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string ReinitTime { get; set; }
        /// <summary>
        /// Indicate Frontend need to change the Key Store Password - Password recived as StorePass element to be shared
        /// </summary>
        [JsonProperty("@keyStorePassChange", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeyStorePassChange { get; set; }
        /// <summary>
        /// Server Time in GMT yyyy-MM-ddTHH:MM:ss
        /// </summary>
        [JsonProperty("@ServerTime", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string ServerTime { get; set; }
        /// <summary>
        /// DevKIT Key Validity.
        /// </summary>
        [JsonProperty("@KeyValidity", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeyValidity { get; set; }
        /// <summary>
        /// RD Client Application Current Version - Front End to check webservice version and RD client Version to  notify update or to chose update URL
        /// </summary>
        [JsonProperty("@rdAppVer", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdAppVer { get; set; }
        /// <summary>
        /// RD client App Force Update, is RD client app force update status. If yes, stop the service and force update 
        /// </summary>
        [JsonProperty("@rdAppForceUpd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string RdAppForceUpd { get; set; }
        /// <summary>
        /// Client Source App version, to check version this webservice is being called. Need to validate calling service - Client App version and RD CLient app version are different
        /// </summary>
        [JsonProperty("@clientAppVer", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string ClientAppVer { get; set; }
        /// <summary>
        /// Client App Force Update, is Client App force update status. If yes and operations begs for configuration, Notify to update Client app    
        /// </summary>
        [JsonProperty("@clientAppForceUpd", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string ClientAppForceUpd { get; set; }


    }
}
