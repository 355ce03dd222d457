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
    public class CCMagneticReader
    {
        public CCMagneticReader(string p0)
        {
            // GEN-TODO
        }
        public bool bIsraeliLocalIsracard { get; set; }
        public eTrackSaparator_e eTrackSaparator { get; set; }
        public int iMonth { get; set; }
        public int iYear { get; set; }
        public string sCardExpr { get; set; }
        public string sCardNo { get; set; }
        public string sZCreditFormat { get; set; }
    }
}
