-- The installation's database (SQLite). Column types follow the program's types:
-- smallint Int16, int Int32, bit Boolean, money Decimal, datetime DateTime, nvarchar String.

CREATE TABLE Params (
    iItemId int NOT NULL,              -- 0: global
    sName nvarchar(100) NOT NULL,
    sValue nvarchar(4000),
    PRIMARY KEY (iItemId, sName));

CREATE TABLE Messages (
    iMsgId int NOT NULL,
    iLang smallint NOT NULL,
    sMsg nvarchar(1000),
    PRIMARY KEY (iMsgId, iLang));

CREATE TABLE Dictionary (
    sKey nvarchar(200) NOT NULL,
    iLang smallint NOT NULL,
    sText nvarchar(1000),
    PRIMARY KEY (sKey, iLang));

CREATE TABLE Items (
    iItemId smallint PRIMARY KEY,
    sItemName nvarchar(100),
    iInvoiceItemId smallint,
    iParentItemId smallint,
    sBusinessName nvarchar(100),
    sHPNumber nvarchar(20),
    iHPIndex smallint);

CREATE TABLE Users (
    iUserId int PRIMARY KEY,
    iItemId smallint,
    sUserName nvarchar(50),
    sFullName nvarchar(100));

CREATE TABLE Currencies (
    iCurrency smallint PRIMARY KEY,
    sCurrencySymbol nvarchar(5),
    sShortDesc nvarchar(10),
    sDesc nvarchar(50),
    cExchangeRate money);

CREATE TABLE ExpensesTypes (
    iItemId smallint NOT NULL,
    iExpenseId smallint NOT NULL,
    sDesc nvarchar(100),
    iExpenseType smallint,
    cPartiality money,
    cDepreciation money,
    cVatPartiality money,
    cPropOwner money,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iExpenseId));

-- frmItemBarcodes
CREATE TABLE SubItems (
    iItemId smallint NOT NULL,
    iSubItemId int NOT NULL,           -- a room
    sName nvarchar(100),
    PRIMARY KEY (iItemId, iSubItemId));

CREATE TABLE Extras (
    iItemId smallint NOT NULL,
    iExtraId int NOT NULL,
    sDesc nvarchar(100),
    PRIMARY KEY (iItemId, iExtraId));

CREATE TABLE Departments (
    iItemId smallint NOT NULL,
    iDepartmentId int NOT NULL,
    sDesc nvarchar(100),
    PRIMARY KEY (iItemId, iDepartmentId));

CREATE TABLE tblStatus (
    sTblName nvarchar(50) NOT NULL,
    iItemId smallint NOT NULL,
    iStatusId int NOT NULL,
    sDesc nvarchar(100),
    PRIMARY KEY (sTblName, iItemId, iStatusId));

CREATE TABLE ItemBarcodes (
    iItemId smallint NOT NULL,
    sItemInternalCode nvarchar(50) NOT NULL,  -- "type-key[-room]"
    iSalesSegment smallint NOT NULL,          -- 0: general
    sBarcode nvarchar(50),
    sBarcode2 nvarchar(50),
    sProfitCenter nvarchar(50),
    PRIMARY KEY (iItemId, sItemInternalCode, iSalesSegment));

-- JoinInvoiceOrder
CREATE TABLE InvoiceHeader (
    iItemId smallint NOT NULL,         -- the invoice item
    iInvoiceInternalKey int NOT NULL,
    iInvoiceType smallint,             -- 0 invoice, 1 receipt, 2 invoice-receipt, 3 credit invoice
    iInvoiceId int,                    -- the document number
    iHPIndex smallint,
    iOrderId int DEFAULT 0,            -- the reservation order it is joined to, 0: none
    cAmount money,
    PRIMARY KEY (iItemId, iInvoiceInternalKey));

CREATE TABLE Orders (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL,
    iLineType smallint NOT NULL,       -- 0: the order itself
    cPrice money,
    cPaid money DEFAULT 0,
    bPaid bit DEFAULT 0);
