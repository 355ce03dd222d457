using System;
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
    public class bxOrders
    {
        public bool bPaid { get; set; }
        public DateTime dtStart { get; set; }
        public int iAgentId { get; set; }
        public int iClientId { get; set; }
        public int iFlag { get; set; }
        public int iRoomStatus { get; set; }
        public int iStatus { get; set; }
    }
}
