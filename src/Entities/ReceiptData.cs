/*
 * Gathers the data for one receipt: a TenpoData, a list of SalesDetailData lines, and nullable
 * money totals, payment amounts and point figures. No property computes or checks anything, so the
 * totals agree with each other only if the code that fills them in makes them agree.
 */
using System;
using System.Collections.Generic;

namespace MideRia.Entities
{
    class ReceiptData
    {
        public TenpoData Tenpo { get; set; }
        public string KaikeiMemo { get; set; }
        public Nullable<DateTime> RaitenDateTime { get; set; }
        /// <summary>
        /// This stays null until assigned, because there is no constructor to create the list, so
        /// code that loops over it must check for null first.
        /// </summary>
        public List<SalesDetailData> SalesItems { get; set; }
        public string TantouSha { get; set; }
        /// <summary>
        /// These amounts are nullable, so a value that was never set stays separate from a real 0.
        /// </summary>
        public Nullable<decimal> Tax { get; set; }
        public Nullable<decimal> Tax_10 { get; set; }
        public Nullable<decimal> Tax_8 { get; set; }
        public Nullable<decimal> Zeinuki { get; set; }
        public Nullable<decimal> Zeikomi { get; set; }
        public Nullable<decimal> Zeikomi_10 { get; set; }
        public Nullable<decimal> Zeikomi_8 { get; set; }
        public Nullable<decimal> Hikazei { get; set; }
        public string ShiharaiKata { get; set; }
        public Nullable<decimal> KingakuKei { get; set; }
        public Nullable<decimal> Card { get; set; }
        public Nullable<decimal> Ticket { get; set; }
        public Nullable<decimal> DiscountPriceTotal { get; set; }
        public Nullable<decimal> Azukari { get; set; }
        public Nullable<decimal> Otsuri { get; set; }
        public Nullable<decimal> RuikeiPoint { get; set; }
        public Nullable<decimal> KonkaiPoint { get; set; }
        public Nullable<decimal> KaiagePoint { get; set; }
        public string DenCd { get; set; }
        /// <summary>
        /// Card and ticket payments are two fixed name/amount pairs rather than a list, so at most
        /// two of each can be recorded.
        /// </summary>
        public string Card1Name { get; set; }
        public Nullable<decimal> Card1Kin { get; set; }
        public string Card2Name { get; set; }
        public Nullable<decimal> Card2Kin { get; set; }
        public string Ticket1Name { get; set; }
        public Nullable<decimal> Ticket1Kin { get; set; }
        public string Ticket2Name { get; set; }
        public Nullable<decimal> Ticket2Kin { get; set; }
    }
}
