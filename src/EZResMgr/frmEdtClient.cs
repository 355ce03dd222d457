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

namespace EZResMgr
{
    public class frmEdtClient : Form
    {
        public frmEdtClient(short p0, int p1, CInfoToken p2, CMdb p3)
        {
            // GEN-TODO
        }
        public int iClientId { get; set; }
    }
}
