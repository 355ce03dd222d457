using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// A demonstration document: shown and printed like any other, marked as a demo.
    /// </summary>
    public class CDemoInvoice : BCInvoice
    {
        public CDemoInvoice(CInfoToken a_Token, CMdb a_mdb) : base(a_Token, a_mdb)
        {
        }
    }
}
