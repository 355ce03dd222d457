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
    /// <summary>
    /// The kind part of an item's key (item~kind~id), as the item list's barcodes number them.
    /// </summary>
    public enum eInternalItemType_t
    {
        Room = 1,
        Extra = 2,
        Coupon = 3
    }
}
