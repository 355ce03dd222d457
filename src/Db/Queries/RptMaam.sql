-- Part 0: the VAT summary (CData.sXmlRptMaam) of the invoice item (@iItemId; every item's at the
-- head office) and HP index, documents and expenses from @dtStart to before @dtEnd.
-- CreditDebit -1 (sales): line 1 the invoices and invoice-receipts, line 2 the credit invoices
-- (negative). CreditDebit 1, line 1 (inputs): the expenses, their VAT negative as it is deducted,
-- so the report's total VAT is the VAT to pay. A single row of each (the report repeats the sales
-- block before every inputs row). cSumPatur: amounts without VAT, cSumHayav: taxable amounts
-- before VAT, cSumVat: their VAT. A line's amount (IL.cAmount) in the country's currency, VAT included,
-- after the document's discount: its stored price (its currency, the document's VAT basis) converted.
SELECT -1 AS CreditDebit, 1 AS iLineIndex,
    sum(CASE WHEN IL.cVat = 0 THEN IL.cAmount ELSE 0 END) AS cSumPatur,
    sum(CASE WHEN IL.cVat <> 0 THEN round(IL.cAmount * 100 / (100 + IL.cVat), 2) ELSE 0 END) AS cSumHayav,
    sum(CASE WHEN IL.cVat <> 0 THEN IL.cAmount - round(IL.cAmount * 100 / (100 + IL.cVat), 2) ELSE 0 END) AS cSumVat
FROM InvoiceHeader AS IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.cVat,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE (@bHeadOffice = 1 OR IH.iItemId = @iItemId) AND IH.iHPIndex = @iHPIndex
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd' AND IH.iInvoiceType IN (0, 2)
UNION ALL
SELECT -1, 2,
    sum(CASE WHEN IL.cVat = 0 THEN -abs(IL.cAmount) ELSE 0 END),
    sum(CASE WHEN IL.cVat <> 0 THEN -round(abs(IL.cAmount) * 100 / (100 + IL.cVat), 2) ELSE 0 END),
    sum(CASE WHEN IL.cVat <> 0 THEN -(abs(IL.cAmount) - round(abs(IL.cAmount) * 100 / (100 + IL.cVat), 2)) ELSE 0 END)
FROM InvoiceHeader AS IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.cVat,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE (@bHeadOffice = 1 OR IH.iItemId = @iItemId) AND IH.iHPIndex = @iHPIndex
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd' AND IH.iInvoiceType = 3
UNION ALL
SELECT 1, 1,
    sum(CASE WHEN E.cVat = 0 THEN E.cAmount ELSE 0 END),
    sum(CASE WHEN E.cVat <> 0 THEN E.cAmountNoVat ELSE 0 END),
    -sum(E.cVat)
FROM tblExpenses AS E
WHERE (@bHeadOffice = 1 OR E.iItemId = @iItemId) AND E.iHPIndex = @iHPIndex AND ifnull(E.iParentLineId, 0) = 0
    AND E.dtValue >= '@dtStart' AND E.dtValue < '@dtEnd'
ORDER BY CreditDebit, iLineIndex
~
-- Part 1: not read by these files.
SELECT 0
~
-- Part 2: not read by these files.
SELECT 0
~
-- Part 3: not read by these files.
SELECT 0
~
-- Part 4: the vouchers (tender 5) taken as payment (CData.sXmlRptVouchers), of the same documents;
-- sDetails is "<iVoucherId>-<name>;<number>".
SELECT IT.sDetails, IH.iInvoiceType, IH.iInvoiceId, IH.dtCreated, IT.cAmount
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE (@bHeadOffice = 1 OR IH.iItemId = @iItemId) AND IH.iHPIndex = @iHPIndex
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd' AND IT.iTenderId = 5
ORDER BY IT.sDetails
