namespace EZMisc
{
    /// <summary>
    /// A currency's symbol and short name.
    /// </summary>
    public class CCurrencyInfo
    {
        public string sCurrencySymbol { get; set; }
        public string sShortDesc { get; set; }
    }
}
