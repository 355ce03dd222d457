/*
 * Holds an extra's description, its two VAT flags and the property owner's percentage.
 */
namespace EZCommon
{
    public class CExtra
    {
        public bool bTuristNoVat { get; set; }
        public bool bVatFree { get; set; }
        public decimal cPropertyOwnerPercent { get; set; }
        public string sDesc { get; set; }
    }
}
