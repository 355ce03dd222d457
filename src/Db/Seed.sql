-- Seed: one business item with its clerk, the currencies, VAT and the messages the screens show.

-- Item 1 is the head office; item 2 is its branch, invoicing under the head office.
INSERT INTO Items (iItemId, sName, iInvoiceItemId, iParentItemId, iHPIndex) VALUES
    (1, 'מלון הים', 1, 1, 0),
    (2, 'מלון הים - אילת', 1, 1, 0);

INSERT INTO Users (iUserId, iItemId, sUserName, sFullName) VALUES (1, 1, 'clerk', 'פקיד קבלה');

INSERT INTO Currencies (iItemId, iCurrencyId, sCurrencySymbol, sShortDesc, sDesc, cExchangeRate) VALUES
    (1, 0, '₪', 'NIS', 'שקל חדש', 1),
    (1, 1, '$', 'USD', 'דולר ארה"ב', 3.7),
    (1, 2, '€', 'EUR', 'אירו', 4.0);

INSERT INTO Params (iItemId, sName, sValue) VALUES
    (0, 'cVat', '17'),
    (0, 'iCountryCurrency', '0'),
    (1, 'cVat', '17'),
    (1, 'sEZCredit_TermId', '0880001'),
    (1, 'sEZCredit_TermPwd', 'Tr0880001');

INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('full', 1, 'מלא'),
    ('partial', 1, 'חלקי'),
    ('depreciation', 1, 'פחת'),
    ('Yes', 1, 'כן'),
    ('No', 1, 'לא'),
    ('Cancel', 1, 'ביטול'),
    ('frmExpenses', 1, 'הוצאות'),
    ('RptExpenses', 1, 'דוח הוצאות'),
    ('Month_1', 1, 'ינואר'),
    ('Month_2', 1, 'פברואר'),
    ('Month_3', 1, 'מרץ'),
    ('Month_4', 1, 'אפריל'),
    ('Month_5', 1, 'מאי'),
    ('Month_6', 1, 'יוני'),
    ('Month_7', 1, 'יולי'),
    ('Month_8', 1, 'אוגוסט'),
    ('Month_9', 1, 'ספטמבר'),
    ('Month_10', 1, 'אוקטובר'),
    ('Month_11', 1, 'נובמבר'),
    ('Month_12', 1, 'דצמבר'),
    ('Year', 1, 'שנה'),
    ('year', 1, 'שנה'),
    ('select', 1, 'בחר'),
    ('expense', 1, 'הוצאה'),
    ('Expense', 1, 'הוצאה'),
    ('general', 1, 'כללי'),
    ('Duplicate', 1, 'שכפל'),
    ('times', 1, 'פעמים'),
    ('Remark', 1, 'הערה'),
    ('Find', 1, 'חפש'),
    ('Room', 1, 'חדר'),
    ('Loading', 1, 'טוען'),
    ('Deposit_Create', 1, 'הפקדה לבנק'),
    ('KupaRpt', 1, 'דוח סגירת קופה'),
    ('Hashavshevet', 1, 'חשבשבת'),
    ('ExportSettings', 1, 'הגדרות ייצוא'),
    ('level', 1, 'רמה'),
    ('Item', 1, 'עסק'),
    ('HeadOffice', 1, 'הנהלה ראשית'),
    ('frmHashExport_AccClient', 1, 'חשבונות לקוח לפי מגזר וסניף');

INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (6, 1, 'הנתונים נשמרו'),
    (45, 1, 'השמירה נכשלה'),
    (98, 1, 'למחוק את השורה?'),
    (235, 1, 'ליצור דוח סגירת קופה מהשורות המסומנות?'),
    (406, 1, 'השורה היא שנת פחת של הוצאה משנה קודמת. למחוק אותה?');

