-- Part 0: the monthly payments due from @dtStart to @dtEnd (inclusive) of the long stays of the
-- business item (@iItemId; every item's at the head office), by date (CData.dsMonthlyPayments).
-- A payment falls iPaymentIndex months after its room line's start, on the 1st of that month
-- (-1: once, at the start). cAmountAfterCPI: linked to the CPI (room lines always, extras when
-- their price list says bCPI) when the current CPI (@cCurrCPI) is above the order's base CPI.
-- The code puts the apartment filter after its only upper-case where, and opens the owner filter's comment.
SELECT MP.iItemId, MP.iOrderId, R.iSubItemId, R.iRoomId, RN.sRoomName, RN.iPropertyOwnerClientId,
    O.iClientId, C.sFullName AS sClientName, MP.iRefType, MP.iRefId, ifnull(A.sDesc, S.sName) AS sLineDesc,
    MP.iPaymentIndex,
    CASE WHEN MP.iPaymentIndex > 0 THEN date(R.dtStart, 'start of month', '+' || MP.iPaymentIndex || ' months')
        ELSE date(R.dtStart) END AS dtPayment,
    MP.cAmount,
    CASE WHEN ifnull(O.cCPI, 0) > 0 AND @cCurrCPI > O.cCPI AND (MP.iRefType = 1 OR ifnull(EP.bCPI, 0) = 1)
        THEN round(MP.cAmount * @cCurrCPI / O.cCPI, 2) ELSE MP.cAmount END AS cAmountAfterCPI,
    ifnull(IH.iInvoiceId, 0) AS iInvoiceId
FROM ResMonthlyPayments AS MP
INNER JOIN Orders AS O ON O.iItemId = MP.iItemId AND O.iOrderId = MP.iOrderId
LEFT JOIN Adds AS A ON MP.iRefType = 2 AND A.iItemId = MP.iItemId AND A.iLineId = MP.iRefId
INNER JOIN Reservations AS R ON R.iItemId = MP.iItemId AND R.iLineId = CASE WHEN MP.iRefType = 2 THEN A.iResLineId ELSE MP.iRefId END
LEFT JOIN SubItems AS S ON S.iSubItemId = R.iSubItemId
LEFT JOIN tblSIRoomsNames AS RN ON RN.iItemId = R.iItemId AND RN.iSubItemId = R.iSubItemId AND RN.iRoomId = R.iRoomId
LEFT JOIN ItemExtrasPriceList AS EP ON EP.iItemId = A.iItemId AND EP.iExtraId = A.iExtraId
LEFT JOIN Clients AS C ON C.iItemId = (SELECT I.iParentItemId from Items AS I where I.iItemId = MP.iItemId) AND C.iClientId = O.iClientId
LEFT JOIN InvoiceHeader AS IH ON IH.iItemId = (SELECT I.iInvoiceItemId from Items AS I where I.iItemId = MP.iItemId)
    AND IH.iInvoiceInternalKey = MP.iInvoiceInternalKey
WHERE (@bHeadOffice = 1 OR MP.iItemId = @iItemId)
    AND dtPayment >= '@dtStart' AND dtPayment <= '@dtEnd'
    /*FilterByPropOwner AND RN.iPropertyOwnerClientId = @iPropertyOwnerClientId FilterByPropOwner*/
ORDER BY dtPayment, MP.iOrderId, MP.iRefType, MP.iRefId
~
-- Part 1: not read by these files.
SELECT 0
~
-- Part 2: not read by these files.
SELECT 0
~
-- Part 3: the monthly payments of an order (@iOrderId; 0: every order) of the business item, by
-- order, line and month (CData.xmlResMonthlyPaymentsBalance): sValue the amount, cBaseCPI the
-- order's base CPI, bCPI whether an extra's payments are linked to the CPI, iInvoiceId the
-- invoice that billed it (0: none).
SELECT MP.iPaymentIndex, R.dtStart, MP.iOrderId, MP.iItemId, R.iLineId AS iReservationsLineId,
    ifnull(A.iLineId, 0) AS iAddsLineId, MP.iRefType, MP.cAmount AS sValue, ifnull(IH.iInvoiceId, 0) AS iInvoiceId,
    O.iClientId, C.sFullName AS sClientName, ifnull(A.sDesc, S.sName) AS sLineDesc,
    ifnull(EP.bCPI, 0) AS bCPI, ifnull(O.cCPI, 0) AS cBaseCPI
FROM ResMonthlyPayments AS MP
INNER JOIN Orders AS O ON O.iItemId = MP.iItemId AND O.iOrderId = MP.iOrderId
LEFT JOIN Adds AS A ON MP.iRefType = 2 AND A.iItemId = MP.iItemId AND A.iLineId = MP.iRefId
INNER JOIN Reservations AS R ON R.iItemId = MP.iItemId AND R.iLineId = CASE WHEN MP.iRefType = 2 THEN A.iResLineId ELSE MP.iRefId END
LEFT JOIN SubItems AS S ON S.iSubItemId = R.iSubItemId
LEFT JOIN ItemExtrasPriceList AS EP ON EP.iItemId = A.iItemId AND EP.iExtraId = A.iExtraId
LEFT JOIN Clients AS C ON C.iItemId = (SELECT I.iParentItemId from Items AS I where I.iItemId = MP.iItemId) AND C.iClientId = O.iClientId
LEFT JOIN InvoiceHeader AS IH ON IH.iItemId = (SELECT I.iInvoiceItemId from Items AS I where I.iItemId = MP.iItemId)
    AND IH.iInvoiceInternalKey = MP.iInvoiceInternalKey
WHERE MP.iItemId = @iItemId AND (@iOrderId = 0 OR MP.iOrderId = @iOrderId)
ORDER BY MP.iOrderId, MP.iRefType, MP.iRefId, MP.iPaymentIndex
~
-- Part 4: not read by these files.
SELECT 0
~
-- Part 5: not read by these files.
SELECT 0
~
-- Part 6: the monthly payments due from @dtStart to @dtEnd (inclusive) per apartment, for its
-- management (CData.dsMonthlyPayments_AptMng): count, amount, amount after the CPI (as in part 0)
-- and the part already billed.
SELECT MP.iItemId, R.iSubItemId, R.iRoomId, RN.sRoomName, RN.iPropertyOwnerClientId, count(*) AS iPayments,
    sum(MP.cAmount) AS cAmount,
    sum(CASE WHEN ifnull(O.cCPI, 0) > 0 AND @cCurrCPI > O.cCPI AND (MP.iRefType = 1 OR ifnull(EP.bCPI, 0) = 1)
        THEN round(MP.cAmount * @cCurrCPI / O.cCPI, 2) ELSE MP.cAmount END) AS cAmountAfterCPI,
    sum(CASE WHEN MP.iInvoiceInternalKey > 0 THEN MP.cAmount ELSE 0 END) AS cBilled
FROM ResMonthlyPayments AS MP
INNER JOIN Orders AS O ON O.iItemId = MP.iItemId AND O.iOrderId = MP.iOrderId
LEFT JOIN Adds AS A ON MP.iRefType = 2 AND A.iItemId = MP.iItemId AND A.iLineId = MP.iRefId
INNER JOIN Reservations AS R ON R.iItemId = MP.iItemId AND R.iLineId = CASE WHEN MP.iRefType = 2 THEN A.iResLineId ELSE MP.iRefId END
LEFT JOIN tblSIRoomsNames AS RN ON RN.iItemId = R.iItemId AND RN.iSubItemId = R.iSubItemId AND RN.iRoomId = R.iRoomId
LEFT JOIN ItemExtrasPriceList AS EP ON EP.iItemId = A.iItemId AND EP.iExtraId = A.iExtraId
WHERE (@bHeadOffice = 1 OR MP.iItemId = @iItemId)
    AND CASE WHEN MP.iPaymentIndex > 0 THEN date(R.dtStart, 'start of month', '+' || MP.iPaymentIndex || ' months')
        ELSE date(R.dtStart) END BETWEEN '@dtStart' AND '@dtEnd'
GROUP BY MP.iItemId, R.iSubItemId, R.iRoomId
ORDER BY MP.iItemId, R.iSubItemId, R.iRoomId
