/*
 * Copies the invoice screen's HTML form, held in webBrowser1's document, into a BCInvoice and
 * checks that the entered tenders cover the invoice amount. FillInvoice reads the header fields
 * and the lines in FrmGui.Lines, then walks the tender rows whose element ids run "TenderId;0",
 * "TenderId;1" and so on. For each negative line that points at another invoice, it adds a join
 * line to the caller's list. Which lines, tenders and dates are read depends on the invoice type,
 * _bReceiptWithDetails and bDraft. The other handlers lock the client name field and react to
 * clicks and double-clicks on item select boxes. A double-click opens a list dialog, writes the
 * chosen value back and then calls ddl_Change.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security.Permissions;
using GarveZo.MyClasses;
using EZResMgr;
using EZCommon;
using EZCommon.Cache;
using EZMisc;
using EZMiscForms;
using EZdb;
using EZBrain;
using EZBrain.Invoice;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Fills Invoice in place and appends to lstJoinLines without clearing it first. It returns
        /// true only if nothing threw, the user did not refuse a warning and, when not a draft, the
        /// tenders balance. When bDraft is true, tenders are not read and no balance check runs, so
        /// a draft normally returns true.
        /// </summary>
        private bool FillInvoice(ref BCInvoice Invoice, ref ArrayList lstJoinLines, bool bDraft)
        {
            HtmlElement ddl = null, tbc = null, tbs = null;
            decimal cTemp = 0;
            bool bOk = true;
            short iTenderId;
            short iTenderCurrency;
            // This read happens before the try block, so a missing checkbox throws to the caller
            // rather than being logged. The attribute is compared with true.ToString(), that is
            // "True".
            Invoice.bClientNoVat = webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked") == true.ToString();
            // Called before the try block and ahead of every GetExchangeRate lookup on
            // _Params.lstExchangeRates below.
            Fill_Params_LstExchangeRate();

            try
            {
                Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
                // Because && binds tighter than ||, this reads as: the type is none of Receipt,
                // PayForward or DeliveryNote, or it is a Receipt with _bReceiptWithDetails set.
                // Only those cases take this detailed branch, which reads lines and prices. Every
                // other case uses the short tender-only branch below.
                if (Invoice.InvoiceType != eInvoiceType_t.Receipt &&
                     Invoice.InvoiceType != eInvoiceType_t.PayForward &&
                     Invoice.InvoiceType != eInvoiceType_t.DeliveryNote ||
                     (Invoice.InvoiceType == eInvoiceType_t.Receipt && _bReceiptWithDetails == true))
                {
                    bool bIdentical;
                    bool bAllCurrenciesAreIdentical;

                    ddl = webBrowser1.Document.GetElementById("ddlVatIncluded");
                    // The VAT dropdown holds the string "1" to set bPriceWithNoVat. Any other
                    // value, including a missing one, leaves it false.
                    Invoice.bPriceWithNoVat = ddl.GetAttribute("value") == "1";

                    tbc = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                    // Unlike the advance field, this conversion is not guarded. An empty or
                    // non-numeric value throws to the outer catch, which logs it and makes the
                    // method return false.
                    Invoice.cAmount = Convert.ToDecimal(tbc.GetAttribute("value"));
                    // VAT is taken from the form's running total field, not from an HTML element.
                    Invoice.cVat = _cTotal_Vat;

                    // Only the advance input of row 0 is read.
                    tbc = webBrowser1.Document.GetElementById("tbcAdvance;" + "0");
                    try
                    {
                        // An empty value gives 0. A missing element or a non-numeric value also
                        // ends at 0, through the catch below.
                        if (tbc.GetAttribute("value") == "")
                        {
                            Invoice.cAdvance = 0;
                        }
                        else
                        {
                            Invoice.cAdvance = Convert.ToDecimal(tbc.GetAttribute("value"));
                        }
                    }
                    catch
                    {
                        Invoice.cAdvance = 0;
                    }

                    tbs = webBrowser1.Document.GetElementById("tbsRemark");
                    Invoice.sRemark = tbs.GetAttribute("value");
                    // GetAttribute can return null here; it is turned into an empty string so
                    // later code can rely on a string.
                    if (Invoice.sRemark == null)
                        Invoice.sRemark = "";
                    
                    // The payment date is read only for these two types. For them an unparseable
                    // date falls back to the current time, and all other types get the current
                    // time directly.
                    if (Invoice.InvoiceType == eInvoiceType_t.TaxTransactionInvoice || Invoice.InvoiceType == eInvoiceType_t.UnionInvoiceAndReceipt)
                    {
                        tbs = webBrowser1.Document.GetElementById("tbsdtPayment");
                        try
                        {
                            Invoice.dtPayment = Convert.ToDateTime(tbs.GetAttribute("value"));
                        }
                        catch
                        {
                            Invoice.dtPayment = DateTime.Now;
                        }
                    }
                    else
                        Invoice.dtPayment = DateTime.Now;

                    // Check valid valDate
                    if (Invoice.InvoiceType == eInvoiceType_t.TaxTransactionInvoice || Invoice.InvoiceType == eInvoiceType_t.UnionInvoiceAndReceipt ||
                        Invoice.InvoiceType == eInvoiceType_t.CheckReceivementTax)
                    {
                        // The value date follows the same rule as the payment date, and
                        // CheckReceivementTax is also included here.
                        tbs = webBrowser1.Document.GetElementById("tbsdtValue");
                        try
                        {
                            Invoice.dtValue = Convert.ToDateTime(tbs.GetAttribute("value"));
                        }
                        catch
                        {
                            Invoice.dtValue = DateTime.Now;
                        }
                    }
                    else
                        Invoice.dtValue = DateTime.Now;

                    // -1 means no currency has been seen yet. The scan counts only active lines
                    // that have a description and either a positive quantity or a nonzero price.
                    // It stops as soon as two currencies differ. For example, lines in currencies
                    // 1, 1, 2 leave iCurrency at 1 and set the flag to false on the third line.
                    short iCurrency = -1;
                    bAllCurrenciesAreIdentical = true;
                    for (int i = 0; bAllCurrenciesAreIdentical && i < FrmGui.Lines.lst.Count; i++)
                    {
                        CGui_InvLine iNvLine = FrmGui.Lines.lst.Values.ToList()[i];
                        if (iNvLine.bActive && iNvLine.sDesc.Length > 0)
                        {
                            if (iNvLine.iQty > 0 || iNvLine.cPrice != 0)
                            {
                                if (iCurrency == -1)
                                {
                                    iCurrency = iNvLine.iCurrency;
                                }
                                else
                                {
                                    bAllCurrenciesAreIdentical = iCurrency == iNvLine.iCurrency;
                                }
                            }
                        }
                    }

                    // For non-draft invoices the tender rows also take part in the single-currency
                    // check.
                    if (!bDraft)//not in draft
                    {
                        tbs = webBrowser1.Document.GetElementById("TenderId;0");
                        // The loop runs while a "TenderId;i" element exists, using the look-ahead
                        // for i+1 at the end of each pass. It also stops once a currency mismatch
                        // is found. A tender row is ignored if its id is not positive, its price
                        // is not positive, or it has no currency dropdown.
                        for (int i = 0; bAllCurrenciesAreIdentical && tbs != null; i++)
                        {
                            tbs = webBrowser1.Document.GetElementById("TenderId;" + i.ToString());
                            try
                            {
                                iTenderId = Convert.ToInt16(tbs.GetAttribute("value"));
                            }
                            catch
                            {
                                iTenderId = 0;
                            }
                            if (iTenderId > 0)
                            {

                                tbc = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                                try
                                {
                                    cTemp = Convert.ToDecimal(tbc.GetAttribute("value"));
                                }
                                catch { cTemp = 0; }
                                if (cTemp > 0)
                                {
                                    ddl = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + i.ToString());
                                    if (ddl != null)
                                    {
                                        // This conversion is not guarded, so a non-numeric
                                        // currency value reaches the outer catch.
                                        iTenderCurrency = Convert.ToInt16(ddl.GetAttribute("value"));
                                        if (iCurrency == -1)
                                        {
                                            iCurrency = iTenderCurrency;
                                        }
                                        else
                                        {
                                            // If the lines were all in currency 1 and a tender row
                                            // uses currency 2, the flag goes false and the loop
                                            // ends.
                                            bIdentical = iCurrency == iTenderCurrency;
                                            bAllCurrenciesAreIdentical = bIdentical;
                                        }
                                    }
                                }
                            }
                            tbs = webBrowser1.Document.GetElementById("TenderId;" + (i + 1).ToString());
                        }
                    }

                    // The default is the country currency. It is replaced only by a single shared
                    // currency. If iCurrency stays -1 or the currencies differ, the country
                    // currency is kept.
                    Invoice.iCurrency = Convert.ToInt16(_Token.iCountryCurrency);
                    // The exchange rate is set only when one currency is shared; a lookup failure
                    // gives 1. Otherwise Invoice.cExchangeRate keeps whatever value it already
                    // had.
                    if (bAllCurrenciesAreIdentical && iCurrency != -1)
                    {
                        Invoice.iCurrency = iCurrency;
                        try
                        {
                            Invoice.cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                        }
                        catch
                        {
                            Invoice.cExchangeRate = 1;
                        }
                    }

                    // The line list is rebuilt from the grid on every call, so a second call does
                    // not duplicate lines.
                    Invoice.lstInvoiceLines.Clear();
                    foreach (CGui_InvLine line in FrmGui.Lines.lst.Values)
                    {
                        // When _Token.iItemId equals 12192 and an active line has no
                        // iItemInternalKey, the user is asked whether to continue. Answering No
                        // returns false at once, leaving Invoice partly filled and lstJoinLines
                        // possibly partly appended.
                        if (line.bActive && line.iItemInternalKey == 0 && _Token.iItemId == 12192)
                        {
                            if (CMsg.Show(_Token, "נתקלנו בבעייה (1) שיכולה לגרום לשורה ריקה בדוח ההכנסות, האם ברצונך להמשיך בכל זאת? בכל מקרה אנא פנה לחברת זפירון עם סיום הפעולה",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                return false;
                            }
                        }

                        // Only active lines with a nonzero price and a non-empty description are
                        // copied. A line with a quantity but a zero price is dropped.
                        if (line.bActive && line.cPrice != 0 && !string.IsNullOrEmpty(line.sDesc))
                        {
                            CInvoiceLine invLine = new CInvoiceLine();
                            // The line is added to the list before its fields are set. This works
                            // because the list holds the same object the assignments below change.
                            Invoice.lstInvoiceLines.Add(invLine);
                            invLine.cPrice = line.cPrice;
                            invLine.bInclude = line.bActive;
                            invLine.cUnitPrice = line.cUnitPrice;
                            invLine.iQty = line.iQty;
                            // The discount is the gross amount minus the charged price. For
                            // example, unit price 100, quantity 3 and price 270 give a discount of
                            // 30.
                            invLine.cDiscount = (invLine.cUnitPrice * invLine.iQty) - invLine.cPrice;
                            invLine.sDesc = line.sDesc;
                            invLine.iCurrency = line.iCurrency;
                            try
                            {
                                // Each line gets the rate of its own currency, with 1 as the
                                // fallback when the lookup throws.
                                invLine.cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(invLine.iCurrency);
                            }
                            catch
                            {
                                invLine.cExchangeRate = 1;
                            }

                            if (!line.bNoVat)
                            {
                                // Lines marked bExtra use _cVat and all other taxable lines use
                                // _cVatRooms. Lines marked bNoVat get 0.
                                invLine.cVat = line.bExtra ? _cVat : _cVatRooms;
                            }
                            else
                                invLine.cVat = 0;

                            // The catch below is empty, so if one assignment throws, the fields
                            // after it keep their defaults and the line is still kept.
                            try
                            {
                                invLine.iResItemId = line.iResItemId;
                                invLine.eRefType = line.eRefType;
                                invLine.iRefRoomId = line.iRefRoomId;
                                invLine.iRefId = line.iRefId;
                                invLine.iRefId2 = line.iRefId2;
                                invLine.iItemInternalKey = line.iItemInternalKey;

                                // For monthly-payment references, iRefId2 carries the payment
                                // index and is narrowed to short.
                                if (invLine.eRefType == eRefType_t.MonthlyPayment)
                                {
                                    invLine.bMonthlyPayment = true;
                                    invLine.iPaymentIndex = (short)line.iRefId2;
                                }

                                invLine.eTaxBaseDocType = line.eTaxBaseDocType;
                                invLine.eTaxDealType = line.eTaxDealType;
                                invLine.iBaseDocId = line.iBaseDocId;
                            }
                            catch
                            {
                            }

                            // When the form was opened for a reservation line, any line without a
                            // reference is tied to it. Unless the line is already of type
                            // ResLineRoomFree999, its type is forced to that value and its
                            // sub-item and room are loaded from the Reservations row. A line
                            // already of that type skips the lookup.
                            if (_iReservationsLineId > 0 && invLine.iRefId == 0)
                            {
                                invLine.iRefId = _iReservationsLineId;
                                if (invLine.eRefType != eRefType_t.ResLineRoomFree999)
                                {
                                    invLine.eRefType = eRefType_t.ResLineRoomFree999;
                                    DataSet ds = null;
                                    try
                                    {
                                        // The query is keyed on the line's reservation item and
                                        // the reservation line id just assigned.
                                        string sqlCommand = "select iSubItemId, iRoomId from Reservations where iItemId = {0} and iLineId = {1}";
                                        sqlCommand = string.Format(sqlCommand, invLine.iResItemId, invLine.iRefId);

                                        // Any database error is swallowed. ds then stays null and
                                        // the line keeps its copied item key and room.
                                        ds = _mdb.ds(sqlCommand);
                                    }
                                    catch { }

                                    // Only the first returned row is used.
                                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                    {
                                        invLine.iItemInternalKey = Convert.ToInt32(ds.Tables[0].Rows[0]["iSubItemId"]);
                                        // This repeats the warning from the first check, now for a
                                        // key that came from the database. Answering No again
                                        // returns false.
                                        if (invLine.iItemInternalKey == 0 && _Token.iItemId == 12192)
                                        {
                                            if (CMsg.Show(_Token, "נתקלנו בבעייה (2) שיכולה לגרום לשורה ריקה בדוח ההכנסות, האם ברצונך להמשיך בכל זאת? בכל מקרה אנא פנה לחברת זפירון עם סיום הפעולה",
                                               MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                            {
                                                return false;
                                            }
                                        }
                                        invLine.iRefRoomId = Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomId"]);
                                    }
                                }
                            }
                            
                            // A negative line that points at an existing invoice through
                            // iInvoiceInternalKey becomes a join line for that invoice, carrying
                            // the absolute amount; for example, a price of -50 gives cAmount 50.
                            // The online variant is built with _Service and the offline one with
                            // _Token.Cache, chosen by _Token.eAppMode.
                            if (line.cPrice < 0 && line.iInvoiceInternalKey > 0)
                            {
                                BCInvJoinLine objInvJoinLine;
                                if (_Token.eAppMode == AppMode.OnLine)
                                {
                                    objInvJoinLine = new CInvJoinLine_OnLine((BCDBInterface)(new CDBInterface(_mdb, _Service)), _GGlobals.Item.iInvoiceItemId);
                                }
                                else
                                {
                                    objInvJoinLine = new CInvJoinLine_OffLine((BCDBInterface)(new CDBInterface(_mdb, null, _Token.Cache)), _GGlobals.Item.iInvoiceItemId);
                                }
                                objInvJoinLine.iInvInternalKey = line.iInvoiceInternalKey;
                                objInvJoinLine.cAmount = Math.Abs(line.cPrice);
                                lstJoinLines.Add(objInvJoinLine);
                            }
                        }

                    }

                    // All lines must refer to the same reservation item, otherwise none is set
                    short iResItemId = 0;
                    // Lines without a reservation item (0) are skipped. For example, items 4, 0, 4
                    // give 4, while items 4 and 5 give 0.
                    bool bDifferentResItems = false;
                    for (int i = 0; !bDifferentResItems && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine invLine = Invoice.lstInvoiceLines[i];
                        if (invLine.iResItemId > 0)
                        {
                            if (iResItemId == 0)
                            {
                                iResItemId = invLine.iResItemId;
                            }
                            else
                            {
                                bDifferentResItems = iResItemId != invLine.iResItemId;
                            }
                        }
                    }

                    if (!bDifferentResItems)
                    {
                        Invoice.iResItemId = iResItemId;
                    }
                    else
                    {
                        Invoice.iResItemId = 0;
                    }
                }
                else
                {
                    // This is the tender-only branch for receipts without details, PayForward and
                    // DeliveryNote. VAT is zero and the amount comes from the tender total field,
                    // not from lines.
                    Invoice.cVat = 0;
                    tbs = webBrowser1.Document.GetElementById("tbsRemark");
                    Invoice.sRemark = tbs.GetAttribute("value");
                    if (Invoice.sRemark == null)
                        Invoice.sRemark = "";
                    tbc = webBrowser1.Document.GetElementById("cTenderPriceTotal");
                    Invoice.cAmount = Convert.ToDecimal(tbc.GetAttribute("value"));
                    // The deduction field is read only when _cNikuyMasBaMakor is positive.
                    // Otherwise Invoice.cNikuyMasBaMakor keeps its previous value.
                    if (_cNikuyMasBaMakor>0)
                    {
                        tbc = webBrowser1.Document.GetElementById("cNikuyMasBaMakor");
                        Invoice.cNikuyMasBaMakor = Convert.ToDecimal(tbc.GetAttribute("value"));
                    }

                    // These sign flips test the form's _eInvoiceType rather than
                    // Invoice.InvoiceType, so the amount and deduction become negative whenever
                    // the form is in PayBack mode.
                    if (_eInvoiceType == eInvoiceType_t.PayBack) { Invoice.cAmount *= -1; }

                    if (_eInvoiceType == eInvoiceType_t.PayBack) { Invoice.cNikuyMasBaMakor *= -1; }
                    if (Invoice.sRemark == null)
                        Invoice.sRemark = "";
                    // Check valid valDate
                    if (Invoice.InvoiceType == eInvoiceType_t.PayForward || Invoice.InvoiceType == eInvoiceType_t.Receipt)
                    {
                        // Only PayForward and Receipt read the value date in this branch;
                        // DeliveryNote leaves dtValue as it was.
                        tbs = webBrowser1.Document.GetElementById("tbsdtValue");
                        try
                        {
                            Invoice.dtValue = Convert.ToDateTime(tbs.GetAttribute("value"));
                        }
                        catch
                        {
                            Invoice.dtValue = DateTime.Now;
                        }
                    }

                }

                // Receipt-like documents keep invoice lines only when _bReceiptWithDetails is set.
                // This test mixes Invoice.InvoiceType with the form's _eInvoiceType for
                // DeliveryNote.
                if (Invoice.InvoiceType == eInvoiceType_t.Receipt
                    || Invoice.InvoiceType == eInvoiceType_t.PayBack
                    || Invoice.InvoiceType == eInvoiceType_t.PayForward
                     || _eInvoiceType == eInvoiceType_t.DeliveryNote
                ) 
                {
                    if (!_bReceiptWithDetails)
                    {
                        Invoice.lstInvoiceLines.Clear();
                    }
                }

                // A client marked as VAT-free stays so only if no included line carries positive
                // VAT. The first such line clears the flag, and the scan then stops.
                bool bAllLinesWithNoVat = true;
                //Vat
                if (Invoice.bClientNoVat)
                {
                    for (int i = 0; bAllLinesWithNoVat && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine line = Invoice.lstInvoiceLines[i];
                        if (line.bInclude && line.cVat > 0)
                        {
                            bAllLinesWithNoVat = false;
                        }
                    }

                    if (!bAllLinesWithNoVat)
                    {
                        Invoice.bClientNoVat = false;
                    }
                }

                // Tenders are cleared even for drafts, so a draft ends with an empty tender list.
                Invoice.lstTenderLines.Clear();

                if (!bDraft)
                {
                    // Tender rows are read only for these types. For CheckReceivementTax they are
                    // read only when its tender area checkbox is ticked.
                    if (Invoice.InvoiceType == eInvoiceType_t.CheckPayment || Invoice.InvoiceType == eInvoiceType_t.Receipt || Invoice.InvoiceType == eInvoiceType_t.PayBack
                        || (Invoice.InvoiceType == eInvoiceType_t.CheckReceivementTax && webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString())
                        || (Invoice.InvoiceType == eInvoiceType_t.PayForward || _eInvoiceType == eInvoiceType_t.DeliveryNote))
                    {
                        tbs = webBrowser1.Document.GetElementById("TenderId;0");
                        // This walks the rows the same way as the currency scan, ending when no
                        // "TenderId;" element exists for the next index.
                        for (int i = 0; tbs != null; i++)
                        {
                            tbs = webBrowser1.Document.GetElementById("TenderId;" + i.ToString());
                            try
                            {
                                iTenderId = Convert.ToInt16(tbs.GetAttribute("value"));
                            }
                            catch
                            {
                                iTenderId = 0;
                            }
                            if (iTenderId > 0)
                            {
                                try
                                {
                                    ddl = webBrowser1.Document.GetElementById("TenderId;" + i.ToString());
                                    iTenderId = Convert.ToInt16(ddl.GetAttribute("value"));
                                }
                                catch
                                {
                                    iTenderId = 0;
                                }
                                tbc = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                                try
                                {
                                    cTemp = Convert.ToDecimal(tbc.GetAttribute("value"));
                                }
                                catch { cTemp = 0; }
                                // Only rows with a positive amount become tender lines; empty,
                                // zero or non-numeric amounts are skipped.
                                if (cTemp > 0)
                                {
                                    CInvoiceTenderLine tenderLine = new CInvoiceTenderLine();
                                    tenderLine.iTenderId = iTenderId;

                                    // Currency and rate are set only when the dropdown exists.
                                    // This GetExchangeRate call is not guarded, so a failure
                                    // reaches the outer catch.
                                    ddl = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + i.ToString());
                                    if (ddl != null)
                                    {
                                        iTenderCurrency = Convert.ToInt16(ddl.GetAttribute("value"));
                                        tenderLine.iCurrency = iTenderCurrency;
                                        tenderLine.cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(iTenderCurrency);
                                    }
                                    // The entered amount is converted by the rate; for example,
                                    // 100 at rate 3.5 gives 350. For CheckReceivementTax or
                                    // PayBack it is stored negative, as -350.
                                    if (Invoice.InvoiceType != eInvoiceType_t.CheckReceivementTax && _eInvoiceType != eInvoiceType_t.PayBack)
                                    {
                                        tenderLine.cAmount = cTemp * tenderLine.cExchangeRate;
                                    }
                                    else
                                    {
                                        tenderLine.cAmount = -1 * cTemp * tenderLine.cExchangeRate;
                                    }

                                    string sDetails = "";
                                    int lstIndexStop = 0;
                                    string sTemp;

                                    // This sets how many detail inputs ("tbs;j;i") are joined for
                                    // the tender. Cash uses 1, Check and CheckTakanta use 2, Itura
                                    // uses 5, and any other id keeps 0, so no inputs are read for
                                    // it.
                                    switch ((eTenderType_t)iTenderId)
                                    {
                                        case eTenderType_t.Cash: lstIndexStop = 1; break;
                                        case eTenderType_t.Check:
                                        case eTenderType_t.CheckTakanta: lstIndexStop = 2; break;
                                        case eTenderType_t.Itura: lstIndexStop = 5; break;
                                    }

                                    string sValidationNumber;
                                    tbc = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                                    sValidationNumber = tbc.GetAttribute("sValidationNumber");
                                     
                                    // When the price element carries a CreditDetails attribute,
                                    // that string is used as is and the detail inputs are ignored.
                                    string sCreditDetails = tbc.GetAttribute("CreditDetails");
                                    if (string.IsNullOrEmpty(sCreditDetails))
                                    {
                                        for (int j = 0; j < lstIndexStop; j++)
                                        {
                                            // Detail input ids combine the field index j and the
                                            // tender row i, so "tbs;1;0" is the second field of
                                            // the first tender.
                                            tbs = webBrowser1.Document.GetElementById("tbs;" + j.ToString() + ";" + i.ToString());
                                            sTemp = tbs.GetAttribute("value");

                                            // For credit tenders three adjustments apply. At field
                                            // 5, a value containing "XXXX" is replaced by the
                                            // CCNumber attribute when one is set. A CardType of 5
                                            // is stored as "6". A CCPaymentType is raised by one,
                                            // so "0" becomes "1".
                                            if (iTenderId == (short)eTenderType_t.Credit)
                                            {
                                                if (j == 5)
                                                {
                                                    string ccNumber = tbs.GetAttribute("CCNumber");
                                                    if (sTemp.Contains("XXXX") && (!string.IsNullOrEmpty(ccNumber) && ccNumber.Length > 0))
                                                    {
                                                        sTemp = ccNumber;
                                                    }
                                                }

                                                switch (tbs.GetAttribute("sDesc"))
                                                {
                                                    case "CardType":
                                                        if (Convert.ToInt32(sTemp) == 5) sTemp = "6";
                                                        break;

                                                    case "CCPaymentType":
                                                        sTemp = (Convert.ToInt32(sTemp) + 1).ToString();
                                                        break;

                                                    default:
                                                        break;
                                                }
                                            }
                                            // Fields are joined with ";" and no leading separator,
                                            // for example "a;b".
                                            sDetails += ((j > 0 ? ";" : "") + sTemp);
                                        }
                                    }
                                    else
                                    {
                                        sDetails = sCreditDetails;
                                    }
                                    tenderLine.sDetails = sDetails;
                                    Invoice.lstTenderLines.Add(tenderLine);
                                }
                            }
                            tbs = webBrowser1.Document.GetElementById("TenderId;" + (i + 1).ToString());
                        }
                    }
                }

                // A missing element or an empty value gives a discount of 0. A non-numeric value
                // throws to the outer catch.
                tbc = webBrowser1.Document.GetElementById("tbcDiscount");
                decimal cDiscount;
                if (tbc != null)
                {
                    if (tbc.GetAttribute("value") == "")
                    {
                        cDiscount = 0;
                    }
                    else
                    {
                        cDiscount = Convert.ToDecimal(tbc.GetAttribute("value"));
                    }
                }
                else
                {
                    cDiscount = 0;
                }

                bool bAnyReservationLineFound = false;

                // The scan stops at the first included line that references a reservation line
                // through either free reservation-line type with a positive iRefId.
                for (int i = 0; !bAnyReservationLineFound && i < Invoice.lstInvoiceLines.Count; i++)
                {
                    CInvoiceLine invLine = Invoice.lstInvoiceLines[i];
                    bAnyReservationLineFound = (invLine.bInclude && invLine.iRefId > 0 && (invLine.eRefType == eRefType_t.ResLineFree9999
                        || invLine.eRefType == eRefType_t.ResLineRoomFree999));
                }

                // The header discount is kept only for invoices tied to a reservation line or for
                // manual invoices; otherwise it is forced to 0.
                if (bAnyReservationLineFound || _bIsManualInvoice)
                {
                    Invoice.cDiscount = cDiscount;
                }
                else
                {
                    Invoice.cDiscount = 0;
                }

                // Check if tender and therefore receipt line are valid
                if (!bDraft)
                {
                    // Tenders must match the amount within less than 1. For example, tenders of
                    // 99.50 against 100 pass, while 98.90 fails.
                    if (Invoice.InvoiceType == eInvoiceType_t.CheckPayment || (Invoice.InvoiceType == eInvoiceType_t.Receipt && _bReceiptWithDetails == true))
                    {
                        decimal cTendersTotal;
                        cTendersTotal = 0;
                        for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                        {
                            cTendersTotal += Convert.ToDecimal(Invoice.lstTenderLines[i].cAmount);
                        }

                        // In PayBack mode the amount, VAT and line prices are made negative before
                        // the comparison. This matches the tenders, which were stored negative
                        // above; for example, an amount of 200 is compared as -200 with tenders
                        // totalling -200.
                        if (_eInvoiceType == eInvoiceType_t.PayBack)
                        {
                            Invoice.cAmount *= -1;
                            Invoice.cVat *= -1;
                            for (int i = 0; Invoice.lstInvoiceLines != null && i < Invoice.lstInvoiceLines.Count; i++)
                            {
                                Invoice.lstInvoiceLines[i].cPrice *= -1;
                            }
                        }
                        bOk = (Math.Abs(cTendersTotal - Invoice.cAmount) < 1);
                    }
                    else
                    {
                        if (Invoice.InvoiceType == eInvoiceType_t.CheckReceivementTax)
                        {
                            // When the tender area is shown, the absolute tender total is compared
                            // with the amount and the result is returned at once, so the checks
                            // below are skipped.
                            if (webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString())
                            {
                                decimal cTendersTotal;
                                cTendersTotal = 0;
                                for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                                {
                                    cTendersTotal += Convert.ToDecimal(Invoice.lstTenderLines[i].cAmount);
                                }
                                bOk = (Math.Abs(Math.Abs(cTendersTotal) - Invoice.cAmount) < 1);
                                return bOk;
                            }
                        }
                        if (Invoice.InvoiceType == eInvoiceType_t.Receipt || Invoice.InvoiceType == eInvoiceType_t.PayForward)
                        {
                            decimal cTendersTotal;

                            cTendersTotal = 0;
                            for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                            {
                                cTendersTotal += Convert.ToDecimal(Invoice.lstTenderLines[i].cAmount);
                            }
                            // For receipts with a positive _cNikuyMasBaMakor, the tenders are
                            // expected to cover the amount less that percentage. For example, an
                            // amount of 1000 at 2 expects 980: 980 - 1000 + 1000*2/100 = 0, which
                            // passes.
                            if (_cNikuyMasBaMakor>0 && Invoice.InvoiceType == eInvoiceType_t.Receipt)
                            {
                                bOk = (Math.Abs(cTendersTotal - Invoice.cAmount + Invoice.cAmount * _cNikuyMasBaMakor / 100) < 1);
                            }
                            else
                            {
                                bOk = (Math.Abs(cTendersTotal - Invoice.cAmount) < 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try is logged under this method's name and turns
                // the result into false. Invoice may be left partly filled.
                CLogger.LogErr("frmInvoice.FillInvoice", ex);
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Makes the client name input read-only and disabled, and greys it by appending a
        /// background colour to its existing style.
        /// </summary>
        private void DisableClient()
        {
            HtmlElement tbs = webBrowser1.Document.GetElementById("tbsUserFullName");
            tbs.SetAttribute("readonly", "readonly");
            tbs.SetAttribute("disabled", "disabled");
            tbs.Style += ";BACKGROUND-COLOR: #EFEDEA";
        }
        /// <summary>
        /// Element ids have the form "name;index". Only item select boxes are passed on to e_Click,
        /// which receives the element with null event arguments.
        /// </summary>
        public void ddl_Click(string sId)
        {
            if (sId.Split(Convert.ToChar(";"))[0] == "ddliItemInternalKey")
            {
                HtmlElement ele = webBrowser1.Document.GetElementById(sId);
                e_Click(ele, null);
            }
        }
        /// <summary>
        /// Double-clicking an item select box opens a list of all items in _aItemsList. The iId
        /// column holds each item's sBarcode and sValue holds its description.
        /// </summary>
        public void ddl_DblClick(string sId)
        {
            string[] aVals = sId.Split(Convert.ToChar(";"));
            if (aVals[0] == "ddliItemInternalKey")
            {
                int iIndex = Convert.ToInt32(aVals[1]);
                DataSet ds = new DataSet();
                DataTable dtTable = new DataTable();
                // Columns added by name alone are string columns, so barcodes are listed as text.
                dtTable.Columns.Add("iId");
                dtTable.Columns.Add("sValue");
                ds.Tables.Add(dtTable);

                for (int i = 0; i < _aItemsList.Count; i++)
                {
                    dtTable.Rows.Add(((CSimpleItem)_aItemsList[i]).sBarcode, ((CSimpleItem)_aItemsList[i]).sDesc);
                }

                frmList fList = new frmList(_Token, _mdb);
                fList.Title = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang);
                fList.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                fList.bHidebtNewClient = true;
                fList.bAllowZeroLengthFind = true;
                // The dialog lists the rows of dsData rather than loading its own data, and an
                // empty search is allowed so the whole list can be shown.
                fList.eListDataSourse = eListDataSourse_t.external;
                fList.dsData = ds;
                fList.ShowDialog(this);
                // Only an OK result writes fList.sRetVal into the select box and runs ddl_Change.
                // A cancelled dialog leaves the select box unchanged.
                if (fList.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    webBrowser1.Document.GetElementById(sId).SetAttribute("value", fList.sRetVal);
                    ddl_Change(sId);
                }
            }
        }
    }
}
