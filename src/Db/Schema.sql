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
    iHPIndex smallint,
    bHeadOffice bit NOT NULL DEFAULT 0);

CREATE TABLE Users (
    iUserId int PRIMARY KEY,
    iItemId smallint,
    sUserName nvarchar(50),
    sFullName nvarchar(100));

CREATE TABLE Currencies (
    iCurrency smallint PRIMARY KEY,
    iItemId smallint,
    iCurrencyId smallint,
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

-- KupaRpt_Create
CREATE TABLE InvoiceHeader (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iInvoiceType smallint,
    iInvoiceId int,
    iHPIndex smallint,
    iClerkId int,
    dtCreated datetime,
    bLocationHeadOffice bit,
    PRIMARY KEY (iItemId, iInvoiceInternalKey));

CREATE TABLE InvoiceTender (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iLineId int NOT NULL,
    iTenderId smallint,
    iCurrency smallint,
    cAmount money,
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE KupaRptHeader (
    iItemId smallint NOT NULL,
    iKupaId smallint NOT NULL,
    iClerkId int,
    dtCreated datetime,
    bActive bit,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iKupaId));

CREATE TABLE KupaRptLines (
    iItemId smallint NOT NULL,
    iKupaId smallint NOT NULL,
    iLineId int NOT NULL,
    iInvoiceTenderLineId int,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE tblStatus (
    iItemId smallint NOT NULL,
    sTblName nvarchar(50) NOT NULL,
    iStatusId smallint NOT NULL,
    sDesc nvarchar(100),
    PRIMARY KEY (iItemId, sTblName, iStatusId));

CREATE TABLE Clients (
    iItemId smallint NOT NULL,
    iClientId int NOT NULL,
    sFullName nvarchar(100),
    PRIMARY KEY (iItemId, iClientId));

CREATE TABLE CashRegisterHistory (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iCashRegisterNo smallint,
    iActionType smallint,
    dtCreated datetime,
    PRIMARY KEY (iItemId, iLineId));
