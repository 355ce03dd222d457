/*
 * A data holder for one sub-item line: ids, guest counts, dates, prices, the paid amount, and its
 * adds, monthly payments and night prices. It has no logic, so nothing keeps iNights in step with
 * dtStart and dtEnd.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    public class CSubItem
    {
        public bool bCoupon { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cMidaliaCommission { get; set; }
        public decimal cPaid { get; set; }
        public decimal cPrice { get; set; }
        public decimal cUnitPrice { get; set; }
        public DateTime dtEnd { get; set; }
        public DateTime dtStart { get; set; }
        public eCouponType_t eCouponType { get; set; }
        public eNoVat_t eNoVat { get; set; }
        public int iAdults { get; set; }
        public int iChilds { get; set; }
        public int iClientId { get; set; }
        public short iItemId { get; set; }
        public int iLineId { get; set; }
        public int iNights { get; set; }
        public int iPackageId { get; set; }
        public short iRoomId { get; set; }
        public int iSubItemId { get; set; }
        /// <summary>
        /// No initializer sets either list, so both stay null until a caller assigns them.
        /// </summary>
        public List<CAdd> lstAdds { get; set; }
        public List<CResMonthlyPaymentLine> lstMonthlyPayments { get; set; }
        public CResNightPriceList ResNightPriceList { get; set; }
        public string sAltName { get; set; }
        public string sName { get; set; }
    }
}
