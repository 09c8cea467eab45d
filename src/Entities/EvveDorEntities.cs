/*
 * Reads single sales slips, their detail lines, store, staff, customer-point and settings rows
 * from SQL Server, and builds report aggregates over a range of slip codes. Each method follows
 * the same steps: it builds SQL in a StringBuilder, wraps its arguments in VarChar parameters
 * through Utility.SqlParameterCreate, logs the SQL and values with Utility.Log, and fills a
 * DataTable through Utility.SelectSQL. Getters for one record map row 0 into a typed object
 * through ConvertDataRow, which turns database NULL into default(T). Aggregate getters return the
 * filled DataTable unchanged. Most queries are scoped by the shared Utility.ShopCD, so it must be
 * set before these calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace MideRia.Entities
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own; the store scope comes from
    /// Utility.ShopCD on every call. Single-row getters return null when nothing matches, except
    /// GetTenpoMaster, which returns an empty object. The WITH(NOLOCK) hints used in most queries
    /// let reads see uncommitted rows.
    /// </summary>
    class EvveDorEntities
    {
        /// <summary>
        /// 売上データ取得
        /// </summary>
        /// <param name="denCd">伝票コード</param>
        /// <returns>売上データ</returns>
        public static SalesData GetSalesData(string denCd)
        {
            // Stays null unless a row is found, so callers must check for null before using the
            // result.
            SalesData salesData = null;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Selects every column of the slip plus four scalar subqueries that look up display
            // names in カードマスタ for both card types and both ticket types. Each subquery yields NULL
            // when no code matches. Each subquery fails the whole query if カードマスタ holds more than
            // one row for the same コード, so that column must be unique.
            sb.Append(@"
SELECT
    *
    , (SELECT コード名 FROM カードマスタ WITH(NOLOCK) WHERE コード = 売上テーブル.カード種別) as ""カード種別名称""
    , (SELECT コード名 FROM カードマスタ WITH(NOLOCK) WHERE コード = 売上テーブル.カード種別_2) as ""カード種別_2名称""
    , (SELECT コード名 FROM カードマスタ WITH(NOLOCK) WHERE コード = 売上テーブル.商品券種別) as ""商品券種別名称""
    , (SELECT コード名 FROM カードマスタ WITH(NOLOCK) WHERE コード = 売上テーブル.商品券種別_2) as ""商品券種別_2名称""
FROM
    売上テーブル WITH(NOLOCK)
WHERE
    店舗コード = @店舗コード
    AND 伝票コード = @伝票コード
");
            // The store is not an argument; it always comes from Utility.ShopCD, so the same slip
            // code gives different results per store. The parameter names carry no @ prefix, and
            // SqlClient matches them to @店舗コード and @伝票コード in the SQL.
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("伝票コード", SqlDbType.VarChar), denCd));

            // Writes the full SQL text and each parameter value to the log before every query;
            // every method in this class does the same.
            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*DenCD:" + denCd);

            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            // Store plus slip code is expected to select one slip; only row 0 is read and any
            // further rows are ignored.
            if (dataTable.Rows.Count != 0)
            {
                // Each ConvertDataRow call must use the exact CLR type of the column, because
                // DataRow.Field<T> unboxes and throws InvalidCastException on a mismatch, for
                // example a bigint column read as int. Age is read as non-nullable int, so a NULL
                // age becomes 0 and cannot be told apart from a real 0. The last four properties
                // come from the name lookups in the query, not from 売上テーブル itself.
                salesData = new SalesData()
                {
                    ShopCode = ConvertDataRow<string>(dataTable.Rows[0], "店舗コード"),
                    InvoiceCode = ConvertDataRow<string>(dataTable.Rows[0], "伝票コード"),
                    CustomerCode = ConvertDataRow<string>(dataTable.Rows[0], "顧客コード"),
                    SalesDateTime = ConvertDataRow<DateTime?>(dataTable.Rows[0], "売上日時"),
                    SalesWeekDay = ConvertDataRow<string>(dataTable.Rows[0], "売上曜日"),
                    Age = ConvertDataRow<int>(dataTable.Rows[0], "年齢"),
                    DistrictCode = ConvertDataRow<string>(dataTable.Rows[0], "地区コード"),
                    NewlyTypes = ConvertDataRow<string>(dataTable.Rows[0], "新規区分"),
                    ReserveTypes = ConvertDataRow<string>(dataTable.Rows[0], "予約区分"),
                    ReserveTime = ConvertDataRow<DateTime?>(dataTable.Rows[0], "予約時間"),
                    SubTotal = ConvertDataRow<decimal?>(dataTable.Rows[0], "小計"),
                    SalesTax = ConvertDataRow<decimal?>(dataTable.Rows[0], "消費税"),
                    Total = ConvertDataRow<decimal?>(dataTable.Rows[0], "合計"),
                    PriceTotal = ConvertDataRow<decimal?>(dataTable.Rows[0], "金額計"),
                    DiscountPriceTotal = ConvertDataRow<decimal?>(dataTable.Rows[0], "値引額計"),
                    PaymentTypes = ConvertDataRow<string>(dataTable.Rows[0], "支払区分"),
                    CardTypes = ConvertDataRow<string>(dataTable.Rows[0], "カード種別"),
                    Cash = ConvertDataRow<decimal?>(dataTable.Rows[0], "現金"),
                    Card = ConvertDataRow<decimal?>(dataTable.Rows[0], "カード"),
                    Point = ConvertDataRow<decimal?>(dataTable.Rows[0], "ポイント"),
                    MainStaffCode = ConvertDataRow<string>(dataTable.Rows[0], "主担当者コード"),
                    PickOnTypes = ConvertDataRow<string>(dataTable.Rows[0], "指名区分"),
                    RaitenTime = ConvertDataRow<DateTime?>(dataTable.Rows[0], "来店時間"),
                    StartTime = ConvertDataRow<DateTime?>(dataTable.Rows[0], "開始時間"),
                    EndTime = ConvertDataRow<DateTime?>(dataTable.Rows[0], "終了時間"),
                    WorkTime = ConvertDataRow<int?>(dataTable.Rows[0], "作業時間"),
                    Deposit = ConvertDataRow<decimal?>(dataTable.Rows[0], "預金"),
                    PNum_cnt = ConvertDataRow<int?>(dataTable.Rows[0], "人数_cnt"),
                    OmitProcPrice = ConvertDataRow<decimal?>(dataTable.Rows[0], "端数処理額"),
                    ReserveCode = ConvertDataRow<string>(dataTable.Rows[0], "予約コード"),
                    Point_Add = ConvertDataRow<int?>(dataTable.Rows[0], "ポイント_追加"),
                    Point_Add_ComeShopTerm = ConvertDataRow<int?>(dataTable.Rows[0], "ポイント_追加_来店期間"),
                    RepairFLG = ConvertDataRow<string>(dataTable.Rows[0], "お直しFLG"),
                    CardTypes_2 = ConvertDataRow<string>(dataTable.Rows[0], "カード種別_2"),
                    CardPaymentPrice = ConvertDataRow<decimal?>(dataTable.Rows[0], "カード支払額"),
                    CardPaymentPrice_2 = ConvertDataRow<decimal?>(dataTable.Rows[0], "カード支払額_2"),
                    Ticket = ConvertDataRow<decimal?>(dataTable.Rows[0], "商品券"),
                    TicketTypes = ConvertDataRow<string>(dataTable.Rows[0], "商品券種別"),
                    TicketTypes_2 = ConvertDataRow<string>(dataTable.Rows[0], "商品券種別_2"),
                    TicketPaymentPrice = ConvertDataRow<decimal?>(dataTable.Rows[0], "商品券支払額"),
                    TicketPaymentPrice_2 = ConvertDataRow<decimal?>(dataTable.Rows[0], "商品券支払額_2"),
                    Memo = ConvertDataRow<string>(dataTable.Rows[0], "メモ"),
                    KaikeiMemo = ConvertDataRow<string>(dataTable.Rows[0], "会計メモ"),
                    AccountPersonCode = ConvertDataRow<string>(dataTable.Rows[0], "会計者コード"),
                    SalesTax_TotalPrice = ConvertDataRow<decimal?>(dataTable.Rows[0], "消費税_総額"),
                    CalcMethod = ConvertDataRow<string>(dataTable.Rows[0], "計算方法"),
                    OriginPoint = ConvertDataRow<int?>(dataTable.Rows[0], "元ポイント"),
                    ComeShopMotivate = ConvertDataRow<string>(dataTable.Rows[0], "来店動機"),
                    G1 = ConvertDataRow<int?>(dataTable.Rows[0], "g1"),
                    G2 = ConvertDataRow<int?>(dataTable.Rows[0], "g2"),
                    G3 = ConvertDataRow<int?>(dataTable.Rows[0], "g3"),
                    G4 = ConvertDataRow<int?>(dataTable.Rows[0], "g4"),
                    G5 = ConvertDataRow<int?>(dataTable.Rows[0], "g5"),
                    S1 = ConvertDataRow<int?>(dataTable.Rows[0], "s1"),
                    S2 = ConvertDataRow<int?>(dataTable.Rows[0], "s2"),
                    CardTypesName = ConvertDataRow<string>(dataTable.Rows[0], "カード種別名称"),
                    CardTypes_2Name = ConvertDataRow<string>(dataTable.Rows[0], "カード種別_2名称"),
                    TicketTypesName = ConvertDataRow<string>(dataTable.Rows[0], "商品券種別名称"),
                    TicketTypes_2Name = ConvertDataRow<string>(dataTable.Rows[0], "商品券種別_2名称"),
                };
            }


            // Null here means no slip exists for this store and slip code.
            return salesData;
        }

        /// <summary>
        /// 売上明細データ取得
        /// </summary>
        /// <param name="denCd">伝票コード</param>
        /// <returns>売上明細データ</returns>
        public static List<SalesDetailData> GetSalesDetailData(string denCd)
        {
            // Starts empty and is always returned, so a slip with no lines yields an empty list,
            // never null.
            List<SalesDetailData> salesDetailDataList = new List<SalesDetailData>();
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Selects all detail columns plus two goods-name lookups keyed by store and goods
            // code, and a discount-reason name keyed by code only. A line whose goods code has no
            // master row gets NULL names, which ConvertDataRow turns into null strings.
            sb.Append(@"
SELECT
    売上明細テーブル.*
    , (SELECT 技術商品名 FROM 技術商品マスタ WITH (NOLOCK) WHERE 技術商品マスタ.店舗コード = 売上明細テーブル.店舗コード AND 技術商品マスタ.技術商品コード = 売上明細テーブル.技術商品コード) AS ""技術商品名""
    , (SELECT 技術商品名正式名称 FROM 技術商品マスタ WITH (NOLOCK) WHERE 技術商品マスタ.店舗コード = 売上明細テーブル.店舗コード AND 技術商品マスタ.技術商品コード = 売上明細テーブル.技術商品コード) AS ""技術商品名正式名称""
    , (SELECT コード名 FROM 値引理由マスタ WITH(NOLOCK) WHERE コード = 売上明細テーブル.値引理由) AS ""値引理由名称""
FROM
    売上明細テーブル WITH(NOLOCK)
WHERE
    売上明細テーブル.店舗コード = @店舗コード
    AND 売上明細テーブル.伝票コード = @伝票コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("伝票コード", SqlDbType.VarChar), denCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*DenCD:" + denCd);

            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            // Builds one SalesDetailData per row in the order the server returned them; the query
            // has no ORDER BY, so callers that need line order must sort by RowNum themselves.
            for (int j = 0; j < dataTable.Rows.Count; j++)
            {
                SalesDetailData salesDetailData = new SalesDetailData();
                salesDetailData.ShopCode = ConvertDataRow<string>(dataTable.Rows[j], "店舗コード");
                salesDetailData.InvoiceCode = ConvertDataRow<string>(dataTable.Rows[j], "伝票コード");
                // RowNum is non-nullable, so a NULL 行No becomes 0.
                salesDetailData.RowNum = ConvertDataRow<int>(dataTable.Rows[j], "行No");
                salesDetailData.GoodsCode = ConvertDataRow<string>(dataTable.Rows[j], "技術商品コード");
                salesDetailData.GoodsName = ConvertDataRow<string>(dataTable.Rows[j], "技術商品名");
                salesDetailData.GoodsNameOfficial = ConvertDataRow<string>(dataTable.Rows[j], "技術商品名正式名称");
                salesDetailData.Quantity = ConvertDataRow<int?>(dataTable.Rows[j], "数量");
                salesDetailData.UnitPrice = ConvertDataRow<decimal?>(dataTable.Rows[j], "単価");
                salesDetailData.TotalPrice = ConvertDataRow<decimal?>(dataTable.Rows[j], "金額");
                salesDetailData.DiscountTypes = ConvertDataRow<string>(dataTable.Rows[j], "値引区分");
                salesDetailData.DiscountAmount = ConvertDataRow<decimal?>(dataTable.Rows[j], "値引額");
                salesDetailData.DiscountEntry = ConvertDataRow<decimal?>(dataTable.Rows[j], "値引入力");
                salesDetailData.DiscountReason = ConvertDataRow<string>(dataTable.Rows[j], "値引理由");
                salesDetailData.DiscountReasonText = ConvertDataRow<string>(dataTable.Rows[j], "値引理由名称");
                salesDetailData.TaxTypes = ConvertDataRow<string>(dataTable.Rows[j], "税区分");
                salesDetailData.StaffCode = ConvertDataRow<string>(dataTable.Rows[j], "明細担当者コード");
                salesDetailData.TaxAmount = ConvertDataRow<decimal?>(dataTable.Rows[j], "消費税");
                salesDetailData.TaxRate = ConvertDataRow<int?>(dataTable.Rows[j], "税率");
                salesDetailData.AmountByStaff = ConvertDataRow<decimal?>(dataTable.Rows[j], "明細者分配額");
                salesDetailData.AmountByMainStaff = ConvertDataRow<decimal?>(dataTable.Rows[j], "主技術者分配額");
                salesDetailData.PickOnTypes = ConvertDataRow<string>(dataTable.Rows[j], "明細指名区分");
                salesDetailData.CreateTime = ConvertDataRow<DateTime?>(dataTable.Rows[j], "作成日時");
                salesDetailData.BunpaiCode = ConvertDataRow<string>(dataTable.Rows[j], "売上分配コード");
                salesDetailData.Meisaishahi = ConvertDataRow<int?>(dataTable.Rows[j], "明細者比");
                salesDetailData.SetKanriNo = ConvertDataRow<int?>(dataTable.Rows[j], "セット管理番号");
                salesDetailData.SetCode = ConvertDataRow<string>(dataTable.Rows[j], "セットコード");
                salesDetailDataList.Add(salesDetailData);
            }

            // Never null; empty when the slip has no lines for this store.
            return salesDetailDataList;
        }

        /// <summary>
        /// 店舗マスタ
        /// </summary>
        public static TenpoData GetTenpoMaster()
        {
            // Created up front, so when the store has no row the caller gets an object whose
            // fields keep their defaults rather than null.
            TenpoData tenpoData = new TenpoData();
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The store name is taken from グループ管理 with TOP 1 and no ORDER BY, so if several rows
            // share the store code, which name is returned is not fixed. Address and phone come
            // from 店舗マスタ itself.
            sb.Append(@"
SELECT
    店舗マスタ.店舗コード
,   (SELECT TOP 1 店舗名 FROM グループ管理 WITH (NOLOCK) WHERE グループ管理.店舗コード = 店舗マスタ.店舗コード) AS 店舗名
    , 店舗マスタ.住所1
    , 店舗マスタ.住所2
    , 店舗マスタ.電話番号 
FROM
    店舗マスタ WITH (NOLOCK) 
WHERE
    店舗コード = @店舗コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            // Only row 0 is copied; with no row the fields are left unset.
            if (dataTable.Rows.Count != 0)
            {
                tenpoData.TenpoCode = ConvertDataRow<string>(dataTable.Rows[0], "店舗コード");
                tenpoData.TenpoName = ConvertDataRow<string>(dataTable.Rows[0], "店舗名");
                tenpoData.Address1 = ConvertDataRow<string>(dataTable.Rows[0], "住所1");
                tenpoData.Address2 = ConvertDataRow<string>(dataTable.Rows[0], "住所2");
                tenpoData.TellNumber = ConvertDataRow<string>(dataTable.Rows[0], "電話番号");
            }

            return tenpoData;
        }

        /// <summary>
        /// ポイント累計
        /// </summary>
        public static PointRuikei GetPointRuikei(string customerCode)
        {
            // Stays null when the customer has no 累計 row.
            PointRuikei pointRuikei = null;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Unlike most queries here this one is not scoped by store; it filters on the customer
            // code alone.
            sb.Append(@"SELECT * FROM ポイント累計 WITH(NOLOCK) WHERE 顧客コード = @顧客コード");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("顧客コード", SqlDbType.VarChar), customerCode));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*CustomerCode:" + customerCode);
            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            if (dataTable.Rows.Count != 0)
            {
                // TotalPoint is read as long, so 累計ポイント must be a bigint column or Field<long>
                // throws; a NULL total becomes 0.
                pointRuikei = new PointRuikei()
                {
                    CustomerCode = ConvertDataRow<string>(dataTable.Rows[0], "顧客コード"),
                    TotalPoint = ConvertDataRow<long>(dataTable.Rows[0], "累計ポイント")
                };
            }

            return pointRuikei;
        }

        /// <summary>
        /// 店舗従業者テーブル取得
        /// </summary>
        /// <param name="employeeCode">従業員コード</param>
        /// <returns>従業員マスタ</returns>
        public static EmployeeMaster GetEmployeeMaster(string employeeCode)
        {
            // Stays null when no employee matches the current store and employee number.
            EmployeeMaster employeeMaster = null;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The row is keyed by both store code and 社員番号, so the same employee number in another
            // store is not found.
            sb.Append(@"SELECT * FROM 店舗従業者テーブル WITH(NOLOCK) WHERE 店舗コード = @店舗コード AND 社員番号 = @社員番号");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("社員番号", SqlDbType.VarChar), employeeCode));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*EmployeeCode:" + employeeCode);
            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            if (dataTable.Rows.Count != 0)
            {
                // Only four columns are mapped from the selected row; the rest of SELECT * is read
                // but not used.
                employeeMaster = new EmployeeMaster()
                {
                    EmployeeCode = ConvertDataRow<string>(dataTable.Rows[0], "社員番号"),
                    TenpoCode = ConvertDataRow<string>(dataTable.Rows[0], "店舗コード"),
                    EmployeeName = ConvertDataRow<string>(dataTable.Rows[0], "従業者名"),
                    CommonName = ConvertDataRow<string>(dataTable.Rows[0], "呼名"),

                    
                };
            }


            return employeeMaster;
        }


        /// <summary>
        /// システム管理テーブル取得
        /// </summary>
        /// <returns>システム管理テーブル</returns>
        public static ManagementTable GetManagementTable()
        {
            // Stays null when the system table is empty.
            ManagementTable mt = null;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            // Has no WHERE clause and no parameters; the empty list is still passed to SelectSQL,
            // and only the first row of the table is used.
            sb.Append(@"SELECT * FROM システム管理テーブル WITH(NOLOCK)");

            Utility.Log("*SQL:" + sb.ToString());
            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            if (dataTable.Rows.Count != 0)
            {
                // The three fields are nullable, so a NULL start date or rate reaches the caller
                // as null rather than a default value.
                mt = new ManagementTable()
                {
                    NewSalesTaxStartDate = ConvertDataRow<DateTime?>(dataTable.Rows[0], "新消費税開始日"),
                    NewSalesTaxRate = ConvertDataRow<int?>(dataTable.Rows[0], "新消費税率"),
                    OldSalesTaxRate = ConvertDataRow<int?>(dataTable.Rows[0], "旧消費税率")
                };
            }

            return mt;
        }

        /// <summary>
        /// 引数の日付より前に開始した最新の税率を取得する
        /// </summary>
        /// <param name="date">日付</param>
        /// <returns>税率</returns>
        public static decimal GetApplicableTaxRate(DateTime date)
        {
            // 10 is returned whenever no row of 消費税マスタ starts strictly before the given date,
            // including when the table is empty.
            decimal taxRate = 10;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Sorting newest start date first lets the loop stop at the first qualifying row,
            // which is the latest rate already in force.
            sb.Append(@"SELECT * FROM [消費税マスタ] with(nolock) ORDER BY 開始日 DESC");

            Utility.Log("*SQL:" + sb.ToString());
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // 開始日 is read as non-nullable DateTime, so a NULL start becomes DateTime.MinValue,
                // which every real date is later than; such a row would match.
                DateTime taxStartDate = ConvertDataRow<DateTime>(dataTable.Rows[i], "開始日");
                // The comparison is strict. With rows (start S2, rate 10) and (start S1, rate 8),
                // S1 earlier, a date exactly equal to S2 including its time gets 8, and any moment
                // after S2 gets 10.
                if (DateTime.Compare(date, taxStartDate) > 0)
                {
                    // 税率 is read as decimal, so the column must be a decimal type or
                    // Field<decimal> throws.
                    taxRate = ConvertDataRow<decimal>(dataTable.Rows[i], "税率");
                    break;
                }
            }

            return taxRate;
        }

        /// <summary>
        /// 変数テーブル取得
        /// </summary>
        /// <returns>変数テーブル</returns>
        public static Dictionary<string, string> GetHensuTable()
        {
            // Maps each code to its value for the current store; the result is empty, not null,
            // when the store has no rows.
            Dictionary<string, string> retDic = new Dictionary<string, string>();
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            // Both names are bracketed, which SQL Server accepts in the same way as the
            // unbracketed names used elsewhere.
            sb.Append(@"SELECT * FROM [変数テーブル] with(nolock) WHERE [店舗コード]= @店舗コード");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            // SQL実行

            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            // Dictionary.Add throws ArgumentException if two rows share a コード and
            // ArgumentNullException if a コード is NULL, so codes must be unique and non-null per
            // store.
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                retDic.Add(
                    ConvertDataRow<string>(dataTable.Rows[i], "コード"),
                    ConvertDataRow<string>(dataTable.Rows[i], "変数")
                    );
            }

            return retDic;
        }

        /// <summary>
        /// 項目名設定テーブル
        /// </summary>
        public static KomokuSettingTable GetKomokuSettingTable()
        {
            // Stays null when the store has no row in 項目名設定テーブル.
            KomokuSettingTable ret = null;
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            sb.Append(@"SELECT * FROM 項目名設定テーブル WITH(NOLOCK) WHERE 店舗コード = @店舗コード");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            // SQL実行
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            if (dataTable.Rows.Count != 0)
            {
                // Holds the labels for g1 to g5, s1, s2 and h3; g1 to s2 match the category keys
                // produced in lower case by GetUriByDaiKubun.
                ret = new KomokuSettingTable()
                {
                    ShopCode = ConvertDataRow<string>(dataTable.Rows[0], "店舗コード"),
                    G1 = ConvertDataRow<string>(dataTable.Rows[0], "g1"),
                    G2 = ConvertDataRow<string>(dataTable.Rows[0], "g2"),
                    G3 = ConvertDataRow<string>(dataTable.Rows[0], "g3"),
                    G4 = ConvertDataRow<string>(dataTable.Rows[0], "g4"),
                    G5 = ConvertDataRow<string>(dataTable.Rows[0], "g5"),
                    S1 = ConvertDataRow<string>(dataTable.Rows[0], "s1"),
                    S2 = ConvertDataRow<string>(dataTable.Rows[0], "s2"),
                    H3 = ConvertDataRow<string>(dataTable.Rows[0], "h3"),
                };
            }

            return ret;
        }

        /// <summary>
        /// 大区分別売上
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetUriByDaiKubun(string fromDenCd, string toDenCd)
        {
            // Filled directly by SelectSQL with the columns 大区分, 数 and 金額.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Maps the first two characters of the goods code to a category: 11 to 15 become g1 to
            // g5, 20 and 21 both become s1, everything else s2. Grouping is by the two-character
            // prefix, not the label, so prefixes 20 and 21 give two separate s1 rows and each
            // other prefix gives its own s2 row; consumers must add rows with the same 大区分.
            // BETWEEN compares the slip codes as strings, both ends included. A line where either
            // allocation amount is NULL adds nothing, because the sum of the pair is NULL and SUM
            // skips NULL.
            sb.Append(@"
SELECT
    CASE 
    LEFT (技術商品コード, 2) 
    WHEN '11' THEN 'g1' 
    WHEN '12' THEN 'g2' 
    WHEN '13' THEN 'g3' 
    WHEN '14' THEN 'g4' 
    WHEN '15' THEN 'g5' 
    WHEN '20' THEN 's1' 
    WHEN '21' THEN 's1' 
    ELSE 's2' 
    END AS 大区分
    , SUM(数量) AS 数
    , SUM(明細者分配額 + 主技術者分配額) AS 金額 
FROM
    売上明細テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード
    AND 店舗コード = @店舗コード
GROUP BY
    LEFT (技術商品コード, 2)
");
            // The parameters are bound by name, so their order in the list does not matter.
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 外税
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetSotoZei(string fromDenCd, string toDenCd)
        {
            // Returns one row for tax-exclusive lines: taxable amount, total tax, and tax split at
            // 8 and 10.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The filter on GI.税区分 = '1' in WHERE drops lines with no goods master row, so the
            // LEFT JOIN acts like an inner join. 税対象額 excludes tax. Without GROUP BY the query
            // always returns exactly one row, with NULL sums when nothing matches. A rate with no
            // CASE branch yields NULL and is left out of both split columns, but still counts in
            // 消費税額.
            sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額) AS 税対象額
    , SUM(消費税) AS 消費税額
    , SUM(CASE WHEN MEI.税率 = '8' THEN ISNULL(消費税, 0) END) 消費税額_8
    , SUM(CASE WHEN MEI.税率 = '10' THEN ISNULL(消費税, 0) END) 消費税額_10 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
    LEFT JOIN 技術商品マスタ GI 
        ON MEI.技術商品コード = GI.技術商品コード 
        AND MEI.店舗コード = GI.店舗コード 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND MEI.店舗コード = @店舗コード 
    AND GI.税区分 = '1'
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 内税
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetUchiZei(string fromDenCd, string toDenCd)
        {
            // Returns the same shape as GetSotoZei for tax-inclusive lines, with the 10 column
            // listed before the 8 column, so read the columns by name.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Selects lines whose goods master 税区分 is '0'; 税対象額 here adds 消費税 to the allocations,
            // unlike GetSotoZei, where it is left out. As there, lines without a goods master row
            // are excluded and the single result row has NULL sums when nothing matches.
            sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 税対象額
    , SUM(消費税) AS 消費税額
    , SUM(CASE WHEN 税率 = '10' THEN ISNULL(消費税, 0) END) 消費税額_10
    , SUM(CASE WHEN 税率 = '8' THEN ISNULL(消費税, 0) END) 消費税額_8 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
    LEFT JOIN 技術商品マスタ GI 
        ON MEI.技術商品コード = GI.技術商品コード 
        AND MEI.店舗コード = GI.店舗コード 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND MEI.店舗コード = @店舗コード 
    AND GI.税区分 = '0'
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 端数
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetHasuu(string fromDenCd, string toDenCd)
        {
            // Returns the summed 端数処理額 of the slips in range, one row per tax class.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            sb.Append(@"
SELECT
    SUM(端数処理額) AS 端数処理額
    , 税区分 
FROM
    ( 
        SELECT
            UR.端数処理額
            , ME_CS.税区分 
        FROM
            売上テーブル UR WITH (NOLOCK)
            , ( 
                SELECT
                    MEI.店舗コード
                    , MEI.伝票コード
                    , GI.税区分 
                FROM
                    売上明細テーブル MEI WITH (NOLOCK) 
                    LEFT JOIN 技術商品マスタ GI WITH (NOLOCK) 
                        ON MEI.技術商品コード = GI.技術商品コード 
                        AND MEI.店舗コード = GI.店舗コード 
                WHERE
                    行NO = ( 
                        SELECT
                            MIN(行NO) 
                        FROM
                            売上明細テーブル WITH (NOLOCK) 
                        WHERE
                            伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
                            AND 店舗コード = @店舗コード
                    ) 
                    AND 伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
                    AND MEI.店舗コード = @店舗コード
            ) ME_CS 
        WHERE
            UR.店舗コード = ME_CS.店舗コード 
            AND UR.伝票コード = ME_CS.伝票コード
    ) TBL 
GROUP BY
    税区分
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 総合計
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetSouGoukei(string fromDenCd, string toDenCd)
        {
            // Returns one row: the tax-inclusive total 金額 and total 消費税 of all lines in the range,
            // whatever their tax class.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額
    , SUM(消費税) AS 消費税 
FROM
    売上明細テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 支払内訳
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetShiHarai(string fromDenCd, string toDenCd)
        {
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The カード column is カード minus 商品券, with a NULL ticket amount counted as 0. For example
            // カード 5000 and 商品券 1000 give カード 4000 and 商品券 1000. A slip whose カード is NULL drops out
            // of that sum but still counts for 現金 and 商品券.
            sb.Append(@"
SELECT
    SUM(現金) AS 現金
    , SUM(カード - ISNULL(商品券, 0)) AS カード
    , SUM(ISNULL(商品券, 0)) AS 商品券
FROM
    売上テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 内訳(総合計)
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetUchiSouGoKei(string fromDenCd, string toDenCd)
        {
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Sums tax over all lines regardless of tax class and splits it at 10 and 8; rates
            // with no CASE branch count only in 内消費税額.
            sb.Append(@"
SELECT
    SUM(消費税) AS 内消費税額
    , SUM(CASE WHEN 税率 = '10' THEN ISNULL(消費税, 0) END) 内消費税額_10
    , SUM(CASE WHEN 税率 = '8' THEN ISNULL(消費税, 0) END) 内消費税額_8 
FROM
    売上明細テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行
            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 客数
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetCustomerCount(string fromDenCd, string toDenCd)
        {
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Returns three counts tagged by ID. ID 1 counts slips in range, ID 2 counts slips
            // with 人数_CNT '0' whose お直しFLG is NULL, empty or '0', and ID 3 counts slips with
            // お直しFLG '1'. UNION removes duplicate rows, but the differing ID keeps all three rows
            // even when counts are equal. There is no ORDER BY, so callers must pick rows by ID,
            // not by position.
            sb.Append(@"
SELECT
    COUNT(伝票コード) AS 客数
    , 1 AS ID 
FROM
    売上テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
UNION 
SELECT
    COUNT(*) AS 客数
    , 2 AS ID 
FROM
    売上テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
    AND 人数_CNT = '0' 
    AND (お直しFLG IS NULL OR お直しFLG = '' OR お直しFLG = '0') 
UNION 
SELECT
    COUNT(*) AS 客数
    , 3 AS ID 
FROM
    売上テーブル WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
    AND お直しFLG = '1'
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            // SQL実行
            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 伝票
        /// </summary>
        /// <param name="denCd">伝票コード</param>
        public static DataTable GetDenpyou(string denCd)
        {
            // Finds the lowest and highest slip codes for a prefix; the two columns have the shape
            // of the from and to arguments of the range queries.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Matches every slip code that starts with denCd; any % or _ inside denCd also acts as
            // a LIKE wildcard. MIN and MAX without GROUP BY always return one row, with both
            // columns NULL when nothing matches.
            sb.Append(@"
SELECT
    MIN(伝票コード) AS 開始伝票コード
    , MAX(伝票コード) AS 終了伝票コード 
FROM
    売上テーブル WITH (NOLOCK) 
WHERE
    伝票コード LIKE @伝票コード + '%' 
    AND 店舗コード = @店舗コード
");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("伝票コード", SqlDbType.VarChar), denCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*DenCd:" + denCd);
            // SQL実行
            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }



        /// <summary>
        /// 担当者・大区分別売上
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetUriByDaiKubunAndStaff(string fromDenCd, string toDenCd, string ruikeibetsu)
        {
            // Uses the same column names in both branches except that the other branch adds a
            // per-day 日付.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // With ruikeibetsu "1" the totals cover the whole range and 日付 is the fixed text
            // '####'; any other value, null included, takes the else branch and groups by the
            // first eight characters of the slip code. The inner query groups by staff, goods-code
            // prefix and slip, and the outer one regroups by the upper-case category label. Thus
            // 件数 counts inner rows: one slip whose lines for staff A have prefixes 11, 11 and 12
            // gives G1 1 and G2 1, while a slip with lines at both 20 and 21 counts twice under
            // S1.
            if (ruikeibetsu == "1")
            {
                sb.Append(@"
SELECT
    明細担当者コード
    , 大区分
    , SUM(金額) AS 金額
    , SUM(金額税) AS 金額税
    , COUNT(*) AS 件数
    , '####' AS 日付 
FROM
    ( 
        SELECT
            CASE 
            LEFT (技術商品コード, 2) 
            WHEN '11' THEN 'G1' 
            WHEN '12' THEN 'G2' 
            WHEN '13' THEN 'G3' 
            WHEN '14' THEN 'G4' 
            WHEN '15' THEN 'G5' 
            WHEN '20' THEN 'S1' 
            WHEN '21' THEN 'S1' 
            ELSE 'S2' 
            END AS 大区分
            , SUM(明細者分配額 + 主技術者分配額) AS 金額
            , SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
            , MEI.明細担当者コード 
        FROM
            売上明細テーブル MEI WITH (NOLOCK) 
        WHERE
            伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
            AND 店舗コード = @店舗コード 
        GROUP BY
            MEI.明細担当者コード
            , LEFT (技術商品コード, 2)
            , MEI.伝票コード
    ) AS TEMPTBL 
GROUP BY
    明細担当者コード
    , 大区分 
ORDER BY
    明細担当者コード
");
            }
            else
            {

                // Adds LEFT(伝票コード, 8) as 日付 to both the inner and outer grouping, so each staff
                // and category gets one row per eight-character slip prefix, ordered by staff and
                // then 日付.
                sb.Append(@"
SELECT
    明細担当者コード
    , 大区分
    , 日付
    , SUM(金額) AS 金額
    , SUM(金額税) AS 金額税
    , COUNT(*) AS 件数
    , 日付 
FROM
    ( 
        SELECT
            CASE 
            LEFT (技術商品コード, 2) 
            WHEN '11' THEN 'G1' 
            WHEN '12' THEN 'G2' 
            WHEN '13' THEN 'G3' 
            WHEN '14' THEN 'G4' 
            WHEN '15' THEN 'G5' 
            WHEN '20' THEN 'S1' 
            WHEN '21' THEN 'S1' 
            ELSE 'S2' 
            END AS 大区分
            , SUM(明細者分配額 + 主技術者分配額) AS 金額
            , SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
            , MEI.明細担当者コード
            , 
            LEFT (MEI.伝票コード, 8) AS 日付 
        FROM
            売上明細テーブル MEI WITH (NOLOCK) 
        WHERE
            伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
            AND 店舗コード = @店舗コード 
        GROUP BY
            MEI.明細担当者コード
            , LEFT (技術商品コード, 2)
            , LEFT (MEI.伝票コード, 8)
            , MEI.伝票コード
    ) AS TEMPTBL 
GROUP BY
    明細担当者コード
    , 大区分
    , 日付 
ORDER BY
    明細担当者コード
    , 日付
");

            }
            // The same three parameters serve both SQL variants, so any new branch must use the
            // same parameter names.
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            Utility.Log("*ruikeibetsu:" + ruikeibetsu);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }


        /// <summary>
        /// 指名
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetUriByShimei(string fromDenCd, string toDenCd, string ruikeibetsu)
        {
            // Covers only goods codes with prefixes 11 to 15, the g1 to g5 categories, split by
            // staff and by 明細指名区分.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // "1" gives whole-range totals with 日付 '####'; any other value groups further by the
            // first eight characters of the slip code, which are returned as 日付.
            if (ruikeibetsu == "1")
            {
                sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額) AS 金額
    , SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
    , MEI.明細担当者コード
    , MEI.明細指名区分
    , '####' AS 日付 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
    AND LEFT (MEI.技術商品コード, 2) IN ('11', '12', '13', '14', '15') 
GROUP BY
    MEI.明細担当者コード
    , MEI.明細指名区分
");
            }
            else
            {
                sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額) AS 金額
    , SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
    , MEI.明細担当者コード
    , MEI.明細指名区分
    , LEFT (MEI.伝票コード, 8) AS 日付 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
    AND LEFT (MEI.技術商品コード, 2) IN ('11', '12', '13', '14', '15') 
GROUP BY
    MEI.明細担当者コード
    , MEI.明細指名区分
    , LEFT (MEI.伝票コード, 8)
");
            }
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            Utility.Log("*ruikeibetsu:" + ruikeibetsu);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }


        /// <summary>
        /// 合計
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetGoukei(string fromDenCd, string toDenCd, string ruikeibetsu)
        {
            // Returns per-staff amount, tax and three forms of the discount total, for the range
            // or per eight-character slip prefix.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The discount is converted by the detail line's own 税区分, not the goods master's. For
            // 0 the stored discount is tax-inclusive: 値引額 1100 at 税率 10 gives 値引税抜 1100 / 110 *
            // 100 = 1000. For 1 it is tax-exclusive: 値引額 1000 at 税率 10 gives 値引税込 1000 + 1000 * 10
            // / 100 = 1100. For 2 both forms equal 値引額. Any other 税区分 yields NULL for that line,
            // which SUM skips. 値引 is the raw sum in every case.
            if (ruikeibetsu == "1")
            {
                sb.Append(@"
SELECT 
SUM(明細者分配額 + 主技術者分配額) AS 金額
, SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
, SUM(消費税) AS 消費税
, MEI.明細担当者コード
, SUM(MEI.値引額) AS 値引
, SUM( 
    CASE MEI.税区分 
        WHEN 0 THEN MEI.値引額 
        WHEN 1 THEN MEI.値引額 + MEI.値引額 * 税率 / 100 
        WHEN 2 THEN MEI.値引額 
        END
) AS 値引税込
, SUM( 
    CASE MEI.税区分 
        WHEN 0 THEN MEI.値引額 / (100 + 税率) * 100 
        WHEN 1 THEN MEI.値引額 
        WHEN 2 THEN MEI.値引額 
        END
) AS 値引税抜
, '####' AS 日付 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
GROUP BY
    MEI.明細担当者コード
");
            }
            else
            {
                sb.Append(@"
SELECT
    SUM(明細者分配額 + 主技術者分配額) AS 金額
    , SUM(明細者分配額 + 主技術者分配額 + 消費税) AS 金額税
    , SUM(消費税) AS 消費税
    , MEI.明細担当者コード
    , SUM(MEI.値引額) AS 値引
    , SUM( 
        CASE MEI.税区分 
            WHEN 0 THEN MEI.値引額 
            WHEN 1 THEN MEI.値引額 + MEI.値引額 * 税率 / 100 
            WHEN 2 THEN MEI.値引額 
            END
    ) AS 値引税込
    , SUM( 
        CASE MEI.税区分 
            WHEN 0 THEN MEI.値引額 / (100 + 税率) * 100 
            WHEN 1 THEN MEI.値引額 
            WHEN 2 THEN MEI.値引額 
            END
    ) AS 値引税抜
    , LEFT (MEI.伝票コード, 8) AS 日付 
FROM
    売上明細テーブル MEI WITH (NOLOCK) 
WHERE
    伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
    AND 店舗コード = @店舗コード 
GROUP BY
    MEI.明細担当者コード
    , LEFT (MEI.伝票コード, 8)
");
            }
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            Utility.Log("*ruikeibetsu:" + ruikeibetsu);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 売上人数
        /// </summary>
        /// <param name="fromDenCd">開始伝票コード</param>
        /// <param name="toDenCd">終了伝票コード</param>
        public static DataTable GetNinzuuCntByStaff(string fromDenCd, string toDenCd, string ruikeibetsu)
        {
            // The columns returned depend on ruikeibetsu: only the "1" branch adds 総人数, so callers
            // must not read that column for other values.
            DataTable resultTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // Counts distinct slips with 人数_CNT above 0 in which each staff member has at least
            // one line. 総人数 is a scalar subquery, the same on every row, that counts distinct such
            // slips in the range. A slip with lines by staff A and staff B counts 1 for each but 1
            // in 総人数, so the per-staff counts can add up to more than 総人数.
            if (ruikeibetsu == "1")
            {
                sb.Append(@"
SELECT
    COUNT(*) AS 売上人数
    , TBL2.明細担当者コード
    , '####' AS 日付
    , ( 
        SELECT
            COUNT(*) 
        FROM
            ( 
                SELECT
                    MEI.店舗コード
                    , MEI.伝票コード 
                FROM
                    売上明細テーブル MEI
                    , 売上テーブル BUY WITH (NOLOCK) 
                WHERE
                    MEI.伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
                    AND MEI.店舗コード = @店舗コード 
                    AND MEI.店舗コード = BUY.店舗コード 
                    AND MEI.伝票コード = BUY.伝票コード 
                    AND BUY.人数_CNT > 0 
                GROUP BY
                    MEI.店舗コード
                    , MEI.伝票コード
            ) TBL
    ) AS 総人数 
FROM
    ( 
        SELECT
            MEI.明細担当者コード
            , MEI.伝票コード 
        FROM
            売上明細テーブル MEI
            , 売上テーブル BUY WITH (NOLOCK) 
        WHERE
            MEI.伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
            AND MEI.店舗コード = @店舗コード 
            AND MEI.店舗コード = BUY.店舗コード 
            AND MEI.伝票コード = BUY.伝票コード 
            AND BUY.人数_CNT > 0 
        GROUP BY
            MEI.明細担当者コード
            , MEI.伝票コード
    ) AS TBL2 
GROUP BY
    TBL2.明細担当者コード
");
            }
            else
            {
                // Same per-staff slip count as the other branch, grouped further by the first
                // eight characters of the slip code, and without the 総人数 column.
                sb.Append(@"
SELECT
    COUNT(*) AS 売上人数
    , TBL.明細担当者コード
    , TBL.日付 
FROM
    ( 
        SELECT
            MEI.明細担当者コード
            , MEI.伝票コード
            , LEFT (MEI.伝票コード, 8) AS 日付 
        FROM
            売上明細テーブル MEI
            , 売上テーブル BUY WITH (NOLOCK) 
        WHERE
            MEI.伝票コード BETWEEN @開始伝票コード AND @終了伝票コード 
            AND MEI.店舗コード = @店舗コード 
            AND MEI.店舗コード = BUY.店舗コード 
            AND MEI.伝票コード = BUY.伝票コード 
            AND BUY.人数_CNT > 0 
        GROUP BY
            MEI.明細担当者コード
            , MEI.伝票コード
            , LEFT (MEI.伝票コード, 8)
    ) AS TBL 
GROUP BY
    TBL.明細担当者コード
    , TBL.日付
");
            }
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("開始伝票コード", SqlDbType.VarChar), fromDenCd));
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("終了伝票コード", SqlDbType.VarChar), toDenCd));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.Log("*FromDenCd:" + fromDenCd);
            Utility.Log("*ToDenCd:" + toDenCd);
            Utility.Log("*ruikeibetsu:" + ruikeibetsu);
            // SQL実行

            Utility.SelectSQL(sb, resultTable, sqlParameterList);

            return resultTable;
        }

        /// <summary>
        /// 設定テーブル
        /// </summary>
        public static List<SettingsTable> GetSettingsTable()
        {
            // Starts empty and is always returned; it is meant to be passed to
            // GetSettingsTableValue for lookups.
            List<SettingsTable> settingsTableList = new List<SettingsTable>();
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();

            // The settings table is filtered by its ユーザーID column, which is compared with the
            // store code.
            sb.Append(@"SELECT * FROM 設定テーブル WITH(NOLOCK) WHERE ユーザーID = @店舗コード");
            sqlParameterList.Add(Utility.SqlParameterCreate(new SqlParameter("店舗コード", SqlDbType.VarChar), Utility.ShopCD));

            Utility.Log("*SQL:" + sb.ToString());
            Utility.Log("*ShopCD:" + Utility.ShopCD);
            Utility.SelectSQL(sb, dataTable, sqlParameterList);

            // Every row is kept, duplicates included; GetSettingsTableValue later picks the first
            // match in this order.
            for (int j = 0; j < dataTable.Rows.Count; j++)
            {
                SettingsTable settingsTable = new SettingsTable();
                settingsTable.UserID = ConvertDataRow<string>(dataTable.Rows[j], "ユーザーID");
                settingsTable.Group = ConvertDataRow<string>(dataTable.Rows[j], "グループ");
                settingsTable.Section = ConvertDataRow<string>(dataTable.Rows[j], "セクション");
                settingsTable.Key = ConvertDataRow<string>(dataTable.Rows[j], "キー");
                settingsTable.Value = ConvertDataRow<string>(dataTable.Rows[j], "値");
                settingsTableList.Add(settingsTable);
            }

            return settingsTableList;
        }

        /// <summary>
        /// 設定テーブルの値取得
        /// </summary>
        /// <param name="settingsTables">設定テーブル</param>
        /// <param name="group">グループ</param>
        /// <param name="section">セクション</param>
        /// <param name="key">キー</param>
        /// <returns>値(該当なしの場合は空文字)</returns>
        public static string GetSettingsTableValue(List<SettingsTable> settingsTables, string group, string section, string key)
        {
            // Matches group, section and key with case-sensitive ordinal string equality and takes
            // the first hit in list order. A null list throws ArgumentNullException from Where.
            SettingsTable settingsTable = settingsTables
                .Where(s => s.Group == group)
                .Where(s => s.Section == section)
                .Where(s => s.Key == key)
                .FirstOrDefault();

            // No match returns an empty string, but a match whose 値 was NULL returns null, so ""
            // and null mean different things to callers.
            if (settingsTable == null)
            {
                return "";
            }

            return settingsTable.Value;
        }

        #region 共通

        /// <summary>
        /// DBの値をConvertして返す
        /// </summary>
        public static T ConvertDataRow<T>(DataRow dr, string columnName)
        {
            // IsNull throws ArgumentException when the column is not in the result, so a wrong
            // column name fails here rather than returning a default.
            if (!dr.IsNull(columnName))
            {
                // Field<T> unboxes the stored value, so T must match the column's CLR type;
                // nullable T such as int? also accepts an int column.
                return dr.Field<T>(columnName);
            }
            else
            {
                // Reached for database NULL: strings and nullable types get null, int, long and
                // decimal get 0, and DateTime gets DateTime.MinValue.
                return default(T);
            }
        }
        #endregion
    }
}
