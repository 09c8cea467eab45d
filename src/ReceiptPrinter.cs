/*
 * Drives a receipt printer and a cash drawer through POS for .NET. The constructor looks up both
 * devices by logical name, then opens, claims and enables them; failures are logged rather than
 * thrown. KaikeiReceipt, Ryoshusho and SeisanReceipt each wrap their PrintNormal calls in one
 * print transaction, and ClearOutput discards the buffered slip when a PosControlException
 * interrupts it. Most two-column lines go through MakePrintString, which measures text in
 * Shift_JIS bytes so full-width characters take two columns, and wraps long labels with
 * GetSubStringByByte. State shared between start-up, printing and Dispose lives in m_Printer,
 * m_CashDrawer and CanShowBitmapLogo; Dispose must be called explicitly to release the devices.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MideRia.Entities;
using Microsoft.PointOfService;

namespace MideRia
{
    /// <summary>
    /// Holds one printer session and one drawer session for the object's lifetime: construction
    /// claims the devices, the print methods expect m_Printer to be enabled, and Dispose gives both
    /// back. The class implements no interface, so Dispose is an ordinary method that callers must
    /// invoke themselves, and the empty finalizer releases nothing.
    /// </summary>
    class ReceiptPrinter
    {
        #region フィールド
        // レシート印字を行うためのPOSプリンタへの接続ポート
        public PosPrinter m_Printer = null;

        // キャッシュドロアを開けるためのPOSキャッシュドロアへの接続ポート
        private CashDrawer m_CashDrawer = null;

        // ***********************
        // ここではレシートのクラス内で利用する定数を定義する
        // ***********************
        private const int MAX_LINE_WIDTHS = 2;

        /// <summary>
        /// These logical names are what PosExplorer.GetDevice looks up, so they must match the
        /// names the devices are registered under in the POS for .NET configuration; otherwise
        /// initialization of that device fails and is only logged.
        /// </summary>
        private string m_strLogicalName = "PosPrinter";                // Posレシートプリンタのデバイス論理名
        private string m_strLogicalNameForDrawer = "CashDrawer";        // キャッシュドロアのデバイス論理名
        /// <summary>
        /// Sized by MAX_LINE_WIDTHS. GetRecLineChars copies at most that many entries of the
        /// device's RecLineCharsList into it, so with 2 slots a list of 42, 56, 64 keeps 42 and 56.
        /// </summary>
        private int[] RecLineChars = new int[MAX_LINE_WIDTHS];        // 1行あたりの文字数
        /// <summary>
        /// Stays false unless SetBitmap succeeds during start-up; the receipt methods print bitmap
        /// 1 only when it is true and fall back to a text title otherwise.
        /// </summary>
        private bool CanShowBitmapLogo;                                // ピットマップロゴ表示ができるか。
        /// <summary>
        /// Receives the count returned by GetRecLineChars, 0 when the device lists no widths. The
        /// print methods size their lines from m_Printer.RecLineChars, the 印字桁数 setting or a fixed
        /// 64 instead.
        /// </summary>
        private long RecLineCharsCount;                                // 1行あたりの文字数
        #endregion

        // -----------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// OPOSのレシート印字のためのプリンタオブジェクトを初期化する
        /// </summary>
        // -----------------------------------------------------------------------
        public ReceiptPrinter()
        {
            // The printer is set up before the drawer. Both initializers catch their own
            // exceptions, so the constructor completes even when neither device is present, and
            // the only trace of a failure is what they pass to Utility.Log.
            Utility.Log("レシート印刷クラス初期処理開始");
            //Reciept印刷の初期化
            InitializePosPrinter();

            //キャッシュドロアの初期化
            InitializeCashDrawer();
            Utility.Log("レシート印刷クラス初期処理終了");
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// OPOSのレシート印字のための初期化を行う
        /// </summary>
        /// <returns>常にTrue</returns>
        // -----------------------------------------------------------------------
        private bool InitializePosPrinter()
        {
            // The steps run in the order UnifiedPOS requires: look up, create, Open, Claim, set
            // PowerNotify, then enable. Any exception jumps to the catch at the end. That leaves
            // m_Printer null if the lookup failed, or holding a device that is open but not
            // claimed or enabled.
            Utility.Log("POSプリンタデバイス取得処理開始");
            try
            {
                // A fresh PosExplorer enumerates the service objects installed on the machine, and
                // GetDevice then selects the one registered under m_strLogicalName.
                PosExplorer posExplorer = new PosExplorer();

                // 使用可能なプリンタデバイスの情報を取得する
                DeviceInfo deviceInfo = null;

                // The logo is optional. It is loaded only when Logo.bmp exists in the
                // application's base directory and the printer reports bitmap support.
                var strLogoFilePath = AppDomain.CurrentDomain.BaseDirectory + "Logo.bmp";

                // 論理名でデバイスオブジェクトを取得する
                deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, m_strLogicalName);

                // プリンタのOPOSオブジェクトを取得する
                m_Printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);

                //エラー通知イベント追加
                AddStatusUpdateEvent(m_Printer);

                // ###################################
                // Open、Claim、DeviceEnabledを行う
                // ###################################

                Utility.Log("デバイスをオープンします。");
                // デバイスをオープンする
                m_Printer.Open();

                // Claim waits up to 1000 milliseconds for exclusive use of the printer. If it
                // cannot get it in that time it throws, and every remaining setup step is skipped.
                Utility.Log("オープンしたデバイスの排他権を得ます。");
                // オープンしたデバイスの排他権を得る
                m_Printer.Claim(1000);

                // 電源障害時に通知を受ける設定にする
                if (m_Printer.CapPowerReporting != PowerReporting.None)
                {
                    // PowerNotify may only be changed while the device is disabled, which is why
                    // this comes before DeviceEnabled is set. Once enabled, power changes arrive
                    // as StatusUpdateEvent calls to OnStatusUpdateEvent.
                    m_Printer.PowerNotify = PowerNotification.Enabled;
                }

                Utility.Log("デバイスを使用可能（動作できる状態）にします。");
                // デバイスを使用可能（動作できる状態）にする
                m_Printer.DeviceEnabled = true;

                // Runs after Open and enable, when the service object reports its device
                // properties. The call fills the RecLineChars array field and stores how many
                // widths were copied.
                Utility.Log("デバイスオープン後に1行あたりの文字数取得");
                /* ###### デバイスオープン後に1行あたりの文字数取得*/
                RecLineCharsCount = GetRecLineChars(ref RecLineChars);

                // 必要があればプロパティを設定する
                m_Printer.RecLetterQuality = true;

                if ((m_Printer.CapRecBitmap) && (File.Exists(strLogoFilePath)))
                {
                    Utility.Log("ロゴ画像読み込み");
                    // Reset before the attempts so that a failure on every attempt leaves it
                    // false.
                    CanShowBitmapLogo = false;
                    // Up to five attempts. Only the 'not initialized' failure is waited on for one
                    // second. Any other PosControlException ends that attempt at once and the next
                    // one starts without a pause, so the loop sleeps at most about five seconds.
                    for(int i_try=0;i_try<5;i_try++)
                    {
                        try
                        {
                            // Registers the file as bitmap number 1 for the receipt station; the
                            // ESC|1B command in the receipt methods prints that number. The width
                            // is half of RecLineWidth, so a printer reporting 512 gets a 256-wide
                            // logo, and -2 is the centering alignment constant.
                            m_Printer.SetBitmap(1, PrinterStation.Receipt, strLogoFilePath, m_Printer.RecLineWidth / 2, -2);
                            CanShowBitmapLogo = true;
                            break;
                        }
                        catch (PosControlException poe)
                        {
                            // The test includes the exact message text, so the same error reported
                            // with different wording is retried immediately rather than after a
                            // pause.
                            if(poe.ErrorCode == ErrorCode.Failure &&
                               poe.ErrorCodeExtended == 0 &&
                               poe.Message == "デバイスが初期化されていません。")
                            {
                                Utility.Log(poe.Message + "1秒待機してリトライします。");
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    // When all five attempts fail, the receipts use the text title; start-up
                    // continues either way.
                    if (!CanShowBitmapLogo)
                    {
                        Utility.Log("ビットマップを設定出来ませんでした。");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends here, including a missing device or a
                // failed Open or Claim. The method still returns true, so callers cannot tell from
                // the result whether the printer is usable.
                Utility.Log(e.Message);
                Utility.Log("POSプリンタデバイスが見つかりませんでした。");
            }
            Utility.Log("POSプリンタデバイス取得処理終了");
            return true;
        }
        // -----------------------------------------------------------------------
        /// <summary>
        /// OPOSのキャッシュドロア用初期化を行う
        /// </summary>
        /// <returns>常にTrue</returns>
        // -----------------------------------------------------------------------
        private bool InitializeCashDrawer()
        {
            // Unlike the printer, the drawer gets no StatusUpdateEvent handler and no power
            // notification, so its power changes are not logged. Its Claim also waits up to 1000
            // milliseconds.
            Utility.Log("キャッシュドロアデバイス取得処理開始");
            // The drawer follows the same steps. On any failure m_CashDrawer is closed and set back
            // to null, so OpenDrawer does nothing rather than use a device that was only partly opened.
            try
            {
                PosExplorer posExplorer = new PosExplorer();

                // 使用可能なキャシュドロアデバイスの情報を取得する
                DeviceInfo deviceInfo = null;

                // 論理名でデバイスオブジェクトを取得する
                deviceInfo = posExplorer.GetDevice(DeviceType.CashDrawer, m_strLogicalNameForDrawer);

                // キャッシュドロアのOPOSオブジェクトを取得する
                m_CashDrawer = (CashDrawer)posExplorer.CreateInstance(deviceInfo);

                Utility.Log("デバイスをオープンします。");
                // デバイスをオープンする
                m_CashDrawer.Open();
                Utility.Log("オープンしたデバイスの排他権を得ます。");
                // オープンしたデバイスの排他権を得る
                m_CashDrawer.Claim(1000);
                Utility.Log("デバイスを使用可能（動作できる状態）にします。");
                // デバイスを使用可能（動作できる状態）にする
                m_CashDrawer.DeviceEnabled = true;

            }
            catch (Exception e)
            {
                if (m_CashDrawer != null)
                {
                    // A drawer that opened but could not be claimed or enabled is closed again.
                    // Close on one that never opened throws Closed, which changes nothing.
                    try
                    {
                        m_CashDrawer.Close();
                    }
                    catch (PosControlException)
                    {
                    }
                    m_CashDrawer = null;
                }
                Utility.Log(e.Message);
                Utility.Log("キャッシュドロアデバイスが見つかりませんでした。");
            }
            Utility.Log("キャッシュドロアデバイス取得処理終了");
            return true;
        }
        #region レシート印刷処理
        // -----------------------------------------------------------------------
        /// <summary>
        /// 会計レシート印刷処理
        /// </summary>
        /// <param name="receiptData"></param>
        // -----------------------------------------------------------------------
        public void KaikeiReceipt(ReceiptData receiptData)
        {
            // Builds the sales receipt from top to bottom: header, one block per sales item,
            // totals and tax lines, payment lines, optional points, messages, and a footer with
            // print time and slip number, then the cut. All output sits inside one print
            // transaction, so a PosControlException midway clears what was buffered instead of
            // printing part of the slip.
            Utility.Log("レシート印刷処理開始");

            try
            {
                string formattedLeft = "";
                string formattedRight = "";
                string strPrintData = "";

                // レジオーダーの「明細ごとに印刷」と同じ挙動とする
                int isDetailsWithBreak = 1;

                // 1行あたりの印字桁数（設定ファイルに指定があればその値を使用する）
                int recLineChars = m_Printer.RecLineChars;
                // When the 印字桁数 app setting is present and non-empty it replaces the device width;
                // for example, a device at 42 with the setting "48" is laid out to 48 columns.
                // Convert.ToInt32 throws FormatException for text that is not an integer, and that
                // is not the exception type caught at the end of this method.
                var iRecLineChars = ConfigurationManager.AppSettings["印字桁数"];
                if (!string.IsNullOrEmpty(iRecLineChars))
                {
                    recLineChars = Convert.ToInt32(iRecLineChars);
                }

                // 半線
                string strLine = new string('-', recLineChars) + "\n";

                // 変数マスターよりデータ配列を取得する
                var hensuTable = EvveDorEntities.GetHensuTable();

                // 基本設定後台マスターよりデータ配列を取得する
                var settingsTable = EvveDorEntities.GetSettingsTable();

                // 消費税率は来店日から判定する
                decimal applicableTaxRate = EvveDorEntities.GetApplicableTaxRate(receiptData.RaitenDateTime.Value);

                // プリントトランザクション開始
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Transaction);

                // Prints bitmap 1 only when SetBitmap succeeded at start-up. Otherwise the text
                // title is printed with ESC|4C, at double width and height.
                if (CanShowBitmapLogo)
                {
                    // ロゴの印刷
                    //ロゴ印字コマンド(センタ揃え)
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1B|1B");
                }
                else
                {
                    // ロゴの印刷
                    //テキスト印字コマンド(センタ揃え)
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA\x1b|4C会計レシート" + "\n");
                }

                // 改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                // 店舗名・住所・電話番号
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + receiptData.Tenpo.TenpoName + "\n");

                // Address and phone lines are skipped when null or empty, so a store without them
                // prints no blank lines in their place.
                if (!string.IsNullOrEmpty(receiptData.Tenpo.Address1))
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + receiptData.Tenpo.Address1 + "\n");
                }

                if (!string.IsNullOrEmpty(receiptData.Tenpo.Address2))
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + receiptData.Tenpo.Address2 + "\n");
                }

                if (!string.IsNullOrEmpty(receiptData.Tenpo.TellNumber))
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cATEL:" + receiptData.Tenpo.TellNumber + "\n");
                }

                // 改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                // 来店日時・担当者
                var raitenTime = receiptData.RaitenDateTime.Value.ToString("yyyy/MM/dd(ddd) HH:mm");
                // The ddd part follows the current culture, so the day name is one full-width
                // character under a Japanese culture and an English abbreviation under an English
                // one. RaitenDateTime must have a value: .Value on an empty nullable throws
                // InvalidOperationException, and that happens already at the tax-rate lookup
                // above.
                strPrintData = string.Format("ご来店日 {0} ", raitenTime);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + strPrintData + "\n");
                // TantouSha is printed as it is; a null value leaves only the 担当 label, because
                // concatenating null adds nothing.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA担当　" + receiptData.TantouSha + "\n");

                // ----------------------------------------------------------------------
                // 会計明細の印刷
                // ----------------------------------------------------------------------
                receiptData.SalesItems.ForEach(salesDetail =>
                {
                    // 値引き印字の下限額
                    int minDiscountSum = 1;

                    // 特定税率以外を適用する場合は※追加
                    string isKeigen = "";
                    // The rate for the visit date is truncated to an int before the comparison, so
                    // 10.0 compares as 10 and 8.5 would compare as 8. Each item whose TaxRate
                    // differs gets ※ after its name; the ※ note near the end is printed when Tax_8
                    // is above zero.
                    if ((int)applicableTaxRate != salesDetail.TaxRate)
                    {
                        isKeigen = "※";
                    }

                    //　明細単位の金額印字
                    string priceWithTaxCode = string.Format("\\{0:#,0}{1}", salesDetail.TotalPrice + salesDetail.DiscountAmount, salesDetail.GetTaxTypesText());

                    // 商品名（＋税込み）の印刷
                    //「官商品名」が 印刷の設定が「可能」だったら、商品名の代わりに「官商品名」印刷
                    string goodsName = EvveDorEntities.GetSettingsTableValue(settingsTable, "会計", "INIT", "GoodsName") == "0"? salesDetail.GoodsNameOfficial
                                      : salesDetail.GoodsName;
                    // The price shown is TotalPrice plus DiscountAmount, the amount before the
                    // item's own discount. A line with TotalPrice 900 and DiscountAmount 100 shows
                    // \1,000, and the 100 follows on a discount line. A GoodsName setting of "0"
                    // selects GoodsNameOfficial and any other result selects GoodsName; the
                    // setting is looked up again for each item.
                    strPrintData = MakePrintString(recLineChars, goodsName + isKeigen, priceWithTaxCode);
                    m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                    // 個数の印刷
                    if (salesDetail.Quantity > 1)
                    {
                        // Printed only for quantities above 1. For example, 3 items at 500 print
                        // centered as 3点 x @\500.
                        strPrintData = string.Format("{0}点 x @\\{1:#,0}", salesDetail.Quantity, salesDetail.UnitPrice);
                        m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + strPrintData + "\n");
                    }
                    // 値下げ分の印刷
                    if (salesDetail.DiscountAmount >= minDiscountSum)
                    {
                        string discountString = "";
                        // TryGetValue leaves discountString null when the key is absent, so a
                        // missing entry and an empty value both take the first branch: the label
                        // 値引計 with an unsigned amount. Any non-empty value switches to the reason
                        // text with a minus sign; the value itself is never printed.
                        hensuTable.TryGetValue(Global.HENSU_PRINT_DISCOUNT_NAME, out discountString);
                        if (string.IsNullOrEmpty(discountString))
                        {
                            formattedLeft = "　" + "値引計";
                            formattedRight = string.Format("\\{0:#,0}", salesDetail.DiscountAmount);
                        }
                        else
                        {
                            formattedLeft = "　【値引】" + salesDetail.DiscountReasonText;
                            formattedRight = string.Format("-\\{0:#,0}", salesDetail.DiscountAmount);
                        }
                        // Laid out 5 columns narrower than the item lines. With 42 columns the
                        // discount amount ends at column 37, indented from the item prices above
                        // it.
                        strPrintData = MakePrintString(recLineChars - 5, formattedLeft, formattedRight);
                        m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                    }
                });

                //レシート明細の最後の罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                //お値引き計の印刷
                if (receiptData.DiscountPriceTotal > 0)
                {
                    formattedLeft = "お値引計";

                    string discountString = "";
                    // Uses the same hensuTable test as the item discounts, so the total and the
                    // item lines either both show the minus sign or neither does. The block
                    // appears only when DiscountPriceTotal is above zero.
                    hensuTable.TryGetValue(Global.HENSU_PRINT_DISCOUNT_NAME, out discountString);
                    if (string.IsNullOrEmpty(discountString))
                    {
                        formattedRight = string.Format("\\{0:#,0}", receiptData.DiscountPriceTotal);
                    }
                    else
                    {
                        formattedRight = string.Format("-\\{0:#,0}", receiptData.DiscountPriceTotal);
                    }
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }

                //（税抜き合計）
                formattedLeft = "（税抜合計）";
                // Zeinuki prints on every receipt, even when it is zero; #,0 renders zero as \0
                // rather than an empty amount.
                formattedRight = string.Format("\\{0:#,0}", receiptData.Zeinuki);
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                // （消費税計）
                if (isDetailsWithBreak != 0 && receiptData.Tax_8 > 0)
                {
                    // isDetailsWithBreak is fixed at 1, so this branch depends only on Tax_8 being
                    // above zero. It prints six lines that split tax and taxable amounts by rate,
                    // and the combined tax is summed here, so Tax_10 100 and Tax_8 40 print 140.
                    // With no 8% tax, only the single Tax total is printed.
                    formattedLeft = "（10%税）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Tax_10);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "（8%税）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Tax_8);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "（合計税）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Tax_10 + receiptData.Tax_8);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "（税込10%対象）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Zeikomi_10);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "（税込8%対象）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Zeikomi_8);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "（非課税対象）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Hikazei);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }
                else
                {
                    formattedLeft = "（消費税計）";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Tax);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }

                //（合計）の印刷
                //（税込み合計）
                formattedLeft = "税込合計";
                // The label goes on its own line because the amount that follows is printed double
                // size and needs the whole width.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + formattedLeft + "\n");

                formattedLeft = "";
                formattedRight = string.Format("\\{0:#,0}", receiptData.Zeikomi);
                // optionalWide halves the padding for double-width output. With 42 columns and
                // \12,345 (7 bytes), the padding is (42 − 7×2) / 2 = 14 spaces, and the 21
                // characters printed double wide fill 42 columns. Integer division drops the half
                // column when the remainder is odd.
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight, true);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|4C" + strPrintData + "\n");

                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                // （お支払い方法）
                formattedLeft = "お支払い方法";
                // ShiharaiKata is the right-hand text. If label and value together do not fit, the
                // label stays on its own line and the value is right-aligned on the next one.
                formattedRight = receiptData.ShiharaiKata;
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                // 金額計
                formattedLeft = "金額計";
                formattedRight = string.Format("\\{0:#,0}", receiptData.KingakuKei);
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                // The card lines are nested, so Card2 prints only when Card1Kin is also above
                // zero; a Card2 amount with Card1Kin at 0 does not appear.
                if (receiptData.Card1Kin > 0)
                {
                    // カード1
                    formattedLeft = receiptData.Card1Name;
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Card1Kin);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    if (receiptData.Card2Kin > 0)
                    {
                        // カード2
                        formattedLeft = receiptData.Card2Name;
                        formattedRight = string.Format("\\{0:#,0}", receiptData.Card2Kin);
                        strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                        m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                    }
                }

                //商品券
                if (receiptData.Ticket > 0)
                {
                    // The gift-certificate line appears only for a positive Ticket, while Azukari
                    // and Otsuri below are printed on every receipt, including zero amounts.
                    formattedLeft = "商品券";
                    formattedRight = string.Format("\\{0:#,0}", receiptData.Ticket);
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }

                //お預り
                formattedLeft = "お預り";
                formattedRight = string.Format("\\{0:#,0}", receiptData.Azukari);
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                //お釣り
                formattedLeft = "お釣り";
                formattedRight = string.Format("\\{0:#,0}", receiptData.Otsuri);
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                // ポイント表示(PointPrintが1の場合のみ表示)
                var pointFlg = false;
                // PointPrint must be exactly "1"; any other result hides the three point lines and
                // the rule after them.
                if (EvveDorEntities.GetSettingsTableValue(settingsTable, "会計", "INIT", "PointPrint") == "1")
                {
                    pointFlg = true;
                }

                if (pointFlg)
                {
                    // 累計ポイント、ポイント計、ポイント買上
                    formattedLeft = "累計ポイント";
                    // Point values go through plain ToString, without the #,0 format the money
                    // lines use, so they carry no group separators.
                    formattedRight = receiptData.RuikeiPoint.ToString();
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "今回のポイント計";
                    formattedRight = receiptData.KonkaiPoint.ToString();
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    formattedLeft = "お買上ポイント";
                    formattedRight = receiptData.KaiagePoint.ToString();
                    strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                    m_Printer.PrintNormal(PrinterStation.Receipt, strLine);
                }

                // レジオーダー後台の会計メッセージの印刷
                strPrintData = receiptData.KaikeiMemo;
                // KaikeiMemo is printed unconditionally; when it is null or empty, only the escape
                // sequence and a newline go out, leaving a blank line.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                // 店舗コメントの印刷
                if (!string.IsNullOrEmpty(receiptData.Tenpo.Comment))
                {
                    strPrintData = receiptData.Tenpo.Comment;
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }

                // ※軽減税率コメント（８％の税額がある伝票に印字)
                if (isDetailsWithBreak != 0 && receiptData.Tax_8 > 0)
                {
                    // Uses the same condition as the tax split, so the ※ note appears exactly when
                    // the per-rate tax lines were printed.
                    strPrintData = "※軽減税率(8%)適用商品となります。";
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                }

                // 改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                // 印刷時刻と伝票番号を印刷
                var now = DateTime.Now;
                // The footer time is the moment of printing, not the visit time, so a reprint
                // shows a different time from the visit date in the header. The format gives 12
                // digits, from the year down to the minute.
                formattedLeft = now.ToString("yyyyMMddHHmm");
                formattedRight = string.Format("No.{0}", receiptData.DenCd);
                strPrintData = MakePrintString(recLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                //カットコマンド(部分カット[少し残した状態でのカット])
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|fP");

                //プリントトランザクション終了
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Normal);
            }
            catch (PosControlException pe)
            {
                // エラー処理
                m_Printer.ClearOutput();
                // ClearOutput drops everything buffered since TransactionPrint(Transaction), so no
                // partial receipt is printed. The method then returns normally after logging, and
                // the caller gets no signal that printing failed.
                Utility.Log(pe.Message);
            }

            Utility.Log("レシート印刷処理終了");
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// 領収書印刷処理
        /// </summary>
        // -----------------------------------------------------------------------
        public void Ryoshusho(ReceiptData receiptData)
        {
            // Prints a payment receipt sideways. The body is printed rotated 90 degrees inside one
            // transaction, with the line spacing changed for each block and restored afterwards.
            Utility.Log("領収書印刷処理開始");

            // The spacing is changed several times below and is put back from formerSpacing
            // after the rotation ends, or in the catch when a print call fails.
            int formerSpacing = m_Printer.RecLineSpacing;
            try
            {
                // 印字文章作成用
                string formattedLeft = "";
                string formattedRight = "";
                int rotatedLineChars = 64;

                string strPrintData = "";

                // ###################################################################
                // # 印字処理                                             
                // ###################################################################

                //プリントトランザクション開始
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Transaction);

                // Everything up to RotatePrint(Normal) prints turned 90 degrees to the right.
                // Lines therefore run along the paper and are laid out to 64 columns
                // (rotatedLineChars) rather than the device line width.
                m_Printer.RotatePrint(PrinterStation.Receipt, PrintRotation.Right90);

                string raitenTimeStr = receiptData.RaitenDateTime.Value.ToString("yyyy/MM/dd(ddd) HH:mm");
                formattedLeft = "";

                formattedRight = string.Format("ご来店日 {0} ", raitenTimeStr);
                // An empty left part pushes the date text to the right edge. Under a culture whose
                // day name is one full-width character, the text measures 9 + 20 + 1 = 30 bytes,
                // so 34 spaces precede it.
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);

                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");
                // Line spacing is changed before each block to give the blocks different gaps;
                // RecLineSpacing is expressed in the printer's current map-mode units.
                m_Printer.RecLineSpacing = 40;
                // The title is moved in by 20 fixed spaces and printed with ESC|4C at double width
                // and height.
                m_Printer.PrintNormal(PrinterStation.Receipt, new string(' ', 20) + "\x1b|4C領　収　書" + "\n");

                m_Printer.RecLineSpacing = 60;


                strPrintData = new string(' ', 30) + "様";
                // The 30 spaces before 様 leave a blank in front of it, and the ESC|3C and ESC|2uC
                // set at the start of the line cover that blank as well.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|3C\x1b|2uC" + strPrintData + "\n");

                strPrintData = string.Format("\\{0:#,0}", receiptData.Zeikomi);
                // Full-width spaces on both sides widen the underlined amount; Zeikomi 12345 gives
                // \12,345 with five full-width spaces on each side.
                strPrintData = "金額　　　　　" + strPrintData + "　　　　　";
                m_Printer.PrintNormal(PrinterStation.Receipt, new string(' ', 6) + "\x1b|3C\x1b|2uC" + strPrintData + "\n");

                //領収書以下,内税
                m_Printer.RecLineSpacing = 30;
                // This line states receiptData.Tax, the single tax total, however the tax splits
                // between rates.
                strPrintData = string.Format("\\{0:#,0}", receiptData.Tax);
                strPrintData = "上記正に領収しました (消費税 " + strPrintData + "を含みます)";
                m_Printer.PrintNormal(PrinterStation.Receipt, new string(' ', 6) + strPrintData + "\n");

                //支払種別
                m_Printer.RecLineSpacing = 35;
                // 38 spaces push the payment type toward the right of the 64-column rotated line.
                strPrintData = new string(' ', 38) + "種別:" + receiptData.ShiharaiKata;
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                //添え
                m_Printer.RecLineSpacing = 40;
                // 但 is followed by 30 spaces, so the underline set by ESC|1uC runs on past it as a
                // blank.
                strPrintData = @"但" + new string(' ', 30);
                m_Printer.PrintNormal(PrinterStation.Receipt, new string(' ', 6) + "\x1b|1C\x1b|1uC" + strPrintData + "\n");


                m_Printer.RecLineSpacing = 30;
                // Each stamp-box string is six full-width characters, 12 bytes, so MakePrintString
                // puts each piece in columns 53 to 64 of 64 and the box stays aligned as long as
                // each left part fits in 52 bytes.
                string sStampTop = "┌────┐";
                string sShuunyu = "│収　　入│";
                string sStampBlank = "│　　　　│";
                string sPaper = "│印　　紙│";
                string sStampBottom = "└────┘";

                //店舗名ライン結びつけ
                formattedLeft = string.Format("{0}", receiptData.Tenpo.TenpoName);
                formattedRight = sStampTop;
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                // Address lines are indented two columns. A null Address1 or Address2 prints only
                // the indent beside the box, whereas the sales receipt skips empty address lines.
                formattedLeft = string.Format("  {0}", receiptData.Tenpo.Address1);
                formattedRight = sShuunyu;
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                formattedLeft = string.Format("  {0}", receiptData.Tenpo.Address2);
                formattedRight = sStampBlank;
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                formattedLeft = string.Format("  TEL:{0}", receiptData.Tenpo.TellNumber);
                formattedRight = sPaper;
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                formattedLeft = "";
                formattedRight = sStampBottom;
                strPrintData = MakePrintString(rotatedLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, strPrintData + "\n");

                //改行. 
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                //印刷処理
                string stPrintTime = DateTime.Now.ToString("yyyyMMddHHmm");
                string stPrintDen = string.Format("No. {0}", receiptData.DenCd);

                // The staff label is underlined with ESC|1uC up to the ESC|N, which returns to
                // plain text before the print time and slip number.
                m_Printer.PrintNormal(PrinterStation.Receipt, "  \x1b|1uC担当者　　　　　　　\x1b|N          " + stPrintTime + "  " + stPrintDen + "\n");

                // Rotation ends before the spacing is put back, so the restored spacing and the
                // cut apply to normal printing.
                m_Printer.RotatePrint(PrinterStation.Receipt, PrintRotation.Normal);
                m_Printer.RecLineSpacing = formerSpacing;

                //送り
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|fP");

                //プリントトランザクション終了
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Normal);

            }
            catch (PosControlException pe)
            {
                // エラー処理
                m_Printer.ClearOutput();
                // RecLineSpacing is a device property, so without this the next receipt would keep
                // whichever spacing was last set above.
                m_Printer.RecLineSpacing = formerSpacing;
                Utility.Log(pe.Message);
            }

            Utility.Log("領収書印刷処理終了");
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// 精算レシート印刷処理
        /// </summary>
        /// <param name="seisanReceiptData"></param>
        // -----------------------------------------------------------------------
        public void SeisanReceipt(SeisanReceiptData seisanReceiptData, string receiptType, string seisanDate, string seisanTime)
        {
            // Prints the settlement summary in one transaction: header, date lines chosen by
            // receiptType, cash counts per denomination, the 技術小計 and 店販小計 subtotals, tax
            // breakdowns, payment-method totals, customer counts, and the first and last slip
            // codes. Widths come straight from m_Printer.RecLineChars; the 印字桁数 setting that
            // KaikeiReceipt reads is not consulted here.
            Utility.Log("精算レシート印刷処理開始");

            try
            {
                // 印字文章作成用
                string formattedLeft = "";
                string formattedRight = "";
                string strPrintData = "";

                // 半角右寄せ印刷基準
                int LIMIT_RIGHT = 26;


                // 半線
                string strLine = new string('-', m_Printer.RecLineChars) + "\n";

                // プリントトランザクション開始
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Transaction);

                if (CanShowBitmapLogo)
                {
                    //ロゴ印刷
                    //ロゴ印字コマンド(センタ揃え)
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|1B");
                }
                else
                {
                    //テキスト印刷
                    //テキスト印字コマンド(センタ揃え)
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA\x1b|2C精算レシート" + "\n");
                }

                //改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                // 店舗名・住所・電話番号
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + seisanReceiptData.Tenpo.TenpoName + "\n");//店舗名

                if (!string.IsNullOrEmpty(seisanReceiptData.Tenpo.Address1))//住所１
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + seisanReceiptData.Tenpo.Address1 + "\n");
                }

                if (!string.IsNullOrEmpty(seisanReceiptData.Tenpo.Address2))//住所２
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + seisanReceiptData.Tenpo.Address2 + "\n");
                }

                if (!string.IsNullOrEmpty(seisanReceiptData.Tenpo.TellNumber))//電話番号
                {
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cATEL:" + seisanReceiptData.Tenpo.TellNumber + "\n");
                }

                //改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                //開始日時、終了日時
                if (receiptType == "SeisanReceipt" || receiptType == "SeisanReceiptZero")
                {
                    //精算日時
                    var jikanDateTime = DateTime.Parse(seisanDate + " " + seisanTime).ToString("yyyy/MM/dd(ddd) HH:mm");

                    // SeisanReceipt and SeisanReceiptZero print one date line from seisanDate and
                    // seisanTime. SeisanReceiptReissue prints that time as the covered period and
                    // the current time as the reprint time, and any other receiptType prints no
                    // date line. DateTime.Parse reads the joined text with the current culture and
                    // throws FormatException on text it cannot read.
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + jikanDateTime + "\n");
                }
                else if (receiptType == "SeisanReceiptReissue")
                {
                    //精算レシート再印刷
                    var stSeisanFrom = DateTime.Parse(seisanDate + " " + seisanTime).ToString("yyyy/MM/dd(ddd) HH:mm");
                        
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + stSeisanFrom + "　精算分" + "\n");
                    var stSeisanTo = DateTime.Now.ToString("yyyy/MM/dd(ddd) HH:mm");
                    m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + stSeisanTo + "　再印刷" + "\n");
                }

                // 改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                // 現金集計
                // 数
                formattedLeft = MakePrintString(LIMIT_RIGHT, "", "数");
                // Counts are right-aligned at column 26 (LIMIT_RIGHT) by an inner MakePrintString
                // call, and the whole left part is then padded against the amount. The header puts
                // 数 (2 bytes) after 24 spaces so it ends at column 26, over the counts. The
                // amounts and 金 carry a trailing space, so they end one column before the right
                // edge.
                formattedRight = "金 ";
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //１万円　XX枚
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.G1Name, seisanReceiptData.G1Count.ToString());
                // With 42 columns, a 4-byte name and a count of 12 become the name, 20 spaces and
                // "12", 26 bytes in all. \120,000 plus its trailing space is 9 bytes, so 42 − 35 =
                // 7 spaces separate the two parts.
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.G1Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //５千円　XX枚
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.G2Name, seisanReceiptData.G2Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.G2Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //千円　XX枚
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.G3Name, seisanReceiptData.G3Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.G3Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //五百円　XX枚
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.G4Name, seisanReceiptData.G4Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.G4Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //百円　XX枚
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.G5Name, seisanReceiptData.G5Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.G5Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                //技術小計　XX枚
                formattedLeft = "技術小計";
                // The subtotals have no count column, so their labels sit at the left and only the
                // amount is aligned.
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.GiSum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");

                //改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");

                //化粧品集計 
                // ##################################
                //店販名合計１
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.S1Name, seisanReceiptData.S1Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.S1Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //店販名合計２
                formattedLeft = MakePrintString(LIMIT_RIGHT, seisanReceiptData.S2Name, seisanReceiptData.S2Count.ToString());
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.S2Sum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                //店販小計　XX枚
                formattedLeft = "店販小計";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.TenPanSum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");


                //総合計 
                //合計
                formattedLeft = "合計";
                // GiTenSum and the tax and payment figures below are printed as supplied in
                // seisanReceiptData; this method forms no sums of its own.
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.GiTenSum);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);


                // 総合計集計
                formattedLeft = "　外税対象額";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.SotoZei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                formattedLeft = "　10%消費税額";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.ShouHiZei_10);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                formattedLeft = "　8%消費税額";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.ShouHiZei_8);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                formattedLeft = "　合計消費税額";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.ShouHiZei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                formattedLeft = "　内税対象額";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.UchiZei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //10％内消費税額
                formattedLeft = " (内10%消費税額";
                // The bracketed lines end with ) instead of the trailing space, so the bracket
                // takes the last column and the figures still line up with the unbracketed amounts
                // above.
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiShouHizei_10);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //8％内消消費税額
                formattedLeft = " (内8%消費税額";
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiShouHizei_8);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //内消消費税額合計
                formattedLeft = " (内消費税額　計";
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiShouHiZei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);


                //現金計
                formattedLeft = "　現　金　計";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.GenKin);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //カード計
                formattedLeft = "　カード　計";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.Card);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //商品券計
                formattedLeft = "　商品券　計";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.ShouHinKen);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);


                //総合計
                formattedLeft = "　総　合　計";
                formattedRight = string.Format("\\{0:#,0} ", seisanReceiptData.SouGoKei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");
                //総合計
                formattedLeft = " (内10%消費税額";
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiSou_10);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //総合計
                formattedLeft = " (内8%消費税額";
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiSou_8);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //総合計
                formattedLeft = " (内消費税額　計";
                formattedRight = string.Format("\\{0:#,0})", seisanReceiptData.UchiSouGoKei);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");



                // 改行
                m_Printer.PrintNormal(PrinterStation.Receipt, "\n");




                // 客数集計 
                //総客数
                formattedLeft = "  　　客　数";
                // Customer counts use the same #,0 grouping but no yen sign, with the same
                // trailing space or closing bracket for alignment.
                formattedRight = string.Format("{0:#,0} ", seisanReceiptData.KyakuSuu);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //店販客数
                formattedLeft = " (内店販客数";
                formattedRight = string.Format("{0:#,0})", seisanReceiptData.TenpanSuu);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //お直し客数
                formattedLeft = " (内お直し客数";
                formattedRight = string.Format("{0:#,0})", seisanReceiptData.NaoShiSuu);
                strPrintData = MakePrintString(m_Printer.RecLineChars, formattedLeft, formattedRight);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //罫線
                m_Printer.PrintNormal(PrinterStation.Receipt, strLine);

                //開始、終了伝票コード
                strPrintData = string.Format("開始伝票コード  {0}", seisanReceiptData.CodeStart);
                // The slip codes are not aligned through MakePrintString; each follows its label
                // after two spaces.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                strPrintData = string.Format("終了伝票コード  {0}", seisanReceiptData.CodeEnd);
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N" + strPrintData + "\n");


                //送り
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|fP");

                //プリントトランザクション終了
                m_Printer.TransactionPrint(PrinterStation.Receipt, PrinterTransactionControl.Normal);
            }
            catch (PosControlException e)
            {
                // エラー処理
                m_Printer.ClearOutput();
                // As in the other receipts, the buffered transaction is cleared and the failure is
                // only logged.
                Utility.Log(e.Message);
            }

            Utility.Log("精算レシート印刷処理終了");
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// テスト印刷
        /// </summary>
        // -----------------------------------------------------------------------
        public void TestPrint()
        {
            // Sends fixed sample text straight to the receipt station without TransactionPrint, so
            // lines already sent are not withdrawn if a later call fails, and the catch logs
            // without calling ClearOutput. Alignment here comes from literal spaces, not from
            // MakePrintString.
            try
            {
                // ###################################################################
                // # 印字処理                                                 
                // ###################################################################
                m_Printer.PrintNormal(PrinterStation.Receipt, "Hello OPOS for .Net\n");
                var nowDateTime = DateTime.Now;
                // The date is the only part of the sample that changes between runs; the other
                // lines are literal text.
                string stDate = nowDateTime.ToString("yyyy年MM月dd日（ddd） H:mm");
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|N○○県××市△△町1-2-3\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|rATEL 9999-99-9999   ﾚｼﾞ#2\n\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|cA" + stDate + "\n\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "りんご                  \\2,000\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "ぶどう                  \\3,000\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "バナナ                  \\4,000\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "レモン                  \\5,000\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "夏蜜柑                  \\6,000\n\n");
                // ESC|bC sets bold, ESC|uC underline and ESC|2C double width, and the ESC|N at the
                // end of each line returns to normal characters.
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|bC小計                   \\20,000\x1b|N\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|uC消費税   5.0%           \\1,000\x1b|N\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|bC\x1b|2C合計    \\21,000\x1b|N\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "お預り                 \\25,000\n");
                m_Printer.PrintNormal(PrinterStation.Receipt, "お釣り                  \\4,000\n\n");
                //送り
                m_Printer.PrintNormal(PrinterStation.Receipt, "\x1b|fP");
            }
            catch (PosControlException e)
            {
                Utility.Log(e.Message);
            }
        }
        #endregion

        #region キャッシュドロア―制御
        // -----------------------------------------------------------------------
        /// <summary>
        /// キャッシュドロアを開く
        /// </summary>
        // -----------------------------------------------------------------------
        public void OpenDrawer()
        {
            // Skipped silently when no drawer was set up. An exception from CashDrawer.OpenDrawer
            // on a present drawer is not caught here and reaches the caller.
            if (m_CashDrawer != null)
            {
                m_CashDrawer.OpenDrawer();
            }
        }
        #endregion


        // -----------------------------------------------------------------------
        /// <summary>
        /// デストラクタ
        /// </summary>
        // -----------------------------------------------------------------------
        ~ReceiptPrinter()
        {
        }


        // -----------------------------------------------------------------------
        /// <summary>
        /// 日本語を含む文字列をプリント用に文字数をカウントして整形する
        /// </summary>
        // -----------------------------------------------------------------------
        public string MakePrintString(int iLineChars, string strBuf, string strPrice, bool optionalWide = false)
        {
            // Lays out a left text and a right text on one line of iLineChars columns, counting
            // width in Shift_JIS bytes so a full-width character takes two columns. With 42
            // columns, りんご (6 bytes) and \2,000 (6 bytes) get 30 spaces between them.
            int i_char = 0;
            string str_space = "";

            // Encoding.GetBytes throws ArgumentNullException on null, so both inputs are turned
            // into empty strings before LenDBCS measures them.
            if (strBuf == null)
            {
                strBuf = "";
            }

            if (strPrice == null)
            {
                strPrice = "";
            }

            if (optionalWide)    //２倍角の場合
            {
                // Each double-width character takes two columns, so the text width is doubled and
                // the remaining columns are halved, because each padding space is also printed
                // double width.
                i_char = (iLineChars - (LenDBCS(strBuf) + LenDBCS(strPrice)) * 2) / 2;
            }
            else
            {
                i_char = iLineChars - (LenDBCS(strBuf) + LenDBCS(strPrice));
            }

            // A zero or negative count adds no spaces.
            for (int i = 0; i < i_char; i++)
            {
                str_space = str_space + " ";
            }

            // i_char must be strictly positive. An exact fit (0) also takes the wrapping branch,
            // so "ABCDEF" and "1234" on 10 columns come out as ABCDEF, a line break, then 1234
            // right-aligned on the next line.
            if (i_char > 0)  //不足分の文字数がプラスの場合
            {
                return strBuf + str_space + strPrice;
            }
            else          //不足分の文字数がマイナスの場合
            {
                string Line1 = "";
                string Line2 = "";

                // Line1 takes at most iLineChars bytes of the left text and drops a double-byte
                // character cut at the boundary; Line2 starts right after the bytes Line1 used.
                // With 5 columns, あいう (6 bytes) splits into あい (4 bytes) and う.
                Line1 = GetSubStringByByte(strBuf, 0, iLineChars);
                Line2 = GetSubStringByByte(strBuf, LenDBCS(Line1), LenDBCS(strBuf) - LenDBCS(Line1));

                // The recursive call measures Line2 and the right text afresh, so a long left text
                // can span several lines with the right text on the last one. optionalWide is not
                // passed on, so continuation lines are measured at normal width.
                return Line1 + "\n" + MakePrintString(iLineChars, Line2, strPrice);
            }
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// 半角/全角混在の文字列の幅（半角換算値）を取得します。
        /// </summary>
        /// <param name="stTarget">size計算を求める文字列</param>
        /// <returns>size計算結果</returns>
        // -----------------------------------------------------------------------
        public static int LenDBCS(string stTarget)
        {
            // The Shift_JIS byte count equals the column count: half-width characters such as ﾚｼﾞ
            // take 1 byte each and full-width ones 2. A character with no Shift_JIS form is
            // encoded as a one-byte replacement and counts as one column, and null throws
            // ArgumentNullException.
            return System.Text.Encoding.GetEncoding("SJIS").GetBytes(stTarget).Length;
        }

        /// <summary>
        /// Returns the characters found in a byte range of the Shift_JIS form of value, dropping
        /// any double-byte character the range cuts at either end, so the result can be shorter
        /// than length bytes. startIndex and length are byte offsets, not character indexes.
        /// </summary>
        public static string GetSubStringByByte(string value, int startIndex, int length)
        {
            Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");
            Byte[] byts = sjisEnc.GetBytes(value);

            // A start at or past the last byte returns empty; this is how MakePrintString gets an
            // empty Line2 once Line1 has taken the whole text.
            if (byts.Length < startIndex + 1)
            {
                return "";
            }

            // A range that runs past the end is shortened to the bytes available: start 4 with
            // length 10 on 6 bytes reads 2.
            if (byts.Length < startIndex + length)
            {
                length = byts.Length - startIndex;
            }

            // Mono's Shift_JIS decoder follows the half character at the end of a run with an extra
            // '\0', so each decoded run is trimmed of it; the half character itself stays.
            string str = sjisEnc.GetString(byts, startIndex, length).TrimEnd('\0');
                  
            // str1 decodes up to and including the start byte, so its last character is value's
            // character containing that byte. If str does not begin with that character, the range
            // began on the second byte of a double-byte character, and the fragment is dropped.
            string str1 = sjisEnc.GetString(byts, 0, startIndex + 1).TrimEnd('\0');
            char ch = value[str1.Length - 1];
            if ((0 < str.Length) && (ch != str[0]))
            {
                str = str.Substring(1);
            }

            // Likewise, str2 decodes through the end of the range. If the last character of str
            // differs from value's character there, the range ended inside a double-byte character
            // and that character is dropped; あいう from byte 0 for 5 bytes therefore gives あい.
            string str2 = sjisEnc.GetString(byts, 0, startIndex + length).TrimEnd('\0');
            char ch2 = value[str2.Length - 1];
            if ((0 < str.Length) && (ch2 != str[str.Length - 1]))
            {
                str = str.Substring(0, str.Length - 1);
            }
                        
            return str;
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// 1行あたりの文字数を取得する
        /// </summary>
        /// <returns></returns>
        // -----------------------------------------------------------------------
        private long GetRecLineChars(ref int[] RecLineChars)
        {
            long nRet = 0;

            // RecLineCharsList holds the widths the device supports. At most MAX_LINE_WIDTHS
            // entries are copied into the caller's array, which must hold at least that many. When
            // the list is empty the method returns 0 and leaves the array untouched.
            long lCount = m_Printer.RecLineCharsList.GetLength(0);
            if (lCount == 0)
            {
                nRet = 0;   // 取得できない場合はゼロとする
            }
            else
            {
                if (lCount > MAX_LINE_WIDTHS)
                {
                    lCount = MAX_LINE_WIDTHS;
                }

                for (int ii = 0; ii < lCount; ii++)
                {
                    RecLineChars[ii] = m_Printer.RecLineCharsList[ii];
                }
                nRet = lCount;
            }

            return nRet;
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// POSデバイスの開放処理
        /// </summary>
        // -----------------------------------------------------------------------
        public void Dispose()
        {
            // The printer and then the drawer are each disabled, released and closed. A
            // PosControlException from disabling or releasing is ignored so that Close still runs
            // in the finally, but an exception from Close itself is not caught. The fields keep
            // their objects afterwards.
            Utility.Log("レシート印刷クラス破棄処理開始");
            //レシートプリンタ開放
            if (m_Printer != null)
            {
                try
                {
                    // The status handler is removed before disabling, so OnStatusUpdateEvent is no
                    // longer called while the printer shuts down.
                    RemoveStatusUpdateEvent(m_Printer);
                    m_Printer.DeviceEnabled = false;
                    m_Printer.Release();
                }
                catch (PosControlException)
                {
                    // OPOS関連のメソッドで例外が発生した場合はこちらの処理を実施する
                }
                finally
                {
                    m_Printer.Close();
                }
            }

            //キャッシュドロア開放
            if (m_CashDrawer != null)
            {
                try
                {
                    // The drawer had no status handler registered, so there is nothing to remove
                    // before disabling it.
                    m_CashDrawer.DeviceEnabled = false;
                    m_CashDrawer.Release();
                }
                catch (PosControlException)
                {
                    // OPOS関連のメソッドで例外が発生した場合はこちらの処理を実施する
                }
                finally
                {
                    m_CashDrawer.Close();
                }
            }
            Utility.Log("レシート印刷クラス破棄処理終了");
        }

        /// <summary>
        /// エラー通知イベントを登録する
        /// (POSプリンタクラスが持っているのに、OLEから見えないため、仕方なくReflectionを使用しています)
        /// </summary>
        /// <param name="eventSource"></param>
        protected void AddStatusUpdateEvent(object eventSource)
        {
            // Looks the event up by name through reflection. When the runtime type has no event of
            // that name, nothing is registered, and the printer's status changes go unlogged
            // without any error.
            EventInfo targetEvent = eventSource.GetType().GetEvent("StatusUpdateEvent");
            if (targetEvent != null)
            {
                targetEvent.AddEventHandler(eventSource, new StatusUpdateEventHandler(OnStatusUpdateEvent));
            }
        }

        /// <summary>
        /// エラー通知イベントを登録解除する
        /// (POSプリンタクラスが持っているのに、OLEから見えないため、仕方なくReflectionを使用しています)
        /// </summary>
        /// <param name="eventSource"></param>
        protected void RemoveStatusUpdateEvent(object eventSource)
        {
            EventInfo targetEvent = eventSource.GetType().GetEvent("StatusUpdateEvent");
            if (targetEvent != null)
            {
                // A new delegate for the same instance and method compares equal to the one added
                // earlier, so RemoveEventHandler removes that registration.
                targetEvent.RemoveEventHandler(eventSource, new StatusUpdateEventHandler(OnStatusUpdateEvent));
            }
        }

        /// <summary>
        /// デバイスエラー通知時にはこの通知メソッドの中で処理を行います
        /// </summary>
        /// <param name="sender">通知を発信するPOSデバイスクラス</param>
        /// <param name="e">通知内容</param>
        private void OnStatusUpdateEvent(object sender, StatusUpdateEventArgs e)
        {
            // Only the four power states are logged. Any other status code, such as a cover or
            // paper status, falls to default and is ignored. The handler only logs and changes no
            // state, so printing goes ahead whatever it reports.
            switch (e.Status)
            {
                case PosCommon.StatusPowerOnline:
                    // 状態通常値
                    Utility.Log("POSプリンタデバイスが通電されて使用可能な状態です。");
                    break;

                case PosCommon.StatusPowerOffline:
                    // 通電されているが、オフライン状態のため、処理が出来ませんでした。
                    Utility.Log("POSプリンタデバイスが通電しているが使用できない ( オフライン ) 状態です。");
                    break;

                case PosCommon.StatusPowerOff:
                    // POSプリンタの電源が入っていない場合
                    Utility.Log("POSプリンタデバイスの電源が投入されていないか、接続されていません。");
                    break;

                case PosCommon.StatusPowerOffOffline:
                    // POSプリンタの電源が入っていないか、オフラインの場合
                    Utility.Log("POSプリンタデバイスの電源が投入されていないか、オフラインの状態です。");
                    break;

                default:
                    break;
            }
        }        
    }
}
