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
~
-- Part 2: not read by these files.
SELECT 0
~
-- Parts 3-7: the deposits reconciliation (CData.xmlRptRecieptsDeposits) of the invoice item
-- (@iInvoiceItemId) and HP index, the business item's (@iResItemId; every item's at the head
-- office), from @dtStart to before @dtEnd. Payment lines are cash (1), cheques (2) and vouchers (5),
-- their cAmount in their own currency.
-- Part 3: the last deposit made before @dtStart, 0 when none.
select ifnull(max(DH.iDepositId), 0)
from DepositHeader DH
where DH.iItemId = @iInvoiceItemId and DH.iHPIndex = @iHPIndex
    and (@bHeadOffice = 1 or DH.iResItemId = @iResItemId)
    and DH.dtDate < '@dtStart'
~
-- Part 4: the opening balance: payment lines taken from @dtRptMin to before @dtStart and not in a
-- deposit up to the last one before @dtStart (@iDepositId, part 3).
select IT.iTenderId, IT.iCurrency, round(IT.cAmount * 1.0 / IT.cExchangeRate, 2) as cAmount
from InvoiceTender IT
inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
where IT.iItemId = @iInvoiceItemId and IT.iTenderId in (1, 2, 5)
    and IH.iHPIndex = @iHPIndex and (@bHeadOffice = 1 or IH.iResItemId = @iResItemId)
    and IH.dtCreated >= '@dtRptMin' and IH.dtCreated < '@dtStart'
    and not exists (select 1 from DepositLines DL where DL.iItemId = IT.iItemId and DL.iInvoiceTenderLineId = IT.iLineId
        and DL.iDepositId <= @iDepositId)
~
-- Part 5: the deposits made from @dtStart to before @dtEnd, by date.
select DH.iDepositId, DH.dtDate
from DepositHeader DH
where DH.iItemId = @iInvoiceItemId and DH.iHPIndex = @iHPIndex
    and (@bHeadOffice = 1 or DH.iResItemId = @iResItemId)
    and DH.dtDate >= '@dtStart' and DH.dtDate < '@dtEnd'
order by DH.dtDate, DH.iDepositId
~
-- Part 6: the payment lines taken from @dtStart to before @dtEnd, by date, with the deposit
-- holding each (0: none yet).
select IT.iTenderId, IT.iCurrency, round(IT.cAmount * 1.0 / IT.cExchangeRate, 2) as cAmount, IH.dtCreated,
    IH.iInvoiceType, IH.iInvoiceId,
    ifnull((select DL.iDepositId from DepositLines DL where DL.iItemId = IT.iItemId and DL.iInvoiceTenderLineId = IT.iLineId), 0) as iDepositId
from InvoiceTender IT
inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
where IT.iItemId = @iInvoiceItemId and IT.iTenderId in (1, 2, 5)
    and IH.iHPIndex = @iHPIndex and (@bHeadOffice = 1 or IH.iResItemId = @iResItemId)
    and IH.dtCreated >= '@dtStart' and IH.dtCreated < '@dtEnd'
order by IH.dtCreated, IT.iLineId
~
-- Part 7: the payment lines in deposit @iDepositId.
select IT.iTenderId, IT.iCurrency, round(IT.cAmount * 1.0 / IT.cExchangeRate, 2) as cAmount
from DepositLines DL
inner join InvoiceTender IT on IT.iItemId = DL.iItemId and IT.iLineId = DL.iInvoiceTenderLineId
where DL.iItemId = @iInvoiceItemId and DL.iDepositId = @iDepositId
order by DL.iLineId
