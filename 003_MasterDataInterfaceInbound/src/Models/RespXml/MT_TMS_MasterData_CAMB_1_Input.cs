/*
 * Binds a customer master message. The root key ns0:MT_TMS_CustomerMaster holds one
 * CustomerMaster, which takes every SiteMasterXmlDto field plus a SalesData list bound to
 * ListSalesData.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class SiteMasterXml
    {

        [JsonProperty("ns0:MT_TMS_CustomerMaster")]
        public MT_TMS_CustomerMaster MT_TMS_CustomerMaster { get; set; }
    }

    public class MT_TMS_CustomerMaster
    {
        [JsonProperty("CustomerMaster")]
        public CustomerMaster CustomerMaster { get; set; }
    }

    public class CustomerMaster : SiteMasterXmlDto
    {
        [JsonProperty("SalesData")]
        public List<SalesDataSiteMaster> ListSalesData { get; set; }
    }
}
