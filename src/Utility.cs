/*
 * Holds the program's shared static state and helpers: a per-day log file in the Log folder next
 * to the executable, a single-instance check through a locked file, the machine's MAC address, and
 * the two database steps of login. AuthDBConnect must succeed first, because SqlConnect queries
 * over the authentication connection it opens. SqlConnect then looks up the terminal row by MAC
 * address, fills ShopCD, the shop connection string and the FB_ fields, and test-opens the shop
 * database. Until SqlConnect succeeds, the shop connection string that SelectSQL uses is still
 * null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace MideRia
{
    /// <summary>
    /// ログ、多重起動チェック、A-Cloud認証と店舗DBへのアクセス。
    /// </summary>
    class Utility
    {
        // ログイン時に認証DBから取得する店舗コードとFirebaseサービスアカウントの値
        public static string ShopCD;
        public static string FB_Type;
        public static string FB_ProjectID;
        public static string FB_PrivateKeyID;
        public static string FB_PrivateKey;
        public static string FB_ClientEmail;
        public static string FB_ClientID;
        public static string FB_AuthUri;
        public static string FB_TokenUri;
        public static string FB_AuthProviderX509CertUrl;
        public static string FB_ClientX509CertUrl;

        // 認証DBへの接続と、ログインで得た店舗DBの接続文字列
        private static SqlConnection m_AuthConnection;
        private static string m_ShopConnectionString;

        /// <summary>
        /// Serializes appends, so lines from the listener thread and the UI thread never collide on
        /// the same file.
        /// </summary>
        private static readonly object m_LogLock = new object();
        /// <summary>
        /// Kept in a static field so the stream, and the byte lock that lasts only while it is
        /// open, lives as long as the program.
        /// </summary>
        private static FileStream m_InstanceLock;

        /// <summary>
        /// MideRia.exeと同じフォルダのLogフォルダへ、1日1ファイルでログを追記する。
        /// Firestoreの通知スレッドとUIスレッドから同時に呼ばれる。
        /// </summary>
        public static void Log(string message)
        {
            // Read once, so the file name and the line's timestamp agree even when a call runs
            // across midnight.
            var now = DateTime.Now;
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (m_LogLock)
            {
                Directory.CreateDirectory(folder);
                // An IO failure here is not caught and reaches the caller.
                File.AppendAllText(Path.Combine(folder, now.ToString("yyyyMMdd") + ".log"),
                    now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + message + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// このフォルダのMideRiaが他に起動していればtrue。起動中のプロセスはMideRia.lockをロックし続ける。
        /// (Monoでは他のプロセス名がmonoになり、プロセス名では判別できない)
        /// </summary>
        public static bool PrevInstance()
        {
            // FileShare.ReadWrite lets a second instance open the same file, so its check reaches
            // Lock instead of failing at open. OpenOrCreate makes the file on the first start.
            m_InstanceLock = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MideRia.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                // Locks the first byte. While another process holds that byte, this throws
                // IOException.
                m_InstanceLock.Lock(0, 1);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// 稼働中でループバックでない最初のネットワークインターフェースのMACアドレス。なければ""。
        /// </summary>
        public static string GetMACAddress()
        {
            // The order is whatever GetAllNetworkInterfaces returns, so with several active
            // adapters the first one decides the terminal's identity.
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // PhysicalAddress.ToString gives hex digits with no separators, e.g. 001A2B3C4D5E.
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// App.configの認証DBへ接続する。
        /// </summary>
        public static bool AuthDBConnect()
        {
            try
            {
                // A missing AuthDB entry makes the indexer return null, so the property access
                // throws. That is caught and logged like a connection failure.
                m_AuthConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["AuthDB"].ConnectionString);
                // Left open for later use; SqlConnect queries over this connection.
                m_AuthConnection.Open();
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// MACアドレスで端末を認証DBから引き、店舗コード、店舗DB、Firebase設定を得て店舗DBへ接続する。
        /// </summary>
        public static bool SqlConnect(string macAddress)
        {
            try
            {
                var table = new DataTable();
                using (var command = new SqlCommand("SELECT * FROM 端末テーブル WHERE MACアドレス = @MACアドレス", m_AuthConnection))
                {
                    command.Parameters.Add(SqlParameterCreate(new SqlParameter("MACアドレス", SqlDbType.VarChar), macAddress));
                    new SqlDataAdapter(command).Fill(table);
                }
                // An unknown terminal returns false without a log entry, unlike a database error.
                if (table.Rows.Count == 0)
                {
                    return false;
                }
                // If several rows share the MAC address, only the first is used.
                DataRow row = table.Rows[0];
                // Field<string> gives null for a DBNull column and throws for a missing column.
                // Values assigned before such a throw stay set, even though false is returned.
                ShopCD = row.Field<string>("店舗コード");
                m_ShopConnectionString = row.Field<string>("接続文字列");
                FB_Type = row.Field<string>("type");
                FB_ProjectID = row.Field<string>("project_id");
                FB_PrivateKeyID = row.Field<string>("private_key_id");
                FB_PrivateKey = row.Field<string>("private_key");
                FB_ClientEmail = row.Field<string>("client_email");
                FB_ClientID = row.Field<string>("client_id");
                FB_AuthUri = row.Field<string>("auth_uri");
                FB_TokenUri = row.Field<string>("token_uri");
                FB_AuthProviderX509CertUrl = row.Field<string>("auth_provider_x509_cert_url");
                FB_ClientX509CertUrl = row.Field<string>("client_x509_cert_url");

                // Opened only to prove the shop database is reachable, then closed; SelectSQL
                // opens its own connection on each call.
                using (var connection = new SqlConnection(m_ShopConnectionString))
                {
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// パラメータに値（nullはDBNull）を設定して返す。
        /// </summary>
        public static SqlParameter SqlParameterCreate(SqlParameter parameter, object value)
        {
            // Only null becomes DBNull; an empty string is sent as it is.
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        /// <summary>
        /// 店舗DBでSELECTを実行し、結果をtableへ読み込む。
        /// </summary>
        public static void SelectSQL(StringBuilder sql, DataTable table, List<SqlParameter> parameters)
        {
            // Fill opens the closed connection itself and closes it again afterwards, so no Open
            // is needed. Errors are not caught or logged here.
            using (var connection = new SqlConnection(m_ShopConnectionString))
            using (var command = new SqlCommand(sql.ToString(), connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                // Rows are appended to table, so a reused table keeps its earlier rows.
                new SqlDataAdapter(command).Fill(table);
            }
        }
    }
}
