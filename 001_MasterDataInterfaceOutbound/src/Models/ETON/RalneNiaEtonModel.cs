/*
 * Carry one sell-out line as an outbound record: identifiers and times stay text, while quantity,
 * price and amount are decimals.
 */
namespace MasterData.Interface.Outbound.Models.ETON
{
    /// <summary>
    /// One line of a sell-out file.
    /// </summary>
    public class RalneNiaEtonModel
    {
        public string CalendarDay { get; set; }
        public string TranNo { get; set; }
        public string TranTime { get; set; }
        public string ReceiptNo { get; set; }
        public string Brand { get; set; }
        public string Article { get; set; }
        public string Uom { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// Nothing ties Amount to POSQuantity times Price; each is set on its own.
        /// </summary>
        public decimal POSQuantity { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }
}
