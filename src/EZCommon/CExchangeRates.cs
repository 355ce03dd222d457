using EZdb;
using EZMisc;
using EZMiscForms;

namespace EZCommon
{
    /// <summary>
    /// Today's rates from the bank's feed into the token: the Bank of Israel's for ILS, the
    /// Turkish bank's for TL, each raised by the item's cPennysAddToRate.
    /// </summary>
    public class CExchangeRates
    {
        public void FillToken(CInfoToken oToken, CMdb mdb, CItem oItem, string sCurrencyShortDesc)
        {
            decimal cPennysAddToRate;
            decimal.TryParse(mdb.GetParam(oItem.iInvoiceItemId, "cPennysAddToRate"), out cPennysAddToRate);
            if (sCurrencyShortDesc == "ILS")
                new CBankIsraelRates(oToken.aExchangeRates, cPennysAddToRate).Fill();
            else if (sCurrencyShortDesc == "TL")
                new CBankITurkish(oToken.aExchangeRates, cPennysAddToRate).Fill();
        }
    }
}
