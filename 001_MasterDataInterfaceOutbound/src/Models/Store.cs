namespace MasterData.Interface.Outbound.Models
{
    /// <summary>
    /// A row of M_Store.
    /// </summary>
    public class Store
    {
        public string StoreCode { get; set; }
        public string StoreName { get; set; }
        public string PriceList { get; set; }
    }
}
