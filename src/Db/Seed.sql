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
    (0, 'iCountryCurrency', '1');

INSERT INTO Dictionary (sKey, iLang, sText) VALUES
    ('full', 1, 'מלא'),
    ('partial', 1, 'חלקי'),
    ('depreciation', 1, 'פחת'),
    ('Yes', 1, 'כן'),
    ('No', 1, 'לא'),
    ('Cancel', 1, 'ביטול');

INSERT INTO Messages (iMsgId, iLang, sMsg) VALUES
    (6, 1, 'הנתונים נשמרו');

INSERT INTO ExpensesTypes (iItemId, iExpenseId, sDesc, iExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner) VALUES
    (1, 1, 'חשמל', 0, 100, 0, 100, 100),
    (1, 2, 'טלפון', 1, 50, 0, 50, 100),
    (1, 3, 'ריהוט', 2, 100, 10, 100, 100);

-- frmItemBarcodes: rooms, extras, a department and the sales segments of the item.
INSERT INTO SubItems (iItemId, iSubItemId, sName) VALUES
    (1, 101, 'חדר 101'),
    (1, 102, 'חדר 102'),
    (1, 201, 'סוויטה 201');
INSERT INTO Extras (iItemId, iExtraId, sDesc) VALUES
    (1, 1, 'ארוחת בוקר'),
    (1, 2, 'חניה');
INSERT INTO Departments (iItemId, iDepartmentId, sDesc) VALUES
    (1, 1, 'מסעדה');
INSERT INTO tblStatus (sTblName, iItemId, iStatusId, sDesc) VALUES
    ('SalesSegment', 1, 1, 'פרטיים'),
    ('SalesSegment', 1, 2, 'קבוצות');
INSERT OR IGNORE INTO Dictionary (sKey, iLang, sText) VALUES
    ('frmItemBarcodes', 1, 'קודים לפריטים'),
    ('General', 1, 'כללי'),
    ('Room', 1, 'חדר'),
    ('Extras', 1, 'תוספות'),
    ('Dept', 1, 'מחלקה'),
    ('SubDepartment', 1, 'תת מחלקה'),
    ('SalesSegment', 1, 'פלח מכירות'),
    ('Tamhir', 1, 'תמחיר'),
    ('Item', 1, 'פריט');
INSERT OR IGNORE INTO Messages (iMsgId, iLang, sMsg) VALUES
    (45, 1, 'השמירה נכשלה');

-- JoinInvoiceOrder: an invoice-receipt not joined to an order, and order 5.
INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iHPIndex, iOrderId, cAmount) VALUES
    (1, 1, 2, 1, 0, 0, 800);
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
