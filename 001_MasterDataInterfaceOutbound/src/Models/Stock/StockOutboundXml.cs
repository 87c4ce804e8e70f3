namespace MasterData.Interface.Outbound.Models.Stock
{
    /// <summary>
    /// A stock quantity of one item and unit in one store.
    /// </summary>
    public class StockOutboundXml
    {
        public string StoreCode { get; set; }
        public string ItemCode { get; set; }
        public string UOM { get; set; }
        public decimal Qtty { get; set; }
    }
}
