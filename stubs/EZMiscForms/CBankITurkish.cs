// Stand-in for the Turkish central bank's rate feed (its daily today.xml, which can't be had
// here): the same XML is read from a local file, whose path is the setting TurkishBankRatesFile
// in GarveZo.exe.config (the start sets sFeedFile). No file, no rates.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using EZCommon;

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
        /// The feed's file (setting TurkishBankRatesFile).
        /// </summary>
        public static string sFeedFile { get; set; }

        private decimal[] _aExchangeRates;
        private decimal _cPennysAddToRate;

        public CBankITurkish(object a_aExchangeRates, decimal a_cPennysAddToRate)
        {
            _aExchangeRates = (decimal[])a_aExchangeRates;
            _cPennysAddToRate = a_cPennysAddToRate;
            Fill = new ThreadStart(FillRates);
        }

        public ThreadStart Fill { get; private set; }

        /// <summary>
        /// Runs on its own thread too: a feed that can't be read is logged and leaves the rates.
        /// </summary>
        private void FillRates()
        {
            try
            {
                if (string.IsNullOrEmpty(sFeedFile) || !File.Exists(sFeedFile))
                {
                    CLogger.LogErr("CBankITurkish: no rates file (TurkishBankRatesFile) " + sFeedFile);
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(sFeedFile);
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
            catch (Exception ex)
            {
                CLogger.LogErr("CBankITurkish.Fill", ex);
            }
        }
    }
}
