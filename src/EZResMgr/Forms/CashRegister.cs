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

namespace EZResMgr.Forms
{
    public class CashRegister : Form
    {
        public CashRegister(CInfoToken p0, short p1, CMdb p2, eCashRegisterForm_t p3)
        {
            // GEN-TODO
        }
        public List<CCashRegItem> RetVal_ItemsList { get; set; }
    }
}
