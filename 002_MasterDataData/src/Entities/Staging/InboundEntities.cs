/*
 * Map the inbound staging tables. Each class extends StagingRow for Job_Id, UpdateFlg, SAPIDocNo,
 * IdocFile and CreationTime, and otherwise mostly repeats its XML DTO's member names. Values stay
 * text except InStockChange's Quantity and Intransit. InSiteMaster and InVendor store their nested
 * SalesData and MerchantContacts as strings, and the three price tables add a Guid RowIndex.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace MasterData.Data.Entities.Staging
{
    /// <summary>
    /// Columns that every staged import row carries besides its data.
    /// </summary>
    public abstract class StagingRow
    {
        /// <summary>
        /// These five columns sit on every subclass, including the Assortment, AssortArticle,
        /// Forecast, Repleinishment and CorrectedSale rows; nothing in these classes fills them.
        /// </summary>
        public string Job_Id { get; set; }
        public string UpdateFlg { get; set; }
        public string SAPIDocNo { get; set; }
        public string IdocFile { get; set; }
        /// <summary>
        /// CreationTime is a non-nullable DateTime, so a row saved without it set carries
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CreationTime { get; set; }
    }

    public class InStore : StagingRow
    {
        /// <summary>
        /// InStore uses the same names as StoreXmlDto, so a copy between them maps name to name.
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

    public class InSiteMaster : StagingRow
    {
        /// <summary>
        /// Unlike SiteMasterXmlDto, this row has a SalesData member; the other fields mirror that
        /// DTO name for name.
        /// </summary>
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
        /// <summary>The SalesData elements as JSON text.</summary>
        public string SalesData { get; set; }
    }

    public class InStockChange : StagingRow
    {
        public string Mandt { get; set; }
        public string WarehouseCode { get; set; }
        public string MerchantCode { get; set; }
        public string MerchantSku { get; set; }
        /// <summary>
        /// Quantity and Intransit are the only decimals among these staged rows, mapped as
        /// decimal(18,3), so a message value like 12.3456 cannot keep its fourth decimal.
        /// </summary>
        [Precision(18, 3)]
        public decimal Quantity { get; set; }
        public string UOM { get; set; }
        public string MovementType { get; set; }
        /// <summary>
        /// PostingDate stays text even though Quantity is held as a decimal.
        /// </summary>
        public string PostingDate { get; set; }
        [Precision(18, 3)]
        public decimal Intransit { get; set; }
    }

    public class InItem : StagingRow
    {
        /// <summary>
        /// InItem mirrors ItemXmlDto exactly; no member is parsed, so flag and date values keep the
        /// message's form.
        /// </summary>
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

    public class InItemUOM : StagingRow
    {
        /// <summary>
        /// ItemNo and Code pair a unit with an item, as in ItemUnitOfMeasure; factors and measures
        /// stay text.
        /// </summary>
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

    public class InVendor : StagingRow
    {
        /// <summary>
        /// InVendor matches VendorXmlDto except that MerchantContacts is a string here, not an
        /// object, so the nested contacts must be turned into text before this row is filled.
        /// </summary>
        public string MerchantCode { get; set; }
        public string MerchantName { get; set; }
        public string CompanyName { get; set; }
        public string MerchantDescription { get; set; }
        public string PhoneNumber { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string BankOwner { get; set; }
        public string BankName { get; set; }
        public string BankNumber { get; set; }
        public string BankBranch { get; set; }
        public string TaxCode { get; set; }
        public string MerchantStatus { get; set; }
        public string MerchantType { get; set; }
        public string ParentMerchantId { get; set; }
        public string MerchantAddress { get; set; }
        /// <summary>The MerchantContacts elements as JSON text.</summary>
        public string MerchantContacts { get; set; }
        public string DOCNO { get; set; }
    }

    public class InBarcode : StagingRow
    {
        /// <summary>
        /// ItemNo and UOMCode are plain text and are not checked against InItem or InItemUOM here.
        /// </summary>
        public string ItemNo { get; set; }
        public string BarcodeNo { get; set; }
        public string UOMCode { get; set; }
    }

    public class InAssortmentOnline : StagingRow
    {
        /// <summary>
        /// Field names match AssortOnlineXmlDto as spelled; IntegInsDate and IntegInsTime stay
        /// separate text columns.
        /// </summary>
        public string StoreNumber { get; set; }
        public string PrroductID { get; set; }
        public string Applicability { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
        public string Desc1 { get; set; }
        public string IntegInsDate { get; set; }
        public string IntegInsTime { get; set; }
        public string VMStatus { get; set; }
    }

    public class InPurchasingPrice : StagingRow
    {
        /// <summary>
        /// RowIndex is the one member missing from PurchasingPriceXmlDto; the rest, SellPrice
        /// included, stay text, so a price like 12.50 is stored as the string given.
        /// </summary>
        public Guid RowIndex { get; set; }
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

    public class InSalesPrice : StagingRow
    {
        /// <summary>
        /// Like the other price rows, InSalesPrice adds RowIndex; Valid_From and Valid_To stay
        /// text, so comparing them as dates needs a parse.
        /// </summary>
        public Guid RowIndex { get; set; }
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

    public class InSalesPriceOnline : StagingRow
    {
        /// <summary>
        /// Adds RowIndex to SalesPriceOnlineXmlDto's members; Delete_Indicator is stored as given,
        /// and nothing here acts on it.
        /// </summary>
        public Guid RowIndex { get; set; }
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
}
