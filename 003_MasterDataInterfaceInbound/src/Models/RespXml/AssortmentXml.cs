/*
 * Binds the ns0:MT_FRE_AssortmentSite message in two shapes. AssortmentXml reads Items as one
 * AssortmentXmlDto and AssortmentXml2 reads it as a list, matching how XML-to-JSON conversion
 * gives an object for one element and an array for several.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class AssortmentXml
    {
        [JsonProperty("ns0:MT_FRE_AssortmentSite")]
        public MT_FRE_AssortmentSite MT_FRE_AssortmentSite { get; set; }
    }

    public class MT_FRE_AssortmentSite
    {
        public AssortmentXmlDto Items { get; set; }
    }

    public class AssortmentXml2
    {
        [JsonProperty("ns0:MT_FRE_AssortmentSite")]
        public MT_FRE_AssortmentSite2 MT_FRE_AssortmentSite { get; set; }
    }

    public class MT_FRE_AssortmentSite2
    {
        public List<AssortmentXmlDto> Items { get; set; }
    }
}
