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
    public class CInvFixedDetails
    {
        public CInvFixedDetails()
        {
            // GEN-TODO
        }
        public int iClientId { get; set; }
        public int iHPItemId { get; set; }
        public string sAddress { get; set; }
        public string sAddress2 { get; set; }
        public string sFullName { get; set; }
        public string sHPNumber { get; set; }
        public string sID { get; set; }
        public string sInvoiceBusinessName { get; set; }
        public string sTel1 { get; set; }
        public string sZipCode { get; set; }
    }
}
