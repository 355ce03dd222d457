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
    public class CResNightPrice
    {
        public bool bActive { get; set; }
        public decimal cPrice { get; set; }
    }

    /// <summary>
    /// A room's price night by night, with their total.
    /// </summary>
    public class CResNightPriceList
    {
        public decimal cPrice { get; set; }
        public List<CResNightPrice> lst { get; set; }
    }
}
