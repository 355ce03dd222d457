-- Revenue lines per document of the item: part 0 by dates (@dtStart, @dtEnd exclusive), part 1 by
-- internal keys (@iMinInvoiceInternalKey, @iMaxInvoiceInternalKey inclusive). 0 in @iCashRegNo,
-- @iResItemId, @iExtraId: all. Credit invoices count negative.
-- IL.cAmount: a line's amount in the country's currency, VAT included, after the document's discount
-- (its stored price, in its currency and the document's VAT basis, converted).
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.dtCreated, IL.iLineId, IL.sDesc,
    IL.iItemInternalKey, IL.iQty, IL.iCurrency, IL.cExchangeRate,
    CASE WHEN IH.iInvoiceType = 3 THEN -abs(IL.cAmount) ELSE IL.cAmount END AS cAmount,
    round(CASE WHEN IH.iInvoiceType = 3 THEN -abs(IL.cAmount) ELSE IL.cAmount END / (1 + ifnull(IL.cVat, 0) / 100.0), 2) AS cAmountNoVat
FROM InvoiceHeader IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.iLineId, L.sDesc, L.iItemInternalKey, L.iQty, L.iCurrency, L.cExchangeRate, L.cVat,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iItemId AND IH.iInvoiceType IN (0, 2, 3)
    AND IH.dtCreated >= @dtStart AND IH.dtCreated < @dtEnd
    AND (@iCashRegNo = 0 OR IH.iCashRegistrNo = @iCashRegNo)
    AND (@iResItemId = 0 OR IH.iResItemId = @iResItemId)
    AND (@iExtraId = 0 OR IL.iItemInternalKey = @iExtraId)
ORDER BY IH.iInvoiceInternalKey, IL.iLineId
~
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.dtCreated, IL.iLineId, IL.sDesc,
    IL.iItemInternalKey, IL.iQty, IL.iCurrency, IL.cExchangeRate,
    CASE WHEN IH.iInvoiceType = 3 THEN -abs(IL.cAmount) ELSE IL.cAmount END AS cAmount,
    round(CASE WHEN IH.iInvoiceType = 3 THEN -abs(IL.cAmount) ELSE IL.cAmount END / (1 + ifnull(IL.cVat, 0) / 100.0), 2) AS cAmountNoVat
FROM InvoiceHeader IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.iLineId, L.sDesc, L.iItemInternalKey, L.iQty, L.iCurrency, L.cExchangeRate, L.cVat,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iItemId AND IH.iInvoiceType IN (0, 2, 3)
    AND IH.iInvoiceInternalKey BETWEEN @iMinInvoiceInternalKey AND @iMaxInvoiceInternalKey
    AND (@iCashRegNo = 0 OR IH.iCashRegistrNo = @iCashRegNo)
    AND (@iResItemId = 0 OR IH.iResItemId = @iResItemId)
    AND (@iExtraId = 0 OR IL.iItemInternalKey = @iExtraId)
ORDER BY IH.iInvoiceInternalKey, IL.iLineId
