-- 店舗DB: レシート、領収書、精算レシートが読む表と列
CREATE TABLE 売上テーブル (
    店舗コード varchar(10) NOT NULL,
    伝票コード varchar(20) NOT NULL,
    顧客コード varchar(20),
    売上日時 datetime,
    売上曜日 varchar(2),
    年齢 int,
    地区コード varchar(10),
    新規区分 varchar(1),
    予約区分 varchar(1),
    予約時間 datetime,
    小計 decimal(12, 0),
    消費税 decimal(12, 0),
    合計 decimal(12, 0),
    金額計 decimal(12, 0),
    値引額計 decimal(12, 0),
    支払区分 varchar(2),
    カード種別 varchar(10),
    現金 decimal(12, 0),
    カード decimal(12, 0),
    ポイント decimal(12, 0),
    主担当者コード varchar(10),
    指名区分 varchar(1),
    来店時間 datetime,
    開始時間 datetime,
    終了時間 datetime,
    作業時間 int,
    預金 decimal(12, 0),
    人数_CNT int,
    端数処理額 decimal(12, 0),
    予約コード varchar(20),
    ポイント_追加 int,
    ポイント_追加_来店期間 int,
    お直しFLG varchar(1),
    カード種別_2 varchar(10),
    カード支払額 decimal(12, 0),
    カード支払額_2 decimal(12, 0),
    商品券 decimal(12, 0),
    商品券種別 varchar(10),
    商品券種別_2 varchar(10),
    商品券支払額 decimal(12, 0),
    商品券支払額_2 decimal(12, 0),
    メモ nvarchar(400),
    会計メモ nvarchar(400),
    会計者コード varchar(10),
    消費税_総額 decimal(12, 0),
    計算方法 varchar(1),
    元ポイント int,
    来店動機 varchar(10),
    g1 int,
    g2 int,
    g3 int,
    g4 int,
    g5 int,
    s1 int,
    s2 int,
    PRIMARY KEY (店舗コード, 伝票コード)
);

CREATE TABLE 売上明細テーブル (
    店舗コード varchar(10) NOT NULL,
    伝票コード varchar(20) NOT NULL,
    行No int NOT NULL,
    技術商品コード varchar(10),
    数量 int,
    単価 decimal(12, 0),
    金額 decimal(12, 0),
    値引区分 varchar(1),
    値引額 decimal(12, 0),
    値引入力 decimal(12, 0),
    値引理由 varchar(10),
    税区分 varchar(1),
    明細担当者コード varchar(10),
    消費税 decimal(12, 0),
    税率 int,
    明細者分配額 decimal(12, 0),
    主技術者分配額 decimal(12, 0),
    明細指名区分 varchar(1),
    作成日時 datetime,
    売上分配コード varchar(10),
    明細者比 int,
    セット管理番号 int,
    セットコード varchar(10),
    PRIMARY KEY (店舗コード, 伝票コード, 行No)
);

CREATE TABLE 店舗マスタ (
    店舗コード varchar(10) NOT NULL PRIMARY KEY,
    住所1 nvarchar(100),
    住所2 nvarchar(100),
    電話番号 varchar(20)
);

CREATE TABLE グループ管理 (
    店舗コード varchar(10) NOT NULL PRIMARY KEY,
    店舗名 nvarchar(100)
);

CREATE TABLE カードマスタ (
    コード varchar(10) NOT NULL PRIMARY KEY,
    コード名 nvarchar(50)
);

CREATE TABLE 技術商品マスタ (
    店舗コード varchar(10) NOT NULL,
    技術商品コード varchar(10) NOT NULL,
    技術商品名 nvarchar(50),
    技術商品名正式名称 nvarchar(100),
    税区分 varchar(1),
    PRIMARY KEY (店舗コード, 技術商品コード)
);

CREATE TABLE 値引理由マスタ (
    コード varchar(10) NOT NULL PRIMARY KEY,
    コード名 nvarchar(50)
);

CREATE TABLE ポイント累計 (
    顧客コード varchar(20) NOT NULL PRIMARY KEY,
    累計ポイント bigint
);

CREATE TABLE 店舗従業者テーブル (
    店舗コード varchar(10) NOT NULL,
    社員番号 varchar(10) NOT NULL,
    従業者名 nvarchar(50),
    呼名 nvarchar(50),
    PRIMARY KEY (店舗コード, 社員番号)
);

CREATE TABLE 消費税マスタ (
    開始日 datetime NOT NULL PRIMARY KEY,
    税率 decimal(5, 2) NOT NULL
);

CREATE TABLE 変数テーブル (
    店舗コード varchar(10) NOT NULL,
    コード varchar(10) NOT NULL,
    変数 nvarchar(100),
    PRIMARY KEY (店舗コード, コード)
);

CREATE TABLE 項目名設定テーブル (
    店舗コード varchar(10) NOT NULL PRIMARY KEY,
    g1 nvarchar(20),
    g2 nvarchar(20),
    g3 nvarchar(20),
    g4 nvarchar(20),
    g5 nvarchar(20),
    s1 nvarchar(20),
    s2 nvarchar(20),
    h3 nvarchar(20)
);

CREATE TABLE 設定テーブル (
    ユーザーID varchar(10) NOT NULL,
    グループ nvarchar(20) NOT NULL,
    セクション varchar(20) NOT NULL,
    キー varchar(50) NOT NULL,
    値 nvarchar(400),
    PRIMARY KEY (ユーザーID, グループ, セクション, キー)
);
