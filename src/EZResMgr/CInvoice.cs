namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item, kept locally (CInvoiceOffLine) or through the web service.
    /// </summary>
    public class CInvoice : BCInvoice
    {
        /// <summary>
        /// The form a document takes: a plain invoice, or a receipt that closes invoices.
        /// </summary>
        public enum eInvFormType
        {
            RegularInvoice = 0,
            RecieptClosingInvoices = 1
        }
    }
}
