/*
 * Builds an invoice from the form's current state and checks it before it is saved, and also tells
 * whether the cash register is open. FillByForm carries one bValid flag through a fixed order of
 * stages: the online check, form validation, creating or updating the client, filling the header,
 * filling the lines through FillInvoice, a VAT cross-check, a receipt-sum check and adding join
 * lines. A stage that fails sets the flag to false, and every later stage is skipped. The Invoice
 * object and the lstJoinLines list passed in are changed in place. IsCashOpen looks at the last
 * cash-register history line and refuses when that line is a close.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using EZMisc;
using EZCommon;
using EZdb;
using EZMiscForms;
using EZBrain;
using EZResMgr;
using EZBrain.Invoice;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        #region P R I V A T E   M E M B E R S

        void e_DoubleClick(object sender, HtmlElementEventArgs e)
        {
            // Element ids follow a "name;index" pattern, so splitting on ';' leaves the base name
            // in vals[0].
            string[] vals;
            vals = ((HtmlElement)sender).Id.Split(new char[] { Convert.ToChar(";") });

            if (vals[0] == "ddliItemInternalKey")
            {
                HtmlElement heItemInternalKey = (HtmlElement)sender;
            }
        }

        /// <summary>
        /// Returns true only if every stage passes. bDraft skips the online-service check and is
        /// also passed on to IsValidate and FillInvoice.
        /// </summary>
        bool FillByForm(ref BCInvoice Invoice, ref ArrayList lstJoinLines, bool bDraft)
        {
            bool bValid;
            BCInvJoinLine jlInvCredit;
            // cd gathers business and client details, which are turned into a string and stored in
            // Invoice.sInvFixedDetails further down.
            CInvFixedDetails cd = new CInvFixedDetails();
            cd.sHPNumber = _sHPNumber;
            cd.sInvoiceBusinessName = _sInvoiceBusinessName;
            cd.iHPItemId = _iHPItemId_when_NoMixItems;

            // A non-draft invoice in online mode needs a reachable service, so the method returns
            // false before any validation or database work.
            if (bDraft == false && _Token.eAppMode == AppMode.OnLine && _Service.IsOnLine == false)
            {
                CMsg.Show(_Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            try
            {
                // An exception thrown by IsValidate is logged and treated as a failed validation,
                // so it does not reach the caller.
                bValid = IsValidate(bDraft);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("frmInvoice.bt_Click.IsValidate", ex);
                bValid = false;
            }
            Cursor = Cursors.WaitCursor;

            if (bValid)
            {
                // The client is inserted or updated first, because the invoice header needs its
                // id; a null result and a zero id both end in failure.
                _Client = InsUpdClient();
                if (_Client != null)
                {
                    _GGlobals.iClientId = _Client.iClientId;
                }
                else
                {
                    _GGlobals.iClientId = 0;
                }

                bValid = _GGlobals.iClientId > 0;
                if (!bValid)
                {
                    CLogger.LogErr("frmInvoice, _GGlobals.iClientId == 0");
                }

                if (bValid)
                {
                    cd.iClientId = _Client.iClientId;
                    cd.sFullName = _Client.sFullName;
                    cd.sTel1 = _Client.sTel1;
                    // The address is cut to 25 characters and the second address line to 20; for
                    // example, a 30-character address keeps only its first 25 characters.
                    cd.sAddress = _Client.sAddress.Length <= 25 ? _Client.sAddress : _Client.sAddress.Substring(0, 25);
                    cd.sAddress2 = _Client.sAddress2.Length <= 20 ? _Client.sAddress2 : _Client.sAddress2.Substring(0, 20);
                    cd.sZipCode = _Client.sZipCode;
                    cd.sID = _Client.sID;
                }
            }
            else
            {
                CLogger.LogErr("frmInvoice.IsValidate return False");
            }

            if (bValid)
            {
                // A receipt is saved here as type Invoice, and its separate draft receipt is built
                // later in _Reciept; a ReCreditReciept is saved as a Draft.
                switch (_eInvoiceType)
                {
                    case eInvoiceType_t.Reciept:
                        Invoice.InvoiceType = eInvoiceType_t.Invoice;
                        break;

                    case eInvoiceType_t.ReCreditReciept:
                        Invoice.InvoiceType = eInvoiceType_t.Draft;
                        break;

                    default:
                        Invoice.InvoiceType = _eInvoiceType;
                        break;
                }
                Invoice.iCurrency = _Token.iCountryCurrency;
                Invoice.iCashRegistrNo = iCashRegistrNo;
                Invoice.iHPIndex = _Params.iHPIndex;
                Invoice.eAttribution = _Params.eAttribution;
                Invoice.iClientId = _GGlobals.iClientId;
                Invoice.OrderId = _GGlobals.iOrderId;

                // When there is an order, both item ids come from the reservation item looked up
                // through the token; otherwise they come from the current global item.
                if (_GGlobals.iOrderId != 0)
                {
                    Invoice.iResItemId = _GGlobals.iResItemId;
                    Invoice.iItemId = _Token.GetItem(_GGlobals.iResItemId).iInvoiceItemId;
                }
                else
                {
                    Invoice.iResItemId = _GGlobals.Item.iItemId;
                    Invoice.iItemId = _GGlobals.Item.iInvoiceItemId;
                }

                Invoice.sInvFixedDetails = cd.ToString();
                Invoice.iReservationsLineId = _iReservationsLineId;

                // FillInvoice fills the lines and totals, but its result is only acted on after
                // the unit-price loop below has run.
                bValid = FillInvoice(ref Invoice, ref lstJoinLines, bDraft);

                // Caps each included line's unit price so that qty × unit − discount does not go
                // above the line price. Example: price 90, discount 10, qty 2, unit 60 gives 110 >
                // 90, so the unit becomes (90+10)/2 = 50. A quantity of 0 is divided as 1.
                for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
                {
                    CInvoiceLine IL = Invoice.lstInvoiceLines[i];
                    if (IL.bInclude && (IL.cUnitPrice * IL.iQty - IL.cDiscount) > IL.cPrice)
                    {
                        IL.cUnitPrice = (IL.cPrice + IL.cDiscount) / (IL.iQty == 0 ? 1 : IL.iQty);
                    }
                }

                if (!bValid)
                {
                    CMsg.Show(_Token, "FillInvoice return False", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    CLogger.LogErr("frmInvoice.FillInvoice return False");
                }
            }

            if (bValid)
            {
                // Works out the VAT again from the lines, on its own, to check the total
                // FillInvoice produced. Foreign-currency lines are converted by their exchange
                // rate. Manual invoices, and lines that refer to a fixed car or service rent, also
                // take off the header discount percent; for example, 100 with a 10% discount gives
                // 90.
                decimal cVat = 0;
                foreach (CInvoiceLine il in Invoice.lstInvoiceLines)
                    if (il.bInclude && il.cVat > 0)
                    {
                        decimal cPrice;
                        if (_bIsManualInvoice || (il.iRefId > 0 && (il.eRefType == eRefType_t.FixCarRent || il.eRefType == eRefType_t.FixSrvcRent)))
                        {
                            cPrice = il.cPrice * (il.iCurrency != _Token.iCountryCurrency ? il.cExchangeRate : 1) - il.cPrice * (il.iCurrency != _Token.iCountryCurrency ? il.cExchangeRate : 1) * Invoice.cDiscount / 100;
                        }
                        else
                        {
                            cPrice = il.cPrice * (il.iCurrency != _Token.iCountryCurrency ? il.cExchangeRate : 1);
                        }

                        // When prices include VAT, the VAT part is taken out of the price: 118 at
                        // 18% gives 118 − 118/1.18 = 18. A rate of 100 counts the whole price as
                        // VAT. When prices exclude VAT, the rate is added on top: 100 at 18% gives
                        // 18.
                        if (!Invoice.bPriceWithNoVat)
                        {
                            if (il.cVat == 100)
                                cVat = cVat + cPrice;
                            else
                                cVat = cVat + (cPrice - (cPrice / ((1 + il.cVat / Convert.ToDecimal(100)))));
                        }
                        else
                        {
                            cVat = cVat + cPrice * il.cVat / Convert.ToDecimal(100);
                        }
                    }


                // The check allows a difference of less than 1 currency unit, to absorb rounding
                // across the lines.
                bValid = Math.Abs(Invoice.cVat - cVat) < 1;

                if (!bValid)
                {
                    CLogger.LogErr("frmInvoice.Make sure Invoice.vat return False");
                    CMsg.Show(_Token, "Invoice.vat check return False", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }

            if (bValid && _eInvoiceType == eInvoiceType_t.Reciept)
            {
                // For a receipt, a second draft document is built with the same client, order and
                // register. It is filled through the same lstJoinLines list.
                _Reciept = _Token.eAppMode == AppMode.OffLine ? (BCInvoice)new CInvoiceOffLine(_Token, _mdb) : new CInvoiceOnLine(_Token, _mdb);
                _Reciept.InvoiceType = eInvoiceType_t.Draft;
                _Reciept.iCashRegistrNo = iCashRegistrNo;
                _Reciept.iClientId = _GGlobals.iClientId;
                _Reciept.OrderId = _GGlobals.iOrderId;
                _Reciept.iResItemId = _GGlobals.iResItemId;
                _Reciept.iHPIndex = _Params.iHPIndex;

                bValid = FillInvoice(ref _Reciept, ref lstJoinLines, bDraft);

                decimal cSum = 0, cVal;
                // Advance rows are read from the page as chkAdvance;0, chkAdvance;1 and so on
                // until an id is missing. The comma expression looks up index i+1 before i is
                // incremented, so the checkbox and tbcAdvance;i stay on the same row. An amount
                // that cannot be parsed counts as 0.
                if (_bHasPrevReciepts)
                {
                    HtmlElement heCheck, heAmount;
                    int i = 0;
                    for (heCheck = webBrowser1.Document.GetElementById("chkAdvance;0"); heCheck != null; heCheck = webBrowser1.Document.GetElementById("chkAdvance;" + (i + 1).ToString()), i++)
                    {
                        if (heCheck.GetAttribute("checked") == true.ToString())
                        {
                            heAmount = webBrowser1.Document.GetElementById("tbcAdvance;" + i.ToString());
                            try { cVal = Convert.ToDecimal(heAmount.GetAttribute("value")); }
                            catch { cVal = 0; }
                            cSum += cVal;
                        }
                    }
                }

                // This is an exact comparison with no tolerance: for example, an invoice of 500
                // passes only if the receipt is 300 and the checked advances add up to 200.
                bValid = Invoice.cAmount == (_Reciept.cAmount + cSum);
                if (!bValid)
                {
                    CLogger.LogErr("frmInvoice.Invoice_Plus_Reciept: " + Invoice.cAmount + " != " + _Reciept.cAmount + " + " + cSum);
                }
            }

            // For a credit note, the order id is copied from the header of the base invoice.
            // FillRecieptCredit runs only when the stored invoice type equals 2. A join line to
            // the base invoice is added in both cases.
            if (bValid && _iInvoiceCreditBasedOn > 0)
            {
                //ако е кредитно известие вземаме ордер он от фактурата
                string q1 = "select iOrderId from InvoiceHeader where iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _iInvoiceCreditBasedOn.ToString();
                Invoice.OrderId = Convert.ToInt32(_mdb.ExecuteScaler(q1));

                q1 = "select iInvoiceType from InvoiceHeader where iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _iInvoiceCreditBasedOn.ToString();
                if (Convert.ToInt32(_mdb.ExecuteScaler(q1)) == 2)
                {
                    bValid = FillRecieptCredit(_iInvoiceCreditBasedOn, ref Invoice);
                }

                // The join-line class follows the app mode: online uses the service interface,
                // offline uses the token cache. The same choice is made in every branch below.
                jlInvCredit = _Token.eAppMode == AppMode.OnLine ? (BCInvJoinLine)new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId) : (BCInvJoinLine)new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                jlInvCredit.iBaseInvInternalKey = _iInvoiceCreditBasedOn;
                lstJoinLines.Add(jlInvCredit);
            }
            else if (bValid && _eInvoiceType == eInvoiceType_t.Draft && _bRecieptClosingInvoices)
            {
                // A draft that closes invoices must match their total to within 1. When previous
                // open receipts are counted, their sum is taken off first: for example, closing
                // invoices of 1000 and receipts of 400 require an invoice of about 600.
                bValid = Math.Abs(_cRecieptClosingInvoices - Invoice.cAmount) < 1;
                if (_bTakeInAccountPrevOpenReciepts)
                {
                    decimal cAmountPreviousReciepts = 0;
                    for (int i = 0; i < _lstPrevReciepts.Count; i++)
                    {
                        cAmountPreviousReciepts += ((CPrevReciept)_lstPrevReciepts[i]).cAmount;
                    }
                    bValid = Math.Abs((_cRecieptClosingInvoices - cAmountPreviousReciepts) - Invoice.cAmount) < 1;
                }
                if (!bValid)
                {
                    string q1 = "";
                    // As a fallback, the closing invoices' lines are summed per currency, and the
                    // tender lines in each currency, divided by their exchange rate, must match
                    // exactly. The check stops at the first currency that does not match, and an
                    // empty result leaves b1 true.
                    q1 = "select iCurrency, sum(cAmount) as cAmount from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey in (";
                    for (int i = 0; i < _lstRecieptClosingInvoices.Count; i++)
                    {
                        if (i > 0)
                        {
                            q1 = q1 + ",";
                        }
                        q1 = q1 + ((CInvoice)_lstRecieptClosingInvoices[i]).iInvoiceInternalKey;
                    }
                    q1 = q1 + ")";
                    q1 = q1.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                    q1 = q1 + " group by iCurrency";

                    DataSet ds;
                    ds = _mdb.ds(q1);
                    short iCurrency;
                    decimal cAmount1, cSumAmount;
                    bool b1;
                    b1 = true;
                    for (int i = 0; (b1 == true) && i < ds.Tables[0].Rows.Count; i++)
                    {
                        iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                        cAmount1 = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount"]);

                        cSumAmount = 0;
                        for (int j1 = 0; j1 < Invoice.lstTenderLines.Count; j1++)
                        {
                            if (Invoice.lstTenderLines[j1].iCurrency == iCurrency)
                            {
                                cSumAmount = cSumAmount + (Invoice.lstTenderLines[j1].cAmount / Invoice.lstTenderLines[j1].cExchangeRate);
                            }
                        }
                        b1 = cSumAmount == cAmount1;
                    }
                    bValid = b1;
                }

                if (!bValid && CMsg.Show(_Token, _mdb.Msg(151, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    bValid = true;
                }

                // Adds one join line per closing invoice, with that invoice as the base document.
                for (int i = 0; bValid && i < _lstRecieptClosingInvoices.Count; i++)
                {
                    jlInvCredit = _Token.eAppMode == AppMode.OnLine ? (BCInvJoinLine)new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId) : (BCInvJoinLine)new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                    jlInvCredit.iBaseInvInternalKey = ((CInvoice)_lstRecieptClosingInvoices[i]).iInvoiceInternalKey;
                    lstJoinLines.Add(jlInvCredit);
                }

                if (_bTakeInAccountPrevOpenReciepts)
                {
                    // Each previous receipt is linked to the first closing invoice.
                    for (int i = 0; bValid && _lstRecieptClosingInvoices.Count > 0 && i < _lstPrevReciepts.Count; i++)
                    {
                        // Every previous receipt gets a join line whose base is the first closing
                        // invoice and whose own key is the receipt; this is skipped when there are
                        // no closing invoices.
                        jlInvCredit = _Token.eAppMode == AppMode.OnLine ? (BCInvJoinLine)new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId) : (BCInvJoinLine)new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                        jlInvCredit.iBaseInvInternalKey = ((CInvoice)_lstRecieptClosingInvoices[0]).iInvoiceInternalKey;
                        jlInvCredit.iInvInternalKey = ((CPrevReciept)_lstPrevReciepts[i]).iInvoiceInternalKey;
                        lstJoinLines.Add(jlInvCredit);
                    }
                }

                // The order id is taken from the closing invoices only if all of their headers
                // share the same one. The first query sets the reference value, and any later
                // difference stops the loop and leaves OrderId as it was.
                if (_GGlobals.iOrderId == 0 && _lstRecieptClosingInvoices.Count > 0)
                {
                    int iOrderIdCheck = 0;
                    bool b1 = true;
                    for (int i = 0; b1 == true && i < _lstRecieptClosingInvoices.Count; i++)
                    {
                        String q1 = string.Format("SELECT iOrderId from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", Invoice.iItemId, ((CInvoice)_lstRecieptClosingInvoices[i]).iInvoiceInternalKey);
                        if (i == 0)
                        {
                            iOrderIdCheck = _mdb.ExecuteIntScalar(q1);
                        }
                        else
                        {
                            b1 = iOrderIdCheck == _mdb.ExecuteIntScalar(q1);
                        }
                    }
                    if (b1 == true)
                    {
                        Invoice.OrderId = iOrderIdCheck;
                    }
                }
            }
            else if (bValid && _iServiceInvoiceBasedOn > 0)
            {
                // An invoice based on a service invoice gets a single join line that points at
                // that service invoice.
                jlInvCredit = _Token.eAppMode == AppMode.OnLine ? (BCInvJoinLine)new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId) : (BCInvJoinLine)new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                jlInvCredit.iBaseInvInternalKey = _iServiceInvoiceBasedOn;
                lstJoinLines.Add(jlInvCredit);
            }
            else if (bValid && _GGlobals.iClientId > 0 && Invoice.OrderId == 0)
            {
                // Works out the order from the included lines whose tax base document is an Order.
                // They must all share one iBaseDocId; if there are no such lines, OrderId is set
                // to 0.
                int iOrderIdCheck = 0;
                bool b1 = true;

                for (int i = 0; b1 == true && i < Invoice.lstInvoiceLines.Count; i++)
                {
                    CInvoiceLine il = Invoice.lstInvoiceLines[i];
                    if (il.bInclude && il.eTaxBaseDocType == eTaxBaseDocType_t.Order)
                    {
                        if (iOrderIdCheck == 0)
                        {
                            iOrderIdCheck = il.iBaseDocId;
                        }
                        else
                        {
                            b1 = iOrderIdCheck == il.iBaseDocId;
                        }
                    }
                }

                if (b1 == true)
                {
                    Invoice.OrderId = iOrderIdCheck;
                }

            }

            return bValid;
        }

        /// <summary>
        /// Checks the register only when the item parameter bCashRegMustBeOpen reads "True";
        /// otherwise it returns true straight away.
        /// </summary>
        bool IsCashOpen()
        {
            if (_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bCashRegMustBeOpen") == true.ToString())
            {
                string q1 = string.Format("select max(iLineId) from CashRegisterHistory where iItemId= {0} and iCashRegisterNo = {1}", _Token.Item.iInvoiceItemId, iCashRegistrNo);
                // The highest iLineId for this register is taken as its latest history entry. Only
                // a Close action on that entry blocks the invoice, and it shows a message before
                // returning false.
                int iLastLineId = _mdb.ExecuteIntScalar(q1);

                CCashRegHistory_sValue2Ints_1Decimal cashLine = new CCashRegHistory_sValue2Ints_1Decimal();
                cashLine.FillByLineId(new CDBInterface(_mdb), _GGlobals.Item.iInvoiceItemId, iCashRegistrNo, iLastLineId);

                if (cashLine._eActionType == eCashRegHistory_ActionType_t.Close)
                {
                    CMsg.Show(_Token, _mdb.Msg(461, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
