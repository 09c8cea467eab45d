-- A-Cloud認証DB: 端末（MACアドレス）ごとの店舗、店舗DB、Firebaseサービスアカウント
CREATE TABLE 端末テーブル (
    MACアドレス varchar(12) NOT NULL PRIMARY KEY,
    店舗コード varchar(10) NOT NULL,
    接続文字列 nvarchar(400) NOT NULL,
    type varchar(50),
    project_id varchar(100),
    private_key_id varchar(100),
    private_key nvarchar(max),
    client_email varchar(200),
    client_id varchar(50),
    auth_uri varchar(200),
    token_uri varchar(200),
    auth_provider_x509_cert_url varchar(200),
    client_x509_cert_url varchar(300)
);
