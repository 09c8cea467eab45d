/*
 * Builds the data objects that printed receipts are filled from: one for a single sales slip, one
 * for a settlement (精算) receipt over a range of slip codes, and an empty settlement receipt. Every
 * read goes through static EvveDorEntities calls. The only state DataManager holds is HensuTable,
 * which is loaded once in the constructor. GetReceiptData merges store, header, detail and
 * settings data, then derives tax subtotals per rate, change, payment labels and points.
 * GetSeisanReceiptData fills category names and then adds up category, tax, rounding, payment,
 * total and customer-count query results; the zero variant fills only the names and store data.
 */
using MideRia.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MideRia.Models
{
    class DataManager
    {
        /// <summary>
        /// Filled once when the object is constructed; none of the methods in this class read it.
        /// </summary>
        public Dictionary<string, string> HensuTable { get; }

        public DataManager()
        {
            // The table is loaded in the constructor, so each new DataManager runs this lookup
            // again.
            HensuTable = EvveDorEntities.GetHensuTable();
        }

        /// <summary>
        /// 伝票コードからデータを取得し返す
        /// </summary>
        /// <param name="denCd"></param>
        /// <returns>レシートデータ</returns>
        public ReceiptData GetReceiptData(string denCd)
        {
            ReceiptData result = new ReceiptData();

            //店舗Mから、店舗データを取得する。
            TenpoData tenpoMaster = EvveDorEntities.GetTenpoMaster();

            //伝票T：売上ヘッダから、各種データを取得する。
            SalesData salesData = EvveDorEntities.GetSalesData(denCd);

            //伝票T：売上明細から、各種データを取得する。
            List<SalesDetailData> salesDetailList = EvveDorEntities.GetSalesDetailData(denCd);

            //環境設定Tから、各データ取得する。
            List<SettingsTable> settingsTable = EvveDorEntities.GetSettingsTable();

            result.DenCd = denCd;

            result.Tenpo = tenpoMaster;
            result.KaikeiMemo = salesData.KaikeiMemo;
            // The print comment is looked up with the three keys 会計 / INIT / PrintComment in the
            // settings rows fetched above.
            result.Tenpo.Comment = EvveDorEntities.GetSettingsTableValue(settingsTable, "会計", "INIT", "PrintComment");

            result.RaitenDateTime = salesData.SalesDateTime;

            result.SalesItems = salesDetailList;

            //売上Tのデータ参照
            result.TantouSha = EvveDorEntities.GetEmployeeMaster(salesData.MainStaffCode).CommonName;
            result.Tax = salesData.SalesTax_TotalPrice;
            // Each accumulator starts at 0, so a rate with no matching detail lines is reported as
            // 0 rather than null.
            decimal? sumTax_8 = 0;
            decimal? sumTax_10 = 0;
            decimal? sumZeikomi_8 = 0;
            decimal? sumZeikomi_10 = 0;
            decimal? sumHikazei = 0;

            // Inclusive (内税) lines already include tax in TotalPrice, so TotalPrice goes straight
            // into the tax-included sum. Exclusive (外税) lines add TaxAmount on top. Example: an
            // exclusive 10% line with 1000 + 100 and an inclusive 10% line with 1100 / 100 both
            // add 1100 to Zeikomi_10 and 100 to Tax_10. Taxed lines whose rate is neither 8 nor 10
            // fall into no bucket. Non-taxable lines feed only Hikazei, whatever their rate.
            salesDetailList.ForEach(salesDetailData =>
            {
                if (salesDetailData.TaxTypes == Global.TAX_TYPE_INCLUSIVE)//内税
                {
                    if (salesDetailData.TaxRate == 8) //消費税率8%
                    {
                        sumTax_8 += salesDetailData.TaxAmount;
                        sumZeikomi_8 += salesDetailData.TotalPrice;
                    }
                    else if (salesDetailData.TaxRate == 10) //消費税率10%
                    {
                        sumTax_10 += salesDetailData.TaxAmount;
                        sumZeikomi_10 += salesDetailData.TotalPrice;
                    }
                }
                else if (salesDetailData.TaxTypes == Global.TAX_TYPE_EXCLUSIVE) //外税
                {
                    if (salesDetailData.TaxRate == 8) //消費税率8%
                    {
                        sumTax_8 += salesDetailData.TaxAmount;
                        sumZeikomi_8 += salesDetailData.TotalPrice + salesDetailData.TaxAmount;
                    }
                    else if (salesDetailData.TaxRate == 10) //消費税率10%
                    {
                        sumTax_10 += salesDetailData.TaxAmount;
                        sumZeikomi_10 += salesDetailData.TotalPrice + salesDetailData.TaxAmount;
                    }
                }
                else if (salesDetailData.TaxTypes == Global.TAX_TYPE_FREE) //非課税
                {
                    sumHikazei += salesDetailData.TotalPrice;
                }
            });
            result.Tax_10 = sumTax_10;
            result.Tax_8 = sumTax_8;
            result.Zeikomi_10 = sumZeikomi_10;
            result.Zeikomi_8 = sumZeikomi_8;
            result.Hikazei = sumHikazei;
            // Taken from the header, not from the detail sums: a total of 1100 with header tax of
            // 100 gives 1000.
            result.Zeinuki = salesData.Total - salesData.SalesTax_TotalPrice;

            // The tax-included amount and the amount total are both the header Total, unchanged.
            result.Zeikomi = salesData.Total;
            result.KingakuKei = salesData.Total;

            result.Card = salesData.Card;
            result.Ticket = salesData.Ticket;
            result.DiscountPriceTotal = salesData.DiscountPriceTotal;

            result.Azukari = salesData.Deposit;
            // Change is the deposit minus the cash amount on the header: deposited 2000 with Cash
            // 1650 gives 350.
            result.Otsuri = salesData.Deposit - salesData.Cash;

            // Labels are added in the fixed order cash, card, ticket and joined with "/". Card +
            // ticket gives "カード/商品券", and a slip with none of the three gives an empty string.
            // Cash is detected from the deposit (Azukari), not from Cash.
            var ShiharaiKata = new List<string>();
            if (result.Azukari > 0)
            {
                ShiharaiKata.Add("現　金");
            }
            if (result.Card > 0)
            {
                ShiharaiKata.Add("カード");
            }
            if (result.Ticket > 0)
            {
                ShiharaiKata.Add("商品券");
            }

            result.ShiharaiKata = String.Join("/", ShiharaiKata);

            PointRuikei pointRuikei;
            pointRuikei = EvveDorEntities.GetPointRuikei(salesData.CustomerCode);
            // A customer with no accumulated point record shows 0 accumulated points.
            if (pointRuikei != null)
            {
                result.RuikeiPoint = pointRuikei.TotalPoint;
            }
            else
            {
                result.RuikeiPoint = 0;
            }

            // KonkaiPoint includes Point_Add while KaiagePoint leaves it out: Point 10, term bonus
            // 5 and Point_Add 3 give 18 and 15.
            result.KonkaiPoint = salesData.Point + salesData.Point_Add_ComeShopTerm + salesData.Point_Add;
            result.KaiagePoint = salesData.Point + salesData.Point_Add_ComeShopTerm;

            // Two card slots and two ticket slots are copied as they are, without checking whether
            // the second slot is used.
            result.Card1Name = salesData.CardTypesName;
            result.Card1Kin = salesData.CardPaymentPrice;
            result.Card2Name = salesData.CardTypes_2Name;
            result.Card2Kin = salesData.CardPaymentPrice_2;

            result.Ticket1Name = salesData.TicketTypesName;
            result.Ticket1Kin = salesData.TicketPaymentPrice;
            result.Ticket2Name = salesData.TicketTypes_2Name;
            result.Ticket2Kin = salesData.TicketPaymentPrice_2;


            return result;
        }

        /// <summary>
        /// 精算レシートデータ取得
        /// </summary>
        /// <param name="fromDenCd"></param>
        /// <param name="toDenCd"></param>
        /// <returns></returns>
        public SeisanReceiptData GetSeisanReceiptData(string fromDenCd, string toDenCd)
        {
            Utility.Log("精算レシートデータ取得処理開始");

            // The from/to codes are only stored for printing; the range itself is passed to each
            // query below.
            var seisanReceiptData = new SeisanReceiptData();

            seisanReceiptData.CodeStart = fromDenCd;
            seisanReceiptData.CodeEnd = toDenCd;

            //店舗Mから各データを取得し、設定する。
            seisanReceiptData.Tenpo = EvveDorEntities.GetTenpoMaster();

            seisanReceiptData.Title = "精算レシート";

            //項目名の取得
            KomokuSettingTable KomokuTable;
            KomokuTable = EvveDorEntities.GetKomokuSettingTable();
            // The category names come from the item settings table and label the G1–G5 and S1–S2
            // totals. GetSeisanReceiptDataZero copies the same names, so both places must change
            // together.
            seisanReceiptData.G1Name = KomokuTable.G1;
            seisanReceiptData.G2Name = KomokuTable.G2;
            seisanReceiptData.G3Name = KomokuTable.G3;
            seisanReceiptData.G4Name = KomokuTable.G4;
            seisanReceiptData.G5Name = KomokuTable.G5;
            seisanReceiptData.S1Name = KomokuTable.S1;
            seisanReceiptData.S2Name = KomokuTable.S2;

            {
                //伝票T：売上ヘッダ～売上クエリから、大区分毎のデータを取得する。
                DataTable daiKubunGetDataTable;
                daiKubunGetDataTable = EvveDorEntities.GetUriByDaiKubun(fromDenCd, toDenCd);

                // Each row is matched on its 大区分 value against g1–g5 and s1–s2; rows with any
                // other value are ignored. Counts come from 数 and amounts from 金額. g amounts also
                // go into GiSum, and s amounts into TenPanSum. Rows with the same category add up.
                // Example: rows g1 (3, 3000) and s1 (1, 500) give G1Count 3, GiSum 3000, TenPanSum
                // 500 and later GiTenSum 3500.
                for (int i = 0; i < daiKubunGetDataTable.Rows.Count; i++)
                {
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "g1")
                    {
                        seisanReceiptData.G1Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.G1Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.GiSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "g2")
                    {
                        seisanReceiptData.G2Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.G2Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.GiSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "g3")
                    {
                        seisanReceiptData.G3Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.G3Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.GiSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");

                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "g4")
                    {
                        seisanReceiptData.G4Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.G4Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.GiSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "g5")
                    {
                        seisanReceiptData.G5Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.G5Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.GiSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "s1")
                    {
                        seisanReceiptData.S1Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.S1Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.TenPanSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                    if (daiKubunGetDataTable.Rows[i]["大区分"].ToString() == "s2")
                    {
                        seisanReceiptData.S2Count += EvveDorEntities.ConvertDataRow<int>(daiKubunGetDataTable.Rows[i], "数");
                        seisanReceiptData.S2Sum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                        seisanReceiptData.TenPanSum += EvveDorEntities.ConvertDataRow<decimal>(daiKubunGetDataTable.Rows[i], "金額");
                    }
                }

                //金額計の取得
                seisanReceiptData.GiTenSum = seisanReceiptData.TenPanSum + seisanReceiptData.GiSum;

                //売上T：売上明細～売上ヘッダから、税対象額～消費税額の取得
                DataTable SotoZeiGetDataTable;
                SotoZeiGetDataTable = EvveDorEntities.GetSotoZei(fromDenCd, toDenCd);
                // Only the first row is read, so the query has to return a row even for an empty
                // range; with no rows, Rows[0] throws.
                seisanReceiptData.SotoZei = EvveDorEntities.ConvertDataRow<decimal>(SotoZeiGetDataTable.Rows[0], "税対象額");
                seisanReceiptData.ShouHiZei = EvveDorEntities.ConvertDataRow<decimal>(SotoZeiGetDataTable.Rows[0], "消費税額");
                seisanReceiptData.ShouHiZei_10 = EvveDorEntities.ConvertDataRow<decimal>(SotoZeiGetDataTable.Rows[0], "消費税額_10");
                seisanReceiptData.ShouHiZei_8 = EvveDorEntities.ConvertDataRow<decimal>(SotoZeiGetDataTable.Rows[0], "消費税額_8");

                //売上Ｔ：売上明細～売上ヘッダから、内税額
                DataTable UchiZeiGetDataTable;
                UchiZeiGetDataTable = EvveDorEntities.GetUchiZei(fromDenCd, toDenCd);
                // These fields are assigned with = here, so they must be set before the rounding
                // loop below adds to them; reversing the order would wipe out the rounding.
                seisanReceiptData.UchiZei = EvveDorEntities.ConvertDataRow<decimal>(UchiZeiGetDataTable.Rows[0], "税対象額");
                seisanReceiptData.UchiShouHiZei = EvveDorEntities.ConvertDataRow<decimal>(UchiZeiGetDataTable.Rows[0], "消費税額");
                seisanReceiptData.UchiShouHizei_10 = EvveDorEntities.ConvertDataRow<decimal>(UchiZeiGetDataTable.Rows[0], "消費税額_10");
                seisanReceiptData.UchiShouHizei_8 = EvveDorEntities.ConvertDataRow<decimal>(UchiZeiGetDataTable.Rows[0], "消費税額_8");

                //売上Ｔ：売上ヘッダ･端数処理から、端数処理額を取得する。
                DataTable HasuuGetDataTable;
                // Each rounding row is routed by 税区分. Inclusive rows add to both UchiZei and
                // UchiShouHiZei, and exclusive rows add only to ShouHiZei. The per-rate _10/_8
                // fields and SotoZei receive no rounding.
                HasuuGetDataTable = EvveDorEntities.GetHasuu(fromDenCd, toDenCd);

                for (int i = 0; i < HasuuGetDataTable.Rows.Count; i++)
                {
                    if (HasuuGetDataTable.Rows[i]["税区分"].ToString() == Global.TAX_TYPE_INCLUSIVE)
                    {
                        seisanReceiptData.UchiZei += EvveDorEntities.ConvertDataRow<decimal>(HasuuGetDataTable.Rows[i], "端数処理額");
                        seisanReceiptData.UchiShouHiZei += EvveDorEntities.ConvertDataRow<decimal>(HasuuGetDataTable.Rows[i], "端数処理額");
                    }
                    if (HasuuGetDataTable.Rows[i]["税区分"].ToString() == Global.TAX_TYPE_EXCLUSIVE)
                    {
                        seisanReceiptData.ShouHiZei += EvveDorEntities.ConvertDataRow<decimal>(HasuuGetDataTable.Rows[i], "端数処理額");
                    }
                }

                //売上T：ヘッダから、各支払い方法の金額を取得する。
                DataTable ShiHaraiGetDataTable;
                ShiHaraiGetDataTable = EvveDorEntities.GetShiHarai(fromDenCd, toDenCd);
                // The totals for cash, card and gift certificate are read from the first row of
                // one payment query.
                seisanReceiptData.GenKin = EvveDorEntities.ConvertDataRow<decimal>(ShiHaraiGetDataTable.Rows[0], "現金");
                seisanReceiptData.Card = EvveDorEntities.ConvertDataRow<decimal>(ShiHaraiGetDataTable.Rows[0], "カード");
                seisanReceiptData.ShouHinKen = EvveDorEntities.ConvertDataRow<decimal>(ShiHaraiGetDataTable.Rows[0], "商品券");

                //売上ヘッダから、総合計を取得する。
                DataTable SouGoKeiGetDataTable;
                SouGoKeiGetDataTable = EvveDorEntities.GetSouGoukei(fromDenCd, toDenCd);
                seisanReceiptData.SouGoKei += EvveDorEntities.ConvertDataRow<decimal>(SouGoKeiGetDataTable.Rows[0], "金額");

                //売上ヘッダから、内総合計を取得する。
                DataTable UchiSouGoKeiGetDataTable;
                UchiSouGoKeiGetDataTable = EvveDorEntities.GetUchiSouGoKei(fromDenCd, toDenCd);
                // The inclusive-tax totals are read from the first row, like the other single-row
                // queries above.
                seisanReceiptData.UchiSouGoKei = EvveDorEntities.ConvertDataRow<decimal>(UchiSouGoKeiGetDataTable.Rows[0], "内消費税額");
                seisanReceiptData.UchiSou_10 = EvveDorEntities.ConvertDataRow<decimal>(UchiSouGoKeiGetDataTable.Rows[0], "内消費税額_10");
                seisanReceiptData.UchiSou_8 = EvveDorEntities.ConvertDataRow<decimal>(UchiSouGoKeiGetDataTable.Rows[0], "内消費税額_8");

                //売上ヘッダから、客数・点数取得する。
                DataTable CustomerCountGetDataTable;
                CustomerCountGetDataTable = EvveDorEntities.GetCustomerCount(fromDenCd, toDenCd);
                // Rows are told apart by ID: 1 gives the customer count, 2 gives TenpanSuu and 3
                // gives NaoShiSuu, all read from the 客数 column. These are plain assignments, so a
                // repeated ID keeps the last row's value, and an ID that is missing leaves its
                // field untouched.
                for (int i = 0; i < CustomerCountGetDataTable.Rows.Count; i++)
                {
                    if (CustomerCountGetDataTable.Rows[i]["ID"].ToString() == "1")
                    {
                        seisanReceiptData.KyakuSuu = EvveDorEntities.ConvertDataRow<int>(CustomerCountGetDataTable.Rows[i], "客数");
                    }
                    if (CustomerCountGetDataTable.Rows[i]["ID"].ToString() == "2")
                    {
                        seisanReceiptData.TenpanSuu = EvveDorEntities.ConvertDataRow<int>(CustomerCountGetDataTable.Rows[i], "客数");
                    }
                    if (CustomerCountGetDataTable.Rows[i]["ID"].ToString() == "3")
                    {
                        seisanReceiptData.NaoShiSuu = EvveDorEntities.ConvertDataRow<int>(CustomerCountGetDataTable.Rows[i], "客数");
                    }
                }
            }
            Utility.Log("精算レシートデータ取得処理終了");
            return seisanReceiptData;
        }

        /// <summary>
        /// ゼロ精算レシートデータ取得
        /// </summary>
        /// <returns></returns>
        public SeisanReceiptData GetSeisanReceiptDataZero()
        {
            Utility.Log("ゼロ精算レシートデータ取得処理開始");
            // No sales queries run here: the code range is empty, and counts and sums are left as
            // the new object holds them, while the title and store data match a normal settlement.
            var seisanReceiptData = new SeisanReceiptData()
            {
                CodeStart = "",
                CodeEnd = "",
                Tenpo = EvveDorEntities.GetTenpoMaster(),
                Title = "精算レシート",
            };

            //項目名の取得
            KomokuSettingTable KomokuTable;
            // The same name copying as in GetSeisanReceiptData, so a zero receipt prints the same
            // category labels.
            KomokuTable = EvveDorEntities.GetKomokuSettingTable();
            seisanReceiptData.G1Name = KomokuTable.G1;
            seisanReceiptData.G2Name = KomokuTable.G2;
            seisanReceiptData.G3Name = KomokuTable.G3;
            seisanReceiptData.G4Name = KomokuTable.G4;
            seisanReceiptData.G5Name = KomokuTable.G5;
            seisanReceiptData.S1Name = KomokuTable.S1;
            seisanReceiptData.S2Name = KomokuTable.S2;

            Utility.Log("ゼロ精算レシートデータ取得処理終了");
            return seisanReceiptData;
        }
    }
}
