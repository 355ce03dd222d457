-- OrderInvoice_Client part 0: not read by these files.
SELECT 0
~-- OrderInvoice_Client part 1: not read by these files.
SELECT 0
~-- OrderInvoice_Client part 2: not read by these files.
SELECT 0
~-- OrderInvoice_Client part 3: not read by these files.
SELECT 0
~-- OrderInvoice_Client part 4: the open, unpaid, not cancelled orders of client @iClientId (as the
-- guest or the payer) of item @iItemId (every item's at a head office, @bHeadOffice = 1) whose stay
-- starts after @dtMinInvoiceCreated (yyyy-MM-dd), by their start (frmInvoice.GetUnpaidOrders).
SELECT O.iItemId, O.iOrderId, O.iCurrency, O.bPriceWithNoVat, O.dtStart
FROM Orders AS O
WHERE O.iLineType = 0 AND O.iStatus = 1 AND O.bPaid = 0 AND O.iCancelType = 0
    AND (@bHeadOffice = 1 OR O.iItemId = @iItemId)
    AND (O.iClientId = @iClientId OR O.iPayClientId = @iClientId)
    AND O.dtStart >= '@dtMinInvoiceCreated'
ORDER BY O.dtStart, O.iOrderId
