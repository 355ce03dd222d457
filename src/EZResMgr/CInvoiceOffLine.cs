using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item kept in the installation's own database.
    /// </summary>
    public class CInvoiceOffLine : CInvoice
    {
        public CInvoiceOffLine(CInfoToken a_Token, CMdb a_mdb) : base(a_Token, a_mdb)
        {
        }
    }
}
