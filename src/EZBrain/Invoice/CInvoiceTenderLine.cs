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

namespace EZBrain.Invoice
{
    public class CInvoiceTenderLine
    {
        public CInvoiceTenderLine()
        {
            // GEN-TODO
        }
        public decimal cAmount { get; set; }
        public decimal cExchangeRate { get; set; }
        public bool ClearedByEmv { get; set; }
        public short iCurrency { get; set; }
        public int iTenderId { get; set; }
        public string sDetails { get; set; }
        public string sSlipXml { get; set; }
        public void Dup(CInvoiceTenderLine p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
