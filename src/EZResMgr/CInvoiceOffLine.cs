using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item kept in the installation's own database.
    /// </summary>
    public class CInvoiceOffLine : CInvoice
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;

        public CInvoiceOffLine(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }
    }
}
