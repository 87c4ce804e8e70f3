/*
 * Binds the ns0:MT_PnLs_ItemUOM message, whose child is ItemUOM. ItemUomXml reads one
 * ItemUomXmlDto and ItemUomXml2 reads a list, through the node type MT_PnLs_ItemUOM_2 with its
 * extra underscore.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class ItemUomXml
    {
        [JsonProperty("ns0:MT_PnLs_ItemUOM")]
        public MT_PnLs_ItemUOM MT_PnLs_ItemUOM { get; set; }
    }

    public class MT_PnLs_ItemUOM
    {
        public ItemUomXmlDto ItemUOM { get; set; }
    }

    public class ItemUomXml2
    {
        [JsonProperty("ns0:MT_PnLs_ItemUOM")]
        public MT_PnLs_ItemUOM_2 MT_PnLs_ItemUOM { get; set; }
    }

    public class MT_PnLs_ItemUOM_2
    {
        public List<ItemUomXmlDto> ItemUOM { get; set; }
    }
}
