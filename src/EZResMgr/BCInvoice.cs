using EZCommon;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item (InvoiceHeader).
    /// </summary>
    public class BCInvoice : BBCInvoice
    {
    }
}
