using System;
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
    public class CResMonthlyPaymentLine
    {
        public decimal cAmount { get; set; }
        public decimal cPaid_ByClient { get; set; }
        public DateTime dtDate { get; set; }
        public int iInvoiceInternalKey { get; set; }
        public int iPaymentIndex { get; set; }
    }
}
