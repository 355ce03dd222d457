-- Misc part 0: not used by frmExpenses
SELECT 0
~-- Misc part 1: not used by frmExpenses
SELECT 0
~-- Misc part 2: not used by frmExpenses
SELECT 0
~-- Misc part 3: not used by frmExpenses
SELECT 0
~-- Misc part 4: not used by frmExpenses
SELECT 0
~-- Misc part 5: not used by frmExpenses
SELECT 0
~-- Misc part 6: not used by frmExpenses
SELECT 0
~-- Misc part 7: not used by frmExpenses
SELECT 0
~-- Misc part 8: the expense lines (tblExpenses) of a period, parents and depreciation years alike (CExpenseLinesList.LoadFromDB)
SELECT iItemId, iHPIndex, iLineId,
    case when iSubItemId is null then 0 else iSubItemId end as iSubItemId,
    case when iRoomId is null then 0 else iRoomId end as iRoomId,
    case when iParentLineId is null then 0 else iParentLineId end as iParentLineId,
    iExpenseId, dtCreated, dtValue, bHasChilds, cInputAmount, cAmountNoVat, cVat, cAmount
FROM tblExpenses
WHERE (@bHeadOffice = 1 OR iItemId = @iItemId) AND iHPIndex = @iHPIndex
    AND dtValue >= '@dtStart' AND dtValue < '@dtEnd'
ORDER BY dtValue, iItemId, iLineId
~-- Misc part 9: not read by these files.
SELECT 0
~-- Misc part 10: not read by these files.
SELECT 0
~-- Misc part 11: not read by these files.
SELECT 0
~-- Misc part 12: not read by these files.
SELECT 0
~-- Misc part 13: not read by these files.
SELECT 0
~-- Misc part 14: not read by these files.
SELECT 0
~-- Misc part 15: not read by these files.
SELECT 0
~-- Misc part 16: not read by these files.
SELECT 0
~-- Misc part 17: the lines of an order (@iItemId, @iOrderId; @iLineType -1 all), each room line
-- with its extras, in line order (CReports.xmlResLines_AsIs).
SELECT R.iLineId AS iResLineId, R.iLineType, R.iSubItemId, S.sName AS sSubItemName, R.dtStart, R.dtEnd, R.cPrice,
       A.iLineId AS iAddLineId, A.sDesc AS sAddDesc, A.cPrice AS cAddPrice
FROM Reservations AS R
LEFT JOIN SubItems AS S ON S.iSubItemId = R.iSubItemId
LEFT JOIN Adds AS A ON A.iItemId = R.iItemId AND A.iResLineId = R.iLineId
WHERE R.iItemId = @iItemId AND R.iOrderId = @iOrderId AND (@iLineType = -1 OR R.iLineType = @iLineType) AND R.iLineStatus = 1
ORDER BY R.iLineId, A.iLineId
~-- Misc part 18: not read by these files.
SELECT 0
~-- Misc part 19: not read by these files.
SELECT 0
~-- Misc part 20: the documents issued since @dtDate with 1 in iCount when they have payment
-- lines, else 0 (InvoiceHeader.bHasTenderLines; CData.Calc_bHasTenderLines).
SELECT IH.iItemId, IH.iInvoiceInternalKey,
    CASE WHEN EXISTS (SELECT 1 FROM InvoiceTender AS IT WHERE IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey) THEN 1 ELSE 0 END AS iCount
FROM InvoiceHeader AS IH
WHERE IH.dtCreated >= '@dtDate'
