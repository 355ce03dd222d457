using System.Collections.Generic;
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
    public class CFrmInvoiceResponse
    {
        public List<CHandShakeQuestionLine> HandShakeResponse { get; set; }
        public int iErr { get; set; }
        public List<CInvoiceLines_Plus> Lines { get; set; }
        public string sErr { get; set; }
        public object Session_ish { get; set; }
        public string sRemark { get; set; }
    }
}
