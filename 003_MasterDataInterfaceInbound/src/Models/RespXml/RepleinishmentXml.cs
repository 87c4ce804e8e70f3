/*
 * Binds the ns0:MT_FRE_Repleinishment message in its single and repeated shapes. RepleinishmentXml
 * reads Items as one RepleinishmentXmlDto and RepleinishmentXml2 as a list, for when the converted
 * XML holds one element or several.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class RepleinishmentXml
    {
        [JsonProperty("ns0:MT_FRE_Repleinishment")]
        public MT_FRE_Repleinishment MT_FRE_Repleinishment { get; set; }
    }

    public class MT_FRE_Repleinishment
    {
        public RepleinishmentXmlDto Items { get; set; }
    }

    public class RepleinishmentXml2
    {
        [JsonProperty("ns0:MT_FRE_Repleinishment")]
        public MT_FRE_Repleinishment2 MT_FRE_Repleinishment { get; set; }
    }

    public class MT_FRE_Repleinishment2
    {
        public List<RepleinishmentXmlDto> Items { get; set; }
    }
}
