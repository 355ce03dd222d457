using EZCommon;
using EZdb;

namespace EZResMgr
{
    /// <summary>
    /// Document links written to the installation's own database.
    /// </summary>
    public class CInvoiceJoin_OffLine : BCInvoiceJoin
    {
        public CInvoiceJoin_OffLine(CMdb a_mdb, short a_iItemId)
        {
            _mdb = a_mdb;
        }

        public CInvoiceJoin_OffLine(CDBInterface a_db, short a_iItemId)
        {
            _mdb = a_db.mdb;
        }
    }
}
