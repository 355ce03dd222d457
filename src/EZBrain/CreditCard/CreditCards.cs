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

namespace EZBrain.CreditCard
{
    public class CreditCards : List<CCard>
    {
        public CreditCards(bool p0)
        {
            // GEN-TODO
        }
        public XmlDocument ToXml()
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
