using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item, kept locally (CInvoiceOffLine) or through the web service.
    /// </summary>
    public class CInvoice : BCInvoice
    {
        public CInvoice(CInfoToken a_Token, CMdb a_mdb) : base(a_Token, a_mdb)
        {
        }

        /// <summary>
        /// The form a document takes: a plain invoice, or a receipt that closes invoices (the
        /// option CMsg.ShowOptions answers, 1 or 2).
        /// </summary>
        public enum eInvFormType
        {
            RegularInvoice = 1,
            RecieptClosingInvoices = 2
        }
    }
}
