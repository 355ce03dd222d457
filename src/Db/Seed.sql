-- Seed: one business item with its clerk, the currencies, VAT and the messages the screens show.

INSERT INTO Items (iItemId, sItemName, iInvoiceItemId, iParentItemId, sBusinessName, sHPNumber, iHPIndex)
    VALUES (1, 'מלון הים', 1, 1, 'מלון הים בע"מ', '512345678', 0);

INSERT INTO Users (iUserId, iItemId, sUserName, sFullName) VALUES (1, 1, 'clerk', 'פקיד קבלה');

INSERT INTO Currencies (iCurrency, iItemId, iCurrencyId, sCurrencySymbol, sShortDesc, sDesc, cExchangeRate) VALUES
    (1, 1, 1, '₪', 'NIS', 'שקל חדש', 1),
    (2, 1, 2, '$', 'USD', 'דולר ארה"ב', 3.7),
    (3, 1, 3, '€', 'EUR', 'אירו', 4.0);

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
    ('KupaRpt', 1, 'דוח סגירת קופה');

INSERT INTO Messages (iMsgId, iLang, sMsg) VALUES
    (6, 1, 'הנתונים נשמרו'),
    (45, 1, 'השמירה נכשלה'),
    (235, 1, 'ליצור דוח סגירת קופה מהשורות המסומנות?');

INSERT INTO ExpensesTypes (iItemId, iExpenseId, sDesc, iExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner) VALUES
    (1, 1, 'חשמל', 0, 100, 0, 100, 100),
    (1, 2, 'טלפון', 1, 50, 0, 50, 100),
    (1, 3, 'ריהוט', 2, 100, 10, 100, 100);
