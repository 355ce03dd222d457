using System;
using EZCommon;

namespace EZBrain
{
    /// <summary>
    /// One line of a cash register's history (CashRegisterHistory): Z reports, paid-outs, closing.
    /// </summary>
    public class CCashRegHistory
    {
        public DateTime _dtCreated { get; private set; }

        public void FillByLineId(BCDBInterface a_db, short iItemId, short iCashRegisterNo, int iLineId)
        {
            object o = a_db.mdb.Scalar("SELECT dtCreated FROM CashRegisterHistory WHERE iItemId = @p0 AND iCashRegisterNo = @p1 AND iLineId = @p2",
                (int)iItemId, (int)iCashRegisterNo, iLineId);
            if (o != null && o != DBNull.Value)
                _dtCreated = Convert.ToDateTime(o);
        }
    }
}
