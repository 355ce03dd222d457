namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item, kept locally (CInvoiceOffLine) or through the web service.
    /// </summary>
    public class CInvoice : BCInvoice
    {
    }
}
