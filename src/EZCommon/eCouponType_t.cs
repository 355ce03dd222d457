using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZdb;
using EZMisc;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using EZResMgr;
using EZMiscForms;
using EzModel.Data.Entity;
using EZBrain.Coupon;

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
