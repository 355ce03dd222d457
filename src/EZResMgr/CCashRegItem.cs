/*
 * Holds one extra chosen on the cash register: its id, how many times it was touched, its unit
 * price and the resulting total in cPrice.
 */
namespace EZResMgr
{
    public class CCashRegItem
    {
        public bool bActive { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cDiscountPercent { get; set; }
        public decimal cPrice { get; set; }
        public decimal cUnitPrice { get; set; }
        public int iExtraId { get; set; }
        public int iQty { get; set; }
    }
}