-- frmInvoice, its engine and helpers: the refusals, warnings and report names they show, and the
-- words of the engine's "mandatory - ..." refusals.
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (4, 1, 'אין חיבור לשרת המרכזי: לא ניתן להפיק את המסמך כעת'),
    (38, 1, 'סכום התשלומים אינו שווה לסכום לתשלום'),
    (39, 1, 'לא הוגדר מספר עוסק (ח.פ.) לחשבוניות העסק'),
    (53, 1, 'מצב הדגמה: מספר העוסק ושם העסק מוחלפים בסימני X'),
    (54, 1, 'מסמך שיופק במצב זה אינו מסמך חשבונאי'),
    (55, 1, 'לא הוגדר שם העסק לחשבוניות'),
    (84, 1, 'חסר שער חליפין למטבע שנבחר'),
    (91, 1, 'יש לבחור פריט בכל שורה מסומנת'),
    (96, 1, 'יש למלא תיאור בכל שורה שיש בה סכום'),
    (130, 1, 'שים לב: יתרת פתיחה של @cAmount'),
    (155, 1, 'בהנהלה הראשית לא ניתן להפיק מסמך לכמה עסקים יחד: יש להפיקו מהעסק עצמו'),
    (254, 1, 'חשבון נפרד לאורח של שורת ההזמנה'),
    (334, 1, 'המסמך יופק בשם @1 ולא בשם העסק הראשי @2'),
    (347, 1, 'תשלום מהקופה'),
    (348, 1, 'דוח ביניים, ללא איפוס הקופה'),
    (393, 1, 'לחייב את כרטיס האשראי עכשיו?'),
    (436, 1, 'המסמכים נשמרים במחשב זה ויועברו לשרת כשהחיבור יחזור'),
    (461, 1, 'הקופה סגורה: יש לפתוח אותה לפני הפקת מסמך');

INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('mandatory', 1, 'חובה'),
    ('Client', 1, 'לקוח'),
    ('POS number', 1, 'מספר קופה'),
    ('ID', 1, 'ת.ז.'),
    ('business No.', 1, 'ח.פ.'),
    ('Type', 1, 'סוג'),
    -- the payment rows' lists and labels (frmInvoice.TenderLines.cs), which the printout names too
    ('PaymentMethod', 1, 'אמצעי תשלום'),
    ('curr', 1, 'מטבע'),
    ('NIS', 1, 'ש"ח'),
    ('USD', 1, 'דולר'),
    ('EURO', 1, 'אירו');

INSERT INTO ExpensesTypes (iItemId, iExpenseId, sDesc, iExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner) VALUES
    (1, 1, 'חשמל', 0, 100, 0, 100, 100),
    (1, 2, 'טלפון', 1, 50, 0, 50, 100),
    (1, 3, 'ריהוט', 2, 100, 10, 100, 100);

-- BillsRpt, RptBySubItem
INSERT INTO BillsTypes (iItemId, iBillId, sDesc) VALUES
    (1, 1, 'חשמל'),
    (1, 2, 'מים'),
    (1, 3, 'גז');

INSERT INTO SubItems (iItemId, iSubItemId, sName, iQty, bHide) VALUES
    (1, 1, 'חדר 101', 1, 0),
    (1, 2, 'חדר 102', 1, 0),
    (1, 3, 'סוויטה 201', 1, 0);

-- frmExpenses: the suite's named rooms.
INSERT INTO tblSIRoomsNames (iItemId, iSubItemId, iRoomId, sRoomName) VALUES
    (1, 3, 1, 'חדר שינה'),
    (1, 3, 2, 'סלון');

INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('BillsRpt', 1, 'דוח חשבונות'),
    ('Bills', 1, 'חשבונות'),
    ('RptBySubItem', 1, 'הכנסות והוצאות לפי חדר'),
    ('RptInExRoom', 1, 'הכנסות והוצאות לפי חדר'),
    ('Choose', 1, 'בחר'),
    ('OK', 1, 'אישור'),
    ('Order', 1, 'הזמנה'),
    ('iLineId', 1, 'שורה'),
    ('sSubItemName', 1, 'חדר'),
    ('dtStart', 1, 'מתאריך'),
    ('dtEnd', 1, 'עד תאריך');
