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

-- frmExpenses
CREATE TABLE SubItems (
    iItemId smallint NOT NULL,
    iSubItemId int NOT NULL,
    sName nvarchar(100),
    iQty smallint,                     -- units of the sub item; 0 or less: not offered
    bHide bit,
    PRIMARY KEY (iItemId, iSubItemId));

CREATE TABLE tblSIRoomsNames (
    iItemId smallint NOT NULL,
    iSubItemId int NOT NULL,
    iRoomId smallint NOT NULL,
    sRoomName nvarchar(50),
    PRIMARY KEY (iItemId, iSubItemId, iRoomId));

CREATE TABLE tblExpenses (
    iItemId smallint NOT NULL,
    iHPIndex smallint,
    iLineId int NOT NULL,
    iSubItemId int,
    iRoomId smallint,
    iParentLineId int,                 -- a depreciation year's line: its parent line
    iExpenseId smallint,
    dtCreated datetime,
    dtValue datetime,
    cInputAmount money,
    cAmountNoVat money,
    cVat money,
    cAmount money,
    bHasChilds bit,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE tblRemarks (
    iItemId smallint NOT NULL,
    iRefType smallint NOT NULL,        -- etblTextRefType_t
    iRefId int NOT NULL,
    sRemark nvarchar(4000),
    dtRepl datetime,
    PRIMARY KEY (iItemId, iRefType, iRefId));
