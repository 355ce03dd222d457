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

namespace EZMiscForms.Forms
{
    public class DlgTouchScreen_SelectItemFromList : Form
    {
        public DlgTouchScreen_SelectItemFromList(CInfoToken p0, CMdb p1, int p2, int p3)
        {
            // GEN-TODO
        }
        public ArrayList Lst { get; set; }
        public CListItem RetVal { get; set; }
        public string sCaption { get; set; }
    }
}
