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

namespace EZCommon
{
    public class CFrmInvoiceRequest
    {
        public CFrmInvoiceRequest()
        {
            // GEN-TODO
        }
        public List<CHandShakeAnswerLine> HandShakeAnswers { get; set; }
        public int iClientId { get; set; }
        public int iLoadingType { get; set; }
        public int iOrderId { get; set; }
        public int iReservationsLineId { get; set; }
        public int iResItemId { get; set; }
        public int iValue { get; set; }
        public List<FrmInvoice_LineToLoad_Coupon> LinesToLoad_Coupons { get; set; }
        public List<FrmInvoice_LineToLoad_PropertyOwner> LinesToLoad_PropMngMonthly { get; set; }
        public FrmInvoice_LineToLoad_PreSaleCoupon LineToLoad_PreSaleCoupon { get; set; }
        public List<int> lst { get; set; }
        public List<FrmInvoice_LineToLoad_Order> lstOrderd { get; set; }
        public object Session_ish { get; set; }
        public string sMachineName { get; set; }
    }
}
