/*
 * Map the stock tables. TON_KHO and NHAP_KHO carry only the store, item, unit and lot keys, while
 * XUAT_KHO adds a quantity and a change date.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace MasterData.Data.Entities.Inventory
{
    public class TON_KHO
    {
        public string StoreCode { get; set; }
        public string ItemCode { get; set; }
        public string UOM { get; set; }
        public string LotNo { get; set; }
    }

    public class NHAP_KHO
    {
        public string StoreCode { get; set; }
        public string ItemCode { get; set; }
        public string UOM { get; set; }
        public string LotNo { get; set; }
    }

    /// <summary>
    /// A stock issue: sold quantity of an item leaving a store.
    /// </summary>
    public class XUAT_KHO
    {
        public string StoreCode { get; set; }
        public string ItemCode { get; set; }
        public string UOM { get; set; }
        public string LotNo { get; set; }
        /// <summary>
        /// Precision(18,3) makes EF Core map Qtty to decimal(18,3): up to 15 digits before the
        /// point and 3 after it.
        /// </summary>
        [Precision(18, 3)]
        public decimal Qtty { get; set; }
        public DateTime ChgeDate { get; set; }
    }
}
