using System;
using System.Data;
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// Revenue lines per invoice, by dates or by an internal-key range (named query
    /// RptRevenueByInv: part 0 by dates, part 1 by keys; 0 in @iCashRegNo, @iResItemId, @iExtraId
    /// means all).
    /// </summary>
    public class RptRevenueByInv
    {
        private CDBInterface _db;

        public RptRevenueByInv(CDBInterface a_db, eLang_t a_eLang)
        {
            _db = a_db;
        }

        public DataSet dsLines(short iItemId, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eInclude, bool bResetCashierShift,
            short iCashRegNo, short iResItemId, short iExtraId)
        {
            string sSql = Query(0, iItemId, bResetCashierShift, iCashRegNo, iResItemId, iExtraId);
            return _db.mdb.ds(sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd")).Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd")));
        }

        public DataSet dsLines(short iItemId, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim_t eInclude, bool bResetCashierShift,
            short iCashRegNo, short iResItemId, short iExtraId)
        {
            string sSql = Query(1, iItemId, bResetCashierShift, iCashRegNo, iResItemId, iExtraId);
            return _db.mdb.ds(sSql.Replace("@iMinInvoiceInternalKey", iMinInvoiceInternalKey.ToString()).Replace("@iMaxInvoiceInternalKey", iMaxInvoiceInternalKey.ToString()));
        }

        private string Query(int iPart, short iItemId, bool bResetCashierShift, short iCashRegNo, short iResItemId, short iExtraId)
        {
            return _db.mdb.SQLQuery("RptRevenueByInv").Split('~')[iPart]
                .Replace("@iItemId", iItemId.ToString())
                .Replace("@iCashRegNo", (bResetCashierShift ? iCashRegNo : (short)0).ToString())
                .Replace("@iResItemId", iResItemId.ToString())
                .Replace("@iExtraId", iExtraId.ToString());
        }
    }
}
