/*
 * Binds a converted XML message under its ns0: root key, with Items read as a list of
 * AssortOnlineXmlDto.
 */
using MasterData.Data.Entities.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class AssortmentOnlineXml
    {
        [JsonProperty("ns0:MT_SAP_SiteProduct")]
        public MT_SAP_SiteProduct MT_SAP_SiteProduct { get; set; }
    }

    public class MT_SAP_SiteProduct
    {
        public List<AssortOnlineXmlDto> Items { get; set; }
    }
}
