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

namespace EZBrain.RoomsBoard
{
    public class CLstReservationLines
    {
        public CLstReservationLines()
        {
            // GEN-TODO
        }
        public int Count { get; set; }
        public List<int> lst { get; set; }
        public bool IsInList(int p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
