using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item written through the central web service (Service).
    /// </summary>
    public class CInvoiceOnLine : CInvoice
    {
        public CInvoiceOnLine(CInfoToken a_Token, CMdb a_mdb) : base(a_Token, a_mdb)
        {
        }
        public CWebService Service { get; set; }
    }
}
