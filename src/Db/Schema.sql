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
    sName nvarchar(100),
    iInvoiceItemId smallint,
    iParentItemId smallint,
    iHPIndex smallint,
    bHeadOffice bit NOT NULL DEFAULT 0,
    iHeadOfficeType smallint NOT NULL DEFAULT 0);  -- eHeadOffice_t; 0 none

CREATE TABLE Users (
    iUserId int PRIMARY KEY,
    iItemId smallint,
    sUserName nvarchar(50),
    sFullName nvarchar(100));

CREATE TABLE Currencies (
    iItemId smallint NOT NULL,
    iCurrencyId smallint NOT NULL,     -- 0: the country's (NIS), 1 USD, 2 Euro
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
    iPropertyOwnerClientId int DEFAULT 0, -- the apartment's owner (Clients), 0: the business's own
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
    cPrice money DEFAULT 0,            -- the line's price
    bCoupon bit DEFAULT 0,             -- paid by a coupon deal
    cAgent money DEFAULT 0,            -- the agent's commission on the line
    cMidaliaCommission money DEFAULT 0, -- the owner-commission agent's part of the line
    PRIMARY KEY (iItemId, iLineId));

-- RptBySubItem
CREATE TABLE Adds (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iOrderId int NOT NULL,
    iLineType smallint NOT NULL,
    iResLineId int,                    -- the reservation line the extra is charged to
    iExtraId int DEFAULT 0,            -- ItemExtrasPriceList
    sDesc nvarchar(200),
    cPrice money DEFAULT 0,
    bCoupon bit DEFAULT 0,             -- paid by a coupon deal
    iLineStatus smallint DEFAULT 1,    -- 1: the current row
    PRIMARY KEY (iItemId, iLineId));