-- ClientOpenningCredit: clients with open orders (one paid by another client), and the screen's words.
INSERT INTO Clients (iItemId, iClientId, sFullName) VALUES
    (1, 1, 'ישראל כהן'),
    (1, 2, 'דנה לוי'),
    (1, 3, 'חברת הגליל בע"מ');

INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId) VALUES
    (1, 101, 1, 1, 1),
    (1, 102, 1, 2, 3),
    (1, 103, 0, 1, 1);

INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('OpeningCredits', 1, 'יתרות פתיחה ללקוחות'),
    ('ClientsList', 1, 'רשימת לקוחות');

-- Deposit_Create: a receipt paid with cash and two cheques, not deposited yet.
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, bLocationHeadOffice, dtCreated) VALUES
    (1, 100, 1, 100, 1, 0, 0, '2025-01-15 10:00:00');
INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails, dtValue) VALUES
    (1, 100, 101, 1, 500, 0, 1, '', NULL),
    (1, 100, 102, 2, 1200, 0, 1, 'בנק 12 סניף 600 חשבון 123456 שיק 1001', '2025-01-20'),
    (1, 100, 103, 2, 800, 0, 1, 'בנק 10 סניף 912 חשבון 654321 שיק 2002', '2025-01-25');

-- HashExport_Settings, frmHashExport_AccClient: the head office's sales segments.
INSERT INTO tblStatus (iItemId, sTblName, iStatusId, sDesc) VALUES
    (1, 'SalesSegment', 1, 'לקוחות פרטיים'),
    (1, 'SalesSegment', 2, 'חברות וקבוצות');

-- frmItemBarcodes: extras and a department of the item.
INSERT INTO Extras (iItemId, iExtraId, sDesc) VALUES
    (1, 1, 'ארוחת בוקר'),
    (1, 2, 'חניה');
INSERT INTO Departments (iItemId, iDepartmentId, sDesc) VALUES
    (1, 1, 'מסעדה');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('frmItemBarcodes', 1, 'קודים לפריטים'),
    ('General', 1, 'כללי'),
    ('Extras', 1, 'תוספות'),
    ('Dept', 1, 'מחלקה'),
    ('SubDepartment', 1, 'תת מחלקה'),
    ('SalesSegment', 1, 'פלח מכירות'),
    ('Tamhir', 1, 'תמחיר');

-- JoinInvoiceOrder: an invoice-receipt not joined to an order, and order 5.
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iHPIndex, iOrderId, cAmount) VALUES
    (1, 200, 2, 1, 0, 0, 800);
INSERT INTO Orders (iItemId, iOrderId, iLineType, cPrice, cPaid, bPaid) VALUES
    (1, 5, 0, 800, 0, 0);
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('Invoice', 1, 'חשבונית'),
    ('Receipt', 1, 'קבלה'),
    ('Credit Invoice', 1, 'חשבונית זיכוי'),
    ('Reservation', 1, 'הזמנה'),
    ('Join', 1, 'שייך'),
    ('Delete', 1, 'מחק'),
    ('Not Exists', 1, 'לא קיים');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (349, 1, 'המסמך כבר משויך להזמנה @2');

