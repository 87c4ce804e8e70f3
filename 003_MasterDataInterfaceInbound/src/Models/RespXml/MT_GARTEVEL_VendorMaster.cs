/*
 * Binds a vendor master message converted from XML to JSON. VendorXml reads the root from the
 * prefixed key ns0:MT_GARTEVEL_VendorMaster, which holds one IDOCHeader and one vendor record. The
 * header keeps all six fields, dates and times included, as strings.
 */
using MasterData.Data.Dtos.Xml;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class VendorXml
    {

        [JsonProperty("ns0:MT_GARTEVEL_VendorMaster")]
        public MT_GARTEVEL_VendorMaster MT_GARTEVEL_VendorMaster { get; set; }
    }

    public class MT_GARTEVEL_VendorMaster
    {
        public IDOCHeader IDOCHeader { get; set; }

        public VendorXmlDto Vendor { get; set; }
    }

    public class IDOCHeader
    {
        public string MANDT { get; set; }

        public string DOCNUM { get; set; }

        public string MESTYP { get; set; }

        public string SNDPRN { get; set; }

        public string CREDAT { get; set; }

        public string CRETIM { get; set; }
    }
}
