-- Income per room (RptInExRoom): the lines of invoices, invoice-receipts and credit invoices
-- issued from @dtStart to before @dtEnd for the item's reservations (every item's for a head
-- office). A room line (iRefType 1) carries its reservation row's room; any other line comes
-- with room 0, and the code traces an extra (iRefType 2) to its room through Adds.
-- IL.cAmount: a line's amount in the country's currency, VAT included, after the document's discount
-- (its stored price, in its currency and the document's VAT basis, converted).
SELECT CASE WHEN IL.iRefType = 1 AND R.iSubItemId IS NOT NULL THEN R.iSubItemId ELSE 0 END AS iSubItemId,
    IL.iRefType, IH.iResItemId AS iItemId, IH.iOrderId, IL.iRefId, IH.iInvoiceId, IH.dtCreated AS dtInvoice,
    IL.sDesc, IL.iCurrency, IL.cExchangeRate, IL.cAmount,
    ROUND(IL.cAmount * 100 / (100 + IL.cVat), 2) AS cAmountNoVat
FROM InvoiceHeader AS IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.iLineId, L.iRefType, L.iRefId, L.sDesc, L.iCurrency, L.cExchangeRate, L.cVat,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IH.iItemId = IL.iItemId AND IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
LEFT JOIN Reservations AS R ON R.iItemId = IH.iResItemId AND R.iOrderId = IH.iOrderId AND R.iLineType = 0 AND R.iLineId = IL.iRefId
WHERE (@bHeadOffice = 1 OR IH.iResItemId = @iItemId)
    AND IH.iInvoiceType IN (0, 2, 3)
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
    AND (@iSubItemId = 0 OR R.iSubItemId = @iSubItemId)
ORDER BY iSubItemId, IH.dtCreated, IH.iInvoiceId, IL.iLineId
