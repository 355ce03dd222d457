using System;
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

namespace EzModel.Data.Entity
{
    public class FrmInvoice_LineToLoad_Coupon
    {
        public FrmInvoice_LineToLoad_Coupon()
        {
            // GEN-TODO
        }
        public decimal cValue { get; set; }
        public int iBaseDocId { get; set; }
        public int iBaseDocType { get; set; }
        public int iCouponId { get; set; }
        public short iCouponItemId { get; set; }
        public int iCouponType { get; set; }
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
