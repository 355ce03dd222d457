using System;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace EZMiscForms
{
    /// <summary>
    /// Today's rates from the Turkish central bank's feed (Tarih_Date/Currency[@CurrencyCode]{Unit,
    /// ForexSelling}): Fill writes the dollar, euro and pound into slots 1-3 of the rates it was
    /// given, each raised by cPennysAddToRate kuruş.
    /// </summary>
    public class CBankITurkish
    {
        /// <summary>
        /// The feed's address (a URL or a file); the start may point it elsewhere.
        /// </summary>
        public static string sFeedUrl { get; set; } = "https://www.tcmb.gov.tr/kurlar/today.xml";

        private decimal[] _aExchangeRates;
        private decimal _cPennysAddToRate;

        public CBankITurkish(object a_aExchangeRates, decimal a_cPennysAddToRate)
        {
            _aExchangeRates = (decimal[])a_aExchangeRates;
            _cPennysAddToRate = a_cPennysAddToRate;
            Fill = new ThreadStart(FillRates);
        }

        public ThreadStart Fill { get; private set; }

        private void FillRates()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(sFeedUrl);
            string[] aCodes = { "", "USD", "EUR", "GBP" };
            for (int i = 1; i < aCodes.Length && i < _aExchangeRates.Length; i++)
            {
                XmlNode node = doc.SelectSingleNode("//Currency[@CurrencyCode='" + aCodes[i] + "']");
                if (node == null)
                    continue;
                decimal cRate = decimal.Parse(node["ForexSelling"].InnerText, CultureInfo.InvariantCulture);
                decimal cUnit = decimal.Parse(node["Unit"].InnerText, CultureInfo.InvariantCulture);
                _aExchangeRates[i] = Math.Round(cRate / cUnit + _cPennysAddToRate / 100, 4);
            }
        }
    }
}
