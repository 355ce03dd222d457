/*
 * Loads one reservation order into this object's properties. Fill runs three queries: the order
 * header, its active room lines and its active extras. It copies the header columns, builds a
 * CSubItem for each room line, and builds a CAdd for each extra. Each extra goes under the room
 * whose line id it names, or else on the order. Col reads every column, so a missing column or a
 * NULL value gives the type's default. mdb must be set before Fill runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using EZCommon;
using EZdb;
using EZResMgr;

namespace EZBrain
{
    public class BCReservation
    {
        public bool bMonthly { get; set; }
        public bool bPriceWithNoVat { get; set; }
        public decimal cCPI { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; }
        public decimal cPrice { get; set; }
        public decimal cTotal { get; set; }
        public FormResMode_t eResMode { get; set; }
        public int iActiveDays { get; set; }
        public short iAgentId { get; set; }
        public int iClientId { get; set; }
        public short iCurrency { get; set; }
        public short iItemId { get; set; }
        public int iNights { get; set; }
        public int iOrderId { get; set; }
        public int iPayClientId { get; set; }
        public List<CAdd> lstAdds { get; set; }
        public List<CSubItem> lstSubItems { get; set; }
        public List<CSubItem> lstSubItems_GroupBy { get; set; }
        public string sAgentOrderId { get; set; }
        public string sDate { get; set; }
        public string sGroupName { get; set; }

        /// <summary>
        /// The database the reservation is read from (set by the installation's reservation).
        /// </summary>
        protected CMdb mdb { get; set; }

        /// <summary>
        /// Reads order p3 of item p1 (line type p2): its header (Orders), its active rooms
        /// (Reservations, iLineStatus 1) and extras (Adds: on a room when iResLineId names one,
        /// else on the order). p5 gets the three tables.
        /// </summary>
        public void Fill(short p0, short p1, eOrderLineType_t p2, int p3, short p4, ref DataSet p5, bool p6, eInvoiceType_t p7, bool p8, bool p9, eResFill_t p10)
        {
            // The three statements come back as Tables[0] (header), Tables[1] (rooms) and
            // Tables[2] (extras), in that order. @p0, @p1 and @p2 are bound to the values that
            // follow the SQL (item p1, order p3, line type p2), not to the method's own p0..p2.
            p5 = mdb.ds("SELECT * FROM Orders WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2;" +
                " SELECT * FROM Reservations WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2 AND iLineStatus = 1 ORDER BY iLineId;" +
                " SELECT * FROM Adds WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2 AND iLineStatus = 1 ORDER BY iLineId", p1, p3, (int)p2);
            iItemId = p1;
            iOrderId = p3;
            // The lists and the two strings are reset before the early return. An order with no
            // header row then leaves empty collections, not the previous order's rooms and extras.
            lstSubItems = new List<CSubItem>();
            lstSubItems_GroupBy = new List<CSubItem>();
            lstAdds = new List<CAdd>();
            sAgentOrderId = "";
            sGroupName = "";
            if (p5.Tables[0].Rows.Count == 0)
                return;
            DataRow r = p5.Tables[0].Rows[0];
            iClientId = Col<int>(r, "iClientId");
            iPayClientId = Col<int>(r, "iPayClientId");
            iAgentId = Col<short>(r, "iAgentId");
            iCurrency = Col<short>(r, "iCurrency");
            cExchangeRate = Col<decimal>(r, "cExchangeRate");
            // A rate stored as 0, or read as 0 from NULL, becomes 1, so amounts that are
            // multiplied by it keep their value.
            if (cExchangeRate == 0)
                cExchangeRate = 1;
            cPrice = Col<decimal>(r, "cPrice");
            cTotal = cPrice;
            cDiscount = Col<decimal>(r, "cDiscount");
            cCPI = Col<decimal>(r, "cCPI");
            bPriceWithNoVat = Col<bool>(r, "bPriceWithNoVat");
            // Col gives null for a NULL string, and ?? keeps these properties non-null.
            sAgentOrderId = Col<string>(r, "sAgentOrderId") ?? "";
            sGroupName = Col<string>(r, "sGroupName") ?? "";
            DateTime dtStart = Col<DateTime>(r, "dtStart"), dtEnd = Col<DateTime>(r, "dtEnd");
            // A NULL dtCreated reads as DateTime.MinValue, so sDate becomes "0001-01-01".
            sDate = Col<DateTime>(r, "dtCreated").ToString("yyyy-MM-dd");
            // Counts nights between the header dates, excluding the last day. For example, start
            // on the 1st and end on the 4th gives 3; an end on or before the start gives 0.
            iNights = dtEnd > dtStart ? (dtEnd - dtStart).Days : 0;
            // Only the CEditReservation subclass also takes the order's commission.
            if (this is CEditReservation)
                ((CEditReservation)this).cCommission = Col<decimal>(r, "cCommission");

            foreach (DataRow rs in p5.Tables[1].Rows)
            {
                CSubItem oSub = new CSubItem
                {
                    iItemId = p1, iLineId = Col<int>(rs, "iLineId"), iSubItemId = Col<int>(rs, "iSubItemId"),
                    iRoomId = Col<short>(rs, "iRoomId"), iClientId = Col<int>(rs, "iClientId"),
                    dtStart = Col<DateTime>(rs, "dtStart"), dtEnd = Col<DateTime>(rs, "dtEnd"),
                    cPrice = Col<decimal>(rs, "cPrice"), bCoupon = Col<bool>(rs, "bCoupon"),
                    cMidaliaCommission = Col<decimal>(rs, "cMidaliaCommission"),
                    lstAdds = new List<CAdd>(), lstMonthlyPayments = new List<CResMonthlyPaymentLine>()
                };
                oSub.cUnitPrice = oSub.cPrice;
                oSub.sName = mdb.SubItemName(oSub.iSubItemId);
                oSub.sAltName = oSub.sName;
                // A room's nights count both end dates. For example, start on the 1st and end on
                // the 3rd gives 2 + 1 = 3, unlike the header count above.
                oSub.iNights = (oSub.dtEnd - oSub.dtStart).Days + 1;
                lstSubItems.Add(oSub);
            }
            foreach (DataRow ra in p5.Tables[2].Rows)
            {
                CAdd oAdd = new CAdd
                {
                    iItemId = p1, iLineId = Col<int>(ra, "iLineId"), iExtraId = Col<int>(ra, "iExtraId"),
                    sDesc = Col<string>(ra, "sDesc") ?? "", cPrice = Col<decimal>(ra, "cPrice"),
                    bCoupon = Col<bool>(ra, "bCoupon"), iCurrency = iCurrency,
                    iReservationLineId = Col<int>(ra, "iResLineId"),
                    lstMonthlyPayments = new List<CResMonthlyPaymentLine>()
                };
                oAdd.cUnitPrice = oAdd.cPrice;
                // Extras are read after all rooms so that each can find its room. An iResLineId of
                // 0 or one matching no room puts the extra on the order; if two rooms share a line
                // id, the first one wins.
                CSubItem oSub = lstSubItems.FirstOrDefault(s => s.iLineId == oAdd.iReservationLineId);
                if (oSub != null)
                    oSub.lstAdds.Add(oAdd);
                else
                    lstAdds.Add(oAdd);
            }
        }

        /// <summary>
        /// A column's value, its type's default when the row has no such column or it is NULL.
        /// </summary>
        private static T Col<T>(DataRow r, string sCol)
        {
            // Gives 0, false, null or DateTime.MinValue when the column is absent or NULL.
            if (!r.Table.Columns.Contains(sCol) || r[sCol] == DBNull.Value)
                return default(T);
            // DateTime is converted with Convert.ToDateTime and every other type with ChangeType.
            // A value that cannot convert throws to Fill's caller.
            if (typeof(T) == typeof(DateTime))
                return (T)(object)Convert.ToDateTime(r[sCol]);
            return (T)Convert.ChangeType(r[sCol], typeof(T));
        }
    }
}
