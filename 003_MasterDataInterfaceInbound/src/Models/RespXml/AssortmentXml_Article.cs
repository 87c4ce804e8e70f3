/*
 * Binds the ns0:MT_FRE_AssortmentArticle message with both shapes of Items. AsstArticleXml takes
 * one AssortArticleXmlDto and AsstArticleXml2 takes a list, matching how XML-to-JSON conversion
 * gives an object for a single element and an array for several.
 */
using MasterData.Data.Dtos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MasterData.Interface.Inbound.Models.RespXml
{
    public class AsstArticleXml
    {
        [JsonProperty("ns0:MT_FRE_AssortmentArticle")]
        public MT_FRE_AssortmentArticle MT_FRE_AssortmentArticle { get; set; }
    }

    public class MT_FRE_AssortmentArticle
    {
        public AssortArticleXmlDto Items { get; set; }
    }

    public class AsstArticleXml2
    {
        [JsonProperty("ns0:MT_FRE_AssortmentArticle")]
        public MT_FRE_AssortmentArticle2 MT_FRE_AssortmentArticle { get; set; }
    }

    public class MT_FRE_AssortmentArticle2
    {
        public List<AssortArticleXmlDto> Items { get; set; }
    }
}
