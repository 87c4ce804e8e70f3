/*
 * Hold the shape of an outbound offer. OfferEton repeats every OfferHeader field and adds an
 * OfferBuy, whose Items list holds the discount lines, plus the store as a single string. Nothing
 * links these classes beyond those properties, so filling one never fills another.
 */
using System;
using System.Collections.Generic;

namespace MasterData.Interface.Outbound.Models.ETON
{
    public class OfferHeader
    {
        public string OfferNo { get; set; }
        public string OfferName { get; set; }
        public string OfferType { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public decimal LimitQty { get; set; }
    }

    /// <summary>
    /// One Offer element of an offer file: the header, its buy lines and its stores.
    /// </summary>
    public class OfferEton
    {
        public string OfferNo { get; set; }
        public string OfferName { get; set; }
        public string OfferType { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public decimal LimitQty { get; set; }
        public OfferBuy OfferBuy { get; set; }
        /// <summary>
        /// A single string, not a list of OfferSite, so one offer element names its stores in one
        /// value.
        /// </summary>
        public string OfferStore { get; set; }
    }

    public class OfferBuy
    {
        /// <summary>
        /// Null until assigned, so code that reads Items must set or check it first.
        /// </summary>
        public List<OfferItems> Items { get; set; }
    }

    public class OfferItems
    {
        public int LineNo { get; set; }
        public string ItemNo { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal Quantity { get; set; }
        public string DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal StepAmount { get; set; }
    }

    public class OfferSite
    {
        public string StoreNo { get; set; }
    }
}
