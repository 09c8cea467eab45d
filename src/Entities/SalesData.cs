/*
 * A sales header row with shop, invoice and customer codes, timestamps, totals, and payment
 * details, with up to two card and two ticket payments stored as numbered fields. Every numeric
 * and date property except Age is nullable, so absent values stay null. Age is a plain int and
 * reads 0 when unset. Nothing here calculates or validates, so no total is guaranteed to match the
 * others.
 */
using System;

namespace MideRia.Entities
{
    class SalesData
    {
        public string ShopCode { get; set; }
        public string InvoiceCode { get; set; }
        public string CustomerCode { get; set; }
        public Nullable<DateTime> SalesDateTime { get; set; }
        /// <summary>
        /// SalesWeekDay is a separate string and is not derived from SalesDateTime, so the two can
        /// disagree.
        /// </summary>
        public string SalesWeekDay { get; set; }
        public int Age { get; set; }
        public string DistrictCode { get; set; }
        public string NewlyTypes { get; set; }
        public string ReserveTypes { get; set; }
        public Nullable<DateTime> ReserveTime { get; set; }
        public Nullable<decimal> SubTotal { get; set; }
        public Nullable<decimal> SalesTax { get; set; }
        public Nullable<decimal> Total { get; set; }
        public Nullable<decimal> PriceTotal { get; set; }
        public Nullable<decimal> DiscountPriceTotal { get; set; }
        public string PaymentTypes { get; set; }
        public string CardTypes { get; set; }
        public string CardTypesName { get; set; }
        public Nullable<decimal> Cash { get; set; }
        public Nullable<decimal> Card { get; set; }
        public Nullable<decimal> Point { get; set; }
        public string MainStaffCode { get; set; }
        public string PickOnTypes { get; set; }
        public Nullable<DateTime> RaitenTime { get; set; }
        public Nullable<DateTime> StartTime { get; set; }
        public Nullable<DateTime> EndTime { get; set; }
        /// <summary>
        /// WorkTime is stored on its own, and nothing here computes it from StartTime and EndTime.
        /// </summary>
        public Nullable<int> WorkTime { get; set; }
        public Nullable<decimal> Deposit { get; set; }
        public Nullable<int> PNum_cnt { get; set; }
        public Nullable<decimal> OmitProcPrice { get; set; }
        public string ReserveCode { get; set; }
        public Nullable<int> Point_Add { get; set; }
        public Nullable<int> Point_Add_ComeShopTerm { get; set; }
        public string RepairFLG { get; set; }
        /// <summary>
        /// The second card and ticket slots sit beside the first as separate fields, so a third
        /// payment of either kind has no place in this row.
        /// </summary>
        public string CardTypes_2 { get; set; }
        public string CardTypes_2Name { get; set; }
        public Nullable<decimal> CardPaymentPrice { get; set; }
        public Nullable<decimal> CardPaymentPrice_2 { get; set; }
        public Nullable<decimal> Ticket { get; set; }
        public string TicketTypes { get; set; }
        public string TicketTypesName { get; set; }
        public string TicketTypes_2 { get; set; }
        public string TicketTypes_2Name { get; set; }
        public Nullable<decimal> TicketPaymentPrice { get; set; }
        public Nullable<decimal> TicketPaymentPrice_2 { get; set; }
        public string Memo { get; set; }
        public string KaikeiMemo { get; set; }
        public string AccountPersonCode { get; set; }
        public Nullable<decimal> SalesTax_TotalPrice { get; set; }
        public string CalcMethod { get; set; }
        public Nullable<int> OriginPoint { get; set; }
        public string ComeShopMotivate { get; set; }
        /// <summary>
        /// G1 through S2 are nullable ints here, while KomokuSettingTable has string properties
        /// with the same names.
        /// </summary>
        public Nullable<int> G1 { get; set; }
        public Nullable<int> G2 { get; set; }
        public Nullable<int> G3 { get; set; }
        public Nullable<int> G4 { get; set; }
        public Nullable<int> G5 { get; set; }
        public Nullable<int> S1 { get; set; }
        public Nullable<int> S2 { get; set; }
    }
}
