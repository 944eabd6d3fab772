/*
 * Two wrappers around one string each: RegRes uses its property name as the JSON key, while
 * RegResData reads its value from a 'text' key.
 */
namespace galvevik.device.reg.aadhaar.communication
{
    public class RegRes
    {
        string _RegResData;

        public string RegResData { get => _RegResData; set => _RegResData = value; }
    }
    public class RegResData
    {
        string _RegDvcRes;

        [Newtonsoft.Json.JsonProperty("text", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string RegDvcRes { get => _RegDvcRes; set => _RegDvcRes = value; }
    }
}
