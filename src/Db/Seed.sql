-- Seed: one business item with its clerk, the currencies, VAT and the messages the screens show.

INSERT INTO Items (iItemId, sItemName, iInvoiceItemId, iParentItemId, sBusinessName, sHPNumber, iHPIndex)
    VALUES (1, 'מלון הים', 1, 1, 'מלון הים בע"מ', '512345678', 0);

INSERT INTO Users (iUserId, iItemId, sUserName, sFullName) VALUES (1, 1, 'clerk', 'פקיד קבלה');

INSERT INTO Currencies (iCurrency, sCurrencySymbol, sShortDesc, sDesc, cExchangeRate) VALUES
    (1, '₪', 'NIS', 'שקל חדש', 1),
    (2, '$', 'USD', 'דולר ארה"ב', 3.7),
    (3, '€', 'EUR', 'אירו', 4.0);

INSERT INTO Params (iItemId, sName, sValue) VALUES
    (0, 'cVat', '17'),
    (0, 'iCountryCurrency', '1'),
    (1, 'cVat', '17');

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
    ('Loading', 1, 'טוען');

INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (6, 1, 'הנתונים נשמרו'),
    (98, 1, 'למחוק את השורה?'),
    (406, 1, 'השורה היא שנת פחת של הוצאה משנה קודמת. למחוק אותה?');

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
    ('ClientsList', 1, 'רשימת לקוחות'),
    ('OK', 1, 'אישור');
