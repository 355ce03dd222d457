using System;
using System.Collections.Generic;
using System.Data;
using EZdb;

namespace EZMisc
{
    /// <summary>
    /// The currencies of the item (Currencies table).
    /// </summary>
    public class CLstCurrencyInfo
    {
        private Dictionary<short, CCurrencyInfo> _dic = new Dictionary<short, CCurrencyInfo>();

        public CLstCurrencyInfo()
        {
        }

        public CLstCurrencyInfo(CMdb a_mdb, short iItemId)
        {
            foreach (DataRow dr in a_mdb.ds("SELECT * FROM Currencies WHERE iItemId = @p0", (int)iItemId).Tables[0].Rows)
                _dic[Convert.ToInt16(dr["iCurrencyId"])] = new CCurrencyInfo { sCurrencySymbol = dr["sCurrencySymbol"].ToString(), sShortDesc = dr["sShortDesc"].ToString() };
        }

        /// <summary>
        /// The currency's symbol and short name; both empty for a currency the item does not have.
        /// </summary>
        public CCurrencyInfo GetCurrencyInfo(short iCurrency)
        {
            CCurrencyInfo info;
            return _dic.TryGetValue(iCurrency, out info) ? info : new CCurrencyInfo { sCurrencySymbol = "", sShortDesc = "" };
        }
        public decimal GetExchangeRate(int p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public void SetExchangeRate(short p0, decimal p1)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
