namespace EZCommon
{
    public enum eTaxBaseDocType_t
    {
        _NONE,
        BaseOn_oInvoice,
        eTaxBase_BuildFromReservation,
        Invoice,
        InvoiceHeader,
        NoTaxation,
        // An order's charge: InvoiceLines.iBaseDocType 100, as the files' queries read it.
        Order = 100,
        order = 100,
        Order_or_Rental
    }
}
