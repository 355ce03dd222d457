-- Part 0: the clerk's payment lines (cash, cheque, credit card) since @dtMin that no active
-- register closing report holds yet, by currency and tender. At the head office only the lines
-- taken at this station's location.
SELECT IT.iCurrency, IT.iTenderId, C.sCurrencySymbol, C.sShortDesc AS sCurrencyShortDesc, IT.iLineId,
       IH.iInvoiceType, IH.iInvoiceId, IT.cAmount, IH.dtCreated
FROM InvoiceHeader AS IH
INNER JOIN InvoiceTender AS IT ON IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
LEFT JOIN Currencies AS C ON C.iItemId = @iItemId AND C.iCurrencyId = IT.iCurrency
WHERE IH.iItemId = @iInvoiceItemId AND IH.iHPIndex = @iHPIndex AND IH.iClerkId = @iClerkId
  AND IH.dtCreated >= '@dtMin' AND IT.iTenderId BETWEEN 1 AND 3
  AND (@bHeadOffice = 0 OR ifnull(IH.bLocationHeadOffice, 0) = @bLocationHeadOffice)
  AND NOT EXISTS (SELECT 1 FROM KupaRptLines AS KL
                  INNER JOIN KupaRptHeader AS KH ON KH.iItemId = KL.iItemId AND KH.iKupaId = KL.iKupaId
                  WHERE KH.bActive = 1 AND KL.iItemId = IT.iItemId AND KL.iInvoiceTenderLineId = IT.iLineId)
ORDER BY IT.iCurrency, IT.iTenderId, IH.dtCreated, IT.iLineId
~
-- Part 1: a report's header with the clerk's name.
SELECT KH.iItemId, KH.iKupaId, KH.iClerkId, KH.dtCreated, KH.bActive, U.sFullName
FROM KupaRptHeader AS KH
LEFT JOIN Users AS U ON U.iUserId = KH.iClerkId
WHERE KH.iItemId = @iItemId AND KH.iKupaId = @iKupaId
~
-- Part 2: a report's payment lines, by tender and currency.
SELECT IT.iTenderId, IT.iCurrency, C.sCurrencySymbol, C.sShortDesc AS sCurrencyShortDesc,
       IH.iInvoiceType, IH.iInvoiceId, IH.dtCreated AS dtValue, IT.cAmount
FROM KupaRptLines AS KL
INNER JOIN InvoiceTender AS IT ON IT.iItemId = KL.iItemId AND IT.iLineId = KL.iInvoiceTenderLineId
INNER JOIN InvoiceHeader AS IH ON IH.iItemId = IT.iItemId AND IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
LEFT JOIN Currencies AS C ON C.iItemId = KL.iItemId AND C.iCurrencyId = IT.iCurrency
WHERE KL.iItemId = @iItemId AND KL.iKupaId = @iKupaId AND IH.iHPIndex = @iHPIndex
ORDER BY IT.iTenderId, IT.iCurrency, IH.dtCreated, IT.iLineId