-- CRptZ2: the Z/X report on the receipt printer; CReports.
INSERT OR IGNORE INTO Params (iItemId, sName, sValue) VALUES
    (1, 'InvoiceBusinessName', 'מלון הים בע"מ'),
    (1, 'InvoiceSelfAddress', 'רחוב הים 1, תל אביב'),
    (1, 'sHPNumber', '512345678');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('Cash', 1, 'מזומן'),
    ('check_payMath', 1, 'צ''ק'),
    ('c. card', 1, 'כרטיס אשראי'),
    ('bank transfer', 1, 'העברה בנקאית'),
    ('Vouchers', 1, 'שוברים'),
    ('Coupons', 1, 'קופונים'),
    ('MimushRes', 1, 'מימוש'),
    ('Other', 1, 'אחר'),
    ('Master Card', 1, 'מאסטרקארד'),
    ('Visa', 1, 'ויזה'),
    ('Diners', 1, 'דיינרס'),
    ('amex', 1, 'אמריקן אקספרס'),
    ('OtherCC', 1, 'כרטיס אחר'),
    ('RptZ', 1, 'דוח Z'),
    ('RptX', 1, 'דוח X'),
    ('PaidOut', 1, 'הוצאת כספים'),
    ('without', 1, 'ללא'),
    ('No.', 1, 'מספר'),
    ('CashRegister', 1, 'קופה'),
    ('date', 1, 'תאריך'),
    ('RptTakbulim', 1, 'דוח תקבולים'),
    ('desc', 1, 'תיאור'),
    ('currency', 1, 'מטבע'),
    ('Qty', 1, 'כמות'),
    ('amount', 1, 'סכום'),
    ('Total', 1, 'סה"כ'),
    ('Cashier declaration', 1, 'הצהרת קופאי'),
    ('Calculated', 1, 'מחושב'),
    ('Diff', 1, 'הפרש'),
    ('end', 1, 'סוף');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (2021, 1, 'הסכומים ללא מע"מ');
INSERT INTO CouponTypes (iItemId, iCouponId, sDesc, cCouponValue) VALUES
    (1, 1, 'ארוחת ערב', 25);
-- InvoiceJoinReciepts, InvoiceSelection: documents of the last weeks of client 1 (two invoices,
-- a receipt, a credit invoice, a price offer and a quote) and client 2 (an invoice and a receipt).
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iClientId, cAmount, dtCreated) VALUES
    (1, 301, 0, 1001, 1, 0, 1, 1000, datetime('now', '-40 days')),
    (1, 302, 0, 1002, 1, 0, 1, 500, datetime('now', '-30 days')),
    (1, 303, 1, 2001, 1, 0, 1, 975, datetime('now', '-20 days')),
    (1, 304, 3, 3001, 1, 0, 1, -200, datetime('now', '-10 days')),
    (1, 305, 0, 1003, 1, 0, 2, 800, datetime('now', '-15 days')),
    (1, 306, 1, 2002, 1, 0, 2, 800, datetime('now', '-5 days')),
    (1, 307, 4, 4001, 1, 0, 1, 1500, datetime('now', '-25 days')),
    (1, 308, 5, 5001, 1, 0, 1, 300, datetime('now', '-12 days'));
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('InvoiceJoinReciepts', 1, 'שיוך קבלות לחשבוניות'),
    ('InvoiceSelection', 1, 'בחירת מסמכים פתוחים');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (151, 1, 'סכום הקבלות שונה מסכום החשבוניות. לשייך בכל זאת?');
-- frmInvoice: extras sold on the invoice screen; the reserve's ticket is sold without VAT.
INSERT INTO ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, bVatFree) VALUES
    (1, 1, 'ארוחת בוקר', 60, 0),
    (1, 2, 'כרטיס לשמורה', 50, 1);
-- frmInvoice, issue 16:
-- Reservation orders to invoice: 161 (client 161) two rooms and a breakfast; 162, 163 (client 162) two
-- unpaid stays; 164 (client 164) a stay next month with a deposit asked; 165 (client 165) a stay with
-- an advance receipt of 300 already taken by bank transfer.
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 161, 'משה אברהם', 1),
    (1, 162, 'רותי שמעוני', 1),
    (1, 164, 'יוסי מזרחי', 1),
    (1, 165, 'נועה פרץ', 1);
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, iLineType, dtStart, dtEnd, dtCreated, cPrice, cCommission) VALUES
    (1, 161, 1, 161, 0, 0, date('now', '-3 days'), date('now', '-1 days'), date('now', '-20 days'), 1020, 0),
    (1, 162, 1, 162, 0, 0, date('now', '-30 days'), date('now', '-28 days'), date('now', '-40 days'), 600, 0),
    (1, 163, 1, 162, 0, 0, date('now', '-10 days'), date('now', '-9 days'), date('now', '-15 days'), 350, 0),
    (1, 164, 1, 164, 0, 0, date('now', '+30 days'), date('now', '+32 days'), date('now', '-2 days'), 900, 250),
    (1, 165, 1, 165, 0, 0, date('now', '-5 days'), date('now', '-4 days'), date('now', '-25 days'), 800, 0);
INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, dtStart, dtEnd, iLineStatus, iStatus, cPrice) VALUES
    (1, 1611, 161, 0, 1, 0, 161, date('now', '-3 days'), date('now', '-2 days'), 1, 1, 400),
    (1, 1612, 161, 0, 2, 0, 161, date('now', '-3 days'), date('now', '-2 days'), 1, 1, 500),
    (1, 1621, 162, 0, 1, 0, 162, date('now', '-30 days'), date('now', '-29 days'), 1, 1, 600),
    (1, 1631, 163, 0, 2, 0, 162, date('now', '-10 days'), date('now', '-10 days'), 1, 1, 350),
    (1, 1641, 164, 0, 3, 0, 164, date('now', '+30 days'), date('now', '+31 days'), 1, 1, 900),
    (1, 1651, 165, 0, 1, 0, 165, date('now', '-5 days'), date('now', '-5 days'), 1, 1, 800);
INSERT INTO Adds (iItemId, iLineId, iOrderId, iLineType, iResLineId, iExtraId, sDesc, cPrice) VALUES
    (1, 1613, 161, 0, 0, 1, 'ארוחת בוקר', 120);
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iOrderId, iClientId, cAmount, dtCreated) VALUES
    (1, 116, 1, 1999, 1, 0, 165, 165, 300, datetime('now', '-20 days'));
INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails) VALUES
    (1, 116, 1611, 4, 300, 0, 1, '');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('ReservationNo', 1, 'הזמנה מספר'),
    ('Nights', 1, 'לילות'),
    ('deposit', 1, 'מקדמה'),
    ('commission', 1, 'עמלה'),
    ('total', 1, 'סה"כ'),
    ('By', 1, 'לפי'),
    ('Invoices', 1, 'חשבוניות');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (106, 1, 'ללקוח הזמנות נוספות שלא שולמו. להפיק חשבונית אחת לכולן?'),
    (117, 1, 'להזמנות הלקוח מטבעות שונים: אי אפשר להפיק להן חשבונית אחת'),
    (283, 1, 'להפיק חשבונית על המקדמה בלבד?'),
    (1146, 1, 'ללקוח הזמנות שמתחילות בעוד יותר מ-4 ימים. לכלול אותן?'),
    (1983, 1, 'הסוכן משלם ללא מע"מ. להפיק חשבונית עם מע"מ?'),
    (2011, 1, 'בהזמנות הלקוח מחירים עם מע"מ ובלי מע"מ: אי אפשר להפיק להן חשבונית אחת');
-- 166 (guest 166) booked through the agency whose client 167 pays it, before VAT, and the
-- agency pays no VAT: the agent's non-VAT to VAT offer (Msg 1983).
INSERT INTO Clients (iItemId, iClientId, sFullName, bNoVat, iLang) VALUES
    (1, 166, 'דני כהן', 0, 1),
    (1, 167, 'טל טורס', 1, 1);
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, iLineType, dtStart, dtEnd, dtCreated, cPrice, cCommission, iAgentId, bPriceWithNoVat) VALUES
    (1, 166, 1, 166, 167, 0, date('now', '-2 days'), date('now', '-1 days'), date('now', '-12 days'), 700, 0, 1, 1);
INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, dtStart, dtEnd, iLineStatus, iStatus, cPrice) VALUES
    (1, 1661, 166, 0, 1, 0, 166, date('now', '-2 days'), date('now', '-2 days'), 1, 1, 600);
INSERT INTO Adds (iItemId, iLineId, iOrderId, iLineType, iResLineId, iExtraId, sDesc, cPrice) VALUES
    (1, 1662, 166, 0, 0, 1, 'ארוחת ערב', 100);
