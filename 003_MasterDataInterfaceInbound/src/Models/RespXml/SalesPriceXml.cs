/*
 * Binds the ns0:MT_Price_Pnl_XML message, which carries a string field beside Lineitems.
 * SalesPriceXml reads Lineitems as one SalesPriceXmlDto and SalesPriceXml2 as a list, for one or
 * several line elements in the converted XML.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class SalesPriceXml
    {
        [JsonProperty("ns0:MT_Price_Pnl_XML")]
        public MT_Price_Pnl_XML MT_Price_Pnl_XML { get; set; }
    }

    public class MT_Price_Pnl_XML
    {
        public string SAPIDocNo { get; set; }
        public SalesPriceXmlDto Lineitems { get; set; }
    }

    public class SalesPriceXml2
    {
        [JsonProperty("ns0:MT_Price_Pnl_XML")]
        public MT_Price_Pnl_XML2 MT_Price_Pnl_XML { get; set; }
    }
    public class MT_Price_Pnl_XML2
    {
        public string SAPIDocNo { get; set; }
        public List<SalesPriceXmlDto> Lineitems { get; set; }
    }
}
