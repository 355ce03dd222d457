-- Part 0: the income lines (CStat2.dsIncomeDetails) of the item's orders (@iItemId) whose lines
-- start from @dtStart to @dtEnd (both days): room lines (iSource 1, @iFillSource bit 1) and their
-- extras (iSource 2, bit 2); @iClientId 0 for every client; cancelled orders only of the kinds asked for.
SELECT R.iItemId, R.iOrderId, 1 AS iSource, R.iLineId, R.cPrice AS cAmount, R.bCoupon, R.cAgent
FROM Reservations AS R
INNER JOIN Orders AS O ON O.iItemId = R.iItemId AND O.iOrderId = R.iOrderId
WHERE R.iItemId = @iItemId AND R.iLineStatus = 1 AND (@iFillSource & 1) = 1
  AND date(R.dtStart) >= @dtStart AND date(R.dtStart) <= @dtEnd
  AND (@iClientId = 0 OR O.iClientId = @iClientId)
  AND (ifnull(O.iCancelType, 0) = 0 OR O.iCancelType = 1 AND @bCancelManual = 1 OR O.iCancelType = 2 AND @bCancelCode = 1
       OR O.iCancelType = 3 AND @bCancelTurist = 1 OR O.iCancelType = 4 AND @bCancelRefused = 1)
UNION ALL
SELECT A.iItemId, A.iOrderId, 2 AS iSource, A.iLineId, A.cPrice AS cAmount, A.bCoupon, 0 AS cAgent
FROM Adds AS A
INNER JOIN Reservations AS R ON R.iItemId = A.iItemId AND R.iLineId = A.iResLineId
INNER JOIN Orders AS O ON O.iItemId = A.iItemId AND O.iOrderId = A.iOrderId
WHERE A.iItemId = @iItemId AND R.iLineStatus = 1 AND (@iFillSource & 2) = 2
  AND date(R.dtStart) >= @dtStart AND date(R.dtStart) <= @dtEnd
  AND (@iClientId = 0 OR O.iClientId = @iClientId)
  AND (ifnull(O.iCancelType, 0) = 0 OR O.iCancelType = 1 AND @bCancelManual = 1 OR O.iCancelType = 2 AND @bCancelCode = 1
       OR O.iCancelType = 3 AND @bCancelTurist = 1 OR O.iCancelType = 4 AND @bCancelRefused = 1)
~
-- Part 1: not read by these files.
SELECT 0
~
-- Part 2: not read by these files.
SELECT 0
~
-- Part 3: not read by these files.
SELECT 0
~
-- Part 4: not read by these files.
SELECT 0
~
-- Part 5: not read by these files.
SELECT 0
~
-- Part 6: not read by these files.
SELECT 0
~
-- Part 7: not read by these files.
SELECT 0
~
-- Part 8: not read by these files.
SELECT 0
~
-- Part 9: not read by these files.
SELECT 0
~
-- Part 10: not read by these files.
SELECT 0
~
-- Part 11: not read by these files.
SELECT 0
~
-- Part 12: not read by these files.
SELECT 0
~
-- Part 13: not read by these files.
SELECT 0
~
-- Part 14: not read by these files.
SELECT 0
~
-- Part 15: not read by these files.
SELECT 0
~
-- Part 16: not read by these files.
SELECT 0
~
-- Part 17: not read by these files.
SELECT 0
~
-- Part 18: not read by these files.
SELECT 0
~
-- Part 19: not read by these files.
SELECT 0
~
-- Part 20: not read by these files.
SELECT 0
~
-- Part 21: not read by these files.
SELECT 0
~
-- Part 22: not read by these files.
SELECT 0
~
-- Part 23: not read by these files.
SELECT 0
~
-- Part 24: not read by these files.
SELECT 0
~
-- Part 25: not read by these files.
SELECT 0
~
-- Part 26: the documents issued on the orders in tmpIncomeDetailed_GroupBy (the order's item is
-- the document's iResItemId): the VAT amount their lines hold (each line's price, stored in its
-- currency and the document's VAT basis, in the country's currency with VAT, after the document's
-- discount), and whether the order's client pays no VAT.
SELECT T.iItemId, T.iOrderId, IH.iInvoiceType, IH.cAmount,
       ifnull((SELECT sum(round(IL.cAmount * ifnull(IL.cExchangeRate, 1) * (1 - ifnull(IH.cDiscount, 0) / 100.0) * CASE WHEN IH.bPriceWithNoVat = 1 THEN 1 + ifnull(IL.cVat, 0) / 100.0 ELSE 1 END, 2) * IL.cVat / (100 + IL.cVat)) FROM InvoiceLines AS IL
               WHERE IL.iItemId = IH.iItemId AND IL.iInvoiceInternalKey = IH.iInvoiceInternalKey), 0) AS cVat,
       ifnull((SELECT C.bNoVat FROM Orders AS O
               INNER JOIN Clients AS C ON C.iItemId = (SELECT iParentItemId FROM Items WHERE iItemId = O.iItemId) AND C.iClientId = O.iClientId
               WHERE O.iItemId = T.iItemId AND O.iOrderId = T.iOrderId), 0) AS bClientNoVat
FROM tmpIncomeDetailed_GroupBy AS T
INNER JOIN InvoiceHeader AS IH ON IH.iResItemId = T.iItemId AND IH.iOrderId = T.iOrderId
