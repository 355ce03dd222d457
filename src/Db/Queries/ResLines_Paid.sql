-- ResLines_Paid part 0: not read by these files.
SELECT 0
~-- ResLines_Paid part 1: not read by these files.
SELECT 0
~-- ResLines_Paid part 2: not read by these files.
SELECT 0
~-- ResLines_Paid part 3: not read by these files.
SELECT 0
~-- ResLines_Paid part 4: not read by these files.
SELECT 0
~-- ResLines_Paid part 5: not read by these files.
SELECT 0
~-- ResLines_Paid part 6: not read by these files.
SELECT 0
~-- ResLines_Paid part 7: not read by these files.
SELECT 0
~-- ResLines_Paid part 8: not read by these files.
SELECT 0
~-- ResLines_Paid part 9: not read by these files.
SELECT 0
~-- ResLines_Paid part 10: not read by these files.
SELECT 0
~-- ResLines_Paid part 11: what the invoice-receipts (type 2) of order @iOrderId of item @iItemId took in
-- (their payment rows); the screen's receipts mode adds the receipts (RptOrderInvoices part 6).
SELECT IFNULL(SUM(IT.cAmount), 0)
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iResItemId = @iItemId AND IH.iOrderId = @iOrderId AND IH.iInvoiceType = 2
