/*
 * Json.NET data models for device lists: CDevice and CDevicedcl map '@'-prefixed JSON names onto
 * plain fields, the form Json.NET gives XML attributes when it converts XML to JSON. DeviceSetting
 * and DeviceSettingdcl hold those records in lists filled through SingleOrArrayConverter, so a
 * JSON value that is one object and one that is an array of objects both end up as a List.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class CDevice
    {
        [JsonProperty("@id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string id;
        [JsonProperty("@s", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string s;
        [JsonProperty("@m", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string m;
        [JsonProperty("@p", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string p;
        [JsonProperty("@it", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string it;
        [JsonProperty("@st", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string st;
        /// <summary>
        /// iss starts at 0, and because Ignore treats 0 as the default for an int, a 0 value is
        /// left out when the object is written to JSON.
        /// </summary>
        [JsonProperty("@is", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int iss = 0;
    }
    public class CDevicedcl
    {
        [JsonProperty("@id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SysId;
        [JsonProperty("@s", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SerialNo;
        [JsonProperty("@m", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Model;
        [JsonProperty("@ds", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DC;
        [JsonProperty("@l", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Level;
    }
    public class DeviceSetting
    {
        /// <summary>
        /// Custom converter indicates that we need to parse a single item or multiple items into the devices collection
        /// </summary>
        [JsonConverter(typeof(SingleOrArrayConverter<CDevice>))]
        public List<CDevice> Devices = null;
    }
    class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(List<T>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = Newtonsoft.Json.Linq.JToken.Load(reader);
            if (token.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            {
                return token.ToObject<List<T>>();
            }
            return new List<T> { token.ToObject<T>() };
        }

        /// <summary>
        /// Returning false makes Json.NET write the list with its normal serializer, so WriteJson
        /// is not reached through serialization.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
    public class DeviceSettingdcl
    {
        /// <summary>
        /// Custom converter indicates that we need to parse a single item or multiple items into the devices collection
        /// </summary>
        [JsonConverter(typeof(SingleOrArrayConverter<CDevicedcl>))]
        public List<CDevicedcl> Devicesdcl = null;
    }
}
