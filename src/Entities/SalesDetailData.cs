/*
 * One sales line with shop and invoice codes, a row number, quantity, prices, discount, tax and
 * staff fields. Its only behavior is GetTaxTypesText, which turns the TaxTypes code into a
 * one-character label.
 */
using System;

namespace MideRia.Entities
{
    class SalesDetailData
    {
        public string ShopCode { get; set; }
        public string InvoiceCode { get; set; }
        public int RowNum { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string GoodsNameOfficial { get; set; }
        public Nullable<int> Quantity { get; set; }
        public Nullable<decimal> UnitPrice { get; set; }
        /// <summary>
        /// TotalPrice is stored and not computed from Quantity and UnitPrice, so the three values
        /// can disagree.
        /// </summary>
        public Nullable<decimal> TotalPrice { get; set; }
        public string DiscountTypes { get; set; }
        public Nullable<decimal> DiscountAmount { get; set; }
        public Nullable<decimal> DiscountEntry { get; set; }
        public string DiscountReason { get; set; }
        public string DiscountReasonText { get; set; }
        public string TaxTypes { get; set; }
        /// <summary>
        /// Maps TaxTypes "0", "1" and "2" to 内, 外 and 非. Any other value, null included, matches no
        /// case and returns "". For example, "1" gives 外 and "3" gives "".
        /// </summary>
        public string GetTaxTypesText()
        {
            string text = "";
            switch (TaxTypes)
            {
                case "0":
                    text = "内";
                    break;
                case "1":
                    text = "外";
                    break;
                case "2":
                    text = "非";
                    break;
            }
            return text;
        }
        public string StaffCode { get; set; }
        public Nullable<decimal> TaxAmount { get; set; }
        /// <summary>
        /// TaxRate is an int here, while SalesTaxMaster.TaxRate is a decimal.
        /// </summary>
        public Nullable<int> TaxRate { get; set; }
        public Nullable<decimal> AmountByStaff { get; set; }
        public Nullable<decimal> AmountByMainStaff { get; set; }
        public string PickOnTypes { get; set; }
        public Nullable<System.DateTime> CreateTime { get; set; }
        public string BunpaiCode { get; set; }
        public Nullable<int> Meisaishahi { get; set; }
        public Nullable<int> SetKanriNo { get; set; }
        public string SetCode { get; set; }
    }
}
