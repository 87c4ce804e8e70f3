/*
 * Binds the ns0:MT_FRE_CorrectedSale message. CorrectedSaleXml reads Items as one
 * CorrectedSaleXmlDto and CorrectedSaleXml2 as a list, so either JSON shape can be deserialized:
 * an object for one element or an array for several.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class CorrectedSaleXml
    {
        [JsonProperty("ns0:MT_FRE_CorrectedSale")]
        public MT_FRE_CorrectedSale MT_FRE_CorrectedSale { get; set; }
    }

    public class MT_FRE_CorrectedSale
    {
        public CorrectedSaleXmlDto Items { get; set; }
    }

    public class CorrectedSaleXml2
    {
        [JsonProperty("ns0:MT_FRE_CorrectedSale")]
        public MT_FRE_CorrectedSale2 MT_FRE_CorrectedSale { get; set; }
    }

    public class MT_FRE_CorrectedSale2
    {
        public List<CorrectedSaleXmlDto> Items { get; set; }
    }
}
