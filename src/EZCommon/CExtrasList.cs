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
    public class CExtrasList
    {
        public CExtrasList(CDBInterface p0)
        {
            // GEN-TODO
        }
        public CExtra GetExtraBy_iExtraId(int p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public void LoadFromDB(short p0, int p1, eLang_t p2)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
