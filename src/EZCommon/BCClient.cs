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
    public class BCClient
    {
        public bool bNoVat { get; set; }
        public int iClientId { get; set; }
        public int iItemId { get; set; }
        public int iLang { get; set; }
        public string sAddress { get; set; }
        public string sAddress2 { get; set; }
        public string sEmailAdd { get; set; }
        public string sFax { get; set; }
        public string sFullName { get; set; }
        public string sID { get; set; }
        public string sTel1 { get; set; }
        public string sTel2 { get; set; }
        public string sZipCode { get; set; }
    }
}
