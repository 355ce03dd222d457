-- Bills report (BillsRpt): the bills of one type dated from @dtStart to before @dtEnd, with the
-- room of the reservation each is charged to.
SELECT B.iLineId, B.iOrderId, B.dtBill, B.sBillNo, B.sDesc, B.cAmount,
    (SELECT SI.sName FROM Reservations AS R INNER JOIN SubItems AS SI ON SI.iSubItemId = R.iSubItemId
     WHERE R.iItemId = B.iItemId AND R.iOrderId = B.iOrderId AND R.iLineType = 0 AND R.iLineStatus = 1
     ORDER BY R.iLineId LIMIT 1) AS sSubItemName
FROM bills AS B
WHERE B.iItemId = @iItemId AND B.iBillId = @iBillId
    AND B.dtBill >= '@dtStart' AND B.dtBill < '@dtEnd'
ORDER BY B.dtBill, B.iLineId
