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
    public class InvoiceEngine
    {
        public InvoiceEngine()
        {
            // GEN-TODO
        }
        public CreditCards Cards { get; set; }
        public List<CInvoiceTenderLine> CCClearsucceeded { get; set; }
        public List<CCouponInvoiceLine> CouponsForInvoice { get; set; }
        public CDBInterface Data { get; set; }
        public List<BCInvoiceBase> Delivery { get; set; }
        public BCInvoice Invoice { get; set; }
        public InvoiceMessage Message { get; set; }
        public bool Ok { get; set; }
        public List<EZBrain.Invoice.CPrevReciept> PrevReciepts { get; set; }
        public BCInvoice Reciept { get; set; }
        public List<BCInvoiceBase> RecieptClosingInvoices { get; set; }
        public CreditCards ReservationCards { get; set; }
        public InvoiceUser User { get; set; }
        public void Draft()
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public void Produce()
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
