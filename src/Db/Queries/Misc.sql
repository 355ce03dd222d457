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
