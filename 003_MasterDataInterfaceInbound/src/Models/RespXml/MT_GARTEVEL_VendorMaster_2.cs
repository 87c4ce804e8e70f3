/*
 * A second vendor binding with the same root key and IDOCHeader as VendorXml; it differs only in
 * mapping Vendor to VendorXmlDto2.
 */
using MasterData.Data.Dtos.Xml;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class VendorXml2
    {
        // Root node around Payload
        [JsonProperty("ns0:MT_GARTEVEL_VendorMaster")]
        public MT_GARTEVEL_VendorMaster2 MT_GARTEVEL_VendorMaster { get; set; }
    }

    public class MT_GARTEVEL_VendorMaster2
    {
        public IDOCHeader IDOCHeader { get; set; }

        public VendorXmlDto2 Vendor { get; set; }
    }
}
