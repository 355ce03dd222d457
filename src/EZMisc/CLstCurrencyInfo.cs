using System;
using System.Collections.Generic;
using System.Data;
using EZdb;

namespace EZMisc
{
    /// <summary>
    /// The currencies of the item (Currencies table), and the exchange rates a screen works with.
    /// </summary>
    public class CLstCurrencyInfo
    {
        private Dictionary<short, CCurrencyInfo> _dic = new Dictionary<short, CCurrencyInfo>();
        private SortedDictionary<short, decimal> _dicRates = new SortedDictionary<short, decimal>();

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

        /// <summary>
        /// The currency's rate in the country's currency; 1 when none was set.
        /// </summary>
        public decimal GetExchangeRate(int iCurrency)
        {
            decimal cExchangeRate;
            return _dicRates.TryGetValue((short)iCurrency, out cExchangeRate) ? cExchangeRate : 1;
        }

        public void SetExchangeRate(short iCurrency, decimal cExchangeRate)
        {
            _dicRates[iCurrency] = cExchangeRate;
        }

        /// <summary>
        /// The rates as "currency:rate;..." (the screen compares it to see whether they changed).
        /// </summary>
        public override string ToString()
        {
            string s = "";
            foreach (KeyValuePair<short, decimal> kv in _dicRates)
                s += kv.Key + ":" + kv.Value + ";";
            return s;
        }
    }
}
