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
    public class frmInvoice_Globals
    {
        public frmInvoice_Globals()
        {
            // GEN-TODO
        }
        public decimal Discount { get; set; }
        public int iClientId { get; set; }
        public int iInvoiceItemId { get; set; }
        public int iOrderId { get; set; }
        public short iResItemId { get; set; }
        public CItem Item { get; set; }
        public decimal Vat { get; set; }
    }
}
