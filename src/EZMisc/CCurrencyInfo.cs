namespace EZMisc
{
    /// <summary>
    /// One currency of the business item (Currencies table).
    /// </summary>
    public class CCurrencyInfo
    {
        public short iCurrency { get; set; }
        public string sCurrencySymbol { get; set; }
        public string sShortDesc { get; set; }
    }
}
