using System;
using System.Collections.Generic;

namespace EZCommon
{
    /// <summary>
    /// The orders report's rows: the orders of an item with their client, stay, price, discount
    /// and payment. CMdb.ConvertTodsRptOrders turns them into the report's DataSet.
    /// </summary>
    public class CRptOrders
    {
        private BCDBInterface _db;

        public CRptOrders(BCDBInterface a_db, short a_iItemId, eLang_t a_eLang)
        {
            _db = a_db;
        }

        /// <summary>
        /// The orders of iItemId whose stay starts (by Receipt: which were taken) from dtStart to
        /// before dtEnd, of the line type (-1 all), the client and the order (0 all); bAllStatuses
        /// false keeps the open orders only; bFilterByIds keeps the orders in lstOrderIds only.
        /// iItemBranchId and iMode (1: one row per order) do not narrow the rows here.
        /// </summary>
        public object Get(short iItemId, int iItemBranchId, RptOrders_ByWhat_e eByWhat, eOrderLineType_t eLineType, DateTime dtStart, DateTime dtEnd,
            short iMode, int iClientId, int iOrderId, bool bAllStatuses, bool bFilterByIds, List<int> lstOrderIds)
        {
            string sDate = eByWhat == RptOrders_ByWhat_e.Receipt ? "O.dtCreated" : "O.dtStart";
            string sSql = "SELECT O.iItemId, O.iOrderId, O.iClientId, C.sFullName AS sClientName, O.dtStart, O.dtEnd, O.dtCreated, O.iStatus, " +
                "O.cPrice, O.cDiscount, O.cPaid FROM Orders AS O " +
                "LEFT JOIN Clients AS C ON C.iItemId = (SELECT iParentItemId FROM Items WHERE iItemId = O.iItemId) AND C.iClientId = O.iClientId " +
                "WHERE O.iItemId = @p0 AND " + sDate + " >= @p1 AND " + sDate + " < @p2 AND (@p3 = -1 OR O.iLineType = @p3) " +
                "AND (@p4 = 0 OR O.iClientId = @p4) AND (@p5 = 0 OR O.iOrderId = @p5) AND (@p6 = 1 OR O.iStatus = 1)";
            List<object> lstArgs = new List<object> { (int)iItemId, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), (int)eLineType, iClientId, iOrderId,
                bAllStatuses ? 1 : 0 };
            if (bFilterByIds)
            {
                // One parameter an order: @p7, @p8, ...
                List<string> lstNames = new List<string>();
                foreach (int iId in lstOrderIds)
                {
                    lstNames.Add("@p" + lstArgs.Count);
                    lstArgs.Add(iId);
                }
                sSql += " AND O.iOrderId IN (" + string.Join(",", lstNames.ToArray()) + ")";
            }
            sSql += " ORDER BY " + sDate + ", O.iOrderId";
            return _db.mdb.ds(sSql, lstArgs.ToArray()).Tables[0];
        }
    }
}
