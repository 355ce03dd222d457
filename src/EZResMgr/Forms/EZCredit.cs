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

namespace EZResMgr.Forms
{
    public class EZCredit : Form
    {
        public EZCredit(CInfoToken p0, CMdb p1, int p2)
        {
            // GEN-TODO
        }
        public bool bAllowChangePayments { get; set; }
        public bool bCardTestedOK { get; set; }
        public bool bDisabledCardNoInput { get; set; }
        public bool bDisabledUserInput { get; set; }
        public bool bEnableCurrencyInput { get; set; }
        public bool bUnknownError { get; set; }
        public decimal cFirstPayment { get; set; }
        public bool ClearByEmv { get; set; }
        public decimal cOtherPayment { get; set; }
        public eCC_ActionType_t eActionType { get; set; }
        public eCC_PaymentType_t eCC_PaymentType { get; set; }
        public bool EzToken { get; set; }
        public int iCardCredCompany { get; set; }
        public int iPayments { get; set; }
        public string sCardNumber { get; set; }
        public string sCreditCardName { get; set; }
        public string sCVV { get; set; }
        public string sExp { get; set; }
        public string sOwnerId { get; set; }
        public string sPciToken { get; set; }
        public string sSlipXml { get; set; }
        public string sTermId { get; set; }
        public string sTermPwd { get; set; }
        public string sValidationNumber { get; set; }
        public string TokenCardNumber { get; set; }
        public void OpenArgs(string p0, decimal p1, short p2, eCC_ActionType_t p3, string p4, string p5, string p6, int p7, int p8, string p9, string p10, eCC_PaymentType_t p11, int p12, string p13, int p14, bool p15)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
