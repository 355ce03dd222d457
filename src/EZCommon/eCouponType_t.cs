namespace EZCommon
{
    /// <summary>
    /// A coupon or meal type of an item (CouponTypes).
    /// </summary>
    public class CCouponType
    {
        public short iCouponId { get; set; }
        public string sDesc { get; set; }
        public decimal cCouponValue { get; set; }
        public eCouponType_t eCouponType { get; set; }
    }

    public enum eCouponType_t
    {
        Money,
        none,
        Zero
    }
}
