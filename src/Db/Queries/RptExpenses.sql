-- RptExpenses: the expense lines of a period with their type and room (EZResMgr.CData.xmlInvoiceRpt)
SELECT E.iItemId, E.iLineId, E.iParentLineId, ET.sDesc, ET.iExpenseType,
    case when SI.sName is null then '' else SI.sName end || case when RN.sRoomName is null then '' else ' - ' || RN.sRoomName end AS sRoom,
    strftime('%d/%m/%Y', E.dtValue) AS sdtValue, E.cInputAmount, E.cAmountNoVat, E.cVat, E.cAmount,
    case when R.sRemark is null then '' else R.sRemark end AS sRemark
FROM tblExpenses E
    LEFT JOIN ExpensesTypes ET ON ET.iItemId = @iInvoiceItemId AND ET.iExpenseId = E.iExpenseId
    LEFT JOIN SubItems SI ON SI.iItemId = E.iItemId AND SI.iSubItemId = E.iSubItemId
    LEFT JOIN tblSIRoomsNames RN ON RN.iItemId = E.iItemId AND RN.iSubItemId = E.iSubItemId AND RN.iRoomId = E.iRoomId
    LEFT JOIN tblRemarks R ON R.iItemId = E.iItemId AND R.iRefType = 1 AND R.iRefId = E.iLineId
WHERE (@bHeadOffice = 1 OR E.iItemId = @iItemId) AND E.iHPIndex = @iHPIndex
    AND E.dtValue >= @dtStart AND E.dtValue < @dtEnd
ORDER BY E.dtValue, E.iItemId, E.iLineId
