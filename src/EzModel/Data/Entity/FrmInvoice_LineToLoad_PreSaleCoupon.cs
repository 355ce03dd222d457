namespace EzModel.Data.Entity
{
    /// <summary>
    /// A pre-sale coupon to sell on the invoice screen: the coupon type, its item, text and value.
    /// </summary>
    public class FrmInvoice_LineToLoad_PreSaleCoupon
    {
        public decimal cValue { get; set; }
        public int iCouponId { get; set; }
        public int iCouponItemId { get; set; }
        public string sDesc { get; set; }
    }
}
