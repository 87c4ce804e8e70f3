/*
 * Name master-data tables by their key columns only: items, item units, units, stores, vendors and
 * stock changes each expose just the codes that identify a row.
 */
namespace MasterData.Data.Entities.MasterData
{
    public class Items
    {
        public string ItemNo { get; set; }
    }

    public class ItemUnitOfMeasure
    {
        public string ItemNo { get; set; }
        public string Code { get; set; }
    }

    public class UnitOfMeasure
    {
        public string Code { get; set; }
    }

    public class Store
    {
        public string StoreNo { get; set; }
    }

    public class Vendor
    {
        public string MerchantCode { get; set; }
    }

    public class StockChange
    {
        public string StoreNo { get; set; }
        public string ItemNo { get; set; }
        public string UnitOfMeasure { get; set; }
    }
}
