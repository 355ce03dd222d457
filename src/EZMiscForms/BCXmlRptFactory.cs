using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using EZResMgr;
using EZMiscForms;
using EzModel.Data.Entity;
using EZBrain.Coupon;

namespace EZMiscForms
{
    public class BCXmlRptFactory
    {
        public eRptHeader_t eRptHeader { get; set; }
        public int iInvoiceItemId { get; set; }
        public int iItemId { get; set; }
        public CMdb mdb { get; set; }
    }
}
