-- Part 0: the documents of the invoice item (@iInvoiceItemId) issued from @dtStart to before
-- @dtEnd (yyyy-MM-dd, or dd/MM/yyyy), of the business item (@iResItemId; every item's for a head
-- office); @iClientId, @iInvoiceType, @iInvoiceId, @iOrderId: 0 (-1 for the type) for all.
-- cReciepts: what the document took in (its payment lines, else its amount). iStatus is set by part 1.
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iClientId, C.sFullName AS sClientName,
    IH.cAmount,
    ifnull((SELECT sum(IT.cAmount) FROM InvoiceTender AS IT WHERE IT.iItemId = IH.iItemId AND IT.iInvoiceInternalKey = IH.iInvoiceInternalKey), IH.cAmount) AS cReciepts,
    IH.dtCreated AS sdtInvoice, 0 AS iStatus
FROM InvoiceHeader AS IH
LEFT JOIN Clients AS C ON C.iItemId = (SELECT iParentItemId FROM Items WHERE iItemId = @iResItemId) AND C.iClientId = IH.iClientId
WHERE IH.iItemId = @iInvoiceItemId AND IH.iHPIndex = @iHPIndex
    AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
    AND (@iClientId = 0 OR IH.iClientId = @iClientId)
    AND (@iInvoiceType = -1 OR IH.iInvoiceType = @iInvoiceType)
    AND (@iInvoiceId = 0 OR IH.iInvoiceId = @iInvoiceId)
    AND (@iOrderId = 0 OR IH.iOrderId = @iOrderId)
    AND IH.dtCreated >= CASE WHEN '@dtStart' LIKE '__/__/____' THEN substr('@dtStart', 7, 4) || '-' || substr('@dtStart', 4, 2) || '-' || substr('@dtStart', 1, 2) ELSE '@dtStart' END
    AND IH.dtCreated < CASE WHEN '@dtEnd' LIKE '__/__/____' THEN substr('@dtEnd', 7, 4) || '-' || substr('@dtEnd', 4, 2) || '-' || substr('@dtEnd', 1, 2) ELSE '@dtEnd' END
ORDER BY IH.dtCreated, IH.iInvoiceInternalKey
~
-- Part 1: the same documents in the same order with their status: 1 when an active link
-- (InvoiceJoin) holds the document on either side, else 0 (open).
SELECT IH.iInvoiceInternalKey,
    CASE WHEN EXISTS (SELECT 1 FROM InvoiceJoin AS IJ WHERE IJ.iItemId = IH.iItemId AND IJ.iLineStatus = 1
        AND (IJ.iBaseInvInternalKey = IH.iInvoiceInternalKey OR IJ.iInvInternalKey = IH.iInvoiceInternalKey)) THEN 1 ELSE 0 END AS iStatus
FROM InvoiceHeader AS IH
WHERE IH.iItemId = @iInvoiceItemId AND IH.iHPIndex = @iHPIndex
    AND (@bHeadOffice = 1 OR IH.iResItemId = @iResItemId)
    AND (@iClientId = 0 OR IH.iClientId = @iClientId)
    AND (@iInvoiceType = -1 OR IH.iInvoiceType = @iInvoiceType)
    AND (@iInvoiceId = 0 OR IH.iInvoiceId = @iInvoiceId)
    AND (@iOrderId = 0 OR IH.iOrderId = @iOrderId)
    AND IH.dtCreated >= CASE WHEN '@dtStart' LIKE '__/__/____' THEN substr('@dtStart', 7, 4) || '-' || substr('@dtStart', 4, 2) || '-' || substr('@dtStart', 1, 2) ELSE '@dtStart' END
    AND IH.dtCreated < CASE WHEN '@dtEnd' LIKE '__/__/____' THEN substr('@dtEnd', 7, 4) || '-' || substr('@dtEnd', 4, 2) || '-' || substr('@dtEnd', 1, 2) ELSE '@dtEnd' END
ORDER BY IH.dtCreated, IH.iInvoiceInternalKey