CREATE TABLE InvoiceHeader (
    iItemId smallint NOT NULL,
    iInvoiceInternalKey int NOT NULL,
    iInvoiceId int,
    iInvoiceType smallint,             -- 0 invoice, 1 receipt, 2 invoice-receipt, 3 credit invoice
    iResItemId smallint,
    iOrderId int DEFAULT 0,           -- the reservation order it is joined to, 0: none
    iClientId int DEFAULT 0,           -- Clients of the business item's parent
    dtCreated datetime,
    cAmount money,
    iHPIndex smallint DEFAULT 0,
    iClerkId int,
    bLocationHeadOffice bit DEFAULT 0, -- issued at the head office's location
    iCashRegistrNo smallint DEFAULT 0, -- the cash register (POS) it was issued at, 0: none
    bHasTenderLines bit DEFAULT 0,     -- it has payment lines (CData.Calc_bHasTenderLines)
    bPrint bit DEFAULT 0,              -- the original was printed
    cNikuyMasBaMakor money DEFAULT 0,  -- tax withheld at source (a receipt)
    cDiscount money DEFAULT 0,         -- the document's discount percent
    bPriceWithNoVat bit DEFAULT 0,     -- its prices are before VAT
    iAttribution smallint DEFAULT 0,   -- eAttribution_t
    iCurrency smallint DEFAULT 0,
    cExchangeRate money DEFAULT 1,
    cVat money DEFAULT 0,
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
    cAmount money,                     -- the price as the screen shows it: line currency, before VAT when the header's prices are, before its discount
    cVat money,                        -- VAT percent
    iItemInternalKey int DEFAULT 0,    -- the item sold (Extras.iExtraId), 0: none
    iQty smallint DEFAULT 1,
    iResItemId smallint DEFAULT 0,     -- the business item of the order the line bills
    iBaseDocType smallint DEFAULT 0,   -- the kind of document the line bills (100: an order's charge), 0: none
    iBaseDocId int DEFAULT 0,          -- that document (the order), 0: none
    iRefId2 int DEFAULT 0,
    iRefRoomId smallint DEFAULT 0,
    cUnitPrice money,
    cDiscount money DEFAULT 0,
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
    bNoVat bit DEFAULT 0,              -- the client pays no VAT
    sTel1 nvarchar(30) DEFAULT '',
    sTel2 nvarchar(30) DEFAULT '',
    sFax nvarchar(30) DEFAULT '',
    sEmailAdd nvarchar(100) DEFAULT '',
    sAddress nvarchar(200) DEFAULT '',
    sAddress2 nvarchar(200) DEFAULT '',
    sZipCode nvarchar(20) DEFAULT '',
    sID nvarchar(20) DEFAULT '',       -- identity or company number
    iLang smallint DEFAULT 0,          -- eLang_t of the client's documents
    sRemark2 nvarchar(200) DEFAULT '', -- a card kept for the client: type^number (CStr.DeCode_CreditCardNo)^expiry^ID^CVV
    PRIMARY KEY (iItemId, iClientId));

-- frmItemBarcodes
CREATE TABLE Extras (
    iItemId smallint NOT NULL,
    iExtraId int NOT NULL,
    sDesc nvarchar(100),
    iSubDeptId int DEFAULT 0,          -- its sub-department (Departments.iDepartmentId)
    PRIMARY KEY (iItemId, iExtraId));

CREATE TABLE Departments (
    iItemId smallint NOT NULL,
    iDepartmentId int NOT NULL,
    sDesc nvarchar(100),
    PRIMARY KEY (iItemId, iDepartmentId));

CREATE TABLE ItemBarcodes (
    iItemId smallint NOT NULL,
    sItemInternalCode nvarchar(50) NOT NULL,  -- "type-key[-room]"
    iSalesSegment smallint NOT NULL,          -- 0: general
    sBarcode nvarchar(50),
    sBarcode2 nvarchar(50),
    sProfitCenter nvarchar(50),
    PRIMARY KEY (iItemId, sItemInternalCode, iSalesSegment));


CREATE TABLE Orders (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL,
    iStatus smallint,                  -- 1: open
    iClientId int,
    dtStart datetime,                  -- the stay
    dtEnd datetime,
    dtCreated datetime,                -- the day the order was taken
    cDiscount money DEFAULT 0,         -- the discount given on cPrice
    iCancelType smallint DEFAULT 0,    -- cancelled: 1 by hand, 2 by code, 3 by the tourist, 4 refused; 0 not
    iPayClientId int,
    iLineType smallint DEFAULT 0,      -- 0: the order itself
    cPrice money,
    cPaid money DEFAULT 0,
    bPaid bit DEFAULT 0,
    cCPI money DEFAULT 0,              -- the CPI its prices are linked to, 0: not linked
    iCurrency smallint DEFAULT 0,      -- the currency of its prices
    cExchangeRate money DEFAULT 1,     -- that currency's rate, written when an invoice bills the order
    iAgentId smallint DEFAULT 0,       -- the agent who booked it
    bPriceWithNoVat bit DEFAULT 0,     -- its prices are before VAT
    cCommission money DEFAULT 0,       -- the down payment (deposit) asked for it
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

-- Deposit_Create
-- Payment lines of the issued documents (InvoiceHeader).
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
    iCardId smallint DEFAULT 0,        -- credit card: 1 MasterCard, 2 Visa, 3 Diners, 4 Amex; coupons, meal allowances: CouponTypes.iCouponId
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

-- KupaRpt_Create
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

CREATE TABLE CashRegisterHistory (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iCashRegisterNo smallint,
    iActionType smallint,
    dtCreated datetime,
    PRIMARY KEY (iItemId, iLineId));

-- CRptZ2, CReports
-- Coupon and meal types of an item, with the value one coupon pays.
CREATE TABLE CouponTypes (
    iItemId smallint NOT NULL,
    iCouponId smallint NOT NULL,
    sDesc nvarchar(100),
    cCouponValue money,
    bActive bit DEFAULT 1,
    iCouponType smallint DEFAULT 0,    -- eCouponType_t: 0 a money value
    iCouponCompanyId int DEFAULT 0,    -- the company (Clients) that honours it
    PRIMARY KEY (iItemId, iCouponId));

-- The coupons a reservation line was paid with (a coupon deal), to be invoiced to their company.
CREATE TABLE ResCoupons (
    iItemId smallint NOT NULL,
    iTblLineId int NOT NULL,           -- Reservations.iLineId
    iOrderId int,
    iCouponItemId smallint,
    iCouponId smallint,                -- CouponTypes
    sCouponNumber nvarchar(50),
    iQty int DEFAULT 1,
    cValue money,
    iInvoiceInternalKey int DEFAULT 0, -- the invoice that billed it, 0: not billed
    PRIMARY KEY (iItemId, iTblLineId));

-- The orders an income forecast groups (CReports.RptIncomeForcast refills it).
CREATE TABLE tmpIncomeDetailed_GroupBy (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL);
-- InvoiceJoinReciepts
-- Links of documents of the invoice item: a receipt or credit invoice (iInvInternalKey) joined to
-- the invoice it pays or credits (iBaseInvInternalKey); cAmount NULL: the whole document.
CREATE TABLE InvoiceJoin (
    iItemId smallint NOT NULL,
    iLineId int NOT NULL,
    iBaseInvInternalKey int NOT NULL,
    iInvInternalKey int NOT NULL,
    cAmount money,
    iLineStatus smallint DEFAULT 1,    -- 1: active
    dtCreated datetime,
    dtRepl datetime,
    PRIMARY KEY (iItemId, iLineId));
-- CData
-- Voucher types taken as payment; a voucher line's sDetails is "<iVoucherId>-<name>;<number>".
CREATE TABLE VoucherTypes (
    iItemId smallint NOT NULL,
    iVoucherId smallint NOT NULL,
    sDesc nvarchar(100),
    cValue money,                      -- a fixed value, 0: any amount
    iCompanyId int DEFAULT 0,          -- the company (Clients) that honours it, 0: none
    bActive bit DEFAULT 1,
    PRIMARY KEY (iItemId, iVoucherId));

-- The extras' price list; bCPI: the extra's monthly payments are linked to the CPI.
CREATE TABLE ItemExtrasPriceList (
    iItemId smallint NOT NULL,
    iExtraId int NOT NULL,
    sDesc nvarchar(100),
    cPrice money,
    bCPI bit DEFAULT 0,
    bActive bit DEFAULT 1,
    bVatFree bit DEFAULT 0,            -- sold without VAT
    bTuristNoVat bit DEFAULT 0,        -- without VAT for a tourist
    cPropertyOwnerPercent money DEFAULT 0, -- the owner's percent of its price (property management)
    PRIMARY KEY (iItemId, iExtraId));

-- The monthly payments of a long stay's room line (iRefType 1, Reservations.iLineId) or extra
-- (iRefType 2, Adds.iLineId): iPaymentIndex months after the room line's start, -1 once at the start.
CREATE TABLE ResMonthlyPayments (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL,
    iRefType smallint NOT NULL,
    iRefId int NOT NULL,
    iPaymentIndex int NOT NULL,
    cAmount money,
    iInvoiceInternalKey int DEFAULT 0, -- the invoice that billed it, 0: not billed
    PRIMARY KEY (iItemId, iRefType, iRefId, iPaymentIndex));

-- The credit cards kept with an order (frmOrder.QueryCreditCards): sCard is the card's text (CCard.ToString).
CREATE TABLE OrderCreditCards (
    iItemId smallint NOT NULL,
    iOrderId int NOT NULL,
    iLineType smallint NOT NULL,       -- the order line's join type (CtblJoinLine.LineToJoin)
    iCardIndex int NOT NULL,
    sCard nvarchar(500),
    bActive bit DEFAULT 1,
    PRIMARY KEY (iItemId, iOrderId, iLineType, iCardIndex));
