/*
 * Holds only an ErrInfo block read from the 'ErrInfo' key, left null when that key is missing.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
   public class ResDeRegDvcData
    {
        ErrInfo _ErrInfo;
        [JsonProperty("ErrInfo", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public  ErrInfo ErrInfo { get => _ErrInfo; set => _ErrInfo = value; }
    }
}
