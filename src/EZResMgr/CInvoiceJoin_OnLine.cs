using EZCommon;
using EZdb;

namespace EZResMgr
{
    /// <summary>
    /// Document links written through the central web service (its database).
    /// </summary>
    public class CInvoiceJoin_OnLine : BCInvoiceJoin
    {
        public CInvoiceJoin_OnLine(CWebService a_Service, short a_iItemId)
        {
            _mdb = a_Service.mdb;
        }

        public CInvoiceJoin_OnLine(CDBInterface a_db, short a_iItemId)
        {
            _mdb = a_db.Service != null ? a_db.Service.mdb : a_db.mdb;
        }
    }
}
