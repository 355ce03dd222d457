-- Expenses per room (RptInExRoom): the item's expense lines (every item's for a head office)
-- valued from @dtStart to before @dtEnd, of one room or of all rooms (@iSubItemId 0).
SELECT E.iSubItemId, E.iLineId, E.iExpenseId, ET.sDesc, ET.iExpenseType, E.dtValue,
    E.cInputAmount, E.cAmountNoVat, E.cVat, E.cAmount, SI.sName AS sSubItemName
FROM tblExpenses AS E
LEFT JOIN ExpensesTypes AS ET ON ET.iItemId = E.iItemId AND ET.iExpenseId = E.iExpenseId
LEFT JOIN SubItems AS SI ON SI.iSubItemId = E.iSubItemId
WHERE (@bHeadOffice = 1 OR E.iItemId = @iItemId)
    AND E.dtValue >= '@dtStart' AND E.dtValue < '@dtEnd'
    AND (@iSubItemId = 0 OR E.iSubItemId = @iSubItemId)
ORDER BY E.iSubItemId, E.dtValue, E.iLineId
