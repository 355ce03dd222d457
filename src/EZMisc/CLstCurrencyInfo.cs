using System.Collections.Generic;

namespace EZMisc
{
    /// <summary>
    /// The currencies of the business item.
    /// </summary>
    public class CLstCurrencyInfo : List<CCurrencyInfo>
    {
        /// <summary>
        /// The currency of that id; one with empty texts when the item has no such currency.
        /// </summary>
        public CCurrencyInfo GetCurrencyInfo(short iCurrency)
        {
            CCurrencyInfo info = Find(c => c.iCurrency == iCurrency);
            return info ?? new CCurrencyInfo { iCurrency = iCurrency, sCurrencySymbol = "", sShortDesc = "" };
        }
    }
}
