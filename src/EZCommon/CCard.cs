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
    public class CCard
    {
        public CCard()
        {
            // GEN-TODO
        }
        public bool bActive { get; set; }
        public bool bChecked { get; set; }
        public bool bEzToken { get; set; }
        public bool bSolid { get; set; }
        public decimal cAouthorization { get; set; }
        public DateTime dtAouthorization { get; set; }
        public int iCardType { get; set; }
        public int iExpMonth { get; set; }
        public int iExpYear { get; set; }
        public string sAouthorizationNo { get; set; }
        public string sCardNo { get; set; }
        public string sCVV { get; set; }
        public string sExp { get; set; }
        public string sID { get; set; }
        public string sToken { get; set; }
        public void FromString(string p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
