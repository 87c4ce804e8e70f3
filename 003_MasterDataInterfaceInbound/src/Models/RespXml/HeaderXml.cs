using Newtonsoft.Json;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    /// <summary>
    /// Binds the "?xml" declaration key that the XML-to-JSON conversion emits.
    /// </summary>
    public class HeaderXml
    {
        [JsonProperty("?xml")]
        public string XmlVersion { get; set; }
    }
}
