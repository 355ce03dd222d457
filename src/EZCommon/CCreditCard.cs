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
    public class CCreditCard
    {
        public CCreditCard()
        {
            // GEN-TODO
        }
        public eCC_ActionType_t eActionType { get; set; }
        public bool NeedToken { get; set; }
        public string sCardNumber { get; set; }
        public string sCCNumber_ByMagneticReader { get; set; }
        public string sExpirationMonth { get; set; }
        public string sExpirationYear { get; set; }
        public string sFormatCardNumber { get; set; }
        public string sStatus { get; set; }
        public string sTermNo { get; set; }
        public string sTermPwd { get; set; }
        public void MakePaymentThread()
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