-- 168 (client 168) priced in dollars (booked at 3.5), with invoice 968 of 700 in shekels already on it.
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 168, 'ג׳ון סמית', 1);
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, iLineType, dtStart, dtEnd, dtCreated, cPrice, cCommission, iCurrency, cExchangeRate) VALUES
    (1, 168, 1, 168, 0, 0, date('now', '-4 days'), date('now', '-2 days'), date('now', '-30 days'), 500, 0, 1, 3.5);
INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, dtStart, dtEnd, iLineStatus, iStatus, cPrice) VALUES
    (1, 1681, 168, 0, 1, 0, 168, date('now', '-4 days'), date('now', '-3 days'), 1, 1, 500);
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iOrderId, iClientId, cAmount, dtCreated) VALUES
    (1, 168, 0, 968, 1, 0, 168, 168, 700, datetime('now', '-3 days'));
INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, sDesc, iCurrency, cExchangeRate, cAmount, cVat, iResItemId, iItemInternalKey) VALUES
    (1, 168, 1, 1, 1681, 'חדר 101', 0, 1, 700, 17, 1, 1);
-- 169 (client 169) in shekels and 170 (client 169) in dollars: no one invoice for both (Msg 117).
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 169, 'אלי ביטון', 1);
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, iLineType, dtStart, dtEnd, dtCreated, cPrice, cCommission, iCurrency, cExchangeRate) VALUES
    (1, 169, 1, 169, 0, 0, date('now', '-6 days'), date('now', '-5 days'), date('now', '-20 days'), 400, 0, 0, 1),
    (1, 170, 1, 169, 0, 0, date('now', '-3 days'), date('now', '-2 days'), date('now', '-20 days'), 100, 0, 1, 3.5);
-- The order's documents report: its title and its window's print button.
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('RptOrderInvoices', 1, 'מסמכי ההזמנה'),
    ('Print', 1, 'הדפסה');
-- frmInvoice, issue 17:
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('Payment', 1, 'תשלום');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (116, 1, 'לסכום תשלום לא נבחר אמצעי תשלום'),
    (149, 1, 'קבלה רגילה'),
    (150, 1, 'קבלה הסוגרת מסמכים פתוחים של הלקוח'),
    (1143, 1, 'לקזז מהסכום את הקבלות הקודמות?');
-- Client 165 (order 165, its advance receipt 1999) also has an open price offer 4000 (171, 700);
-- client 172 has no orders and two open documents: price offer 3999 (172, 600) and quote 5000 (173, 400).
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 172, 'דנה לוי', 1);
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iClientId, cAmount, dtCreated) VALUES
    (1, 171, 4, 4000, 1, 0, 165, 700, datetime('now', '-15 days')),
    (1, 172, 4, 3999, 1, 0, 172, 600, datetime('now', '-14 days')),
    (1, 173, 5, 5000, 1, 0, 172, 400, datetime('now', '-13 days'));
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (1149, 1, 'להזמנה קבלות קודמות: הן יקוזזו מהחשבונית');
-- Order 171 (client 171): a room, an advance receipt 1998 (174, 200 by bank transfer) and a credit note 3000 (175, -100).
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 171, 'אבי ששון', 1);
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, iLineType, dtStart, dtEnd, dtCreated, cPrice, cCommission) VALUES
    (1, 171, 1, 171, 0, 0, date('now', '-8 days'), date('now', '-7 days'), date('now', '-30 days'), 600, 0);
INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, dtStart, dtEnd, iLineStatus, iStatus, cPrice) VALUES
    (1, 1711, 171, 0, 2, 0, 171, date('now', '-8 days'), date('now', '-8 days'), 1, 1, 600);
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iOrderId, iClientId, cAmount, dtCreated) VALUES
    (1, 174, 1, 1998, 1, 0, 171, 171, 200, datetime('now', '-25 days')),
    (1, 175, 3, 3000, 1, 0, 171, 171, -100, datetime('now', '-20 days'));
INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails) VALUES
    (1, 174, 1711, 4, 200, 0, 1, '');
