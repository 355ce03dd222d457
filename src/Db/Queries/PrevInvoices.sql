-- PrevInvoices part 0: the lines of the documents that already billed order @iOrderId of item
-- @iItemId (invoices, invoice-receipts, credits): cAmount1 the line's amount (its price in its
-- currency iCurrency, after the document's discount, before VAT when the document's bPriceWithNoVat
-- says its prices are), iRefType/iRefId the room (1) or extra (2) line it billed; with one room
-- chosen, only that room's lines.
SELECT IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IL.cVat, IL.iRefType, IL.iRefId, IL.cAmount * (1 - ifnull(IH.cDiscount, 0) / 100.0) AS cAmount1,
    ifnull(IL.iCurrency, 0) AS iCurrency, ifnull(IH.bPriceWithNoVat, 0) AS bPriceWithNoVat
FROM InvoiceHeader AS IH
INNER JOIN InvoiceLines AS IL ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iResItemId = @iItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType IN (0, 2, 3)
    /*OneRoomOnly AND IL.iRefType = 1 AND IL.iRefId = @iReservationsLineId OneRoomOnly*/
ORDER BY IH.iInvoiceInternalKey, IL.iLineId
~-- PrevInvoices part 1: as part 0, with the line's room (iRefRoomId), business item and item sold.
SELECT IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IL.cVat, IL.iRefType, IL.iRefId, IL.cAmount * (1 - ifnull(IH.cDiscount, 0) / 100.0) AS cAmount1,
    ifnull(IL.iCurrency, 0) AS iCurrency, ifnull(IH.bPriceWithNoVat, 0) AS bPriceWithNoVat,
    0 AS iRefRoomId, IH.iResItemId, IL.iItemInternalKey
FROM InvoiceHeader AS IH
INNER JOIN InvoiceLines AS IL ON IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iResItemId = @iItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType IN (0, 2, 3)
    /*OneRoomOnly AND IL.iRefType = 1 AND IL.iRefId = @iReservationsLineId OneRoomOnly*/
ORDER BY IH.iInvoiceInternalKey, IL.iLineId
~-- PrevInvoices part 2: not read by these files.
SELECT 0
~-- PrevInvoices part 3: the receipts (type 1) and credit notes (type 3) of order @iOrderId of item
-- @iItemId, in the columns of part 1 (the document's amount on one row).
SELECT IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, 0 AS cVat, 0 AS iRefType, 0 AS iRefId, IH.cAmount AS cAmount1,
    0 AS iCurrency, 0 AS bPriceWithNoVat,
    0 AS iRefRoomId, IH.iResItemId, 0 AS iItemInternalKey
FROM InvoiceHeader AS IH
WHERE IH.iResItemId = @iItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType IN (1, 3)
ORDER BY IH.iInvoiceInternalKey
