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
    public class CreditTrans
    {
        public CreditTrans()
        {
            // GEN-TODO
        }
        public byte Action { get; set; }
        public byte CardCompany { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public bool ClearByEmv { get; set; }
        public string Cvv { get; set; }
        public string Expiry { get; set; }
        public bool EzToken { get; set; }
        public decimal FirstPayment { get; set; }
        public decimal OtherPayment { get; set; }
        public string Owner { get; set; }
        public short Payments { get; set; }
        public byte PaymentType { get; set; }
        public string Terminal { get; set; }
        public string Token { get; set; }
        public string TokenCardNumber { get; set; }
        public string Validation { get; set; }
    }
}
