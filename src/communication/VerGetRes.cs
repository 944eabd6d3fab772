/*
 * Same two members as VerChkRes, an ErrInfo block and an LFiles list read from keys named like the
 * properties, either one left null when missing.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class VerGetRes
    {
        ErrInfo _ErrInfo; LFiles _LFiles;

        [JsonProperty("ErrInfo", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ErrInfo ErrInfo { get => _ErrInfo; set => _ErrInfo = value; }

        [JsonProperty("LFiles", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LFiles LFiles { get => _LFiles; set => _LFiles = value; }
    }
}
