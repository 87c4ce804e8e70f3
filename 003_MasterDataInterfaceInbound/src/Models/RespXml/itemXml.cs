using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    /// <summary>
    /// Only the single-LineItem shape is shown here; a file with repeated LineItem elements would
    /// convert to an array that this type cannot bind.
    /// </summary>
    public class ItemXml
    {
        [JsonProperty("ns0:MT_PnLs_Item")]
        public MT_PnLs_Item MT_PnLs_Item { get; set; }
    }

    public class MT_PnLs_Item
    {
        public string SAPIDocNo { get; set; }
        public LineItem LineItem { get; set; }
    }

    public class LineItem : ItemXmlDto
    {
        /// <summary>
        /// BlockBySite is a list; ReadXmlData marks a lone element as an array, so one
        /// PLANT/SPPROCTYPE pair or several bind to it.
        /// </summary>
        public IList<BlockBySite> BlockBySite { get; set; }
    }

    public class BlockBySite
    {
        public string PLANT { get; set; }
        public string SPPROCTYPE { get; set; }
    }
}
