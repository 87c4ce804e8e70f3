/*
 * Binds a store master message whose prefixed root ns0:MT_PnL_MasterData holds an Items collection
 * of StoreXmlDto records.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class StoreXml
    {
        // Root node around Payload
        [JsonProperty("ns0:MT_PnL_MasterData")]
        public MT_PnL_MasterData MT_PnL_MasterData { get; set; }
    }

    public class MT_PnL_MasterData
    {
        public IList<StoreXmlDto> Items { get; set; }
    }
}
