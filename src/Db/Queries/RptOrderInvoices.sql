-- RptOrderInvoices part 0: the documents of order @iOrderId of item @iResItemId (invoice item
-- @iInvoiceItemId, every item's at a head office): cInvoices what a document billed (invoices,
-- invoice-receipts, credits), cReciepts what it took in (receipts, invoice-receipts); iStatus 1
-- when an active link (InvoiceJoin) holds it. A document over several orders (its iOrderId 0)
-- comes with what its lines billed to this order (iBaseDocType 100, iBaseDocId the order), each
-- line's price (stored in its currency and the document's VAT basis) in the country's currency with
-- VAT, after the document's discount.
SELECT IH.iItemId, IH.iOrderId, IH.iClientId, C.sFullName AS sClientName, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType,
    CASE WHEN IH.iInvoiceType IN (0, 2, 3) THEN ifnull(OL.cAmount, IH.cAmount) ELSE 0 END AS cInvoices,
    CASE WHEN IH.iInvoiceType IN (1, 2) THEN ifnull(OL.cAmount, IH.cAmount) ELSE 0 END AS cReciepts,
    CASE WHEN EXISTS (SELECT 1 FROM InvoiceJoin AS IJ WHERE IJ.iItemId = IH.iItemId AND IJ.iLineStatus = 1
        AND (IJ.iBaseInvInternalKey = IH.iInvoiceInternalKey OR IJ.iInvInternalKey = IH.iInvoiceInternalKey)) THEN 1 ELSE 0 END AS iStatus,
    IH.dtCreated AS sdtInvoice
FROM InvoiceHeader AS IH
LEFT JOIN Clients AS C ON C.iItemId = (SELECT iParentItemId FROM Items WHERE iItemId = @iResItemId) AND C.iClientId = IH.iClientId
LEFT JOIN (SELECT IL.iItemId, IL.iInvoiceInternalKey, sum(round(IL.cAmount * ifnull(IL.cExchangeRate, 1) * (1 - ifnull(IH.cDiscount, 0) / 100.0) * CASE WHEN IH.bPriceWithNoVat = 1 THEN 1 + ifnull(IL.cVat, 0) / 100.0 ELSE 1 END, 2)) AS cAmount
    FROM InvoiceLines AS IL INNER JOIN InvoiceHeader AS IH ON IH.iItemId = IL.iItemId AND IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
    WHERE IL.iResItemId = @iResItemId AND IL.iBaseDocType = 100 AND IL.iBaseDocId = @iOrderId
    GROUP BY IL.iItemId, IL.iInvoiceInternalKey) AS OL ON IH.iOrderId = 0 AND OL.iItemId = IH.iItemId AND OL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iInvoiceItemId AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId) AND (IH.iOrderId = @iOrderId OR OL.iItemId IS NOT NULL)
ORDER BY IH.dtCreated, IH.iInvoiceInternalKey
~-- RptOrderInvoices part 1: not read by these files.
SELECT 0
~-- RptOrderInvoices part 2: the invoices (type 0) of order @iOrderId of item @iItemId, iStatus 1
-- when a receipt is linked to it (InvoiceJoin), else 0 (eInvoiceStatus.iNONE: not paid yet).
SELECT IH.iInvoiceInternalKey,
    CASE WHEN EXISTS (SELECT 1 FROM InvoiceJoin AS IJ WHERE IJ.iItemId = IH.iItemId AND IJ.iLineStatus = 1
        AND IJ.iBaseInvInternalKey = IH.iInvoiceInternalKey) THEN 1 ELSE 0 END AS iStatus
FROM InvoiceHeader AS IH
WHERE IH.iResItemId = @iItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType = 0
~-- RptOrderInvoices part 3: not read by these files.
SELECT 0
~-- RptOrderInvoices part 4: not read by these files.
SELECT 0
~-- RptOrderInvoices part 5: the lines billed to order @iOrderId of item @iResItemId by the
-- documents of invoice item @iInvoiceItemId (invoices, invoice-receipts, credits; types below 4):
-- cInvoices the line's amount in the country's currency after the document's discount (VAT
-- included; before VAT on a document whose prices are, as its bPriceWithNoVat says, as the line's
-- price is stored), iReservationsLineId the room line it bills.
-- The screen may cut the text from its filter on and put its own, on IH.
SELECT IH.iInvoiceType, IL.iLineId, IL.cAmount * ifnull(IL.cExchangeRate, 1) * (1 - ifnull(IH.cDiscount, 0) / 100.0) AS cInvoices,
    IL.cVat, ifnull(IH.bPriceWithNoVat, 0) AS bPriceWithNoVat, 0 AS bCoupon,
    CASE WHEN IL.iRefType = 1 THEN IL.iRefId ELSE 0 END AS iReservationsLineId,
    ifnull(IL.iCurrency, 0) AS iCurrency, ifnull(IL.cExchangeRate, 1) AS cExchangeRate
FROM InvoiceHeader AS IH
INNER JOIN InvoiceLines AS IL ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iInvoiceItemId AND IH.iResItemId = @iResItemId AND IH.iInvoiceType IN (0, 2, 3)
    -- as in part 0, a document over several orders (its iOrderId 0) by its lines that bill this one
    AND (IH.iOrderId = @iOrderId OR (IH.iOrderId = 0 AND IL.iResItemId = @iResItemId AND IL.iBaseDocType = 100 AND IL.iBaseDocId = @iOrderId))
~-- RptOrderInvoices part 6: what the receipts (type 1) of invoice item @iInvoiceItemId took in for
-- order @iOrderId of item @iResItemId, one row a receipt, in the columns of part 5.
SELECT IH.iInvoiceType, IH.iInvoiceInternalKey AS iLineId, IH.cAmount AS cInvoices, 0 AS cVat, 0 AS bPriceWithNoVat, 0 AS bCoupon,
    0 AS iReservationsLineId, 0 AS iCurrency, 1 AS cExchangeRate
FROM InvoiceHeader AS IH
WHERE IH.iItemId = @iInvoiceItemId AND IH.iResItemId = @iResItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType = 1
