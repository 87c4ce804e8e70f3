/*
 * Binds the stock change message when StockChange appears once, since Json.NET then gives a single
 * object instead of an array; the root key matches StockChangeXml.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Xml.Serialization;


namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class StockChangeXml1
    {
        // Root node around Payload
        [JsonProperty("ns0:MT_ZENRIDEX_Stock_Change_In")]
        public MT_ZENRIDEX_Stock_Change_In_1 MT_ZENRIDEX_Stock_Change_In { get; set; }
    }

    public class MT_ZENRIDEX_Stock_Change_In_1
    {
        public StockChangeXmlDto StockChange { get; set; }
    }
}
