-- Part 0: not read by these files.
SELECT 0
~
-- Part 1: not read by these files.
SELECT 0
~
-- Part 2: not read by these files.
SELECT 0
~
-- Part 3: the restaurant statistics' lines (CData.dsRptRestuarantStatistics): the items sold on the
-- invoices, invoice-receipts and credit invoices of the business item (@iItemId; every item's at
-- the head office) and HP index, from @dtStart to before @dtEnd, with the item's sub-department.
-- A meal given in the board price (amount 0) counts at its configured price per meal: the code
-- rewrites the "then 0" of its placeholder key (-1 to -4) to the item and price. Ends in its
-- WHERE clause, which the code extends by the item or sub-department filter.
-- IL.cAmount: a line's amount in the country's currency, VAT included, after the document's discount
-- (its stored price, in its currency and the document's VAT basis, converted).
SELECT IH.iResItemId AS iItemId, IH.iInvoiceId, IH.iInvoiceType, IH.dtCreated, IL.iItemInternalKey,
    ifnull(EX.sDesc, IL.sDesc) AS sItemName, ifnull(EX.iSubDeptId, 0) AS iSubDeptId, D.sDesc AS sSubDeptName, IL.iQty,
    IL.cAmount + IL.iQty * CASE
        when IL.cAmount = 0 and IL.iItemInternalKey = -1 then 0
        when IL.cAmount = 0 and IL.iItemInternalKey = -2 then 0
        when IL.cAmount = 0 and IL.iItemInternalKey = -3 then 0
        when IL.cAmount = 0 and IL.iItemInternalKey = -4 then 0
        ELSE 0 END AS cAmount
FROM InvoiceHeader AS IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.iItemInternalKey, L.sDesc, L.iQty,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
LEFT JOIN Extras AS EX ON EX.iItemId = IH.iResItemId AND EX.iExtraId = IL.iItemInternalKey
LEFT JOIN Departments AS D ON D.iItemId = EX.iItemId AND D.iDepartmentId = EX.iSubDeptId
WHERE (@bHeadOffice = 1 OR IH.iResItemId = @iItemId) AND IH.iHPIndex = @iHPIndex
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
    AND IH.iInvoiceType IN (0, 2, 3) AND IL.iItemInternalKey > 0
~
-- Part 4: the quantities and amounts sold per item (CData.dsRptRestuarantStatistics_Qty), of the
-- same documents, most sold first.
SELECT IL.iItemInternalKey, ifnull(EX.sDesc, max(IL.sDesc)) AS sItemName, sum(IL.iQty) AS iQty, sum(IL.cAmount) AS cAmount
FROM InvoiceHeader AS IH
INNER JOIN (SELECT L.iItemId, L.iInvoiceInternalKey, L.iItemInternalKey, L.sDesc, L.iQty,
        round(L.cAmount * ifnull(L.cExchangeRate, 1) * (1 - ifnull(H.cDiscount, 0) / 100.0) * CASE WHEN H.bPriceWithNoVat = 1 THEN 1 + ifnull(L.cVat, 0) / 100.0 ELSE 1 END, 2) AS cAmount
    FROM InvoiceLines AS L INNER JOIN InvoiceHeader AS H ON H.iItemId = L.iItemId AND H.iInvoiceInternalKey = L.iInvoiceInternalKey) AS IL
    ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
LEFT JOIN Extras AS EX ON EX.iItemId = IH.iResItemId AND EX.iExtraId = IL.iItemInternalKey
WHERE (@bHeadOffice = 1 OR IH.iResItemId = @iItemId) AND IH.iHPIndex = @iHPIndex
    AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
    AND IH.iInvoiceType IN (0, 2, 3) AND IL.iItemInternalKey > 0
GROUP BY IL.iItemInternalKey
ORDER BY iQty DESC, IL.iItemInternalKey
