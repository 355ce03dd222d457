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
    bHeadOffice bit DEFAULT 0,         -- a head office
    bHeadOfficeStation bit DEFAULT 0,  -- a station at the head office's location
    iHeadOfficeType smallint DEFAULT 0);  -- eHeadOffice_t; 0 none

CREATE TABLE Users (
    iUserId int PRIMARY KEY,
    iItemId smallint,
    sUserName nvarchar(50),
    sFullName nvarchar(100));

CREATE TABLE Currencies (
    iItemId smallint NOT NULL,
    iCurrencyId smallint NOT NULL,
    sCurrencySymbol nvarchar(5),
    sShortDesc nvarchar(10),
    sDesc nvarchar(50),
    cExchangeRate money,
    PRIMARY KEY (iItemId, iCurrencyId));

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

-- Deposit_Create
-- Issued documents (stored under the invoice item) and their payment lines.
CREATE TABLE InvoiceHeader (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iInvoiceType smallint,
    iInvoiceId int,
    iResItemId smallint,               -- the business item the document was issued for
    iHPIndex smallint,
    bLocationHeadOffice bit DEFAULT 0, -- issued at the head office's location
    dtInvoice datetime,
    PRIMARY KEY (iItemId, iInvoiceInternalKey));

CREATE TABLE InvoiceTender (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iLineId int NOT NULL,              -- the payment line's id in the item
    iTenderId int,                     -- 1 cash, 2 cheque, 3 credit card, ...
    cAmount money,                     -- in the country's currency
    iCurrency smallint,
    cExchangeRate money,
    sDetails nvarchar(200),            -- cheque: bank, branch, account, number
    dtValue datetime,                  -- cheque: its date
    PRIMARY KEY (iItemId, iLineId));

-- Bank deposits of the invoice item, and the payment lines in each.
CREATE TABLE DepositHeader (
    iItemId smallint NOT NULL,
    iDepositId int NOT NULL,
    iResItemId smallint,
    iHPIndex smallint,
    dtDate datetime,
    iCreatedBy int,
    dtUpdate datetime,
    iUpdateBy int,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iDepositId));

CREATE TABLE DepositLines (
    iItemId smallint NOT NULL,
    iDepositId int NOT NULL,
    iLineId int NOT NULL,
    iInvoiceTenderLineId int,          -- InvoiceTender.iLineId
    dtRepl datetime,
    PRIMARY KEY (iItemId, iDepositId, iLineId));
