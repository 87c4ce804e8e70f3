using MasterData.Data.Dtos;
using Newtonsoft.Json;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    /// <summary>
    /// Same root name as PurchasingPriceXml but a different node type, which adds an IDOCHeader to
    /// the mapping.
    /// </summary>
    public class SalesPriceOnlineXml
    {
        [JsonProperty("ns0:MT_GARTEVEL_SellingPrice")]
        public MT_GARTEVEL_SellingPrice MT_GARTEVEL_SellingPrice { get; set; }
    }

    public class MT_GARTEVEL_SellingPrice
    {
        public IDOCHeader IDOCHeader { get; set; }
        public SalesPriceOnlineXmlDto SellingPrice { get; set; }
    }

    /// <summary>
    /// Meant for the list form, but the MT_GARTEVEL_SellingPrice2 type it uses is declared elsewhere.
    /// </summary>
    public class SalesPriceOnlineXml2
    {
        [JsonProperty("ns0:MT_GARTEVEL_SellingPrice")]
        public MT_GARTEVEL_SellingPrice2 MT_GARTEVEL_SellingPrice { get; set; }
    }
}
