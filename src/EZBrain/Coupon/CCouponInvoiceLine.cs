/*
 * A coupon line of an invoice that records in ResCoupons which document billed it. Data and
 * iInvoiceInternalKey must be set before Upd is called.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using EZResMgr;
using EZMiscForms;
using EzModel.Data.Entity;

namespace EZBrain.Coupon
{
    public class CCouponInvoiceLine : FrmInvoice_LineToLoad_Coupon
    {
        public CDBInterface Data { get; set; }
        public eTaxBaseDocType_t eBaseDocType { get; set; }
        /// <summary>
        /// Marks the coupon of its reservation line as billed by iInvoiceInternalKey.
        /// </summary>
        public bool Upd()
        {
            // True only when exactly one coupon row changed; no match, or several matches, gives
            // false.
            return Data.mdb.Execute("UPDATE ResCoupons SET iInvoiceInternalKey = @p0 WHERE iItemId = @p1 AND iTblLineId = @p2",
                iInvoiceInternalKey, iItemId, iTblLineId) == 1;
        }
    }
}
