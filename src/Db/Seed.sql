-- Seed: one business item with its clerk, the currencies, VAT and the messages the screens show.

-- Item 1 is the head office; item 2 is its branch, invoicing under the head office.
INSERT INTO Items (iItemId, sItemName, sName, iInvoiceItemId, iParentItemId, sBusinessName, sHPNumber, iHPIndex) VALUES
    (1, 'מלון הים', 'מלון הים', 1, 1, 'מלון הים בע"מ', '512345678', 0),
    (2, 'מלון הים - אילת', 'מלון הים - אילת', 1, 1, 'מלון הים בע"מ', '512345678', 0);

INSERT INTO Users (iUserId, iItemId, sUserName, sFullName) VALUES (1, 1, 'clerk', 'פקיד קבלה');

INSERT INTO Currencies (iCurrency, sCurrencySymbol, sShortDesc, sDesc, cExchangeRate) VALUES
    (1, '₪', 'NIS', 'שקל חדש', 1),
    (2, '$', 'USD', 'דולר ארה"ב', 3.7),
    (3, '€', 'EUR', 'אירו', 4.0);

INSERT INTO Params (iItemId, sName, sValue) VALUES
    (0, 'cVat', '17'),
    (0, 'iCountryCurrency', '1');

INSERT INTO Dictionary (sKey, iLang, sText) VALUES
    ('full', 1, 'מלא'),
    ('partial', 1, 'חלקי'),
    ('depreciation', 1, 'פחת'),
    ('Yes', 1, 'כן'),
    ('No', 1, 'לא'),
    ('Cancel', 1, 'ביטול'),
    ('Hashavshevet', 1, 'חשבשבת'),
    ('ExportSettings', 1, 'הגדרות ייצוא'),
    ('level', 1, 'רמה'),
    ('Item', 1, 'עסק'),
    ('HeadOffice', 1, 'הנהלה ראשית'),
    ('frmHashExport_AccClient', 1, 'חשבונות לקוח לפי מגזר וסניף');

INSERT INTO Messages (iMsgId, iLang, sMsg) VALUES
    (6, 1, 'הנתונים נשמרו');

INSERT INTO ExpensesTypes (iItemId, iExpenseId, sDesc, iExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner) VALUES
    (1, 1, 'חשמל', 0, 100, 0, 100, 100),
    (1, 2, 'טלפון', 1, 50, 0, 50, 100),
    (1, 3, 'ריהוט', 2, 100, 10, 100, 100);

-- HashExport_Settings, frmHashExport_AccClient: the head office's sales segments.
INSERT INTO tblStatus (iItemId, sTblName, iStatusId, sDesc) VALUES
    (1, 'SalesSegment', 1, 'לקוחות פרטיים'),
    (1, 'SalesSegment', 2, 'חברות וקבוצות');
