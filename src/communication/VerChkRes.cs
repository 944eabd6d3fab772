/*
 * Maps a response with an ErrInfo block and an LFiles list, each null when its key is absent; its
 * shape matches VerGetRes.
 */
using Newtonsoft.Json;

namespace galvevik.device.reg.aadhaar.communication
{
    public class VerChkRes
    {
        ErrInfo _ErrInfo;
        LFiles _LFiles;

        [JsonProperty("ErrInfo", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ErrInfo ErrInfo { get => _ErrInfo; set => _ErrInfo = value; }

        [JsonProperty("LFiles", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LFiles LFiles { get => _LFiles; set => _LFiles = value; }
    }
}
