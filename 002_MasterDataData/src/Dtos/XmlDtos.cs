/*
 * Define the binding targets for inbound master-data messages, one class per element type: store,
 * site, stock change, item, unit, barcode, prices, assortment, forecast, replenishment and
 * corrected sales. Every member is a string, so no value is parsed while binding. The staging rows
 * reuse the same member names, and among them only InStockChange holds decimals.
 * SalesDataSiteMaster alone binds loosely, keeping whatever children its element has.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace MasterData.Data.Dtos
{
    // Elements of the inbound XML messages; each member is named as its XML element.
    public class StoreXmlDto
    {
        /// <summary>
        /// StoreXmlDto mirrors InStore member for member; the RT_ values and LATITUDE, LONGITUDE
        /// and ALTITUDE stay text, so their format is whatever the message carries.
        /// </summary>
        public string COMP_CODE { get; set; }
        public string COUNTRY { get; set; }
        public string DISTR_CHAN { get; set; }
        public string LOC_CURRCY { get; set; }
        public string PURCH_ORG { get; set; }
        public string REGION { get; set; }
        public string RT_LBLDATF { get; set; }
        public string RT_LBLDATT { get; set; }
        public string RT_LCLDAT { get; set; }
        public string RT_LOPDAT { get; set; }
        public string SALESORG { get; set; }
        public string SALES_DIST { get; set; }
        public string SEGMENT { get; set; }
        public string TEL_NUMBER { get; set; }
        public string ZC_CATSIZ { get; set; }
        public string Plant { get; set; }
        public string ALTITUDE { get; set; }
        public string LATITUDE { get; set; }
        public string LONGITUDE { get; set; }
        public string Street { get; set; }
        public string NAME { get; set; }
        public string NAME2 { get; set; }
        public string CITY { get; set; }
        public string ZC_REGION { get; set; }
    }

    /// <summary>
    /// SiteMasterXmlDto has no SalesData member; InSiteMaster keeps those children separately as
    /// JSON text, and the other fields match it name for name.
    /// </summary>
    public class SiteMasterXmlDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string PhoneNo { get; set; }
        public string Mobile { get; set; }
        public string ProvinceId { get; set; }
        public string DistrictId { get; set; }
        public string WardId { get; set; }
        public string StreetId { get; set; }
        public string SupplyRegion { get; set; }
        public string HouseN0 { get; set; }
        public string Region { get; set; }
        public string ContactName { get; set; }
        public string Address { get; set; }
    }

    /// <summary>
    /// One SalesData element of a CustomerMaster; it keeps every child element it holds.
    /// </summary>
    public class SalesDataSiteMaster
    {
        /// <summary>
        /// JsonExtensionData makes Json.NET put each property that matches no member into Elements;
        /// with no other members here, that is every child, keyed by its name.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Elements { get; set; }
    }

    /// <summary>
    /// Quantity and Intransit arrive as text here, but InStockChange holds them as decimal(18,3),
    /// so copying them needs a conversion to decimal.
    /// </summary>
    public class StockChangeXmlDto
    {
        public string Mandt { get; set; }
        public string WarehouseCode { get; set; }
        public string MerchantCode { get; set; }
        public string MerchantSku { get; set; }
        public string Quantity { get; set; }
        public string UOM { get; set; }
        public string MovementType { get; set; }
        public string PostingDate { get; set; }
        public string Intransit { get; set; }
    }

    /// <summary>
    /// ItemXmlDto matches InItem name for name; Blocked, NoStockPosting, SerialNumCheck and
    /// BlockZENRIDEX stay text, with no flag value checked here.
    /// </summary>
    public class ItemXmlDto
    {
        public string MaterialNo { get; set; }
        public string ShortDescr { get; set; }
        public string FullDescr { get; set; }
        public string BaseUOM { get; set; }
        public string BrandNo { get; set; }
        public string Model { get; set; }
        public string Blocked { get; set; }
        public string SAL_STATUS { get; set; }
        public string PVALIDFROM { get; set; }
        public string SVALIDFROM { get; set; }
        public string VATGroup { get; set; }
        public string SalesUOM { get; set; }
        public string Level5Code { get; set; }
        public string SpecialAttributes { get; set; }
        public string NoStockPosting { get; set; }
        public string SerialNumCheck { get; set; }
        public string BlockZENRIDEX { get; set; }
        public string ArticleType { get; set; }
    }

    /// <summary>
    /// ItemUomXmlDto pairs a unit Code with ItemNo; the numerator and denominator, the dimensions,
    /// Cubage and Weight all stay text.
    /// </summary>
    public class ItemUomXmlDto
    {
        public string ItemNo { get; set; }
        public string Code { get; set; }
        public string NumeratorOfQtyUOM { get; set; }
        public string DenominatorOfQtyUOM { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Cubage { get; set; }
        public string Weight { get; set; }
    }

    /// <summary>
    /// BarcodeXmlDto holds one BarcodeNo per instance, tied to ItemNo and UOMCode.
    /// </summary>
    public class BarcodeXmlDto
    {
        public string ItemNo { get; set; }
        public string BarcodeNo { get; set; }
        public string UOMCode { get; set; }
    }

    /// <summary>
    /// SellPrice and the PriceFrom and PriceTo range are text; InPurchasingPrice repeats these
    /// names and adds a RowIndex that is absent here.
    /// </summary>
    public class PurchasingPriceXmlDto
    {
        public string WarehouseCode { get; set; }
        public string MerchantSku { get; set; }
        public string SellPrice { get; set; }
        public string PriceFrom { get; set; }
        public string PriceTo { get; set; }
        public string Delete_Indicator { get; set; }
        public string OldMerchantSku { get; set; }
        public string Barcode { get; set; }
        public string ConditionType { get; set; }
        public string Promo_MD_Ind { get; set; }
        public string PurchasingGroup { get; set; }
        public string SupplyRegion { get; set; }
        public string CondTable { get; set; }
        public string Vendor { get; set; }
        public string VendorSubrange { get; set; }
        public string SiteRegion { get; set; }
        public string InfoType { get; set; }
        public string PurchasingOrg { get; set; }
    }

    /// <summary>
    /// Denominator and Numerator stay text alongside PRICE and Price_UOM; InSalesPrice repeats
    /// every name and adds RowIndex.
    /// </summary>
    public class SalesPriceXmlDto
    {
        public string SITE { get; set; }
        public string ARTICLE { get; set; }
        public string PRICE { get; set; }
        public string Price_UOM { get; set; }
        public string Valid_From { get; set; }
        public string Valid_To { get; set; }
        public string Status { get; set; }
        public string ZMHDRZ { get; set; }
        public string ZMHDHB { get; set; }
        public string ArticleName { get; set; }
        public string Base_UOM { get; set; }
        public string Denominator { get; set; }
        public string Numerator { get; set; }
    }

    /// <summary>
    /// SalesPriceOnlineXmlDto adds MerchantCode and UoM to the price fields and lacks the
    /// purchasing-group, region, vendor and condition-table members of PurchasingPriceXmlDto.
    /// </summary>
    public class SalesPriceOnlineXmlDto
    {
        public string WarehouseCode { get; set; }
        public string MerchantCode { get; set; }
        public string MerchantSku { get; set; }
        public string SellPrice { get; set; }
        public string PriceFrom { get; set; }
        public string PriceTo { get; set; }
        public string Delete_Indicator { get; set; }
        public string OldMerchantSku { get; set; }
        public string UoM { get; set; }
        public string Barcode { get; set; }
        public string ConditionType { get; set; }
        public string Promo_MD_Ind { get; set; }
    }

    /// <summary>
    /// Binds to the staging Assortment class, which gets its Assortment member by inheritance;
    /// IsActive and the validity dates stay text.
    /// </summary>
    public class AssortmentXmlDto
    {
        public string Assortment { get; set; }
        public string SeqNo { get; set; }
        public string Site { get; set; }
        public string SaleOrg { get; set; }
        public string Channel { get; set; }
        public string AstCat { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// Links an Article to an Assortment code over a ValidFrom to ValidTo range, all as text;
    /// RackJobber is passed through as given.
    /// </summary>
    public class AssortArticleXmlDto
    {
        public string Assortment { get; set; }
        public string Article { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string RackJobber { get; set; }
    }

    /// <summary>
    /// ForecastValue, Period and PeriodIndicator stay text, which leaves their format to the
    /// message.
    /// </summary>
    public class ForecastXmlDto
    {
        public string Site { get; set; }
        public string Article { get; set; }
        public string PeriodIndicator { get; set; }
        public string Period { get; set; }
        public string ForecastValue { get; set; }
    }

    /// <summary>
    /// Every stock level, lot size, rounding value and lead time is text, so no range or unit is
    /// checked while binding; the staging Repleinishment class repeats these names.
    /// </summary>
    public class RepleinishmentXmlDto
    {
        public string Article { get; set; }
        public string Site { get; set; }
        public string RPType { get; set; }
        public string SafetyStock { get; set; }
        public string SupplySource { get; set; }
        public string LeadTime { get; set; }
        public string PlanningCal { get; set; }
        public string DeliveryCal { get; set; }
        public string LotSize { get; set; }
        public string MinLotSize { get; set; }
        public string RoundingValue { get; set; }
        public string ReOrderPoint { get; set; }
        public string StockPlanner { get; set; }
        public string ProcurementType { get; set; }
        public string MinTargetStock { get; set; }
        public string MaxTargetStock { get; set; }
        public string TargetCoverage { get; set; }
        public string TargetStock { get; set; }
    }

    /// <summary>
    /// AvgSale, Week and BaseUnit stay text; CorrectedSale repeats them and adds a RowIndex.
    /// </summary>
    public class CorrectedSaleXmlDto
    {
        public string Site { get; set; }
        public string Article { get; set; }
        public string Week { get; set; }
        public string AvgSale { get; set; }
        public string BaseUnit { get; set; }
    }
}
