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
        Order,
        order,
        Order_or_Rental
    }
}
