/*
 * Map the DCMStar staging tables and rows returned by sales procedures. Sumd11 and Sumd12 copy the
 * SUMD DTO fields and add RowIndex, UpdateFlg and CreatedDate, and each of their decimals is
 * marked Precision(18,3). SellOutEton is the only class here that holds EntryDate as a DateTime;
 * SalesEton and MeatDeliSalesEton keep it as text.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace MasterData.Data.Entities.Staging.DCMStar
{
    /// <summary>
    /// A POS sales line as the DCMStar SUMD11 table holds it; EntryDate is text yyyy-MM-dd.
    /// </summary>
    public class Sumd11
    {
        public Guid RowIndex { get; set; }
        public string StoreCode { get; set; }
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
        /// Each marked decimal maps to decimal(18,3), with 15 integer and 3 fractional digits, so a
        /// value like 12.3456 cannot be stored exactly.
        /// </summary>
        [Precision(18, 3)]
        public decimal UnitPrice { get; set; }
        [Precision(18, 3)]
        public decimal Qty { get; set; }
        [Precision(18, 3)]
        public decimal Amount { get; set; }
        public string WeighedItemCode { get; set; }
        public string SalesUnit { get; set; }
        [Precision(18, 3)]
        public decimal ScaleQty { get; set; }
        public string ScaleName { get; set; }
        public string PLUCode { get; set; }
        public string PLUCodePadding { get; set; }
        public string ItemCode { get; set; }
        [Precision(18, 3)]
        public decimal OldUnitPrice { get; set; }
        public string DeptCode { get; set; }
        public string LdCode { get; set; }
        public string MdCode { get; set; }
        public string SdCode { get; set; }
        [Precision(18, 3)]
        public decimal Commission { get; set; }
        [Precision(18, 3)]
        public decimal DscAmount { get; set; }
        public string TaxDivision { get; set; }
        [Precision(18, 3)]
        public decimal Tax { get; set; }
        public string TaxRefType { get; set; }
        public string TaxCode1 { get; set; }
        /// <summary>
        /// UpdateFlg and CreatedDate are not in Sumd11Dto, so copying a DTO leaves them to be set
        /// separately; an unset CreatedDate is DateTime.MinValue.
        /// </summary>
        public string UpdateFlg { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// A POS payment line as the DCMStar SUMD12 table holds it.
    /// </summary>
    public class Sumd12
    {
        public Guid RowIndex { get; set; }
        public string TranNo { get; set; }
        public string StoreCode { get; set; }
        public string POSNumber { get; set; }
        public string ReceiptNo { get; set; }
        public string BusinessDay { get; set; }
        public string TranTime { get; set; }
        public string ZenriDex_Number { get; set; }
        [Precision(18, 3)]
        public decimal Amount { get; set; }
        public string BankName { get; set; }
        public string CardNumber { get; set; }
        public string CreditCardName { get; set; }
        public string Tid { get; set; }
        public string RefNo { get; set; }
        public string InvoiceNo { get; set; }
        public string UpdateFlg { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class MItems
    {
        public string ItemCode { get; set; }
    }

    /// <summary>
    /// A sales row returned by the sales procedure, summed per item.
    /// </summary>
    public class SalesEton
    {
        public string Batch { get; set; }
        public string StoreCode { get; set; }
        public string EntryDate { get; set; }
        public string ItemCode { get; set; }
        public string Uom { get; set; }
        /// <summary>
        /// Quantity carries no Precision mark, unlike the Sumd decimals.
        /// </summary>
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// A sell-out line returned by the sales procedure.
    /// </summary>
    public class SellOutEton
    {
        public string StoreCode { get; set; }
        /// <summary>
        /// EntryDate is a DateTime here, so the procedure column must convert to a date.
        /// </summary>
        public DateTime EntryDate { get; set; }
        public string TranNo { get; set; }
        public string PosNo { get; set; }
        public string ReceiptNo { get; set; }
        public string TranTime { get; set; }
        public string Brand { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Uom { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// These three decimals match the type of POSQuantity, Price and Amount in
        /// RalneNiaEtonModel, but EntryDate is a DateTime here and CalendarDay is text there, so
        /// any copy between them must format the date.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class MeatDeliSalesEton
    {
        /// <summary>
        /// MeatDeliSalesEton carries only batch, store, date and transaction keys, with EntryDate
        /// as text and no quantity or amount.
        /// </summary>
        public string Batch { get; set; }
        public string StoreCode { get; set; }
        public string EntryDate { get; set; }
        public string TranNo { get; set; }
        public string PosNo { get; set; }
        public string ReceiptNo { get; set; }
    }
}
