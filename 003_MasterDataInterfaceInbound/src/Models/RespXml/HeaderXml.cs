using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    /// <summary>
    /// Binds the "?xml" declaration key that the XML-to-JSON conversion emits: an object with
    /// the declaration's "@version" and "@encoding".
    /// </summary>
    public class HeaderXml
    {
        [JsonProperty("?xml")]
        public JObject XmlVersion { get; set; }
    }
}
