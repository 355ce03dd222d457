-- Part 0: the documents of a Z/X report: the invoice item's (@iItemId) documents of the HP index,
-- of the business item (@iResItemId; every item's at the head office), issued from @dtStart to
-- before @dtEnd (the callers swap that clause for a range of internal keys and add the location).
SELECT IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.dtCreated, IH.cAmount, IH.iCashRegistrNo
FROM InvoiceHeader AS IH
WHERE IH.iItemId = @iItemId AND IH.iHPIndex = @iHPIndex AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
  AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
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
-- Part 4: the payment lines of those documents (@iTenderId one tender, -1 all), coupons and meal
-- allowances aside (parts 6, 7); cAmount in the country's currency.
SELECT IT.iTenderId AS iTenderId, IT.iCurrency, IT.iCardId AS iCardId, IH.iInvoiceInternalKey AS iInvoiceInternalKey, IT.cAmount, IH.iResItemId, IH.bLocationHeadOffice,
       IH.dtCreated, IH.iInvoiceId, IH.iInvoiceType, IT.cExchangeRate, IT.sDetails
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iItemId AND IH.iHPIndex = @iHPIndex AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
  AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
  AND (@iTenderId = -1 OR IT.iTenderId = @iTenderId) AND IT.iTenderId NOT IN (10, 12, 13)
ORDER BY IT.iTenderId, IT.iCurrency, iCardId, IH.iInvoiceInternalKey
~
-- Part 5: not read by these files.
SELECT 0
~
-- Part 6: the coupons taken as payment (tender 10): a line per coupon, its type in iCardId, its
-- number in sDetails; cAmount is the count (1), which dsRptXLines prices from CouponTypes.
SELECT IT.iTenderId AS iTenderId, IT.iCurrency, IT.iCardId AS iCardId, IH.iInvoiceInternalKey AS iInvoiceInternalKey, 1 AS cAmount, IH.iResItemId, IH.bLocationHeadOffice,
       IH.dtCreated, IH.iInvoiceId, IH.iInvoiceType, IT.cExchangeRate, IT.sDetails
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iItemId AND IH.iHPIndex = @iHPIndex AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
  AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
  AND IT.iTenderId = 10
~
-- Part 7: the meal allowances taken as payment: 12 on the reservation's board (the restaurant's
-- own coupon types), 13 on an extra (the head item's); a line per meal, counted as in part 6.
SELECT IT.iTenderId AS iTenderId, IT.iCurrency, IT.iCardId AS iCardId, IH.iInvoiceInternalKey AS iInvoiceInternalKey, 1 AS cAmount, IH.iResItemId, IH.bLocationHeadOffice,
       IH.dtCreated, IH.iInvoiceId, IH.iInvoiceType, IT.cExchangeRate, IT.sDetails
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.iItemId = @iItemId AND IH.iHPIndex = @iHPIndex AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
  AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'
  AND IT.iTenderId IN (12, 13)
