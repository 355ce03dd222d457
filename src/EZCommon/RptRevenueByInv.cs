/*
 * Both dsLines overloads build their arguments with Args and run one part of the named query
 * RptRevenueByInv, split on '~'. The date overload runs part 0 and the internal-key overload runs
 * part 1. Each overload adds only its own range parameters.
 */
using System;
using System.Collections.Generic;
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
            Dictionary<string, object> dicArgs = Args(iItemId, bResetCashierShift, iCashRegNo, iResItemId, iExtraId);
            // The dates are sent as yyyy-MM-dd text, so the time of day is dropped. dtEnd is
            // passed unchanged.
            dicArgs.Add("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            dicArgs.Add("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            return _db.mdb.ds(_db.mdb.SQLQuery("RptRevenueByInv").Split('~')[0], dicArgs);
        }

        public DataSet dsLines(short iItemId, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim_t eInclude, bool bResetCashierShift,
            short iCashRegNo, short iResItemId, short iExtraId)
        {
            Dictionary<string, object> dicArgs = Args(iItemId, bResetCashierShift, iCashRegNo, iResItemId, iExtraId);
            // The key bounds are passed as given; nothing checks that the minimum is not above the
            // maximum.
            dicArgs.Add("@iMinInvoiceInternalKey", iMinInvoiceInternalKey);
            dicArgs.Add("@iMaxInvoiceInternalKey", iMaxInvoiceInternalKey);
            return _db.mdb.ds(_db.mdb.SQLQuery("RptRevenueByInv").Split('~')[1], dicArgs);
        }

        private Dictionary<string, object> Args(short iItemId, bool bResetCashierShift, short iCashRegNo, short iResItemId, short iExtraId)
        {
            return new Dictionary<string, object>
            {
                { "@iItemId", (int)iItemId }, { "@iCashRegNo", bResetCashierShift ? (int)iCashRegNo : 0 },
                { "@iResItemId", (int)iResItemId }, { "@iExtraId", (int)iExtraId }
            };
        }
    }
}
