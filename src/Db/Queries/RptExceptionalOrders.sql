-- The orders (@iItemId; every item's at the head office) whose stay starts (by receipt: which were
-- taken, the callers swap O.dtStart for O.dtCreated) from @dtStart to before @dtEnd and whose
-- discount passes @cDiscountPercent (a fraction: 0.2 is 20%) of their price; @iClientId, @iOrderId
-- 0 and @iLineType -1 for all. The first column is the order's id.
SELECT O.iOrderId, O.iItemId, O.iClientId, C.sFullName AS sClientName, dtStart, dtEnd, O.cPrice, O.cDiscount,
       round(O.cDiscount * 100.0 / O.cPrice, 2) AS cDiscountPercent
FROM Orders AS O
LEFT JOIN Clients AS C ON C.iItemId = (SELECT iParentItemId FROM Items WHERE iItemId = O.iItemId) AND C.iClientId = O.iClientId
WHERE (@bHeadOffice = 1 OR O.iItemId = @iItemId) AND O.dtStart >= '@dtStart' AND O.dtStart < '@dtEnd'
  AND (@iClientId = 0 OR O.iClientId = @iClientId) AND (@iOrderId = 0 OR O.iOrderId = @iOrderId)
  AND (@iLineType = -1 OR O.iLineType = @iLineType)
  AND O.cPrice > 0 AND O.cDiscount > O.cPrice * @cDiscountPercent
ORDER BY O.iOrderId
