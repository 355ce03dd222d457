using EZCommon;
using EZdb;

namespace EZResMgr
{
    /// <summary>
    /// Helpers of the cash-register side.
    /// </summary>
    public static class CMisc
    {
        /// <summary>
        /// The name given to a cash register of the item (tblStatus 'CashRegName'), "" when none.
        /// </summary>
        public static string sCashRegistrName(CItem a_Item, CMdb a_mdb, short iCashRegNo)
        {
            object o = a_mdb.Scalar("SELECT sDesc FROM tblStatus WHERE iItemId = @p0 AND sTblName = 'CashRegName' AND iStatusId = @p1",
                (int)a_Item.iInvoiceItemId, (int)iCashRegNo);
            return o == null ? "" : o.ToString();
        }
    }
}
