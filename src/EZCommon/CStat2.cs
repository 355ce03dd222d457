using System;
using System.Collections.Generic;
using System.Data;

namespace EZCommon
{
    /// <summary>
    /// Income statistics of the orders: the income lines of a period (Income_Detailed part 0) and
    /// their sums per order.
    /// </summary>
    public class CStat2
    {
        public enum cStat2_EntityType_e
        {
            Order = 1
        }

        private BCDBInterface _db;

        public CStat2(BCDBInterface a_db, eLang_t a_eLang)
        {
            _db = a_db;
        }

        /// <summary>
        /// The income lines (iItemId, iOrderId, iSource 1 room line / 2 extra, cAmount, bCoupon,
        /// cAgent) of the item's orders whose lines start from dtStart to before dtEnd; iClientId 0
        /// for every client; cancelled orders only for the cancel kinds asked for.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, int iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd,
            cStat2_ReportType_e eReportType, bool bShowCancelOrders_Manual, bool bShowCancelOrders_Code, bool bShowCancelOrders_Turist,
            bool bShowCancelOrders_Refused, int iClientId)
        {
            string sSql = _db.mdb.SQLQuery("Income_Detailed").Split('~')[0];
            return _db.mdb.ds(sSql, new Dictionary<string, object>
            {
                { "@iItemId", (int)iItemId }, { "@iFillSource", (int)eFillSource }, { "@dtStart", dtStart.ToString("yyyy-MM-dd") },
                { "@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd") }, { "@iClientId", iClientId }, { "@bCancelManual", bShowCancelOrders_Manual ? 1 : 0 },
                { "@bCancelCode", bShowCancelOrders_Code ? 1 : 0 }, { "@bCancelTurist", bShowCancelOrders_Turist ? 1 : 0 },
                { "@bCancelRefused", bShowCancelOrders_Refused ? 1 : 0 }
            });
        }

        /// <summary>
        /// The income lines in dv summed per order (iItemId, iEntityId): room lines and extras,
        /// each without and with coupons, and the agent's commission. Not at the head office only
        /// the item's own orders; iLimit orders at most (999: all).
        /// </summary>
        public DataSet dsIncome_GroupBy(CItem Item, bool bHeadOffice, short iItemId, DataView dv, cStat2_EntityType_e eEntityType, int iLimit)
        {
            DataTable dt = new DataTable("Table");
            dt.Columns.Add("iItemId", typeof(short));
            dt.Columns.Add("iEntityId", typeof(int));
            foreach (string sCol in new[] { "cLina_NoCoupons", "cLina_CouponsOnly", "cExtras_NoCoupons", "cExtras_CouponsOnly", "cAgent" })
                dt.Columns.Add(sCol, typeof(decimal)).DefaultValue = 0m;
            foreach (DataRowView drv in dv)
            {
                short iRowItemId = Convert.ToInt16(drv["iItemId"]);
                int iOrderId = Convert.ToInt32(drv["iOrderId"]);
                if (!bHeadOffice && iRowItemId != iItemId)
                    continue;
                DataRow[] adr = dt.Select("iItemId = " + iRowItemId + " AND iEntityId = " + iOrderId);
                DataRow dr;
                if (adr.Length > 0)
                    dr = adr[0];
                else
                {
                    if (iLimit != 999 && dt.Rows.Count >= iLimit)
                        continue;
                    dr = dt.NewRow();
                    dr["iItemId"] = iRowItemId;
                    dr["iEntityId"] = iOrderId;
                    dt.Rows.Add(dr);
                }
                string sCol = (Convert.ToInt32(drv["iSource"]) == 1 ? "cLina" : "cExtras") + (Convert.ToBoolean(drv["bCoupon"]) ? "_CouponsOnly" : "_NoCoupons");
                dr[sCol] = (decimal)dr[sCol] + Convert.ToDecimal(drv["cAmount"]);
                dr["cAgent"] = (decimal)dr["cAgent"] + Convert.ToDecimal(drv["cAgent"]);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }
    }
}