-- frmInvoice, issue 18:
-- Client 181's invoice 1004 (two lines, paid by transfer) to credit and service invoice 1 to bill
-- or cancel; client 182's delivery notes 1 and 2; coupon company 183's coupons on order 181's room
-- lines; property owner 181's order 182 with its monthly cleaning charge.
INSERT INTO Clients (iItemId, iClientId, sFullName, iLang) VALUES
    (1, 181, 'אורי גולן', 1),
    (1, 182, 'מסעדת הנמל', 1),
    (1, 183, 'נופשונית בע"מ', 1);
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iClientId, iOrderId, cAmount, cVat, dtCreated) VALUES
    (1, 181, 0, 1004, 1, 0, 181, 181, 292.5, 17, datetime('now', '-60 days')),
    (1, 182, 10, 1, 1, 0, 181, 0, 117, 17, datetime('now', '-60 days')),
    (1, 183, 9, 1, 1, 0, 182, 0, 120, 17, datetime('now', '-60 days')),
    (1, 184, 9, 2, 1, 0, 182, 0, 60, 17, datetime('now', '-60 days'));
INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, sDesc, iCurrency, cExchangeRate, cAmount, cVat, iItemInternalKey, iQty, iResItemId, cUnitPrice, cDiscount) VALUES
    (1, 181, 1, 2, 0, 'ארוחת בוקר', 0, 1, 175.5, 17, 1, 3, 1, 65, 19.5),
    (1, 181, 2, 2, 0, 'כרטיס לשמורה', 0, 1, 117, 17, 2, 2, 1, 58.5, 0),
    (1, 182, 1, 2, 0, 'ארוחת בוקר', 0, 1, 117, 17, 1, 2, 1, 58.5, 0),
    (1, 183, 1, 2, 0, 'ארוחת בוקר', 0, 1, 120, 17, 1, 2, 1, 60, 0),
    (1, 184, 1, 2, 0, 'ארוחת בוקר', 0, 1, 60, 17, 1, 1, 1, 60, 0);
INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails) VALUES
    (1, 181, 181, 4, 292.5, 0, 1, '12;98765');
INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, iPayClientId, cPrice) VALUES
    (1, 181, 1, 181, 181, 500),
    (1, 182, 1, 181, 181, 3000);
INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, iLineStatus, iStatus, cPrice, bCoupon) VALUES
    (1, 181, 181, 0, 1, 0, 181, 1, 1, 250, 1),
    (1, 182, 181, 0, 2, 0, 181, 1, 1, 250, 1);
UPDATE CouponTypes SET iCouponCompanyId = 183 WHERE iItemId = 1 AND iCouponId = 1;
INSERT INTO ResCoupons (iItemId, iTblLineId, iOrderId, iCouponItemId, iCouponId, sCouponNumber, iQty, cValue) VALUES
    (1, 181, 181, 1, 1, 'A-1001', 2, 50),
    (1, 182, 181, 1, 1, 'A-1002', 1, 25);
INSERT INTO Adds (iItemId, iLineId, iOrderId, iLineType, iExtraId, sDesc, cPrice) VALUES
    (1, 181, 182, 0, 1, 'ניקיון חודשי', 400);
INSERT INTO ResMonthlyPayments (iItemId, iOrderId, iRefType, iRefId, iPaymentIndex, cAmount) VALUES
    (1, 182, 2, 181, 0, 400),
    (1, 182, 2, 181, 1, 400);
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (92, 1, 'לזכות את החשבונית האחרונה של ההזמנה?'),
    (114, 1, 'חשבונית זיכוי שאינה מבוססת על חשבונית');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('cancel', 1, 'ביטול'),
    ('Based On', 1, 'על פי'),
    ('ServiceInvoice', 1, 'חשבון עסקה'),
    ('Credit', 1, 'זיכוי'),
    ('Delivery', 1, 'תעודת משלוח'),
    ('Coupon', 1, 'שובר');
