/*
 * Binds the ns0:MT_FRE_Forecast message with Items either as one ForecastXmlDto, in ForecastXml,
 * or as a list, in ForecastXml2, matching the object and array shapes of converted XML.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class ForecastXml
    {
        [JsonProperty("ns0:MT_FRE_Forecast")]
        public MT_FRE_Forecast MT_FRE_Forecast { get; set; }
    }

    public class MT_FRE_Forecast
    {
        public ForecastXmlDto Items { get; set; }
    }

    public class ForecastXml2
    {
        [JsonProperty("ns0:MT_FRE_Forecast")]
        public MT_FRE_Forecast2 MT_FRE_Forecast { get; set; }
    }

    public class MT_FRE_Forecast2
    {
        public List<ForecastXmlDto> Items { get; set; }
    }
}
