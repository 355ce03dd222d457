-- Part 0: the payment lines of a deposit (@iItemId: the invoice item, @iDepositId).
select DL.iLineId, IT.iTenderId, IT.iCurrency, IT.cAmount, IT.sDetails, IT.dtValue, IH.iInvoiceType, IH.iInvoiceId
from DepositLines DL
inner join InvoiceTender IT on IT.iItemId = DL.iItemId and IT.iLineId = DL.iInvoiceTenderLineId
inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
where DL.iItemId = @iItemId and DL.iDepositId = @iDepositId
order by DL.iLineId
~
-- Part 1: cash (1) and cheque (2) payment lines of the invoice item not deposited yet, by tender and currency.
-- The business item's own documents, or all items' for a head office or self bookkeeping; issued up to today.
select IT.iLineId, IT.iTenderId, IT.iCurrency, round(IT.cAmount * 1.0 / IT.cExchangeRate, 2) as cAmount, IT.sDetails,
    coalesce(IT.dtValue, IH.dtCreated) as dtValue, IH.iInvoiceType, IH.iInvoiceId,
    C.sCurrencySymbol, C.sShortDesc as sCurrencyShortDesc
from InvoiceTender IT
inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
left join Currencies C on C.iItemId = @iItemId and C.iCurrencyId = IT.iCurrency
where IT.iItemId = @iInvoiceItemId
    and IT.iTenderId in (1, 2)
    and IH.iHPIndex = @iHPIndex
    and IH.bLocationHeadOffice = @bLocationHeadOffice
    and (@bHeadOffice = 1 or @bSelfBookkeeping = 1 or IH.iResItemId = @iItemId)
    and date(IH.dtCreated) <= '@dtToday'
    and not exists (select 1 from DepositLines DL where DL.iItemId = IT.iItemId and DL.iInvoiceTenderLineId = IT.iLineId)
order by IT.iTenderId, IT.iCurrency, coalesce(IT.dtValue, IH.dtCreated), IT.iLineId
