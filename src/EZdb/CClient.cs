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

namespace EZdb
{
    public class CClient : BCClient
    {
        public CClient(CMdb p0)
        {
            // GEN-TODO
        }
        public decimal cJoinAllowance { get; set; }
        public decimal cPayoutAccountantIndex { get; set; }
        public int iIntroducedBy { get; set; }
        public int iOrigin { get; set; }
        public int iType { get; set; }
        public int iUserDefine { get; set; }
        public string sCID { get; set; }
        public string sDelAttn { get; set; }
        public string sDelCity { get; set; }
        public string sDelCountry { get; set; }
        public string sDelStreet { get; set; }
        public string sINI { get; set; }
        public string sINI2 { get; set; }
        public string sNote { get; set; }
        public string sPassport { get; set; }
        public string sPayoutAllowed { get; set; }
        public string sRemark2 { get; set; }
        public void Fill(BCDBInterface p0, short p1, int p2)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public bool InsUpdClient(CInfoToken p0, CMdb p1, CWebService p2)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
