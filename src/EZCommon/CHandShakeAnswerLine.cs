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
    /// A question the invoice service asks before it loads a document: its kind (eQuestionType_t),
    /// text, key and, for a choice, the options (key, text).
    /// </summary>
    public class CHandShakeQuestionLine
    {
        public int iType { get; set; }
        public string sQuestion { get; set; }
        public string sKey { get; set; }
        public List<KeyValuePair<int, string>> Options { get; set; }
    }

    public class CHandShakeAnswerLine
    {
        public CHandShakeAnswerLine()
        {
            // GEN-TODO
        }
        public string sAnswer { get; set; }
        public string sKey { get; set; }
    }
}
