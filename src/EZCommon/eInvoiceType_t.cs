namespace EZCommon
{
    /// <summary>
    /// The kind of a document (InvoiceHeader.iInvoiceType: 0 invoice, 1 receipt, 2 invoice-receipt,
    /// 3 credit invoice); the price quotes and estimates follow.
    /// </summary>
    public enum eInvoiceType_t
    {
        Proforma = 4,
        Quote = 5,
        Estimate = 6,
        Summary_Estimate = 7,
        // A delivery note not invoiced yet.
        OpenDelivery = 8
    }
}
