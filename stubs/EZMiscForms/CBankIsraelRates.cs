// Stand-in for the Bank of Israel's rate feed (its daily currency.xml on the bank's site, which
// can't be had here): the same XML is read from a local file, whose path is the setting
// BankIsraelRatesFile in GarveZo.exe.config (the start sets sFeedFile). No file, no rates.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using EZCommon;

namespace EZMiscForms
{
    /// <summary>
    /// Today's rates from the Bank of Israel's feed (CURRENCIES/CURRENCY{CURRENCYCODE, UNIT, RATE}):
    /// Fill writes the dollar, euro and pound into slots 1-3 of the rates it was given, each raised
    /// by cPennysAddToRate agorot.
    /// </summary>
    public class CBankIsraelRates
    {
        /// <summary>
        /// The feed's file (setting BankIsraelRatesFile).
        /// </summary>
        public static string sFeedFile { get; set; }

        private decimal[] _aExchangeRates;
        private decimal _cPennysAddToRate;

        public CBankIsraelRates(object a_aExchangeRates, decimal a_cPennysAddToRate)
        {
            _aExchangeRates = (decimal[])a_aExchangeRates;
            _cPennysAddToRate = a_cPennysAddToRate;
            Fill = new ThreadStart(FillRates);
        }

        public ThreadStart Fill { get; private set; }

        // The feed's file and the shape of its currency rows.
        protected virtual string FeedFile { get { return sFeedFile; } }
        protected virtual string CurrencyPath(string sCode) { return "//CURRENCY[CURRENCYCODE='" + sCode + "']"; }
        protected virtual string sRateName { get { return "RATE"; } }
        protected virtual string sUnitName { get { return "UNIT"; } }

        /// <summary>
        /// Runs on its own thread too: a feed that can't be read is logged and leaves the rates.
        /// </summary>
        private void FillRates()
        {
            try
            {
                string sFile = FeedFile;
                if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                {
                    CLogger.LogErr(GetType().Name + ": no rates file " + sFile);
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(sFile);
                string[] aCodes = { "", "USD", "EUR", "GBP" };
                for (int i = 1; i < aCodes.Length && i < _aExchangeRates.Length; i++)
                {
                    XmlNode node = doc.SelectSingleNode(CurrencyPath(aCodes[i]));
                    if (node == null)
                        continue;
                    decimal cRate = decimal.Parse(node[sRateName].InnerText, CultureInfo.InvariantCulture);
                    decimal cUnit = decimal.Parse(node[sUnitName].InnerText, CultureInfo.InvariantCulture);
                    _aExchangeRates[i] = Math.Round(cRate / cUnit + _cPennysAddToRate / 100, 4);
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr(GetType().Name + ".Fill", ex);
            }
        }
    }
}
