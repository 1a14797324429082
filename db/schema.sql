-- 三无商品收退货单的快递面单: tables and reference rows (MariaDB)
CREATE TABLE IF NOT EXISTS KS2_Logistics (
    LogisticsID INT NOT NULL PRIMARY KEY,
    LogisticsName VARCHAR(50) NOT NULL
) DEFAULT CHARSET = utf8mb4;

-- 快递公司在各平台的编码; PlatformID 2, PlatformCode 2087 is the refused courier
CREATE TABLE IF NOT EXISTS KS2_LogisticsAdd (
    LogisticsID INT NOT NULL,
    PlatformID INT NOT NULL,
    PlatformCode VARCHAR(20) NOT NULL,
    PRIMARY KEY (LogisticsID, PlatformID)
) DEFAULT CHARSET = utf8mb4;

-- 快递公司的菜鸟电子面单设置
CREATE TABLE IF NOT EXISTS KS2_LogisticsCaiNiao (
    LogisticsID INT NOT NULL PRIMARY KEY,
    CpCode VARCHAR(20) NOT NULL,
    AppKey VARCHAR(50) NOT NULL,
    RealUserId VARCHAR(50) NOT NULL,
    PrintConfig VARCHAR(200) NULL,
    SettingJson TEXT NULL
) DEFAULT CHARSET = utf8mb4;

-- 本机和快递公司的打印机
CREATE TABLE IF NOT EXISTS KS2_ExpressPrinter (
    MachineName VARCHAR(64) NOT NULL,
    LogisticsID INT NOT NULL,
    PrinterName VARCHAR(100) NOT NULL,
    PRIMARY KEY (MachineName, LogisticsID)
) DEFAULT CHARSET = utf8mb4;

-- 三无商品收退货单
CREATE TABLE IF NOT EXISTS KS2_UnknownPuReceipt (
    UnknownPuReceiptID VARCHAR(30) NOT NULL PRIMARY KEY,
    LogisticsID INT NULL,
    ExpressNo VARCHAR(50) NULL,
    SendName VARCHAR(50) NULL,
    SendMobile VARCHAR(20) NULL,
    SendPhone VARCHAR(20) NULL,
    SendAddress VARCHAR(200) NULL,
    ReceiverName VARCHAR(50) NULL,
    ReceiverMobile VARCHAR(20) NULL,
    Province VARCHAR(20) NULL,
    City VARCHAR(20) NULL,
    District VARCHAR(20) NULL,
    ReceiverAddress VARCHAR(200) NULL,
    PayType VARCHAR(20) NULL,
    OrderAmount DECIMAL(18, 2) NOT NULL DEFAULT 0,
    ShortAddress VARCHAR(50) NULL,
    PackageCenterName VARCHAR(50) NULL,
    PackageCenterCode VARCHAR(20) NULL,
    ShippingBranchName VARCHAR(50) NULL,
    ShippingBranchCode VARCHAR(20) NULL,
    PrintUserID VARCHAR(30) NULL,
    PrintTime DATETIME NULL,
    PrintCount INT NOT NULL DEFAULT 0
) DEFAULT CHARSET = utf8mb4;

-- 三无商品收退货单的商品
CREATE TABLE IF NOT EXISTS KS2_UnknownPuReceiptGoods (
    RowID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UnknownPuReceiptID VARCHAR(30) NOT NULL,
    GoodsName VARCHAR(100) NOT NULL,
    Quantity INT NOT NULL
) DEFAULT CHARSET = utf8mb4;

INSERT IGNORE INTO KS2_Logistics (LogisticsID, LogisticsName) VALUES
    (1, '顺丰速运'), (2, '中通快递'), (3, '圆通速递'), (4, '京东物流');

INSERT IGNORE INTO KS2_LogisticsAdd (LogisticsID, PlatformID, PlatformCode) VALUES (4, 2, '2087');

INSERT IGNORE INTO KS2_LogisticsCaiNiao (LogisticsID, CpCode, AppKey, RealUserId, PrintConfig, SettingJson) VALUES
    (1, 'SF', '23456789', '2200000001', 'SF_76_130', NULL),
    (2, 'ZTO', '23456789', '2200000001', 'ZTO_76_130', NULL),
    (3, 'YTO', '23456789', '2200000001', 'YTO_76_130',
     '{"SettingJson":[{"InUsing":"1","ValueType":"1","ValueFrom":"KS2_PrintGoods","Value":"{ROW_NUMBER}.{商品名称}x{数量}","PrintType":"1","Top":"100","Left":"5","Width":"60","Height":"20","CodeType":""},{"InUsing":"1","ValueType":"2","Value":"三无商品退货","PrintType":"1","Top":"120","Left":"5","Width":"40","Height":"5","CodeType":""},{"InUsing":"1","ValueType":"3","Value":"yyyy-MM-dd","PrintType":"1","Top":"125","Left":"5","Width":"30","Height":"5","CodeType":""}]}');
