/*
 * Handles change events from the controls of the invoice page shown in webBrowser1, dispatching on
 * the id of the element that changed. A change of invoice type rebuilds the page: it shows or
 * hides the date, tender, previous-receipt and invoice-line areas, and may load lines from a
 * reservation or find an invoice to base a credit on. It stashes the markup of emptied areas in
 * _InvoiceArea_0, _InvoiceArea_1 and _InvoiceTenderArea so a later type change can put it back,
 * then re-attaches the HTML event handlers. The other ids handle one tender row (payment kind,
 * credit card, voucher amount, installment split, currency conversion) or one invoice line, and
 * most of them finish through OnBlur so totals are recomputed. Every exception is caught and
 * logged, so a failure leaves the page as far as it got.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using GarveZo.MyClasses;
using EZMiscForms;
using EZResMgr;
using EzModel.Data;
using System.Security.Permissions;
using InvoiceDoc = EZBrain.Invoice.InvoiceDoc;
using System.Windows.Forms.ComponentModel;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Read at the top as the previous type and overwritten with the current one before any
        /// area is rebuilt, so the later test for leaving a reservation compares the two.
        /// </summary>
        private eInvoiceType_t _eLastInvoiceType; // the type ddl_Change last set up (the drop-down already holds the new one)

        /// <summary>
        /// sId is either "ddlInvoiceType" or a semicolon-separated id whose first part names the
        /// control and whose later parts are indices, such as "TenderId;2" or "tbs;3;2" (column 3
        /// of tender row 2).
        /// </summary>
        public void ddl_Change(string sId)
        {
            // Called before any branch is chosen, so it runs even when sId matches none of them.
            _Token.MarkSystemClicked();

            try
            {
                HtmlElement oHElement;
                eInvoiceType_t eOldInvoiceType;
                // For example, "tbs;3;2" gives {"tbs","3","2"} and "ddlInvoiceType" gives a single
                // element; only the branches for multi-part ids read ids[1] or ids[2].
                String[] ids = sId.Split(Convert.ToChar(";"));

                // The type drop-down is matched on the whole id; every other control is matched on
                // ids[0].
                if (sId == "ddlInvoiceType")
                {
                    oHElement = webBrowser1.Document.GetElementById("ddlInvoiceType");
                    // Captured before _eLastInvoiceType is overwritten just below, because that
                    // field is what tells the method which type the page was last set up for.
                    eOldInvoiceType = _eLastInvoiceType;

                    // With previous receipts on record, choosing invoice-receipt shows message
                    // 1149; if the dialog does not return OK, only the drop-down's value is set
                    // back to the receipt type, since _eInvoiceType is not reassigned in this
                    // method.
                    if (_bHasPrevReciepts && _eInvoiceType == eInvoiceType_t.eInvoiceReciept)
                        if (CMsg.Show(_Token, _mdb.Msg(1149, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information) != DialogResult.OK)
                            oHElement.SetAttribute("value", ((int)eInvoiceType_t.eReciept).ToString());
                    // From here on the old type is kept only in eOldInvoiceType.
                    _eLastInvoiceType = _eInvoiceType;
                    
                    // The value-date field is shown for five types and prefilled with today's date
                    // in the current culture's short date format; the other types hide it.
                    if (_eInvoiceType == eInvoiceType_t.eInvoice
                        || _eInvoiceType == eInvoiceType_t.eCreditInvoice
                        || _eInvoiceType == eInvoiceType_t.eReservation
                        || _eInvoiceType == eInvoiceType_t.eReciept
                        || _eInvoiceType == eInvoiceType_t.eDefinite)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { "dtValueArea" });
                        oHElement = webBrowser1.Document.GetElementById("tbsdtValue");
                        oHElement.SetAttribute("value", DateTime.Now.ToShortDateString());
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "dtValueArea" });
                    }

                    // Only invoice and receipt have a payment date, also prefilled with today.
                    if (_eInvoiceType == eInvoiceType_t.eInvoice
                        || _eInvoiceType == eInvoiceType_t.eReciept)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { "dtPaymentArea" });
                        oHElement = webBrowser1.Document.GetElementById("tbsdtPayment");
                        oHElement.SetAttribute("value", DateTime.Now.ToShortDateString());
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "dtPaymentArea" });
                    }

                    // The remark is cleared for every type outside this list, so text typed while
                    // one of these five types is selected survives a switch among them.
                    if (_eInvoiceType != eInvoiceType_t.eInvoice
                        && _eInvoiceType != eInvoiceType_t.eInvoiceReciept
                        && _eInvoiceType != eInvoiceType_t.eReciept
                        && _eInvoiceType != eInvoiceType_t.eReciept_Closing
                        && _eInvoiceType != eInvoiceType_t.Refaund)
                    {
                        oHElement = webBrowser1.Document.GetElementById("tbsRemark");
                        oHElement.SetAttribute("value", "");
                    }

                    // && binds tighter than ||, so the checkbox test applies only to credit
                    // invoices: a credit invoice gets a tender area only while
                    // "bInvoiceCreadit_ShowTenderArea" reads back as checked, compared against the
                    // text "True".
                    if (_eInvoiceType == eInvoiceType_t.eInvoiceReciept
                        || _eInvoiceType == eInvoiceType_t.eDefinite
                        || _eInvoiceType == eInvoiceType_t.eReciept
                        || _eInvoiceType == eInvoiceType_t.ePOS
                        || _eInvoiceType == eInvoiceType_t.eCreditInvoice && webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString() 
                        || _eInvoiceType == eInvoiceType_t.Refaund
                        || _eInvoiceType == eInvoiceType_t.eReservation)
                    {
                        // The else branch below empties this area and saves its markup; the code
                        // treats a null InnerHtml as that emptied state and puts the saved markup
                        // back.
                        oHElement = webBrowser1.Document.GetElementById("InvoiceTenderArea");
                        if (oHElement.InnerHtml == null)
                        {
                            oHElement.InnerHtml = _InvoiceTenderArea;
                            ddl_Change("ddliCurrency");
                        }

                        // The handlers are removed before being added so that choosing a type with
                        // a tender area several times leaves one handler per event on row 0, not
                        // one per change.
                        oHElement = webBrowser1.Document.GetElementById("TenderId;0");
                        oHElement.Click -= new HtmlElementEventHandler(e_Click);
                        oHElement.Click += new HtmlElementEventHandler(e_Click);

                        // Row 0's price field gets key, focus and blur handlers, which drive the
                        // tender totals.
                        oHElement = webBrowser1.Document.GetElementById("TendercPrice;0");
                        oHElement.KeyPress -= new HtmlElementEventHandler(e_KeyPress);
                        oHElement.LostFocus -= new HtmlElementEventHandler(e_LostFocus);
                        oHElement.GotFocus -= new HtmlElementEventHandler(e_GotFocus);
                        oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                        oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                        oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);

                        oHElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                        oHElement.Click -= new HtmlElementEventHandler(e_Click);
                        oHElement.Click += new HtmlElementEventHandler(e_Click);

                        // The row 0 price is blanked unless its sValidationNumber attribute holds
                        // something, then OnBlur recomputes from the cleared value.
                        oHElement = webBrowser1.Document.GetElementById("TendercPrice;0");
                        if (oHElement.GetAttribute("sValidationNumber").Length == 0) oHElement.SetAttribute("value", "");

                        OnBlur(oHElement.Id, "");
                    }
                    else
                    {
                        // Types without tenders keep the current tender markup in
                        // _InvoiceTenderArea before emptying the area, so switching back restores
                        // what was typed.
                        oHElement = webBrowser1.Document.GetElementById("InvoiceTenderArea");
                        if (oHElement.InnerHtml != null)
                            _InvoiceTenderArea = oHElement.InnerHtml;

                        oHElement.InnerHtml = "";
                    }

                    // bFirstTime_ddlChanged is cleared near the end of this branch, so previous
                    // receipts are loaded here only on later type changes, never on the first one.
                    if (!bFirstTime_ddlChanged && _eInvoiceType == eInvoiceType_t.eReciept && _bHasPrevReciepts)
                        Load_Gui_PrevReciepts();

                    oHElement = webBrowser1.Document.GetElementById("Area_PrevReciepts");
                    // The previous-receipts area is visible only for a receipt when previous
                    // receipts exist.
                    webBrowser1.Document.InvokeScript((_eInvoiceType == eInvoiceType_t.eReciept && _bHasPrevReciepts ? "Show" : "Hide"), new object[] { oHElement.Id });


                    // A refund shows no invoice lines: both line areas are saved into
                    // _InvoiceArea_0 and _InvoiceArea_1, emptied and hidden, and the discount area
                    // is hidden too.
                    if (_eInvoiceType == eInvoiceType_t.Refaund)
                    {
                        oHElement = webBrowser1.Document.GetElementById("InvoiceArea;0");
                        _InvoiceArea_0 = oHElement.InnerHtml;
                        oHElement.InnerHtml = "";
                        webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                        oHElement = webBrowser1.Document.GetElementById("InvoiceArea;1");
                        _InvoiceArea_1 = oHElement.InnerHtml;
                        oHElement.InnerHtml = "";
                        webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                        oHElement = webBrowser1.Document.GetElementById("DiscountArea");
                        webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                        // PrevRecieptsArea is checked for null because it may be missing from the
                        // page; when present it is hidden and emptied.
                        oHElement = webBrowser1.Document.GetElementById("PrevRecieptsArea");
                        if (oHElement != null)
                        {
                            webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });
                            oHElement.InnerHtml = "";
                        }
                    }
                    else if (_eInvoiceType == eInvoiceType_t.eReservation
                        || _eInvoiceType == eInvoiceType_t.ePOS
                        || _eInvoiceType == eInvoiceType_t.eDefinite)
                    {
                        // Only reservation and POS read the item parameter cNikuyMasBaMakor; a
                        // missing or non-numeric value becomes 0, which keeps its checkbox area
                        // hidden.
                        if (_eInvoiceType == eInvoiceType_t.eReservation 
                            || _eInvoiceType == eInvoiceType_t.ePOS)
                        {
                            try { _cNikuyMasBaMakor = Convert.ToDecimal(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cNikuyMasBaMakor")); }
                            catch { _cNikuyMasBaMakor = 0; }
                            if (_cNikuyMasBaMakor > 0)
                            {
                                oHElement = webBrowser1.Document.GetElementById("divcNikuyMasBaMakor");
                                if (oHElement != null)
                                {
                                    webBrowser1.Document.InvokeScript("Show", new object[] { oHElement.Id });
                                    // When the item parameter bDefaultNoNikuyMasBaMakor is "True",
                                    // the checkbox is unchecked and routed through bt_Click, the
                                    // same path as a user click.
                                    if (_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bDefaultNoNikuyMasBaMakor") == true.ToString())
                                    {
                                        oHElement = webBrowser1.Document.GetElementById("bNikuyMasBaMakor");
                                        oHElement.SetAttribute("checked", "");
                                        bt_Click(oHElement.Id);
                                    }
                                }
                            }
                        }

                        // The form type defaults to a regular invoice; the options dialog
                        // (messages 149 and 150) is asked only for a reservation that does not
                        // need a receipt and when _bFalseAlarm is not set.
                        int iInvFormType = (int)CInvoice.eInvFormType.RegularInvoice;
                        if (_eInvoiceType == eInvoiceType_t.eReservation && !_bNeedMakeReciept)
                        {
                            if (!_bFalseAlarm)
                            {
                                iInvFormType = (int)CMsg.ShowOptions(this, _Token, _mdb.Msg(149, _Token.eLang),
                                    _mdb.Msg(150, _Token.eLang));
                            }

                            // Closing-invoice state is reset on every such reservation selection,
                            // so a list chosen on an earlier pass is not reused.
                            _bRecieptClosingInvoices = false;
                            _cRecieptClosingInvoices = 0;
                            if (_lstRecieptClosingInvoices != null)
                                _lstRecieptClosingInvoices.Clear();

                            // With closing invoices chosen but no client yet, the client lookup is
                            // run first; the next test re-reads iClientId, so the selection dialog
                            // follows in the same pass only if a client is set by then.
                            if (iInvFormType == (int)CInvoice.eInvFormType.RecieptClosingInvoices
                                && _GGlobals.iClientId == 0)
                                OnEnter_Click("tbsUserFullName");

                            if (iInvFormType == (int)CInvoice.eInvFormType.RecieptClosingInvoices && _GGlobals.iClientId > 0)
                            {
                                // Lists the client's open invoices; only an OK result with at
                                // least one invoice switches closing mode on.
                                InvoiceSelection dlg = new InvoiceSelection(_Token, _mdb, _GGlobals.Item, _Params.iHPIndex, _GGlobals.iClientId, eDlgInvoiceSelection_t.OpenInvoices);
                                dlg.ShowDialog(this);
                                if (dlg.DialogResult == DialogResult.OK)
                                {
                                    _lstRecieptClosingInvoices = dlg.lstInoices;
                                    if (_lstRecieptClosingInvoices != null && _lstRecieptClosingInvoices.Count > 0)
                                    {
                                        _bRecieptClosingInvoices = true;
                                        _cRecieptClosingInvoices = 0;
                                        // The remark becomes the translated "Payment Invoice"
                                        // followed by the invoice ids joined with ';', with no
                                        // space before the first id; ids 101 and 102 give "...
                                        // Invoice101;102".
                                        string sH = _Token.Dictionary.Translate("Payment") + " " + _Token.Dictionary.Translate("Invoice");
                                        for (int k = 0; k < _lstRecieptClosingInvoices.Count; k++)
                                        {
                                            // Amounts are summed as the loop goes; invoices of 100
                                            // and 250 give _cRecieptClosingInvoices 350.
                                            _cRecieptClosingInvoices += ((CInvoice)_lstRecieptClosingInvoices[k]).cAmount;
                                            // One query per selected invoice maps its internal key
                                            // to the iInvoiceId shown in the remark.
                                            string sSql = "select iInvoiceId from InvoiceHeader where iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + ((CInvoice)_lstRecieptClosingInvoices[k]).iInvoiceInternalKey;
                                            int iInv = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                            sH += (k > 0 ? ";" : "") + iInv;
                                        }
                                        oHElement = webBrowser1.Document.GetElementById("tbsRemark");
                                        oHElement.SetAttribute("value", sH);

                                        // The tender price is filled only when tender row 0 exists
                                        // on the page.
                                        oHElement = webBrowser1.Document.GetElementById("TendercPrice;0");
                                        if (oHElement != null)
                                        {
                                            oHElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                                            // The row's currency is read before the amount is
                                            // written, so the amount is recorded as being in that
                                            // currency.
                                            int iCurrency = Convert.ToInt32(oHElement.GetAttribute("value"));

                                            oHElement = webBrowser1.Document.GetElementById("TendercPrice;0");
                                            decimal ctp = _cRecieptClosingInvoices;

                                            // If previous receipts exist and message 1143 returns
                                            // OK, their amounts are subtracted and
                                            // _bTakeInAccountPrevOpenReciepts is set; for example
                                            // 350 minus one receipt of 50 leaves 300.
                                            if (_lstPrevReciepts != null && _lstPrevReciepts.Count > 0)
                                            {
                                                if (CMsg.Show(_Token, _mdb.Msg(1143, _Token.eLang), MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question) == DialogResult.OK)
                                                {
                                                    _bTakeInAccountPrevOpenReciepts = true;
                                                    for (int iCnt = 0; iCnt < _lstPrevReciepts.Count; iCnt++)
                                                        ctp -= ((EZBrain.Invoice.CPrevReciept)_lstPrevReciepts[iCnt]).cAmount;
                                                }
                                            }

                                            // cNikuyMasBaMakor is used as a percentage taken off
                                            // the amount: 300 with 2 gives 300 - 6 = 294, written
                                            // as "294.00"; "N2" also adds the culture's group
                                            // separators, as in "1,234.00". Dividing by 1 leaves
                                            // the value unchanged.
                                            if (_cNikuyMasBaMakor > 0)
                                                oHElement.SetAttribute("value", ((ctp - ctp * this._cNikuyMasBaMakor / 100) / 1).ToString("N2"));
                                            else
                                                oHElement.SetAttribute("value", (ctp / 1).ToString("N2"));

                                            // The price field's name attribute records which
                                            // currency its value is in; the currency-change branch
                                            // reads it back as the original currency.
                                            oHElement.SetAttribute("name", iCurrency.ToString());
                                            OnBlur("TendercPrice;0", "");
                                        }
                                    }
                                }
                            }
                        }

                        // The invoice lines are hidden when neither mix mode nor receipt-detail
                        // printing is on, when a non-regular form type was chosen, when there is
                        // no order, or for a definite invoice; otherwise they are rebuilt from the
                        // reservation.
                        if ((!_Params.bRecieptsMixMode && !_Params.bPrintRecieptDetails) ||
                            iInvFormType != (int)CInvoice.eInvFormType.RegularInvoice || _GGlobals.iOrderId == 0 ||
                            _eInvoiceType == eInvoiceType_t.eDefinite)
                        {
                            oHElement = webBrowser1.Document.GetElementById("InvoiceArea;0");
                            _InvoiceArea_0 = oHElement.InnerHtml;
                            oHElement.InnerHtml = "";
                            webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                            oHElement = webBrowser1.Document.GetElementById("InvoiceArea;1");
                            _InvoiceArea_1 = oHElement.InnerHtml;
                            oHElement.InnerHtml = "";
                            webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                            oHElement = webBrowser1.Document.GetElementById("DiscountArea");
                            webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });

                            oHElement = webBrowser1.Document.GetElementById("PrevRecieptsArea");
                            if (oHElement != null)
                            {
                                webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });
                                oHElement.InnerHtml = "";
                            }
                        }
                        else
                        {
                            // Restores the markup saved when the line areas were last emptied.
                            oHElement = webBrowser1.Document.GetElementById("InvoiceArea;0");
                            oHElement.InnerHtml = _InvoiceArea_0;
                            oHElement = webBrowser1.Document.GetElementById("InvoiceArea;1");
                            oHElement.InnerHtml = _InvoiceArea_1;

                            oHElement = webBrowser1.Document.GetElementById("lblsAdvancePayment");
                            string s = "";
                            // The label shows one rate when both VAT rates match; otherwise, with
                            // 17 and 0, it reads "VAT 17%(rooms 0%)" in translated words.
                            if (_cVat == _cVatRooms)
                                s= _Token.Dictionary.Translate("VAT", _Token.eLang) + " " + _cVat + "%";
                            else
                                s=_Token.Dictionary.Translate("VAT", _Token.eLang) + " " + _cVat + "%(" + _Token.Dictionary.Translate("rooms", _Token.eLang) + " " + _cVatRooms + "%)";
                            oHElement.InnerText = s;
                            
                            // Row 0's item list gets a placeholder option with value "0" and then
                            // one option per item whose value is its sBarcode; the item-line
                            // branch below matches on that value and treats "0" as no item.
                            oHElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;0");
                            webBrowser1.Document.InvokeScript("AddOption",
                                new object[] { oHElement.Id.ToString(), _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("item", _Token.eLang), "0" });

                            for (int i = 0; _aItemsList != null && i < _aItemsList.Count; i++)
                            {
                                webBrowser1.Document.InvokeScript("AddOption",
                                    new object[] { oHElement.Id.ToString(),
                                    ((CSimpleItem)_aItemsList[i]).sDesc,
                                    ((CSimpleItem)_aItemsList[i]).sBarcode});
                            }
                            oHElement.SetAttribute("value", "0");

                            // Lines are cleared and iLineCounter set to -1 before
                            // LoadInvoiceLines_ByRes adds the reservation's lines.
                            _Invoice.lstInvoiceLines.Clear();
                            iLineCounter = -1;

                            COrderKey oOrderKey = new COrderKey();
                            oOrderKey.iItemId = _GGlobals.iResItemId;
                            oOrderKey.iOrderId = _GGlobals.iOrderId;

                            // The reservation object is kept on _Params.m_Reservation; the
                            // credit-card tender branch later reads its card and order from there.
                            _Params.m_Reservation = new COffLineEditReservation(oOrderKey.iItemId, _Token, _mdb);
                            _Params.m_Reservation.iOrderId = oOrderKey.iOrderId;
                            DataSet oDSGuran = null;

                            _Params.m_Reservation.Fill(_Token.GetItem(oOrderKey.iItemId).iParentItemId, oOrderKey.iItemId, eOrderLineType_t.eApp, _Params.m_Reservation.iOrderId,
                                Convert.ToInt16(eLang_t.Eng), ref oDSGuran,
                                true, eInvoiceType_t.eReservation, true, _Params.bMnthlyPay_CoordinatePayments, eResFill_t.Complete);
                            _bReceiptWithDetails = true;

                            // The VAT-included choice follows the reservation ("1" when its prices
                            // carry no VAT) and is locked so it cannot drift from the loaded
                            // lines.
                            oHElement = webBrowser1.Document.GetElementById("ddlVatIncluded");
                            oHElement.SetAttribute("disabled", "disabled");

                            oHElement.SetAttribute("value",
                                _Params.m_Reservation.bPriceWithNoVat ? "1" : "0");

                            LoadInvoiceLines_ByRes(_Params.m_Reservation, oOrderKey, false, false, false);
                           
                            // The type drop-down is locked unless both mix mode and receipt-detail
                            // printing are on.
                            if (!_Params.bRecieptsMixMode || !_Params.bPrintRecieptDetails)
                            {
                                oHElement = webBrowser1.Document.GetElementById("ddlInvoiceType");
                                oHElement.SetAttribute("disabled", "disabled");
                            }

                            // _Invoice is passed by ref to Load_Prev_Reciepts_as_Invoices after
                            // its lines are loaded.
                            Load_Prev_Reciepts_as_Invoices(ref _Invoice, oOrderKey, false);

                            // The remark names the reservation in the client's language,
                            // _eClientLang, not the user's.
                            string sRemark = _Token.Dictionary.Translate("ReservationNo", _eClientLang) + ": " + _GGlobals.iOrderId;
                            webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", sRemark);
                        }
                    }
                    else
                    {
                        // For the remaining types both line areas are shown; oHElement still
                        // points at area 0 for the null test below.
                        oHElement = webBrowser1.Document.GetElementById("InvoiceArea;0");
                        webBrowser1.Document.InvokeScript("Show", new object[] { oHElement.Id });

                        webBrowser1.Document.InvokeScript("Show", new object[] { "InvoiceArea;1" });

                        // A null InnerHtml on area 0 means the areas were emptied by an earlier
                        // type change, so both are refilled from the saved markup.
                        if (oHElement.InnerHtml == null)
                        {
                            oHElement.InnerHtml = _InvoiceArea_0;
                            oHElement = webBrowser1.Document.GetElementById("InvoiceArea;1");
                            oHElement.InnerHtml = _InvoiceArea_1;
                        }

                        // Only when leaving a reservation are handlers re-attached to rows 1 and
                        // up.
                        if (eOldInvoiceType == eInvoiceType_t.eReservation && _eInvoiceType != eInvoiceType_t.eReservation)
                        {
                            // Each loop walks rows from 1 and stops at the first missing id; if
                            // rows 1 to 3 exist and 4 does not, row 5 is never reached.
                            int i = 1;
                            oHElement = webBrowser1.Document.GetElementById("chkYesno;" + i);
                            while (oHElement != null)
                            {
                                oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                oHElement.Click += new HtmlElementEventHandler(e_Click);
                                i++;
                                oHElement = webBrowser1.Document.GetElementById("chkYesno;" + i);
                            }

                            i = 1;
                            // Description fields of each row get the same four handlers as the
                            // yes/no boxes.
                            oHElement = webBrowser1.Document.GetElementById("tbsDesc;" + i);
                            while (oHElement != null)
                            {
                                oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                oHElement.Click += new HtmlElementEventHandler(e_Click);
                                i++;
                                oHElement = webBrowser1.Document.GetElementById("tbsDesc;" + i);
                            }

                            i = 1;
                            // Price fields of each row, again from row 1 up to the first gap.
                            oHElement = webBrowser1.Document.GetElementById("tbcPrice;" + i);
                            while (oHElement != null)
                            {
                                oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                oHElement.Click += new HtmlElementEventHandler(e_Click);
                                i++;
                                oHElement = webBrowser1.Document.GetElementById("tbcPrice;" + i);
                            }

                            i = 1;
                            // Item lists of each row, starting at 1 because row 0 is handled
                            // separately below.
                            oHElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + i);
                            while (oHElement != null)
                            {
                                oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                oHElement.Click += new HtmlElementEventHandler(e_Click);
                                i++;
                                oHElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + i);
                            }

                            // The other fields get what LoadNewLine built them with: text fields
                            // their key and focus handlers, the no-VAT box and the currency list
                            // their click and double click, row 0's box and item list their click.
                            foreach (string sName in new string[] { "tbiQty;", "tbcDiscount;", "tbcUnitPrice;", "chkNoVat;", "ddliLinesCurrency;" })
                                for (i = 1; (oHElement = webBrowser1.Document.GetElementById(sName + i)) != null; i++)
                                    if (sName.StartsWith("tb"))
                                    {
                                        oHElement.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                        oHElement.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                        oHElement.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                    }
                                    else
                                    {
                                        // Entries whose prefix does not start with "tb" (the
                                        // no-VAT box and the lines currency list) get click and
                                        // double click instead of key and focus handlers.
                                        oHElement.Click += new HtmlElementEventHandler(e_Click);
                                        oHElement.DoubleClick += new HtmlElementEventHandler(eNew_DoubleClick);
                                    }
                            foreach (string sId0 in new string[] { "chkNoVat;0", "ddliItemInternalKey;0" })
                                if ((oHElement = webBrowser1.Document.GetElementById(sId0)) != null)
                                    oHElement.Click += new HtmlElementEventHandler(e_Click);
                        }
                    }

                    // A credit invoice starts from a cleared form and warns with message 114 when
                    // no invoice is set as its base.
                    if (_eInvoiceType == eInvoiceType_t.eCreditInvoice)
                    {
                        Clear();

                        if (_iInvoiceCreditBasedOn == (int)eCreditInvoiceBasedOn.eNothing)
                            CMsg.Show(_Token, _mdb.Msg(114, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // The total label reads "Balance refund" for a credit invoice and
                        // "Balance" for every other type.
                        oHElement = webBrowser1.Document.GetElementById("lblTotal");
                        if (oHElement != null)
                            oHElement.InnerHtml = "<b>" + _Token.Dictionary.Translate("Balance refund", _Token.eLang) + "</b>";

                        if (_GGlobals.iOrderId > 0)
                        {
                            // Finds the latest invoice of type 0 or 2 for this order and client;
                            // both ids are put into the SQL text by Replace, not passed as
                            // parameters.
                            string sSql = "select max(iInvoiceInternalKey) from InvoiceHeader where iItemId = " + _GGlobals.iResItemId +
                                    " and (iInvoiceType = 0 OR iInvoiceType = 2) AND iOrderId = @iOrderId AND iClientId = @iClientId";
                            sSql = sSql.Replace("@iOrderId", _GGlobals.iOrderId.ToString()); sSql = sSql.Replace("@iClientId", _GGlobals.iClientId.ToString());

                            int iInvoiceInternalKey;
                            // When no row matches, or the result cannot be converted, the key is
                            // left at 0 and no question is asked.
                            try { iInvoiceInternalKey = Convert.ToInt32(_mdb.ExecuteScaler(sSql)); }
                            catch { iInvoiceInternalKey = 0; }

                            if (iInvoiceInternalKey > 0)
                            {

                                if (CMsg.Show(_Token, _mdb.Msg(92, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                {
                                    // The assignment inside the argument stores the found key in
                                    // _iInvoiceCreditBasedOn before the credit is loaded from that
                                    // invoice.
                                    LoadInvoiceCredit_BasedOnInvoice(_GGlobals.iResItemId, _iInvoiceCreditBasedOn = iInvoiceInternalKey);
                                }
                            }
                        }
                    }
                    else
                    {
                        oHElement = webBrowser1.Document.GetElementById("lblTotal");
                        if (oHElement != null)
                            oHElement.InnerHtml = "<b>" + _Token.Dictionary.Translate("Balance", _Token.eLang) + "</b>";
                    }

                    // A credit invoice with no base gets its tender checkbox shown, checked and
                    // clicked through bt_Click, which opens the tender area; the earlier tender
                    // test read this checkbox before it was checked here.
                    if (_eInvoiceType == eInvoiceType_t.eCreditInvoice
                        && _iInvoiceCreditBasedOn == (int)eCreditInvoiceBasedOn.eNothing)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { "InvoiceTenderArea_bShow" });
                        oHElement = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea");
                        if (oHElement != null)
                            oHElement.SetAttribute("checked", "checked");
                        bt_Click("bInvoiceCreadit_ShowTenderArea");
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "InvoiceTenderArea_bShow" });
                    }

                    // Recomputes from exchange-rate row 1 after the type change, then marks the
                    // first call as done so later changes may load previous receipts.
                    OnBlur("tbcExchangeRate;1", "");
                    bFirstTime_ddlChanged = false;

                    // In manual-invoice mode, AddMultipleResAdds is hidden for reservation, POS
                    // and definite types and shown for the rest.
                    if (_Params.bManualInvoice)
                    {
                        oHElement = webBrowser1.Document.GetElementById("AddMultipleResAdds");

                        if (_eInvoiceType == eInvoiceType_t.eReservation
                            || _eInvoiceType == eInvoiceType_t.ePOS
                            || _eInvoiceType == eInvoiceType_t.eDefinite)
                        {
                            webBrowser1.Document.InvokeScript("Hide", new object[] { oHElement.Id });
                        }
                        else
                        {
                            webBrowser1.Document.InvokeScript("Show", new object[] { oHElement.Id });
                        }
                    }
                }
                else if (ids[0] == "TenderId")
                {
                    // ids[1] is the tender row; its selected value is the tender type, 0 or less
                    // meaning none.
                    oHElement = webBrowser1.Document.GetElementById("TenderId;" + ids[1]);
                    Int32 iTenderId = Convert.ToInt32(oHElement.GetAttribute("value"));
                    // The chosen tender id goes through the error logger even though nothing
                    // failed.
                    CLogger.LogErr(String.Format("iTenderId: {0}", iTenderId));
                    LoadTenderDetailsArea((eTenderType_t)iTenderId, Convert.ToInt32(ids[1]));

                    // Picking a real tender adds the next empty row (row 2 adds row 3), focuses
                    // the first detail field and enables the row's price and currency.
                    if (iTenderId > 0)
                    {
                        LoadTenderNewLine(Convert.ToInt32(ids[1]) + 1);
                        HtmlElement element;
                        element = webBrowser1.Document.GetElementById("tbs;0;" + ids[1]);
                        if (element != null)
                        {
                            element.InvokeMember("focus");
                        }

                        webBrowser1.Document.GetElementById("TendercPrice;" + ids[1]).SetAttribute("disabled", "");
                        webBrowser1.Document.GetElementById("ddliTenderCurrency;" + ids[1]).SetAttribute("disabled", "");

                        try
                        {
                            // credit
                            if (iTenderId == (int)eTenderType_t.eCredit)
                            {
                                CLogger.LogErr(String.Format("Credit card payment method"));

                                // When the loaded reservation carries a card string not starting
                                // with eight zero characters, RelocateCreditCard is called with it
                                // before the user picks a card.
                                if (_Params.m_Reservation != null && _Params.m_Reservation.sCCard.Length > 0
                                    && _Params.m_Reservation.sCCard.Substring(0, 8) != "00000000")
                                {
                                    frmOrder.RelocateCreditCard(_Token, _mdb, _Service,
                                    _Params.m_Reservation.sCCard, _Params.m_Reservation.iOrderId,
                                    _Params.m_Reservation.iItemId, _Params.m_Reservation.eLineType);
                                }
                                
                                // QueryCreditCards runs before SelectCreditCard; a null card
                                // appends message 467 to the row's cell and returns, which also
                                // skips the focus step below.
                                QueryCreditCards();
                                CCard oCard = SelectCreditCard();

                                if (oCard == null)
                                {
                                    CLogger.LogErr(String.Format("Card is null"));
                                    webBrowser1.Document.
                                        GetElementById(String.Format("TenderLineCell;Col;1;Row;{0}", ids[1])).InnerHtml 
                                        += _Token.Msgs.Msg(467);
                                    return;
                                }

                                // The flag passed to CreditCards is true when the reservation
                                // item's license type has the eywHospitalityPlus_ChgId bit set.
                                CreditCards cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType
                                    & Convert.ToInt32(eLicenseType_t.eywHospitalityPlus_ChgId)) > 0);

                                cards.Add(oCard);
                                string s = ToCreditCards(cards);
                                webBrowser1.Document.
                                    GetElementById(String.Format("TenderLineCell;Col;1;Row;{0}", ids[1])).InnerHtml 
                                    += s;

                                // The card is kept in _Cards as a TenderCard tied to this row
                                // number, built from the card's string form.
                                TenderCard tc = new TenderCard(Convert.ToInt16(ids[1]));
                                tc.FromString(oCard.ToString());
                                _Cards.Add(tc);

                                HtmlElement elem = webBrowser1.Document.GetElementById(String.Format("TendercPrice;{0}", ids[1]));
                                // An authorization lower than the row price caps the price: price
                                // 500 with authorization 300 becomes 300, and OnBlur recomputes
                                // the totals.
                                if (!String.IsNullOrEmpty(tc.sAouthorizationNo) && tc.cAouthorization < Convert.ToDecimal(elem.GetAttribute("value")))
                                {
                                    elem.SetAttribute("value", tc.cAouthorization.ToString());
                                    OnBlur(String.Format("TendercPrice;{0}", ids[1]), String.Empty);
                                }
                            }
                            // After a credit tender, focus moves to detail field 5 of the row; a
                            // focus failure is ignored.
                            if (iTenderId == (int)eTenderType_t.eCredit)
                            {
                                oHElement = webBrowser1.Document.GetElementById("tbs;5;" + ids[1]);
                                try
                                {
                                    oHElement.InvokeMember("focus");
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Choosing no tender disables the row's price and currency so nothing is
                        // entered for an empty row.
                        webBrowser1.Document.GetElementById("TendercPrice;" + ids[1]).SetAttribute("disabled", "disabled");
                        webBrowser1.Document.GetElementById("ddliTenderCurrency;" + ids[1]).SetAttribute("disabled", "disabled");
                    }
                }
                else if (ids[0] == "tbs")
                {
                    // For a "tbs" id, ids[1] is the detail column and ids[2] the tender row.
                    oHElement = webBrowser1.Document.GetElementById("TenderId;" + ids[2]);
                    if (Convert.ToInt32(oHElement.GetAttribute("value")) == (int)eTenderType_t.eTenderReceipt)
                    {
                        string sql;
                        decimal cAmount = 0;
                        Int16 iTenRecieptId = 0;

                        oHElement = webBrowser1.Document.GetElementById(sId);
                        string s = oHElement.GetAttribute("value");
                        try
                        {
                            // The voucher id is the text before the first '-': "12-ABC" gives 12;
                            // a value that does not parse leaves it 0.
                            iTenRecieptId = Convert.ToInt16(s.Split(Convert.ToChar("-"))[0]);
                        }
                        catch { }
                        sql = "select cValue from VoucherTypes where iItemId = " + _GGlobals.Item.iInvoiceItemId +
                            " and iVoucherId = " + iTenRecieptId;
                        try
                        {
                            cAmount = Convert.ToDecimal(_mdb.ExecuteScaler(sql));
                        }
                        catch { }

                        // A voucher type with a positive value fixes the price to that value and
                        // locks it; otherwise the price is set to 0.00 and left open.
                        if (cAmount > 0)
                        {
                            oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + ids[2]);
                            oHElement.SetAttribute("value", cAmount.ToString("N2"));
                            oHElement.SetAttribute("disabled", "disabled");
                            OnBlur(oHElement.Id, cAmount.ToString());
                        }
                        else
                        {
                            oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + ids[2]);
                            oHElement.SetAttribute("value", 0.ToString("N2"));
                            oHElement.SetAttribute("disabled", "");
                            OnBlur(oHElement.Id, cAmount.ToString());
                        }
                    }
                    else
                    {
                        // Column 1 is a yes/no list; yesNo is 1 plus its value, so value 0 gives 1
                        // and locks columns 2 to 4 while any other value unlocks them.
                        if (ids[1] == "1")
                        {
                            oHElement = webBrowser1.Document.GetElementById(sId);

                            int yesNo = 1 + Convert.ToInt32(oHElement.GetAttribute("value"));
                            int iTenderIndex = Convert.ToInt32(ids[2]);

                            if (yesNo == 1)
                            {
                                // When locked, column 2 is disabled and set to "1" (one payment)
                                // and columns 3 and 4 are made read-only, cleared and greyed.
                                for (int i = 2; i < 5; i++)
                                {
                                    oHElement = webBrowser1.Document.GetElementById("tbs;" + i + ";" + iTenderIndex);
                                    oHElement.Style += ";background-color:#EFEDEA";
                                    if (i == 2)
                                    {
                                        oHElement.SetAttribute("disabled", "disabled");
                                        oHElement.SetAttribute("value", "1");
                                    }
                                    else
                                    {
                                        oHElement.SetAttribute("ReadOnly", "ReadOnly");
                                        oHElement.SetAttribute("value", "");
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 2; i < 5; i++)
                                {
                                    oHElement = webBrowser1.Document.GetElementById("tbs;" + i + ";" + iTenderIndex);
                                    oHElement.SetAttribute("ReadOnly", "");
                                    oHElement.Style = oHElement.Style.Replace("; BACKGROUND-COLOR: #EFEDEA", "");
                                    if (i == 2)
                                        oHElement.SetAttribute("disabled", "");
                                    else
                                        oHElement.SetAttribute("ReadOnly", "");
                                }
                            }
                        }
                        else
                        {
                            // Any other column holds the number of payments, which splits the
                            // row's price into a first payment (column 3) and each later payment
                            // (column 4).
                            Int32 iTenderIndex = Convert.ToInt32(ids[2]);
                            decimal cAmount = 0;
                            oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + iTenderIndex);
                            try { cAmount = Convert.ToDecimal(oHElement.GetAttribute("value")); }
                            catch { }

                            int iNoP = 0;
                            oHElement = webBrowser1.Document.GetElementById(sId);
                            iNoP = Convert.ToInt32(oHElement.GetAttribute("value"));

                            if (iNoP > 1)
                            {
                                // Later payments are cut, not rounded, to two decimals after the
                                // '.', and the first payment takes the remainder: 100 over 3 gives
                                // 33.33 for each later payment and 100 - 2 × 33.33 = 33.34 for the
                                // first.
                                decimal cPart = cAmount / iNoP;
                                decimal d1, d2;
                                String s = cPart.ToString();
                                int iCut = s.IndexOf(".");
                                if (iCut > 0)
                                    s = s.Substring(0, Math.Min(s.Length, iCut + 3));
                                d2 = Convert.ToDecimal(s);
                                d1 = cAmount - ((iNoP - 1) * d2);

                                oHElement = webBrowser1.Document.GetElementById("tbs;3;" + iTenderIndex);
                                oHElement.SetAttribute("value", d1.ToString("N2"));

                                oHElement = webBrowser1.Document.GetElementById("tbs;4;" + iTenderIndex);
                                oHElement.SetAttribute("value", d2.ToString("N2"));

                            }
                            else
                            {
                                // One payment or fewer puts the whole amount in column 3 and
                                // clears column 4.
                                oHElement = webBrowser1.Document.GetElementById("tbs;3;" + iTenderIndex);
                                oHElement.SetAttribute("value", cAmount.ToString("N2"));

                                oHElement = webBrowser1.Document.GetElementById("tbs;4;" + iTenderIndex);
                                oHElement.SetAttribute("value", "");
                            }
                        }
                    }
                }
                else if (ids[0] == "ddliItemInternalKey")
                {
                    // ids[1] indexes FrmGui.Lines; item key 0 is the placeholder option and resets
                    // the line to an empty description, zero prices and quantity 1.
                    CGui_InvLine oLine = FrmGui.Lines[Convert.ToInt32(ids[1])];
                    if (oLine.iItemInternalKey == 0)
                    {
                        oLine.sDesc = "";
                        oLine.cPrice = oLine.cUnitPrice = 0;
                        oLine.iQty = 1;
                    }
                    else
                    {
                        // The scan does not stop at a match, so if two items share a sBarcode the
                        // later one's values are what remain on the line.
                        for (int i = 0; i < _aItemsList.Count; i++)
                        {
                            if ((((CSimpleItem)_aItemsList[i]).sBarcode == oLine.sItemInternalKey))
                            {
                                oLine.bActive = true;
                                oLine.sDesc = ((CSimpleItem)_aItemsList[i]).sDesc;
                                oLine.cPrice = ((CSimpleItem)_aItemsList[i]).cUnitPrice;
                                oLine.cUnitPrice = ((CSimpleItem)_aItemsList[i]).cUnitPrice;
                                oLine.iQty = 1;
                                bool bNoVatItem = false;
                                bool bNoVatExta = false;
                                // The option value is split on '~': part 0 is passed to
                                // _Token.GetItem, part 1 selects the VAT rule and part 2 is passed
                                // to the extras lookup; "5~2~30" loads item 5's extras and takes
                                // extra 30.
                                string[] s = ((CSimpleItem)_aItemsList[i]).sBarcode.Split('~');
                                try
                                {
                                    bNoVatItem = _Token.GetItem(Convert.ToInt16(s[0])).bVatFreeArea;
                                }
                                catch { }
                                try
                                {
                                    bool bNoVat = 
                                        webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked") == true.ToString();
                                    // With part 1 "1" the line follows the chkbNoVat checkbox;
                                    // with "2" it is VAT-free when the extra is, or when the
                                    // checkbox is on and the extra allows bTuristNoVat. Any
                                    // failure leaves both flags false.
                                    if (s[1] == "1")
                                        bNoVatExta = bNoVat;
                                    else if (s[1] == "2")
                                    {
                                        CExtrasList oExtrasList = new CExtrasList(_DBInterface);
                                        oExtrasList.LoadFromDB(Convert.ToInt16(s[0]), Convert.ToInt16(s[2]), _Token.eLang);

                                        CExtra oExtra = oExtrasList.GetExtraBy_iExtraId(Convert.ToInt32(s[2]));
                                        bNoVatExta = (oExtra.bVatFree || (bNoVat && oExtra.bTuristNoVat));
                                    }
                                }
                                catch { }

                                oLine.bNoVat = bNoVatItem || bNoVatExta; 
                                oLine.eInvLineType = oLine.eInvLineType;

                                OnBlur("tbsDesc" + oLine.sElementIdExt, "");
                                OnBlur("tbcPrice;0", "");
                            }
                        }
                    }
                }
                else if (ids[0] == "ddliTenderCurrency")
                {
                    // The tender row defaults to 0 when ids[1] is missing or not a number.
                    Int32 iLine = 0;
                    try
                    {
                        iLine = Convert.ToInt32(ids[1]);
                    }
                    catch { }

                    decimal cAmount = 0;
                    oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + iLine);
                    try { cAmount = Convert.ToDecimal(oHElement.GetAttribute("value")); }
                    catch { }

                    // Exchange rates are refreshed before any rate is read.
                    Fill_Params_LstExchangeRate();

                    oHElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iLine);
                    int iCurrency;
                    try
                    {
                        // A currency value that does not parse is treated as the country currency.
                        iCurrency = Convert.ToInt32(oHElement.GetAttribute("value"));
                    }
                    catch
                    {
                        iCurrency = _Token.iCountryCurrency;
                    }
                    decimal cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(iCurrency);

                    // A foreign currency whose rate comes back as 1 is refused with message 84 and
                    // the list is reset to "0"; the country currency is always accepted.
                    if (iCurrency == _Token.iCountryCurrency || cExchangeRate != 1)
                    {
                        int iTenderCode_Original = 0;
                        oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + iLine);
                        try
                        {
                            // The name attribute holds the currency the current amount is in; if
                            // it is missing it stays 0.
                            iTenderCode_Original = Convert.ToInt32(oHElement.GetAttribute("name"));
                        }
                        catch { }

                        // The amount is first turned into the country currency, then divided by
                        // the new currency's rate: 100 at rate 3.5 becomes 350, and switching to a
                        // currency at rate 4 gives 87.50.
                        cAmount *= _Params.lstExchangeRates.GetExchangeRate(iTenderCode_Original);

                        decimal cExchanged = 0;
                        if (iCurrency == _Token.iCountryCurrency)
                            cExchanged = cAmount;
                        else
                            cExchanged = cAmount / _Params.lstExchangeRates.GetExchangeRate(iCurrency);

                        oHElement = webBrowser1.Document.GetElementById("TendercPrice;" + iLine);
                        oHElement.SetAttribute("value", cExchanged.ToString("N2"));
                        // The name attribute is updated so the next conversion starts from the new
                        // currency.
                        oHElement.SetAttribute("name", iCurrency.ToString());
                    }
                    else
                    {
                        CMsg.Show(_Token, _mdb.Msg(84, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        oHElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iLine);
                        oHElement.SetAttribute("value", "0");
                    }
                }
                else if (ids[0] == "ddliLinesCurrency")
                {
                    // A line currency change only makes OnBlur recompute that row's price.
                    OnBlur("tbcPrice;" + ids[1], "");
                }
                else if (ids[0] == "ddlVatIncluded")
                {
                    // Toggling VAT-included recomputes through row 0's price field.
                    OnBlur("tbcPrice;0", "");
                }
            }
            catch (Exception exc)
            {
                // Logged and swallowed: controls changed before the failure keep their new state
                // and nothing is undone.
                CLogger.LogErr("frmInvoice.ddl_Change", exc);
            }
        }
    }
}
