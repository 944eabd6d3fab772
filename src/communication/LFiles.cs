/*
 * Groups a '@currRdsVer' string with an array of LFile entries read from the 'lFile' key; the
 * array stays null when that key is missing.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
   public class LFiles
    {
        string _CurrRdsVer;
        LFile[] _lFile;

        [JsonProperty("@currRdsVer", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CurrRdsVer { get => _CurrRdsVer; set => _CurrRdsVer = value; }

        [JsonProperty("lFile", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LFile[] lFile { get => _lFile; set => _lFile = value; }
    }
}
