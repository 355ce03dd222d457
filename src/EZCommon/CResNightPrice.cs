using System.Collections.Generic;

namespace EZCommon
{
    public class CResNightPrice
    {
        public bool bActive { get; set; }
        public decimal cPrice { get; set; }
    }

    /// <summary>
    /// A room's price night by night, with their total.
    /// </summary>
    public class CResNightPriceList
    {
        public decimal cPrice { get; set; }
        public List<CResNightPrice> lst { get; set; }
    }
}
