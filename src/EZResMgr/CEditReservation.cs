using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZMisc;
using EZBrain;
using EZBrain.CreditCard;
using EZResMgr;
using EZMiscForms;
using EzModel.Data.Entity;
using EZBrain.Coupon;

namespace EZResMgr
{
    public class CEditReservation : BCReservation
    {
        public decimal cCommission { get; set; }
        public eOrderLineType_t eLineType { get; set; }
        public eTariffType_t eTariffType { get; set; }
        public string sCCard { get; set; }
    }
}
