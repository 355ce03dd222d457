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
    public class CExchangeRates
    {
        public CExchangeRates()
        {
            // GEN-TODO
        }
        public void FillToken(CInfoToken p0, CMdb p1, CItem p2, string p3)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
