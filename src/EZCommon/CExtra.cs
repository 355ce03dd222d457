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
    public class CExtra
    {
        public bool bTuristNoVat { get; set; }
        public bool bVatFree { get; set; }
        public decimal cPropertyOwnerPercent { get; set; }
        public string sDesc { get; set; }
    }
}
