/*
 * Map staging rows for assortments, assortment articles, forecasts, replenishment and corrected
 * sales. Each inherits the StagingRow columns and adds a Guid RowIndex, with all data kept as
 * text. HouseKeepDate stands apart: it has no StagingRow base and no RowIndex, just a date, the
 * VMPSET value and an update flag.
 */
using System;

namespace MasterData.Data.Entities.Staging
{
    /// <summary>
    /// C# lets no class declare a member named as the class, so the Assortment column of the
    /// Assortment table is declared here and inherited.
    /// </summary>
    public abstract class AssortmentColumns : StagingRow
    {
        /// <summary>
        /// Because Assortment inherits from this class, it gets Job_Id, UpdateFlg and the other
        /// StagingRow columns through two levels.
        /// </summary>
        public string Assortment { get; set; }
    }

    public class Assortment : AssortmentColumns
    {
        /// <summary>
        /// RowIndex is declared on Assortment, not on AssortmentColumns, so another subclass of
        /// AssortmentColumns would not get it.
        /// </summary>
        public Guid RowIndex { get; set; }
        public string SeqNo { get; set; }
        public string Site { get; set; }
        public string SaleOrg { get; set; }
        public string Channel { get; set; }
        public string AstCat { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string IsActive { get; set; }
    }

    public class AssortArticle : StagingRow
    {
        public Guid RowIndex { get; set; }
        /// <summary>
        /// Here Assortment can be declared directly, because the class is named AssortArticle.
        /// </summary>
        public string Assortment { get; set; }
        public string Article { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public string RackJobber { get; set; }
    }

    public class Forecast : StagingRow
    {
        public Guid RowIndex { get; set; }
        public string Site { get; set; }
        public string Article { get; set; }
        public string PeriodIndicator { get; set; }
        public string Period { get; set; }
        public string ForecastValue { get; set; }
    }

    public class Repleinishment : StagingRow
    {
        public Guid RowIndex { get; set; }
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

    public class CorrectedSale : StagingRow
    {
        public Guid RowIndex { get; set; }
        public string Site { get; set; }
        public string Article { get; set; }
        public string Week { get; set; }
        public string AvgSale { get; set; }
        public string BaseUnit { get; set; }
    }

    /// <summary>
    /// A sales date (yyyy-MM-dd) still to be copied from the DCMStar server named in VMPSET.
    /// </summary>
    public class HouseKeepDate
    {
        public string EntryDate { get; set; }
        public string VMPSET { get; set; }
        /// <summary>
        /// UpdateFlg here is HouseKeepDate's own, since the class has no StagingRow base; EntryDate
        /// is text, so dates sort in date order only while every value keeps the yyyy-MM-dd form.
        /// </summary>
        public string UpdateFlg { get; set; }
    }
}
