namespace EZBrain.Invoice
{
    /// <summary>
    /// An earlier receipt of the order or client that the new document deducts.
    /// </summary>
    public class CPrevReciept
    {
        public int iInvoiceInternalKey;
        public decimal cAmount;
    }
}
