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

-- BillsRpt
CREATE TABLE BillsTypes (
    iItemId smallint NOT NULL,
    iBillId smallint NOT NULL,
    sDesc nvarchar(100),
    dtRepl datetime,
    PRIMARY KEY (iItemId, iBillId));

CREATE TABLE bills (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iBillId smallint NOT NULL,         -- BillsTypes
    iOrderId int,                      -- the reservation (order) billed
    dtBill datetime,
    sBillNo nvarchar(50),
    sDesc nvarchar(200),
    cAmount money,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE SubItems (
    iItemId smallint NOT NULL,
    iSubItemId int PRIMARY KEY,        -- a room (unit) of the business item
    sName nvarchar(100),
    iQty smallint,                     -- units of the sub item; 0 or less: not offered (frmExpenses)
    bHide bit);

-- frmExpenses
CREATE TABLE tblSIRoomsNames (
    iItemId smallint NOT NULL,
    iSubItemId int NOT NULL,
    iRoomId smallint NOT NULL,
    sRoomName nvarchar(50),
    PRIMARY KEY (iItemId, iSubItemId, iRoomId));

CREATE TABLE Reservations (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iOrderId int NOT NULL,
    iLineType smallint NOT NULL,       -- eOrderLineType_t: 0 reservation
    iResLineId int,                    -- the reservation line the row belongs to (Adds.iResLineId)
    iSubItemId int,
    iRoomId smallint,
    iClientId int,
    dtStart datetime,
    dtEnd datetime,
    iLineStatus smallint,              -- 1: the current row
    iStatus smallint,                  -- 1: active
    PRIMARY KEY (iItemId, iLineId));

-- RptBySubItem
CREATE TABLE Adds (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iOrderId int NOT NULL,
    iLineType smallint NOT NULL,
    iResLineId int,                    -- the reservation line the extra is charged to
    sDesc nvarchar(200),
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE InvoiceHeader (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iInvoiceId int,
    iInvoiceType smallint,             -- 0 invoice, 1 receipt, 2 invoice-receipt, 3 credit invoice
    iResItemId smallint,
    iOrderId int,
    dtCreated datetime,
    PRIMARY KEY (iItemId, iInvoiceInternalKey));

CREATE TABLE InvoiceLines (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iLineId int NOT NULL,
    iRefType smallint,                 -- 1 reservation room line (Reservations.iLineId), 2 extra (Adds.iLineId)
    iRefId int,
    sDesc nvarchar(200),
    iCurrency smallint,
    cExchangeRate money,
    cAmount money,                     -- VAT included
    cVat money,                        -- VAT percent
    PRIMARY KEY (iItemId, iInvoiceInternalKey, iLineId));

CREATE TABLE tblExpenses (
    iItemId smallint NOT NULL,
    iHPIndex smallint NOT NULL,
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
    PRIMARY KEY (iItemId, iHPIndex, iLineId));

CREATE TABLE tblRemarks (
    iItemId smallint NOT NULL,
    iRefType smallint NOT NULL,        -- etblTextRefType_t
    iRefId int NOT NULL,
    sRemark nvarchar(4000),
    dtRepl datetime,
    PRIMARY KEY (iItemId, iRefType, iRefId));
-- ClientOpenningCredit
CREATE TABLE Clients (
    iItemId smallint NOT NULL,
    iClientId int NOT NULL,
    sFullName nvarchar(100),
    PRIMARY KEY (iItemId, iClientId));

CREATE TABLE Orders (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL,
    iStatus smallint,                  -- 1: open
    iClientId int,
    iPayClientId int,
    PRIMARY KEY (iItemId, iOrderId));

CREATE TABLE ClientOpeningCredits (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iClientId int,
    iOrderId int,
    dtValue datetime,
    cInvoice money,
    cReciept money,
    sRemark nvarchar(200),
    PRIMARY KEY (iItemId, iLineId));