-- frmInvoice, issue 19:
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (189, 1, 'חלק מהכרטיסים כבר חויבו. להפיק קבלה לחיובים שבוצעו?'),
    (350, 1, 'שגיאה לא ידועה בסליקת הכרטיס. בדקו בחברת האשראי אם החיוב בוצע.'),
    (467, 1, 'לא נבחר כרטיס: הקלידו את פרטי הכרטיס או העבירו אותו בקורא.');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('EZCredit', 1, 'סליקת אשראי'),
    ('credit card', 1, 'כרטיס אשראי'),
    ('DefaultPrinter', 1, 'המדפסת הרגילה מוחזרת'),
    ('dtTrans', 1, 'תאריך'),
    ('sTermId', 1, 'מסוף'),
    ('sAction', 1, 'פעולה'),
    ('sCardName', 1, 'כרטיס'),
    ('sCardNumber', 1, 'מספר'),
    ('sExp', 1, 'תוקף'),
    ('cAmount', 1, 'סכום'),
    ('iCurrency', 1, 'מטבע'),
    ('iPayments', 1, 'תשלומים'),
    ('cFirstPayment', 1, 'תשלום ראשון'),
    ('cOtherPayment', 1, 'תשלום נוסף'),
    ('sValidationNumber', 1, 'מספר אישור');
-- frmInvoice, issue 20:
INSERT INTO Clients (iItemId, iClientId, sFullName, bNoVat, sTel1, sEmailAdd, sAddress, sID) VALUES
    (1, 20, 'משה פרץ', 1, '04-6371234', 'moshe@example.com', 'הרצל 5 טבריה', '012345678'),
    (1, 21, 'שרה פרץ', 0, '04-6371234', '', '', '');
-- the country's currency by its code, as the Bank of Israel's rates (automatic rates) need it
UPDATE Currencies SET sShortDesc = 'ILS' WHERE iItemId = 1 AND iCurrencyId = 0;

-- The other words the screens and reports translate (Translate("...")).
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('Adult', 1, 'מבוגר'), ('Child', 1, 'ילד'), ('Amount', 1, 'סכום'), ('Balance', 1, 'יתרה'),
    ('Balance refund', 1, 'החזר יתרה'), ('CouponCompany', 1, 'חברת שוברים'),
    ('Credit - invoice credit', 1, 'זיכוי - חשבונית'), ('EOD', 1, 'סוף יום'),
    ('InvoiceLine', 1, 'שורת חשבונית'), ('LIST', 1, 'רשימה'), ('Line Discount', 1, 'הנחת שורה'),
    ('MonthlyPayment', 1, 'תשלום חודשי'), ('MoreInfo', 1, 'פרטים נוספים'), ('Next', 1, 'הבא'),
    ('NoVat', 1, 'ללא מע"מ'), ('Note', 1, 'שים לב'), ('Notice', 1, 'הודעה'), ('Only', 1, 'בלבד'),
    ('Paid - by Reciept', 1, 'שולם - בקבלה'), ('Paid - by invoice', 1, 'שולם - בחשבונית'),
    ('Paid - by invoice reciept', 1, 'שולם - בחשבונית מס קבלה'), ('Percent', 1, 'אחוז'),
    ('Reciepts', 1, 'קבלות'), ('Site', 1, 'אתר'), ('VAT', 1, 'מע"מ'), ('acc_short', 1, 'חשבון'),
    ('bank_short', 1, 'בנק'), ('br_short', 1, 'סניף'), ('check #', 1, 'מס'' שיק'),
    ('check date', 1, 'תאריך שיק'), ('dates range', 1, 'טווח תאריכים'), ('item', 1, 'פריט'),
    ('month', 1, 'חודש'), ('ref', 1, 'אסמכתא'), ('rooms', 1, 'חדרים'),
    ('tempOffLine', 1, 'עבודה זמנית ללא חיבור לשרת'), ('thisMonth', 1, 'החודש'), ('type', 1, 'סוג'),
    ('all', 1, 'הכל'), ('and', 1, 'וגם');
