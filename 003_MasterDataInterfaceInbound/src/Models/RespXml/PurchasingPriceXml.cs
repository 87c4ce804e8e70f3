using MasterData.Data.Dtos;
using Newtonsoft.Json;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    /// <summary>
    /// Uses the same "ns0:MT_GARTEVEL_SellingPrice" root as SalesPriceOnlineXml; only the node type
    /// differs.
    /// </summary>
    public class PurchasingPriceXml
    {
        [JsonProperty("ns0:MT_GARTEVEL_SellingPrice")]
        public MT_GARTEVEL_SellingPrice_Node MT_GARTEVEL_SellingPrice { get; set; }
    }

    public class MT_GARTEVEL_SellingPrice_Node
    {
        public PurchasingPriceXmlDto SellingPrice { get; set; }
    }
}
