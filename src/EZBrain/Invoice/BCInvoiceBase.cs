namespace EZBrain.Invoice
{
    /// <summary>
    /// An issued document, known by its key in the invoice item (InvoiceHeader.iInvoiceInternalKey).
    /// </summary>
    public class BCInvoiceBase
    {
        public int iInvoiceInternalKey { get; set; }
    }
}
