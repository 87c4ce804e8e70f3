/*
 * Binds a stock change message whose root holds a list of StockChangeXmlDto records, the shape
 * Json.NET gives repeated StockChange elements; StockChangeXml1 takes the single-element shape.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class StockChangeXml
    {
        [JsonProperty("ns0:MT_ZENRIDEX_Stock_Change_In")]
        public MT_ZENRIDEX_Stock_Change_In MT_ZENRIDEX_Stock_Change_In { get; set; }
    }

    public class MT_ZENRIDEX_Stock_Change_In
    {
        public IList<StockChangeXmlDto> StockChange { get; set; }
    }
}
