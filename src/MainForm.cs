/*
 * Turns Firestore print requests into receipts on a POS printer, showing only a tray icon. Load
 * starts up in a fixed order: single-instance check, configured delay, MAC address, authentication
 * server, SQL login, printer health check; after the instance check, a failed step logs, shows a
 * message and exits. It then writes a service-account JSON file, points
 * GOOGLE_APPLICATION_CREDENTIALS at it and listens on the users_receipt collection. The first
 * snapshot only deletes existing documents; each later added or modified document is dispatched on
 * ReceiptType to a DataManager query and a ReceiptPrinter method, then deleted. Closing the form
 * disposes the printer.
 */
using Google.Cloud.Firestore;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace MideRia
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// レシートプリンター制御クラス。
        /// </summary>
        private ReceiptPrinter m_ReceiptPrinter;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public MainForm()
        {
            // Only builds the tray icon, its menu and the event wiring; all startup work happens
            // in Load.
            InitializeComponent();
        }

        /// <summary>
        /// フォームロード時。
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // プログラムスタート
            Utility.Log("A'staff Cloud レシートプログラムを起動しました。");

            // 多重起動チェック
            if (Utility.PrevInstance())
            {
                // Application.Exit does not stop this handler, so the return is what keeps a
                // second instance from running the remaining startup.
                Application.Exit();
                return;
            }

            // アプリケーション設定ファイル読込（待機時間）
            var TaikiTime = 30000;
            // Wait in milliseconds, default 30000 (30 s); a setting of 5000 waits 5 s, and a
            // non-numeric value makes Convert.ToInt32 throw.
            var cTime = ConfigurationManager.AppSettings["起動待機時間"];
            if (!string.IsNullOrEmpty(cTime))
            {
                TaikiTime = Convert.ToInt32(cTime);
            }
            // Sleep runs on the UI thread inside Load, so the form's message loop is blocked for
            // the whole wait.
            System.Threading.Thread.Sleep(TaikiTime);

            // MACアドレス取得
            string MACAddress = Utility.GetMACAddress();
            // An empty MAC address is read as no usable network, and the address found here is the
            // login key passed to SqlConnect below.
            if (string.IsNullOrEmpty(MACAddress))
            {
                Utility.Log("インターネット回線を確認してください。");
                MessageBox.Show("インターネット回線を確認してください。\r\nアプリケーションを終了します。", "Error");
                Application.Exit();
                return;
            }

            // 認証サーバ接続
            if (Utility.AuthDBConnect() == false)
            {
                // Order matters as written: the authentication connection is checked first, and
                // the SQL login with the MAC address is only attempted once it has succeeded.
                Utility.Log("A-Cloudに接続できませんでした。");
                MessageBox.Show("A-Cloudに接続できませんでした。\r\nインターネット回線を確認してください。\r\nアプリケーションを終了します。", "Error");
                Application.Exit();
                return;
            }

            // SQLサーバへ接続
            if (Utility.SqlConnect(MACAddress) == false)
            {
                // The MAC address is logged with the failure so the rejected login can be
                // identified from the log.
                Utility.Log("ログインできませんでした。" + MACAddress);
                MessageBox.Show("ログインできませんでした。\r\n恐れ入りますがノースウィンド・ソリューションズまでご連絡ください。\r\nアプリケーションを終了します。", "Error");
                Application.Exit();
                return;
            }

            // 接続完了

            #region --event listener
            // プリンター初期化
            m_ReceiptPrinter = new ReceiptPrinter();

            // プリンターチェック
            try
            {
                // An unusable device throws PosControlException. A printer that was not found is
                // null, so the call throws too, and both stop the start here.
                m_ReceiptPrinter.m_Printer.CheckHealth(Microsoft.PointOfService.HealthCheckLevel.Internal);
            }
            catch (Exception ex) when (ex is Microsoft.PointOfService.PosControlException || m_ReceiptPrinter.m_Printer == null)
            {
                // For the null-printer case ex is not a PosControlException, so the as-cast gives
                // null and only the message follows the colon.
                Utility.Log("POSプリンタデバイスが使える状態にありません。" + (ex as Microsoft.PointOfService.PosControlException)?.ErrorCode + ":" + ex.Message);
                MessageBox.Show("POSプリンタデバイスが使える状態にありません。\r\n事前にPOSプリンタデバイスの接続／電源／用紙を確認のうえ\r\n再度アプリケーションを起動してください。\r\nアプリケーションを終了します。", "Error");
                Application.Exit();
                return;
            }
            // The tray icon appears only after the printer passed its health check, just before
            // the Firestore setup begins.
            notifyIcon.Visible = true;

            //*****************************************************************
            //*****       Firebase側、認証と通信処理                          *****
            //*****************************************************************
            // Firebaseアクセス用のJSONを組み立て、STREAMWRITERで書き込む
            string Fjson = "";
            // Everything from writing the credentials file to registering the listener is in one
            // try; its finally deletes the JSON file on success and failure alike, after Create
            // and Listen have returned.
            try
            {
                // Replace only matches the exact file name MideRia.exe.
                Fjson = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The JSON file therefore lands in the executable's folder, e.g. ...\MideRia.exe
                // becomes ...\MideRia.json.
                Fjson = Fjson.Replace("MideRia.exe", "MideRia.json");

                Encoding FbWriteEncode = Encoding.GetEncoding("Shift_JIS");
                // The file is overwritten, so one left behind by a run that was killed does not
                // spoil the JSON.
                StreamWriter tmpWriter = new StreamWriter(Fjson, false, FbWriteEncode);

                // ここからJSONをシリアライズしStreamWriter書き込む
                tmpWriter.WriteLine("{");
                // Each value goes between the quotes as it is, with no escaping, so every
                // Utility.FB_ value must already be valid JSON string text.
                tmpWriter.WriteLine("  \"type\": \"" + Utility.FB_Type + "\",");
                tmpWriter.WriteLine("  \"project_id\": \"" + Utility.FB_ProjectID + "\",");
                tmpWriter.WriteLine("  \"private_key_id\": \"" + Utility.FB_PrivateKeyID + "\",");
                tmpWriter.WriteLine("  \"private_key\": \"" + Utility.FB_PrivateKey + "\",");
                tmpWriter.WriteLine("  \"client_email\": \"" + Utility.FB_ClientEmail + "\",");
                tmpWriter.WriteLine("  \"client_id\": \"" + Utility.FB_ClientID + "\",");
                tmpWriter.WriteLine("  \"auth_uri\": \"" + Utility.FB_AuthUri + "\",");
                tmpWriter.WriteLine("  \"token_uri\": \"" + Utility.FB_TokenUri + "\",");
                tmpWriter.WriteLine("  \"auth_provider_x509_cert_url\": \"" + Utility.FB_AuthProviderX509CertUrl + "\",");
                tmpWriter.WriteLine("  \"client_x509_cert_url\": \"" + Utility.FB_ClientX509CertUrl + "\"");
                tmpWriter.WriteLine("}");
                // Close flushes and releases the file before the Google library is pointed at it.
                tmpWriter.Close();

                // Sets the variable for this process only; Google client libraries read it to find
                // application default credentials, which FirestoreDb.Create below relies on.
                Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", Fjson);

                CollectionReference Collection_DB = FirestoreDb.Create(Utility.FB_ProjectID).Collection("users_receipt");

                Utility.Log("Cloud Firestore監視開始");



                // Captured by the listener lambda, so it keeps its value between callbacks and
                // marks whether the first snapshot has been handled.
                bool firstCleaningDone = false;
                // Listen returns at once and calls the lambda for the current contents of the
                // collection and then for each later change.
                var listener = Collection_DB.Listen(snapshot =>
                {
                    Utility.Log("Callback received query snapshot.");

                    // 最初の呼出はドキュメント初期化のみ行う
                    if (!firstCleaningDone)
                    {
                        Utility.Log("ドキュメントクリーニング処理開始");

                        // Documents present at startup are deleted without printing, so requests
                        // left from before this run are discarded.
                        foreach (DocumentSnapshot data in snapshot.Documents)
                        {
                            Utility.Log(data.Id);
                            // DeleteAsync is started and not awaited, so the callback returns
                            // before the deletions finish; they come back later as Removed
                            // changes.
                            data.Reference.DeleteAsync();
                        }
                        firstCleaningDone = true;

                        Utility.Log("ドキュメントクリーニング処理終了");
                        // Returning here keeps the first snapshot's Changes, which list the same
                        // startup documents as added, from being printed.
                        return;
                    }

                    // 最初以降の呼出はドキュメント追加／変更／削除時にここにくる
                    foreach (DocumentChange changes in snapshot.Changes)
                    {
                        // 無視するドキュメント変更（削除は無視）
                        if (changes.ChangeType.ToString() == "Removed")
                        {
                            // Removals include the deletions this program makes after each print,
                            // so skipping them keeps a document from being handled twice.
                            continue;
                        }
                        #region --receipt process
                        else
                        {
                            // 追加されたドキュメント
                            DocumentSnapshot Doc = changes.Document;
                            // Both Added and Modified changes reach here, so any change to a
                            // document not yet deleted is printed as a new request.
                            Utility.Log(Doc.Id);
                            var dict = Doc.ToDictionary();

                            // The finally below deletes the document whatever happens in this try,
                            // whether it printed, matched no ReceiptType or threw, so a failed
                            // print is not retried.
                            try
                            {
                                // 帳票種類取得
                                object ReceiptType = new object();
                                // TryGetValue sets ReceiptType to null when the key is missing,
                                // replacing the new object(); ToString then throws, the catch logs
                                // it and the document is still deleted.
                                dict.TryGetValue("ReceiptType", out ReceiptType);
                                Utility.Log(string.Format("{0}:{1}", "ReceiptType", ReceiptType));

                                if (ReceiptType.ToString() == "Kaikei")
                                {
                                    #region --check paramater
                                    // 伝票番号
                                    object DenCode = new object();
                                    // A missing DenCode likewise becomes null, so
                                    // DenCode.ToString() below throws before anything is printed.
                                    dict.TryGetValue("DenCode", out DenCode);
                                    Utility.Log(string.Format("{0}:{1}", "DenCode", DenCode));

                                    // ドロア開閉指示
                                    object DrawerAction = new object();
                                    dict.TryGetValue("DrawerAction", out DrawerAction);
                                    Utility.Log(string.Format("{0}:{1}", "DrawerAction", DrawerAction));
                                    #endregion

                                    // 会計レシート印刷
                                    var dm = new Models.DataManager();
                                    var ReceiptData = dm.GetReceiptData(DenCode.ToString());
                                    m_ReceiptPrinter.KaikeiReceipt(ReceiptData);

                                    // ドロア開閉
                                    if (DrawerAction != null)
                                    {
                                        if (DrawerAction.ToString() == "Open")
                                        {
                                            m_ReceiptPrinter.OpenDrawer();
                                        }
                                    }
                                }
                                else if (ReceiptType.ToString() == "Ryoshusho")
                                {
                                    #region --check paramater
                                    // 伝票番号
                                    object DenCode = new object();
                                    dict.TryGetValue("DenCode", out DenCode);
                                    Utility.Log(string.Format("{0}:{1}", "DenCode", DenCode));

                                    // ドロア開閉指示
                                    object DrawerAction = new object();
                                    dict.TryGetValue("DrawerAction", out DrawerAction);
                                    Utility.Log(string.Format("{0}:{1}", "DrawerAction", DrawerAction));
                                    #endregion

                                    // 領収書印刷
                                    var dm = new Models.DataManager();
                                    var ReceiptData = dm.GetReceiptData(DenCode.ToString());
                                    // Same lookup as the Kaikei branch, but the data goes to
                                    // Ryoshusho instead of KaikeiReceipt.
                                    m_ReceiptPrinter.Ryoshusho(ReceiptData);

                                    // ドロア開閉
                                    if (DrawerAction != null)
                                    {
                                        if (DrawerAction.ToString() == "Open")
                                        {
                                            m_ReceiptPrinter.OpenDrawer();
                                        }
                                    }
                                }
                                else if (ReceiptType.ToString() == "SeisanReceipt" || ReceiptType.ToString() == "SeisanReceiptReissue")
                                {
                                    #region --check paramater
                                    // 開始伝票番号
                                    object StartDenCode = new object();
                                    // SeisanReceipt and SeisanReceiptReissue read the same four
                                    // fields and the same data; only the ReceiptType string passed
                                    // on to SeisanReceipt tells them apart.
                                    dict.TryGetValue("StartDenCode", out StartDenCode);
                                    Utility.Log(string.Format("{0}:{1}", "StartDenCode", StartDenCode));

                                    // 終了伝票番号
                                    object EndDenCode = new object();
                                    dict.TryGetValue("EndDenCode", out EndDenCode);
                                    Utility.Log(string.Format("{0}:{1}", "EndDenCode", EndDenCode));

                                    // 精算日
                                    object SeisanDate = new object();
                                    dict.TryGetValue("SeisanDate", out SeisanDate);
                                    Utility.Log(string.Format("{0}:{1}", "SeisanDate", SeisanDate));

                                    // 精算時間
                                    object SeisanTime = new object();
                                    dict.TryGetValue("SeisanTime", out SeisanTime);
                                    Utility.Log(string.Format("{0}:{1}", "SeisanTime", SeisanTime));
                                    #endregion

                                    // 精算締レシート印刷
                                    var dm = new Models.DataManager();
                                    // The den codes give the start and end of the range fetched;
                                    // any of the four fields missing makes its ToString() throw
                                    // and nothing prints.
                                    var ReceiptData = dm.GetSeisanReceiptData(StartDenCode.ToString(), EndDenCode.ToString());
                                    m_ReceiptPrinter.SeisanReceipt(ReceiptData, ReceiptType.ToString(), SeisanDate.ToString(), SeisanTime.ToString());
                                }
                                else if (ReceiptType.ToString() == "SeisanReceiptZero")
                                {
                                    #region --check paramater
                                    // 精算日
                                    object SeisanDate = new object();
                                    dict.TryGetValue("SeisanDate", out SeisanDate);
                                    Utility.Log(string.Format("{0}:{1}", "SeisanDate", SeisanDate));

                                    // 精算時間
                                    object SeisanTime = new object();
                                    dict.TryGetValue("SeisanTime", out SeisanTime);
                                    Utility.Log(string.Format("{0}:{1}", "SeisanTime", SeisanTime));
                                    #endregion

                                    // 精算締レシート印刷
                                    var dm = new Models.DataManager();
                                    // The Zero variant needs no den codes: its data comes from
                                    // GetSeisanReceiptDataZero and goes to the same SeisanReceipt
                                    // with ReceiptType passed as is.
                                    var ReceiptData = dm.GetSeisanReceiptDataZero();

                                    m_ReceiptPrinter.SeisanReceipt(ReceiptData, ReceiptType.ToString(), SeisanDate.ToString(), SeisanTime.ToString());
                                }
                                else if (ReceiptType.ToString() == "Kaikei_Ryoshusho")
                                {
                                    #region --check paramater
                                    // 伝票番号
                                    object DenCode = new object();
                                    dict.TryGetValue("DenCode", out DenCode);
                                    Utility.Log(string.Format("{0}:{1}", "DenCode", DenCode));

                                    // ドロア開閉指示
                                    object DrawerAction = new object();
                                    dict.TryGetValue("DrawerAction", out DrawerAction);
                                    Utility.Log(string.Format("{0}:{1}", "DrawerAction", DrawerAction));
                                    #endregion

                                    // 会計レシート印刷
                                    var dm = new Models.DataManager();
                                    // One read serves both prints: the Kaikei receipt, then the
                                    // Ryoshusho from the same ReceiptData, then the drawer.
                                    var ReceiptData = dm.GetReceiptData(DenCode.ToString());
                                    m_ReceiptPrinter.KaikeiReceipt(ReceiptData);

                                    // 領収書印刷
                                    m_ReceiptPrinter.Ryoshusho(ReceiptData);

                                    // ドロア開閉
                                    if (DrawerAction != null)
                                    {
                                        if (DrawerAction.ToString() == "Open")
                                        {
                                            m_ReceiptPrinter.OpenDrawer();
                                        }
                                    }
                                }

                                // Logged after any completed branch, and also when ReceiptType
                                // matched none of them, in which case nothing is printed.
                                Utility.Log("------");

                            }
                            catch (Exception ex)
                            {
                                // Only the message is logged; the loop goes on with the next
                                // change, so one bad request does not stop the others in the
                                // snapshot.
                                Utility.Log(string.Format("Cloud Firestore監視処理エラー:{0}", ex.Message));
                            }
                            finally
                            {
                                //指定したドキュメントを削除
                                Doc.Reference.DeleteAsync();
                                Utility.Log("不要なドキュメントデータ削除");
                            }
                        }
                        #endregion
                    }
                });

            }
            catch (Exception ex)
            {
                // Failure to set up the credentials or listener is treated as fatal, unlike
                // per-document errors inside the callback.
                Utility.Log(string.Format("Cloud Firestore監視処理エラー:{0}", ex.Message));
                MessageBox.Show("レシート出力監視中にエラーが発生しました。\r\n恐れ入りますがノースウィンド・ソリューションズまでご連絡ください。\r\nアプリケーションを終了します。", "Error");
                // The printer is open and the tray icon shown by now, so the program ends as the
                // tray menu's 終了 ends it.
                ToolStripMenuItemExit_Click(sender, e);
            }
            finally
            {
                //生成したJSONファイルを削除する
                File.Delete(Fjson);
            }
            #endregion
        }

        /// <summary>
        /// プログラム終了メニューが押された時
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ToolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            // Under Mono, Application.Exit does not raise FormClosed, so the form is closed instead,
            // and a tray icon still docked at exit keeps the process alive for some 40 seconds.
            notifyIcon.Visible = false;
            Close();                    // フォーム閉じる時にMainForm_FormClosedが呼ばれて終了する
        }
        /// <summary>
        /// Shown is raised only the first time the form is displayed, so the window is hidden once
        /// and the tray icon is left as the program's only visible part.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.Visible = false;       // このウィンドウのタスクバー表示を消すために最初はこのウィンドウを非表示
        }
        /// <summary>
        /// Disposes the printer and nulls the field, so a repeated call does nothing; the null
        /// check also covers a close before Load created the printer.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_ReceiptPrinter != null)
            {
                m_ReceiptPrinter.Dispose();
                m_ReceiptPrinter = null;
            }

            // プログラムストップ
            Utility.Log("A'staff Cloud レシートプログラムを終了しました。");
        }
    }
}
