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

namespace EZCommon
{
    /// <summary>
    /// The token's dictionary, as the screens that cast to it know it.
    /// </summary>
    public class CDictionary : BCDictionary
    {
        public CDictionary(CMdb a_mdb, eLang_t a_eLang) : base(a_mdb, a_eLang)
        {
        }

    }
}
