/*
 * Holds one coupon line's values for the invoice screen, loaded from a reservation's coupon row
 * and later given the saved invoice's key.
 */
namespace EzModel.Data.Entity
{
    /// <summary>
    /// A coupon line to load into the invoice screen (a coupon list invoice).
    /// </summary>
    public class FrmInvoice_LineToLoad_Coupon
    {
        public decimal cValue { get; set; }
        public int iBaseDocId { get; set; }
        public int iBaseDocType { get; set; }
        public int iCouponId { get; set; }
        public short iCouponItemId { get; set; }
        public int iCouponType { get; set; }
        /// <summary>
        /// DBInsert sets this to the new invoice's key for each checked, nonzero-priced coupon
        /// before updating it.
        /// </summary>
        public int iInvoiceInternalKey { get; set; }
        public short iItemId { get; set; }
        public int iQty { get; set; }
        public short iRoomId { get; set; }
        public int iSubItemId { get; set; }
        public int iTblIndex { get; set; }
        public int iTblLineId { get; set; }
        public string sCouponNumber { get; set; }
    }
}
