// Stand-in for the Turkish central bank's rate feed (its daily today.xml, which can't be had
// here): the same XML is read from a local file, whose path is the setting TurkishBankRatesFile
// in GarveZo.exe.config (the start sets sFeedFile). No file, no rates.
namespace EZMiscForms
{
    /// <summary>
    /// Today's rates from the Turkish central bank's feed (Tarih_Date/Currency[@CurrencyCode]{Unit,
    /// ForexSelling}), read as CBankIsraelRates reads its own: dollar, euro and pound into slots 1-3,
    /// each raised by cPennysAddToRate kuruş.
    /// </summary>
    public class CBankITurkish : CBankIsraelRates
    {
        /// <summary>
        /// The feed's file (setting TurkishBankRatesFile).
        /// </summary>
        public static new string sFeedFile { get; set; }

        public CBankITurkish(object a_aExchangeRates, decimal a_cPennysAddToRate) : base(a_aExchangeRates, a_cPennysAddToRate)
        {
        }

        protected override string FeedFile { get { return sFeedFile; } }
        protected override string CurrencyPath(string sCode) { return "//Currency[@CurrencyCode='" + sCode + "']"; }
        protected override string sRateName { get { return "ForexSelling"; } }
        protected override string sUnitName { get { return "Unit"; } }
    }
}
