/*
 * Bind the JSON rows of DCMStar SUMD11 and SUMD12 files. Each class matches its staging
 * counterpart in Entities.Staging.DCMStar member for member, minus RowIndex, UpdateFlg and
 * CreatedDate. Money and quantity members are decimal, while dates, times and codes stay text.
 */
namespace MasterData.Data.Entities.Dtos.DCMStar
{
    /// <summary>
    /// One element of the JSON array in a DCMStar SUMD11 file.
    /// </summary>
    public class Sumd11Dto
    {
        public string StoreCode { get; set; }
        /// <summary>
        /// EntryDate is kept as the text the file gives; nothing here checks its format before
        /// Sumd11 stores it.
        /// </summary>
        public string EntryDate { get; set; }
        public string TranNo { get; set; }
        public string POSNo { get; set; }
        public string ReceiptNo { get; set; }
        public string TranDate { get; set; }
        public string TranTime { get; set; }
        public string BusinessDay { get; set; }
        public string StaffNo { get; set; }
        public string Returned { get; set; }
        public string TranID { get; set; }
        public string OpeName { get; set; }
        /// <summary>
        /// UnitPrice, Qty and Amount are separate values from the file; nothing here checks Amount
        /// against UnitPrice times Qty.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public decimal Qty { get; set; }
        public decimal Amount { get; set; }
        public string WeighedItemCode { get; set; }
        public string SalesUnit { get; set; }
        public decimal ScaleQty { get; set; }
        public string ScaleName { get; set; }
        public string PLUCode { get; set; }
        public string PLUCodePadding { get; set; }
        public string ItemCode { get; set; }
        public decimal OldUnitPrice { get; set; }
        public string DeptCode { get; set; }
        public string LdCode { get; set; }
        public string MdCode { get; set; }
        public string SdCode { get; set; }
        public decimal Commission { get; set; }
        /// <summary>
        /// DscAmount, Tax and the other decimals are not nullable, so a property absent from the
        /// JSON leaves 0, not null.
        /// </summary>
        public decimal DscAmount { get; set; }
        public string TaxDivision { get; set; }
        public decimal Tax { get; set; }
        public string TaxRefType { get; set; }
        public string TaxCode1 { get; set; }
    }

    /// <summary>
    /// One element of the JSON array in a DCMStar SUMD12 file.
    /// </summary>
    public class Sumd12Dto
    {
        /// <summary>
        /// Sumd12Dto names the terminal field POSNumber, not POSNo as in Sumd11Dto, so the JSON
        /// must use that name for it to bind.
        /// </summary>
        public string TranNo { get; set; }
        public string StoreCode { get; set; }
        public string POSNumber { get; set; }
        public string ReceiptNo { get; set; }
        public string BusinessDay { get; set; }
        public string TranTime { get; set; }
        public string ZenriDex_Number { get; set; }
        /// <summary>
        /// Amount is the only decimal in a payment row; card, bank and invoice details are text.
        /// </summary>
        public decimal Amount { get; set; }
        public string BankName { get; set; }
        public string CardNumber { get; set; }
        public string CreditCardName { get; set; }
        public string Tid { get; set; }
        public string RefNo { get; set; }
        public string InvoiceNo { get; set; }
    }
}
