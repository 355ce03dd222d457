/*
 * Carries one extra as a plain data object. The only logic is the constructor setting the
 * quantity, while prices, paid amount, coupon and package links and monthly payments are left for
 * callers to fill.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    /// <summary>
    /// An extra of a reservation line (Adds): item, price, quantity, currency, coupon and its monthly payments; a new one is one unit.
    /// </summary>
    public class CAdd
    {
        /// <summary>
        /// iQty starts at 1, so an extra created without a quantity counts as one unit; iQty_Adult
        /// and iQty_Child stay 0.
        /// </summary>
        public CAdd()
        {
            iQty = 1;
        }
        public bool bBonPrinted { get; set; }
        public bool bCoupon { get; set; }
        public bool bIsPackageLine { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cMidaliaCommission { get; set; }
        public decimal cPaid { get; set; }
        public decimal cPrice { get; set; }
        public decimal cUnitPrice { get; set; }
        public decimal cUnitPrice_Adult { get; set; }
        public decimal cUnitPrice_Child { get; set; }
        public DateTime dtValue { get; set; }
        public int iCouponId { get; set; }
        public int iCouponItemId { get; set; }
        public short iCurrency { get; set; }
        public int iExtraId { get; set; }
        public short iItemId { get; set; }
        public int iLineId { get; set; }
        public int iPackageParentLineId { get; set; }
        public short iQty { get; set; }
        public short iQty_Adult { get; set; }
        public short iQty_Child { get; set; }
        public int iReservationLineId { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it is null until a caller assigns one.
        /// </summary>
        public List<CResMonthlyPaymentLine> lstMonthlyPayments { get; set; }
        public string sDesc { get; set; }
    }
}
