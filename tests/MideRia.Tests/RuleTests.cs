/*
 * These are integration tests for receipt data, end-of-day settlement data, tax-rate lookup, login
 * and receipt text layout, run against a live shop database. ShopDatabase logs in once per test
 * class and inserts sales slips and their detail lines through parameterised SQL. Its cleanup
 * deletes every slip whose code matches the test prefix, both before the tests and after them.
 * Each DataManager test inserts its own rows and then checks the totals the code derives from
 * them, so the expected numbers follow from the inserted amounts. PrintRuleTests needs no database
 * and checks widths counted in Shift_JIS bytes.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using MideRia.Entities;
using MideRia.Models;
using Xunit;

namespace MideRia.Tests
{
    /// <summary>
    /// Logs in as the program does (this machine's MAC address, registered by the stand-in's start)
    /// and holds the slips 2099... that the tests insert into the shop database.
    /// </summary>
    public sealed class ShopDatabase : IDisposable
    {
        private const string ConnectionString = "Data Source=tcp:127.0.0.1,1433;Initial Catalog=evvedor;User ID=test;Password=test";

        /// <summary>
        /// The constructor asserts that both logins succeed, then calls Dispose so that test slips
        /// left behind by an earlier aborted run cannot inflate the totals.
        /// </summary>
        public ShopDatabase()
        {
            Assert.True(Utility.AuthDBConnect());
            Assert.True(Utility.SqlConnect(Utility.GetMACAddress()));
            Dispose();
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The shop code, sale time, staff code and the three point columns (41, 10, 5) are fixed,
        /// so only the money, customer, head count, flag and rounding amount vary between tests.
        /// </summary>
        public static void Slip(string code, string customer, decimal total, decimal tax, decimal cash, decimal card,
            decimal ticket, decimal deposit, int people, string naoshi, decimal hasuu)
        {
            Execute("INSERT INTO 売上テーブル (店舗コード, 伝票コード, 顧客コード, 売上日時, 合計, 消費税_総額, 現金, カード, 商品券, 預金, " +
                    "ポイント, ポイント_追加, ポイント_追加_来店期間, 主担当者コード, 人数_CNT, お直しFLG, 端数処理額) " +
                    "VALUES ('0001', @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, 41, 10, 5, 'S01', @p9, @p10, @p11)",
                code, customer, new DateTime(2099, 1, 1, 10, 0, 0), total, tax, cash, card, ticket, deposit, people, naoshi, hasuu);
        }

        public static void Line(string code, int row, string goods, int quantity, decimal amount, string taxType, int rate,
            decimal tax, decimal staffShare, decimal mainShare)
        {
            Execute("INSERT INTO 売上明細テーブル (店舗コード, 伝票コード, 行No, 技術商品コード, 数量, 単価, 金額, 値引額, 税区分, 税率, 消費税, " +
                    "明細者分配額, 主技術者分配額, 明細担当者コード) VALUES ('0001', @p0, @p1, @p2, @p3, @p4, @p4, 0, @p5, @p6, @p7, @p8, @p9, 'S01')",
                code, row, goods, quantity, amount, taxType, rate, tax, staffShare, mainShare);
        }

        /// <summary>
        /// Detail lines are deleted before their slips, in the reverse of insertion order.
        /// </summary>
        public void Dispose()
        {
            Execute("DELETE FROM 売上明細テーブル WHERE 伝票コード LIKE '2099%'");
            Execute("DELETE FROM 売上テーブル WHERE 伝票コード LIKE '2099%'");
        }
    }

    public class DataRuleTests : IClassFixture<ShopDatabase>
    {
        [Fact]
        public void ReceiptDataTotalsEachRateAndTaxTypeWithChangePaymentsAndPoints()
        {
            ShopDatabase.Slip("209901010001", "C001", 4120, 320, 2120, 1000, 1000, 5000, 1, "0", 0);
            ShopDatabase.Line("209901010001", 1, "1101", 1, 1100, "0", 10, 100, 0, 1000);
            ShopDatabase.Line("209901010001", 2, "2001", 1, 1000, "1", 10, 100, 1000, 0);
            ShopDatabase.Line("209901010001", 3, "3101", 1, 1080, "0", 8, 80, 1000, 0);
            ShopDatabase.Line("209901010001", 4, "3001", 1, 500, "1", 8, 40, 500, 0);
            ShopDatabase.Line("209901010001", 5, "9001", 1, 300, "2", 0, 0, 300, 0);

            // The expected values follow from the lines above. Tax_10 is 100 + 100. Zeikomi_10 is
            // the inclusive 1100 plus the exclusive 1000 + 100, and Zeikomi_8 is 1080 plus 500 +
            // 40. Zeinuki is 1000 + 1000 + 1000 + 500 + 300, with tax removed. Otsuri is the
            // deposit of 5000 less the cash of 2120.
            ReceiptData data = new DataManager().GetReceiptData("209901010001");
            Assert.Equal(5, data.SalesItems.Count);
            Assert.Equal(200m, data.Tax_10);
            Assert.Equal(120m, data.Tax_8);
            Assert.Equal(2200m, data.Zeikomi_10);
            Assert.Equal(1620m, data.Zeikomi_8);
            Assert.Equal(300m, data.Hikazei);
            Assert.Equal(3800m, data.Zeinuki);
            Assert.Equal(2880m, data.Otsuri);
            Assert.Equal("現　金/カード/商品券", data.ShiharaiKata);
            Assert.Equal(1200m, data.RuikeiPoint);
            Assert.Equal(56m, data.KonkaiPoint);
            Assert.Equal(46m, data.KaiagePoint);
            Assert.Equal("ハナコ", data.TantouSha);
            Assert.Equal("またのご来店をお待ちしております。", data.Tenpo.Comment);
        }

        [Fact]
        public void ReceiptDataOfACardSaleListsOnlyTheCardAndZeroPointsWithoutHistory()
        {
            // This slip is not inserted by the fixture, so it must already exist in the database.
            ReceiptData data = new DataManager().GetReceiptData("202612140002");
            Assert.Equal("カード", data.ShiharaiKata);
            Assert.Equal(0m, data.Otsuri);
            Assert.Equal(0m, data.RuikeiPoint);
            Assert.Equal(1000m, data.Hikazei);
        }

        [Fact]
        public void SeisanDataSumsCategoriesAppliesRoundingAndCountsCustomers()
        {
            ShopDatabase.Slip("209901020001", "C001", 3300, 300, 3300, 0, 0, 3300, 1, "1", -1);
            ShopDatabase.Line("209901020001", 1, "1101", 1, 2200, "0", 10, 200, 1000, 1000);
            ShopDatabase.Line("209901020001", 2, "2001", 2, 1000, "1", 10, 100, 1000, 0);
            ShopDatabase.Slip("209901020002", "C002", 650, 50, 0, 650, 0, 0, 0, null, 2);
            ShopDatabase.Line("209901020002", 1, "2001", 1, 500, "1", 10, 50, 500, 0);
            ShopDatabase.Line("209901020002", 2, "9001", 1, 100, "2", 0, 0, 100, 0);

            // Category sums exclude tax: G1 is 2200 - 200. S1 counts quantity 2 + 1 and sums 1000
            // + 500. The rounding amounts show up as 2199 and 199 for the -1, and as 152 (150 + 2)
            // for the 2. KyakuSuu is 2 even though the second slip records 0 people.
            SeisanReceiptData data = new DataManager().GetSeisanReceiptData("209901020001", "209901020002");
            Assert.Equal(new object[] { 1, 2000m, 3, 1500m, 1, 100m },
                new object[] { data.G1Count, data.G1Sum, data.S1Count, data.S1Sum, data.S2Count, data.S2Sum });
            Assert.Equal(new[] { 2000m, 1600m, 3600m }, new[] { data.GiSum, data.TenPanSum, data.GiTenSum });
            Assert.Equal(new[] { 1500m, 152m, 150m, 0m }, new[] { data.SotoZei, data.ShouHiZei, data.ShouHiZei_10, data.ShouHiZei_8 });
            Assert.Equal(new[] { 2199m, 199m, 200m }, new[] { data.UchiZei, data.UchiShouHiZei, data.UchiShouHizei_10 });
            Assert.Equal(new[] { 2, 1, 1 }, new[] { data.KyakuSuu, data.TenpanSuu, data.NaoShiSuu });
            Assert.Equal("カット", data.G1Name);
        }

        [Fact]
        public void ApplicableTaxRateIsTheLatestThatStartedStrictlyBeforeTheDate()
        {
            // At the exact start instant the earlier rate still applies, and one second later the
            // newer one does. An instant before every listed start yields 10.
            Assert.Equal(8m, EvveDorEntities.GetApplicableTaxRate(new DateTime(2019, 10, 1)));
            Assert.Equal(10m, EvveDorEntities.GetApplicableTaxRate(new DateTime(2019, 10, 1, 0, 0, 1)));
            Assert.Equal(8m, EvveDorEntities.GetApplicableTaxRate(new DateTime(2015, 1, 1)));
            Assert.Equal(10m, EvveDorEntities.GetApplicableTaxRate(new DateTime(2010, 1, 1)));
        }

        [Fact]
        public void LogInFailsForAnUnknownMacAddress()
        {
            Assert.False(Utility.SqlConnect("0000000000FF"));
        }
    }

    public class PrintRuleTests
    {
        [Fact]
        public void MakePrintStringPadsToTheWidthWrapsLongTextAndWidens()
        {
            // The variable is set before the printer is constructed, and the printer is disposed
            // even when an assertion fails.
            Environment.SetEnvironmentVariable("POS_PRINTER_FILE", Path.GetTempFileName());
            var printer = new ReceiptPrinter();
            try
            {
                // Widths count Shift_JIS bytes. For example, お釣り is 6 bytes, plus 30 spaces, plus
                // 6 is 42. Text that exactly fills the width still wraps. Text over 10 bytes is
                // cut at a character boundary. With the final flag set, only 21 columns are used.
                Assert.Equal("お釣り" + new string(' ', 30) + "\\4,000", printer.MakePrintString(42, "お釣り", "\\4,000"));
                Assert.Equal("ABCDEF\n" + new string(' ', 6) + "1234", printer.MakePrintString(10, "ABCDEF", "1234"));
                Assert.Equal("あいうえお\nか    \\100", printer.MakePrintString(10, "あいうえおか", "\\100"));
                Assert.Equal(new string(' ', 14) + "\\12,345", printer.MakePrintString(42, null, "\\12,345", true));
            }
            finally
            {
                printer.Dispose();
            }
        }

        [Fact]
        public void GetSubStringByByteCutsOnShiftJisCharacterBoundaries()
        {
            // Start and length are byte offsets. A double-byte character that is only partly
            // inside the range is dropped at either end, and a start past the end gives an empty
            // string.
            Assert.Equal("あ", ReceiptPrinter.GetSubStringByByte("あいう", 0, 3));
            Assert.Equal("い", ReceiptPrinter.GetSubStringByByte("あいう", 1, 4));
            Assert.Equal("A", ReceiptPrinter.GetSubStringByByte("AあB", 0, 2));
            Assert.Equal("いう", ReceiptPrinter.GetSubStringByByte("あいう", 2, 100));
            Assert.Equal("", ReceiptPrinter.GetSubStringByByte("あ", 2, 1));
        }
    }
}
