/*
 * Shapes a selling price message for JSON binding. MT_GARTEVEL_SellingPrice2 pairs a header with a
 * list of price records, and IDOCHeader_CONA holds the same six string header fields as
 * IDOCHeader.
 */
using MasterData.Data.Dtos;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class MT_GARTEVEL_SellingPrice2
    {
        public IDOCHeader_CONA IDOCHeader { get; set; }
        public List<SalesPriceOnlineXmlDto> SellingPrice { get; set; }
    }
    public class IDOCHeader_CONA
    {
        public string MANDT { get; set; }
        public string DOCNUM { get; set; }
        public string MESTYP { get; set; }
        public string SNDPRN { get; set; }
        public string CREDAT { get; set; }
        public string CRETIM { get; set; }
    }
}
