/*
 * Binds the ns0:MT_PnLs_ItemBarcode message, whose child is Barcode rather than Items. BarcodeXml
 * reads one BarcodeXmlDto and BarcodeXml2 reads a list, covering the single-element and
 * repeated-element JSON shapes.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class BarcodeXml
    {
        [JsonProperty("ns0:MT_PnLs_ItemBarcode")]
        public MT_PnLs_ItemBarcode MT_PnLs_ItemBarcode { get; set; }
    }

    public class MT_PnLs_ItemBarcode
    {
        public BarcodeXmlDto Barcode { get; set; }
    }

    public class BarcodeXml2
    {
        [JsonProperty("ns0:MT_PnLs_ItemBarcode")]
        public MT_PnLs_ItemBarcode2 MT_PnLs_ItemBarcode { get; set; }
    }

    public class MT_PnLs_ItemBarcode2
    {
        public List<BarcodeXmlDto> Barcode { get; set; }
    }


}
