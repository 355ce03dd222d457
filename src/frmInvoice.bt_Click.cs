/*
 * Handles clicks coming from the invoice page hosted in webBrowser1. The click id is split on
 * semicolons: the first part picks the action and the later parts are its arguments. Most actions
 * read and write attributes of page elements looked up by id, then rerun the form's OnBlur and
 * ddl_Change handlers so the page reflects the change. Some actions open modal dialogs, query
 * _mdb, raise events on _Token or hand the form's state to an InvoiceEngine and copy the results
 * back. Some actions call bt_Click again: the receipt id runs btCancel, client selection runs
 * chkbNoVat, and btCancel may run btUpdate.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace GarveZo
{
    public partial class frmInvoice : Form, EZBrain.Invoice.InvoiceUser
    {
        public void bt_Click(string sId)
        {
            // The click is marked before dispatch, so every id records it on the token, including
            // ids that fall to the default branch and do nothing else.
            _Token.MarkSystemClicked();
            
            HtmlElement oHTMLElement;
            int iKey = 0;
            // For example, "btPrintInvoice;42" gives aPar[0] = "btPrintInvoice" and aPar[1] =
            // "42". Cases that read aPar[1] throw IndexOutOfRangeException when the id carries no
            // argument, unless they catch the error.
            string[] aPar = sId.Split(Convert.ToChar(";"));
            switch (aPar[0])
            {
                // This runs the whole cancel path through the recursive call, so it may close the
                // form or go on to produce a receipt.
                case "btCCCleared_CreateReciept":
                    {
                        bt_Click("btCancel"); 
                        break;
                    }
                case ("bVat100"):
                    {
                        // Both VAT percentages must be exactly 100. For example, _cVat 100 with
                        // _cVatRooms 50 takes the restore branch.
                        bool bVat100 = ((_cVat == 100) && (_cVatRooms == 100));
                        if (bVat100) {
                            oHTMLElement = webBrowser1.Document.GetElementById("ddlVatIncluded");
                            // The current dropdown value is saved in a custom OrigValue attribute
                            // before 0 is forced, so the other branch can put it back later.
                            oHTMLElement.SetAttribute("OrigValue", oHTMLElement.GetAttribute("value"));
                            oHTMLElement.SetAttribute("value", "0");
                        }
                        else {
                            oHTMLElement = webBrowser1.Document.GetElementById("ddlVatIncluded");
                            // If the 100% branch never ran, the OrigValue attribute is empty, so
                            // the dropdown is left as it is.
                            string OrigValue = oHTMLElement.GetAttribute("OrigValue");
                            if (!String.IsNullOrEmpty(OrigValue)) {
                                oHTMLElement.SetAttribute("value", OrigValue);
                            }
                        }
                        // Once the VAT-included choice has changed, the advance-payment labels are
                        // refreshed and the blur handler of the line-0 unit price is rerun.
                        Set_lblsAdvancePayment();
                        OnBlur("tbcUnitPrice;0","");
                        break;
                    }
                case "btSpoiler":
                    {
                        try
                        {
                            // aPar[1] is the id of the element to toggle. A missing argument or a
                            // missing element throws, and the empty catch swallows the error, so
                            // the click has no effect.
                            oHTMLElement = webBrowser1.Document.GetElementById(aPar[1]);
                            string sShown = oHTMLElement.GetAttribute("Shown");
                            // Shown is compared with true.ToString(), which is "True". Any other
                            // value, including an empty one, makes Spoiler_ShowHide show the
                            // element.
                            if (sShown == true.ToString())
                            {
                                Spoiler_ShowHide(aPar[1],false);
                            }
                            else
                            {
                                Spoiler_ShowHide(aPar[1], true);
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                case "btPrintInvoice": //  הדפסת מסמך
                    {
                        // Convert.ToInt32 throws on a non-numeric argument, so the event is raised
                        // only when aPar[1] parses as a number.
                        int iInvoiceId = Convert.ToInt32(aPar[1]);
                        // The full sId, argument included, is the button's element id. Its iItemId
                        // and iInvoiceInternalKey attributes identify the document to print.
                        oHTMLElement = webBrowser1.Document.GetElementById(sId);
                        short iItemId = Convert.ToInt16(oHTMLElement.GetAttribute("iItemId"));
                        int iInvoiceInternalKey = Convert.ToInt32(oHTMLElement.GetAttribute("iInvoiceInternalKey"));
                        // Listeners receive "itemId;internalKey", for example "3;1507".
                        // Convert.ToInt16 above limits the item id to the short range.
                        _Token.GeneralEvent.RaiseEvent("btPrintInvoice", iItemId.ToString() + ";" + iInvoiceInternalKey.ToString());
                        break;
                    }
                case "btdtValue": //  לחיצה על כפתור-שדה תאריך חשבונית   
                    {
                        int x, y;
                        try
                        {
                            // The calendar is placed 20 pixels up and to the left of the mouse
                            // pointer. If reading the cursor throws, it opens at screen point
                            // (200,200).
                            this.Cursor = new Cursor(Cursor.Current.Handle);
                            x = Cursor.Position.X - 20;
                            y = Cursor.Position.Y - 20;
                        }
                        catch
                        {
                            x = y = 200;
                        }
                            EZMiscForms.frmCalendar1 f = new EZMiscForms.frmCalendar1(_Token, _mdb, x, y);
                        EZCommon.CDateTime idt = new EZCommon.CDateTime();
                        HtmlElement edit = webBrowser1.Document.GetElementById("tbsdtValue");
                        // The dialog starts on today's date and will not go earlier than ten years
                        // before EZCommon.dt.Now(). ShowDialog blocks until the user closes it.
                        f.dt = DateTime.Now;
                        DateTime dt = f.dt;
                        f.MinDt = EZCommon.dt.Now().AddYears(-10);
                        f.ShowDialog(this);
                        // Only an OK result writes the picked date into the tbsdtValue box, in the
                        // current culture's short date format. Cancelling leaves the field
                        // unchanged.
                        if (f.DialogResult == DialogResult.OK)
                        {
                            oHTMLElement = webBrowser1.Document.GetElementById("tbsdtValue");
                            oHTMLElement.SetAttribute("value", f.dt.ToShortDateString());
                        }
                        break;
                    }
                // Follows the same positioning and dialog flow as btdtValue. The date chosen here
                // is written to tbsdtPayment.
                case "btdtPayment": //  לחיצה על כפתור-שדה תאריך תשלום   
                    {
                        int x, y;
                        try
                        {
                            this.Cursor = new Cursor(Cursor.Current.Handle);
                            x = Cursor.Position.X - 20;
                            y = Cursor.Position.Y - 20;
                        }
                        catch
                        {
                            x = y = 200;
                        }
                        EZMiscForms.frmCalendar1 f = new EZMiscForms.frmCalendar1(_Token, _mdb, x, y);
                        EZCommon.CDateTime idt = new EZCommon.CDateTime();
                        HtmlElement edit = webBrowser1.Document.GetElementById("tbsdtayment");
                        f.dt = DateTime.Now;
                        DateTime dt = f.dt;
                        f.MinDt = EZCommon.dt.Now().AddYears(-10);
                        f.ShowDialog(this);
                        if (f.DialogResult == DialogResult.OK)
                        {
                            // The picked date goes into the payment-date box only when the
                            // calendar returns OK.
                            oHTMLElement = webBrowser1.Document.GetElementById("tbsdtPayment");
                            oHTMLElement.SetAttribute("value", f.dt.ToShortDateString());
                        }
                        break;
                    }
                case "btPrintDraft":    //   הדפסת טיוטת חשבונית
                    {
                        // A new offline invoice object is given to the engine as the document, so
                        // the draft is built apart from the form's _Invoice.
                        EZResMgr.BCInvoice Draft = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
                        new EZBrain.Invoice.InvoiceEngine
                        {
                            // In LAN mode the data interface also gets a web service client built
                            // from the token; in other modes that argument is null. Draft() runs
                            // right after the initializer has set Data, User (this form) and
                            // Invoice.
                            Data = new EZdb.CDBInterface(_mdb, _Token.eAppMode == EZCommon.AppMode.Lan ? new EZdb.CWebService(_Token) : null, _Token.Cache),
                            User = this,
                            Invoice = Draft
                        }
                        .Draft();
                        break;
                    }
                case "bNikuyMasBaMakor":
                    {
                        oHTMLElement = webBrowser1.Document.GetElementById(sId);
                        string sbNikuyMasBaMakor = oHTMLElement.GetAttribute("checked");
                        // The withholding checkbox counts as ticked only when its checked
                        // attribute equals "True".
                        if (sbNikuyMasBaMakor == true.ToString())
                        {
                            try
                            {
                                // The percentage is read from a parameter of the invoice item. A
                                // missing or non-numeric value falls to 0 in the catch, and then
                                // no amount is written.
                                _cNikuyMasBaMakor = Convert.ToDecimal(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cNikuyMasBaMakor"));
                            }
                            catch
                            {
                                _cNikuyMasBaMakor = 0;
                            }
                            if (_cNikuyMasBaMakor > 0)
                            {
                                oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;0");
                                // The first tender line gets the closing-invoices total minus the
                                // percentage. For example, 1000 at 5 gives 1000 - 50 = 950, shown
                                // in N2 format. Dividing by 1 leaves the value as it is.
                                oHTMLElement.SetAttribute("value",
                                    ((_cRecieptClosingInvoices - (_cRecieptClosingInvoices * _cNikuyMasBaMakor / 100))/ 1).ToString("N2"));
                                oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;1");
                                if (oHTMLElement != null)
                                {
                                    oHTMLElement.SetAttribute("value","");
                                }
                            }
                        }
                        else
                        {
                            // Unticking resets the rate to 0 and clears the cNikuyMasBaMakor field
                            // on the page.
                            _cNikuyMasBaMakor = 0;
                            oHTMLElement = webBrowser1.Document.GetElementById("cNikuyMasBaMakor");
                            oHTMLElement.SetAttribute("value", "");
                        }
                        try
                        {
                            // The tender blur handler runs on both paths so the totals follow the
                            // new amount. Any error it throws is ignored.
                            OnBlur("TendercPrice;0", "");
                        }
                        catch{}
                        break;
                    }
                case "bInvoiceCreadit_ShowTenderArea":
                    {
                        // The checkbox is looked up by its fixed id, which here equals aPar[0].
                        string sCheck = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked");
                        if (sCheck == true.ToString())
                        {
                            HtmlElement InvoiceTenderArea = webBrowser1.Document.GetElementById("InvoiceTenderArea");
                            // Markup is inserted only while the area is empty, so ticking again
                            // does not rebuild the area or attach the handlers twice.
                            if (InvoiceTenderArea.InnerHtml == null)
                            {
                                // The stored tender markup is inserted first. Handlers can only be
                                // attached after that, because the TenderId, TendercPrice and
                                // currency elements do not exist until the markup is in the
                                // document.
                                InvoiceTenderArea.InnerHtml = _InvoiceTenderArea;
                                InvoiceTenderArea = webBrowser1.Document.GetElementById("TenderId;0");
                                InvoiceTenderArea.Click += new HtmlElementEventHandler(e_Click);
                                InvoiceTenderArea = webBrowser1.Document.GetElementById("TendercPrice;0");
                                InvoiceTenderArea.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                                InvoiceTenderArea.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                                InvoiceTenderArea.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                                InvoiceTenderArea = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                                InvoiceTenderArea.Click += new HtmlElementEventHandler(e_Click);
                                InvoiceTenderArea.DoubleClick += new HtmlElementEventHandler(e_DoubleClick);

                                // The first tender amount is blanked, then its blur, the line-0
                                // price blur and the currency change are rerun so the new area
                                // starts from recalculated totals.
                                InvoiceTenderArea = webBrowser1.Document.GetElementById("TendercPrice;0");
                                InvoiceTenderArea.SetAttribute("value", "");
                                OnBlur(InvoiceTenderArea.Id, "");

                                OnBlur("tbcPrice;0", "");

                                ddl_Change("ddliCurrency");
                            }
                        }
                        else
                        {
                            // Unticking removes the whole tender area. Ticking again rebuilds it
                            // from _InvoiceTenderArea and wires the handlers anew.
                            webBrowser1.Document.GetElementById("InvoiceTenderArea").InnerHtml = null;
                        }
                        break;
                    }
                case "chkbAutoRates":
                    {
                        oHTMLElement = webBrowser1.Document.GetElementById(sId);
                        string sbAutoRates = oHTMLElement.GetAttribute("checked");
                        if (sbAutoRates == true.ToString())
                        {
                            // The amount added to each rate defaults to 0 when the parameter is
                            // missing or cannot be read.
                            decimal cPennysAddToRate=0;
                            try
                            {
                                cPennysAddToRate = Convert.ToDecimal(_mdb.GetParam(_Token.iInvoiceItemId,"cPennysAddToRate"));
                            }
                            catch
                            {}
                            // Rates are fetched only when the base currency is ILS or TL. For any
                            // other currency the rate boxes are left alone, but bAutoRates is
                            // still saved below.
                            if (_Token.sCurrencyShortDesc == "ILS")
                            {
                                // The provider fills _Token.aExchangeRates on a worker thread, so
                                // the UI thread can keep raising the connecting display while it
                                // waits.
                                EZMiscForms.CBankIsraelRates o = new EZMiscForms.CBankIsraelRates(_Token.aExchangeRates, cPennysAddToRate);
                                    System.Threading.Thread tr = new System.Threading.Thread(o.Fill);
                                tr.Name = "Fill_BankIsraelRates";
                                tr.Start();
                                int iAppentDelay = 0;
                                // Join runs before the counter test, so the loop waits in 500 ms
                                // slices, up to eleven of them (about 5.5 seconds). A fetch that
                                // ends within the first slice never shows the connecting display.
                                while (!tr.Join(500) && iAppentDelay < 10)
                                {
                                    iAppentDelay++;
                                    _Token.DisplayConnectToServer_Event.RaiseEvent(true, false);
                                }
                                // Once the counter reaches 10 the worker is aborted, even if the
                                // last Join saw it finish. The boxes are then filled with whatever
                                // the rate array holds at that point.
                                if (iAppentDelay == 10)
                                {
                                    tr.Abort();
                                }
                                // The connecting display is switched off after every wait, whether
                                // the fetch finished or was aborted.
                                _Token.DisplayConnectToServer_Event.RaiseEvent(false, false);
                                // Indexes 1 to 3 of the rate array fill boxes tbcExchangeRate;1 to
                                // tbcExchangeRate;3. Index 0 is not written to any box, and boxes
                                // missing from the page are skipped.
                                for (int i = 1; i < 4; i++)
                                {
                                    oHTMLElement = webBrowser1.Document.GetElementById("tbcExchangeRate;" + i.ToString());
                                    if (oHTMLElement != null)
                                    {
                                        oHTMLElement.SetAttribute("value",_Token.aExchangeRates.GetValue(i).ToString());
                                    }
                                }
                            }
                            else if (_Token.sCurrencyShortDesc == "TL")
                            {
                                // Uses the same wait, abort and fill steps as the ILS branch, with
                                // the Turkish rate provider filling the same array.
                                EZMiscForms.CBankITurkish o = new EZMiscForms.CBankITurkish(_Token.aExchangeRates, cPennysAddToRate);
                                System.Threading.Thread tr = new System.Threading.Thread(o.Fill);
                                tr.Name = "Fill_BankIsraelRates";
                                tr.Start();
                                int iAppentDelay = 0;
                                while (!tr.Join(500) && iAppentDelay < 10)
                                {
                                    iAppentDelay++;
                                    _Token.DisplayConnectToServer_Event.RaiseEvent(true, false);
                                }
                                if (iAppentDelay == 10)
                                {
                                    tr.Abort();
                                }
                                _Token.DisplayConnectToServer_Event.RaiseEvent(false, false);
                                for (int i = 1; i < 4; i++)
                                {
                                    oHTMLElement = webBrowser1.Document.GetElementById("tbcExchangeRate;" + i.ToString());
                                    if (oHTMLElement != null)
                                    {
                                        oHTMLElement.SetAttribute("value",_Token.aExchangeRates.GetValue(i).ToString());
                                    }
                                }
                            }
                            // The ticked state is stored for the invoice item, then the blur of
                            // the first rate box runs so the new rates take effect on the page.
                            _mdb.SetParam(_Token.iInvoiceItemId, "bAutoRates", true.ToString());
                            OnBlur("tbcExchangeRate;1", "");
                        }
                        else
                        {
                            // Unticking only stores false. The values already in the rate boxes
                            // stay as they are.
                            _mdb.SetParam(_Token.iInvoiceItemId, "bAutoRates", false.ToString());
                        }
                        break;
                    }
                case ("btAddMultipleResAdds"):
                    {
                        // This button opens the touch cash register only when barcode entry is
                        // forced; otherwise the click does nothing.
                        if (_bForceBarcode)
                        {
                            EZResMgr.Forms.CashRegister CashRegister = new EZResMgr.Forms.CashRegister(_Token, _GGlobals.Item.iItemId, _mdb, EZResMgr.Forms.eCashRegisterForm_t.TouchButtons);
                            CashRegister.ShowDialog(this);
                            // Lines are filled only when the register closes with OK.
                            // RetVal_ItemsList is then read in order.
                            if (CashRegister.DialogResult == DialogResult.OK)
                            {
                                EZResMgr.CCashRegItem CashRegItem;
                                System.Collections.Generic.List<EZResMgr.CCashRegItem> ItemsList = CashRegister.RetVal_ItemsList;
                                int iLines = 0;
                                oHTMLElement = webBrowser1.Document.GetElementById("tbsDesc;" + iLines.ToString());
                                while (oHTMLElement != null)
                                {
                                    oHTMLElement = webBrowser1.Document.GetElementById("tbsDesc;" + (++iLines).ToString());
                                }
                                --iLines;
                                for (int i = 0; i < ItemsList.Count; i++)
                                {
                                    CashRegItem = ItemsList[i];
                                    // Inactive register items are skipped without advancing
                                    // iLines, so active items go into consecutive line indexes.
                                    if (CashRegItem.bActive)
                                    {
                                        short iItemId = _GGlobals.Item.iItemId;
                                        // The barcode key joins the current item id, the literal 2
                                        // and the extra's id. For example, item 5 with extra 31
                                        // gives "5~2~31", which must equal an sBarcode in
                                        // _aItemsList for the dropdown to have a matching option.
                                        string sBarcode = iItemId.ToString() + "~2~" + CashRegItem.iExtraId.ToString();
                                        oHTMLElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLines.ToString());
                                        // If the line has no item dropdown, nothing is written for
                                        // that item, yet iLines still advances past it.
                                        if (oHTMLElement != null)
                                        {
                                            // A dropdown flagged NeedFill has no options yet. The
                                            // page's AddOption script adds every catalog entry
                                            // whose barcode matches, so that setting the value
                                            // below can select it.
                                            string sNeedFill = oHTMLElement.GetAttribute("NeedFill");
                                            if (sNeedFill == true.ToString())
                                            {
                                                for (int lines = 0; lines < _aItemsList.Count; lines++)
                                                {
                                                    if (((EZdb.CSimpleItem)(_aItemsList[lines])).sBarcode == sBarcode)
                                                    {
                                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { oHTMLElement.Id.ToString(), 
                                                        ((EZdb.CSimpleItem)(_aItemsList[lines])).sDesc, ((EZdb.CSimpleItem)(_aItemsList[lines])).sBarcode });
                                                    }
                                                }
                                            }
                                            oHTMLElement.SetAttribute("value", sBarcode);
                                            // The item-change logic runs first; the quantity, unit
                                            // price, discount and price below then overwrite that
                                            // line with the register's figures.
                                            ddl_Change(oHTMLElement.Id);
                                            oHTMLElement = webBrowser1.Document.GetElementById("tbiQty;" + iLines.ToString());
                                            oHTMLElement.SetAttribute("value", CashRegItem.iQty.ToString());
                                            oHTMLElement = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iLines.ToString());
                                            oHTMLElement.SetAttribute("value", CashRegItem.cUnitPrice.ToString("N2"));
                                            oHTMLElement = webBrowser1.Document.GetElementById("tbcDiscount;" + iLines.ToString());
                                            // The discount box shows either a percentage or an
                                            // amount, depending on the line-discount type setting.
                                            if (_Params.eLineDiscountType == EZCommon.eLineDiscountType_t.Percent)
                                            {
                                                oHTMLElement.SetAttribute("value", CashRegItem.cDiscountPercent.ToString("N2"));
                                            }
                                            else {
                                                oHTMLElement.SetAttribute("value", CashRegItem.cDiscount.ToString("N2"));
                                            }
                                            oHTMLElement = webBrowser1.Document.GetElementById("tbcPrice;" + iLines.ToString());
                                            oHTMLElement.SetAttribute("value", CashRegItem.cPrice.ToString("N2"));
                                            // The price box also carries quantity, unit price and
                                            // discount percent as attributes. Its blur then runs
                                            // with all of these already in place.
                                            oHTMLElement.SetAttribute("iQty", CashRegItem.iQty.ToString());
                                            oHTMLElement.SetAttribute("cUnitPrice", CashRegItem.cUnitPrice.ToString());
                                            oHTMLElement.SetAttribute("cDiscountPercent", CashRegItem.cDiscountPercent.ToString());
                                            OnBlur(oHTMLElement.Id, "");
                                        }
                                        ++iLines;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case "lst":
                    {
                        // aPar[1] is the chosen client id, and the client is loaded under the
                        // parent item. Convert.ToInt32 throws on a missing or non-numeric
                        // argument.
                        iKey = Convert.ToInt32(aPar[1]);
                        LoadClientByClientId(_GGlobals.Item.iParentItemId, iKey);
                        // An id of 0 loads no real client, so the no-VAT state is reapplied only
                        // for an actual client.
                        if (iKey != 0)//נבחר לקוח אמיתי
                        {
                            bt_Click("chkbNoVat");
                        }
                        // The id is stored even when it is 0. The page's Hide script then closes
                        // the client-name list.
                        _GGlobals.iClientId = iKey;
                        oHTMLElement = webBrowser1.Document.GetElementById("divLstUserNames");
                        webBrowser1.Document.InvokeScript("Hide",new string[]{oHTMLElement.Id});
                        break;
                    }
                case "btShowReservationForm_WithShowPaid":
                    {
                        // Raised only for an existing order, with the payload "itemId;orderId;0".
                        if(_GGlobals.iOrderId>0)
                        {
                            _Token.GeneralEvent.RaiseEvent("btShowReservationForm_WithShowPaid", _GGlobals.Item.iItemId + ";" + _GGlobals.iOrderId.ToString() + ";0");
                        }
                        break;
                    }
                case "chkAllInvLines":
                    {
                        oHTMLElement = webBrowser1.Document.GetElementById(sId);
                        string sAllLines =oHTMLElement.GetAttribute("checked");
                        // Every line in FrmGui.Lines takes the state of the header checkbox,
                        // whether ticked or not. The line-0 price blur then runs to apply it.
                        bool bLines = (sAllLines==true.ToString());
                        for (int i = 0; i < FrmGui.Lines.lst.Count; i++)
                        {
                                FrmGui.Lines[i].bActive = bLines;
                        }
                        OnBlur("tbcPrice;0","");

                        break;
                    }
                case "chkbNoVat"://  אין מעי (מע"מ-0%)
                    {
                        oHTMLElement = webBrowser1.Document.GetElementById("chkNoVat;0");
                        GarveZo.MyClasses.CGui_InvLine Line;
                        for (int i = 0; i < FrmGui.Lines.lst.Count; i++)
                        {
                            Line = FrmGui.Lines[i];
                            // Lines are changed only if they came from the reservation or if there
                            // is no order (iOrderId 0). Inside an order, other lines keep their
                            // own flag.
                            if (Line.bIsFromReservation || _GGlobals.iOrderId == 0)
                            {
                                oHTMLElement = webBrowser1.Document.GetElementById("chkNoVat;" + i.ToString());
                                // A line is updated only if its own chkNoVat box exists on the
                                // page. The flag copies the header chkbNoVat checkbox, where
                                // "True" means no VAT.
                                if (oHTMLElement != null)
                                {
                                    string sbNoVat = webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked");
                                    if (sbNoVat == true.ToString())
                                    {
                                        Line.bNoVat = true;
                                    }
                                    else
                                    {
                                        Line.bNoVat = false;
                                    }
                                }
                            }
                        }
                        // Runs once after all lines are updated, so their changed VAT flags are
                        // applied in a single pass.
                        OnBlur("chkYesno;0","");

                        break;
                    }
                case "btCancel":    //    סגירת חלון-ביטול
                    {
                        // When no invoice has been produced yet, tender lines are checked for a
                        // validated payment before the form may close.
                        if (!_bInvoiceCreatedSuccess)
                        {
                            _bNeedMakeReciept = false;

                            oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;0"); int iLines=0;
                            while (!_bNeedMakeReciept && 
                                (oHTMLElement != null))
                            {
                                oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;" + iLines.ToString());
                                if ((oHTMLElement != null) &&(oHTMLElement.GetAttribute("sValidationNumber").Length > 0))
                                {
                                    _bNeedMakeReciept = true;
                                }
                                iLines++;
                            }

                            if (_bNeedMakeReciept)
                            {
                                // Asks the user with message 189, in the user's language, before
                                // anything is closed.
                                if (EZMiscForms.CMsg.Show(_Token, _mdb.Msg(189, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.OK)
                                {
                                    // The document type dropdown is set to value 1 and its change
                                    // handler runs before the tender amounts are adjusted.
                                    oHTMLElement = webBrowser1.Document.GetElementById("ddlInvoiceType");
                                    oHTMLElement.SetAttribute("value", "1");
                                    ddl_Change(oHTMLElement.Id);

                                    // Tender lines without a validation number are emptied, so
                                    // only validated payments are left. Totals are then
                                    // recalculated, and btUpdate produces the document through the
                                    // engine.
                                    oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;0"); iLines = 0;
                                    while (oHTMLElement != null)
                                    {
                                        oHTMLElement = webBrowser1.Document.GetElementById("TendercPrice;" + iLines.ToString());
                                        if ((oHTMLElement != null) && (oHTMLElement.GetAttribute("sValidationNumber").Length == 0))
                                        {
                                            oHTMLElement.SetAttribute("value", "");
                                        }
                                        iLines++;
                                    }
                                    OnBlur("TendercPrice;0", "");
                                    bt_Click("btUpdate");
                                }
                                else
                                {
                                    // Each close path sets _bCloseAnyway first. A dialog ends with
                                    // Cancel; otherwise the form is closed.
                                    _bCloseAnyway = true;
                                    if (_bIsDialog)
                                    {
                                        DialogResult = DialogResult.Cancel;
                                    }
                                    else
                                    {
                                        Close();
                                    }
                                }
                            }
                            else
                            {
                                _bCloseAnyway = true;
                                if (_bIsDialog)
                                {
                                    DialogResult = DialogResult.Cancel;
                                }
                                else
                                {
                                    Close();
                                }
                            }
                        }
                        else if (_bInvoiceCreatedSuccess)
                        {
                            // After a successful invoice, a dialog ends with OK, so the caller can
                            // tell this outcome from a cancel.
                            _bCloseAnyway = true;
                            if (_bIsDialog)
                            {
                                DialogResult = DialogResult.OK;
                            }
                            else
                            {
                                Close();
                            }
                        }
                        else
                        {
                            _bCloseAnyway = true;
                            if (_bIsDialog)
                            {
                                DialogResult = DialogResult.Cancel;
                            }
                            else
                            {
                                Close();
                            }
                        }
                        break;
                    }
                case "btAddClient"://    הוספת-עדכון מ"ע "ח לקוח
                case "btFind"://    הוספת-עדכון מ"ע "ח לקוח
                    {
                        // Both ids open the client editor for the invoice item with client id 0.
                        EZResMgr.frmEdtClient f = new EZResMgr.frmEdtClient(_GGlobals.Item.iInvoiceItemId, 0, _Token, _mdb);
                        f.ShowDialog(this);
                        // The chosen client id is read only on OK. Otherwise iKey stays 0.
                        if (f.DialogResult == DialogResult.OK)
                        {
                            try
                            {
                                iKey = f.iClientId;
                            }
                            catch
                            {
                                iKey = 0;
                            }
                        }
                        f.Dispose();
                        // The client is loaded even when iKey is 0. The no-VAT state is then
                        // reapplied to the lines.
                        LoadClientByClientId(_GGlobals.Item.iInvoiceItemId, iKey);
                        bt_Click("chkbNoVat");
                        // With no client chosen, the name box is emptied. The id, including 0, is
                        // stored in _GGlobals.
                        if (iKey == 0)
                        {
                            webBrowser1.Document.GetElementById("tbsUserFullName").SetAttribute("value","");
                        }
                        _GGlobals.iClientId = iKey;
                        break;
                    }
                case "btOrderInvoices":    //     הצגת חשבונית נמשכת במלואה
                    {
                        string sXML;
                        eRptOrderTitleId_t eReportTitle = eRptOrderTitleId_t.RptOrderInvoices;

                        string sTitle = "";
                        sTitle = _Token.Dictionary.Translate(eReportTitle.ToString(), _Token.eLang);

                        bool bHideDraftMarks;
                        // Draft marks are shown only when the resource item's license flags, ANDed
                        // with the ResMgr flag, give a nonzero result.
                        if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType &
                            Convert.ToInt32(EZCommon.eLicenseType_t.ResMgr)) > 0)
                        {
                            bHideDraftMarks = false;
                        }
                        else
                        {
                            bHideDraftMarks = true;
                        }
                        int iUserId = -1;
                        int iResLine = 0;
                        if (aPar.Length == 1)
                        {
                            iResLine = 0;
                        }
                        else
                        {
                            iResLine = _iReservationsLineId;
                        }
                        // When draft marks are hidden, a fixed suffix is added to the title.
                        if (bHideDraftMarks)
                        {
                            sTitle += " טיוטא";
                        }
                        // The report covers 1 January 2001 up to five years after
                        // EZCommon.dt.Now().
                        DateTime dtStart = Convert.ToDateTime("01/01/2001");
                        DateTime dtEnd = EZCommon.dt.Now().AddYears(5);
                        // Counts the joined invoice rows of this invoice item whose header has
                        // iOrderId 0, whose lines point to the current order as base doc with type
                        // 100, and whose resource item is the current one. The ids are formatted
                        // straight into the SQL text.
                        int iCountOrderInvoices = _mdb.ExecuteIntScalar
                            (string.Format(@"SELECT count(IH.iItemId) as iCount FROM InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey WHERE IH.iItemId = {0} AND IL.iResItemId = {1} and IH.iOrderId = 0 AND IL.iBaseDocType = 100 AND IL.iBaseDocId = {2}",
                            _GGlobals.Item.iInvoiceItemId, _GGlobals.Item.iItemId, _GGlobals.iOrderId));

                        // The general invoice list is used only when no such rows exist, no single
                        // reservation line is chosen and neither opening credit is positive.
                        // Otherwise the order report below is built.
                        if (iCountOrderInvoices <= 0 && iResLine == 0 && (_Params.cOpeninCredits_Invoices<=0 && _Params.cOpeninCredits_Receipts <= 0))
                        {
                            // Calc_bHasTenderLines runs before the invoice data set is loaded for
                            // this order over the full date range.
                            CData.Calc_bHasTenderLines(_mdb);
                            DataSet ds = EZResMgr.CData.dsInvoiceRpt(_Token, _mdb, _Token.bHeadOffice,
                                _GGlobals.Item.iInvoiceItemId, _GGlobals.Item.iItemId, _Params.iHPIndex, 
                                "Invoices", sTitle, iUserId, dtStart, dtEnd, 
                                bHideDraftMarks, 0, _GGlobals.iOrderId, 0);
                            EZMiscForms.BCXmlRptFactory EZRpt = null;

                            EZResMgr.frmSimpleHtml f = new EZResMgr.frmSimpleHtml(_Token);
                            f.sTitle = _mdb.Translate(eReportTitle.ToString(), _Token.eLang);
                            f.sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Invoices.xsl");

                            f.dtStart = dtStart;
                            f.dtEnd = dtEnd;

                            // aPar[1] is optional here. Without it, the source name is simply not
                            // set.
                            try
                            {
                                f.sRptName_UseForSourceName = aPar[1];
                            }
                            catch
                            {}
                            // The XML report factory covers all invoices of the token's item and
                            // invoice item, and uses the form's database object.
                            EZRpt = new EZMiscForms.CXmlRpt_Invoices();

                            EZRpt.eRptHeader = EZMiscForms.eRptHeader_t.AllInvoices;
                            EZRpt.iItemId = _Token.iItemId;
                            EZRpt.iInvoiceItemId = _Token.iInvoiceItemId;
                            EZRpt.mdb = _mdb;
                            
                            f.dsData = ds;
                            // The filter works on iInvoiceType. Each AddFilterOption assignment
                            // adds one "key,label" entry, with labels translated into the user's
                            // language.
                            f.sFilterName = "iInvoiceType";
                            f.bUseFilter = true;
                            f.sRptName = sTitle;
                            f.bInvoiceHeader = true;
                            f.bZeroExists1 = true;
                            f.AddFilterOption = "0," + _mdb.Translate(true,"All types", _Token.eLang);
                            // In Hebrew the translated "and" is joined to the next word with no
                            // space. In other languages a space is inserted.
                            f.AddFilterOption = "99," + _mdb.Translate("Invoices", _Token.eLang) + " " + _mdb.Translate("and", _Token.eLang) +
                                ((_Token.eLang == EZCommon.eLang_t.HEBREW) ? "" : " ") + _mdb.Translate("Reciepts", _Token.eLang);
                            f.AddFilterOption = "1," + _mdb.Translate(true, "Invoice", _Token.eLang);
                            f.AddFilterOption = "3," + _mdb.Translate(true, "Invoice", _Token.eLang) + " " + _mdb.Translate(true, "Receipt", _Token.eLang);
                            f.AddFilterOption = "2," + _mdb.Translate(true, "Receipt", _Token.eLang);
                            f.AddFilterOption = "4," + _mdb.Translate(true, "Credit Invoice", _Token.eLang);
                            f.AddFilterOption = "7," + _mdb.Translate(true, "ServiceInvoice", _Token.eLang);
                            f.AddFilterOption = "8," + _mdb.Translate(true, "ServiceInvoice", _Token.eLang) + " " + _mdb.Translate(true, "Credit", _Token.eLang);
                            f.AddFilterOption = "10," + _mdb.Translate(true, "RoomCharge", _Token.eLang);
                            f.AddFilterOption = "9," + _mdb.Translate(true, "Delivery", _Token.eLang);
                            f.AddFilterOption = "11," + _mdb.Translate(true, EZCommon.eInvoiceType_t.OpeningCredit.ToString(), _Token.eLang);
                            f.AddFilterOption = "12," + _mdb.Translate(true, "VendorPayments", _Token.eLang);
                            f.bXlsExport = true;
                            f.XmlRptFactory  = EZRpt;
                            f.eType = EZCommon.eSimpleHtml_t.FixTableHeader;

                            // The page is loaded only after every property has been assigned, and
                            // is then shown modally.
                            f.LoadHtml(0, 0, _mdb);

                            f.ShowDialog(this);
                        }
                        else
                        {
                            // Unless only receipts are wanted, the invoice report XML covers the
                            // chosen reservation line, or the whole order when the line is 0.
                            if (!_Params.bRecieptsOnly)
                            {
                                sXML = EZResMgr.CData.xmlInvoiceRpt(_Token, _mdb, _GGlobals.Item.bHeadOffice,
                                    _GGlobals.Item.iInvoiceItemId, _GGlobals.iResItemId, _Params.iHPIndex,
                                    eReportTitle.ToString(), sTitle, iUserId, dtStart, dtEnd, false, 0, 
                                    _GGlobals.iOrderId, 0, iResLine, _lstReservationLines);
                            }
                            else
                            {
                                sXML = EZResMgr.CData.xmlInvoiceRpt(_Token, _mdb, _GGlobals.Item.bHeadOffice,
                                    _GGlobals.Item.iInvoiceItemId, _GGlobals.iResItemId, _Params.iHPIndex,
                                    eRptOrderTitleId_t.RptOrderReciepts.ToString(), sTitle, iUserId, dtStart, dtEnd, false, 0,
                                    _GGlobals.iOrderId, 0);
                                // The receipts-only XML gets a bShowRecieptsColumn flag inserted
                                // right after the root's opening tag.
                                sXML = sXML.Replace("<NewDataSet>", "<NewDataSet><bShowRecieptsColumn>1</bShowRecieptsColumn>");
                            }

                            // An opening-credit row is added only for the invoices view with a
                            // positive invoice credit, or for the receipts-only view with a
                            // positive receipt credit. Any other combination adds nothing.
                            if (_Params.cOpeninCredits_Invoices > 0 || _Params.cOpeninCredits_Receipts > 0)
                            {
                                string sOpeningCredit;
                                if (!_Params.bRecieptsOnly && _Params.cOpeninCredits_Invoices > 0)
                                {
                                    // The row is built as a Table element with client, invoice
                                    // key, id and type 0 and status 1. Inserting it right after
                                    // NewDataSet makes it the first record. The decimal amount is
                                    // written in the current culture's format.
                                    sOpeningCredit = "<Table>";
                                    sOpeningCredit += "<iItemId>" + _GGlobals.Item.iItemId + "</iItemId>";
                                    sOpeningCredit += "<iOrderId>" + _GGlobals.iOrderId + "</iOrderId>";
                                    sOpeningCredit += "<iClientId>" + "0" + "</iClientId>";
                                    sOpeningCredit += "<sClientName>" + 
                                        _Token.Dictionary.Translate("OpeningCredits", _Token.eLang) + "</sClientName>";
                                    sOpeningCredit += "<iInvoiceInternalKey>" + "0" + "</iInvoiceInternalKey>";
                                    sOpeningCredit += "<iInvoiceId>" + "0" + "</iInvoiceId>";
                                    sOpeningCredit += "<iInvoiceType>" + "0" + "</iInvoiceType>";
                                    sOpeningCredit += "<cInvoices>" + _Params.cOpeninCredits_Invoices + "</cInvoices>";
                                    sOpeningCredit += "<iStatus>" + "1" + "</iStatus>";
                                    sOpeningCredit += "</Table>";
                                    sXML = 
                                        sXML.Replace("<NewDataSet>", "<NewDataSet>" + sOpeningCredit);
                                }
                                else if (_Params.bRecieptsOnly && _Params.cOpeninCredits_Receipts > 0)
                                {
                                    // Like the invoice row, but with invoice type 1, and it
                                    // carries both the invoice and the receipt opening credits.
                                    sOpeningCredit = "<Table>";
                                    sOpeningCredit += "<iItemId>" + _GGlobals.Item.iItemId + "</iItemId>";
                                    sOpeningCredit += "<iOrderId>" + _GGlobals.iOrderId + "</iOrderId>";
                                    sOpeningCredit += "<iClientId>" + "0" + "</iClientId>";
                                    sOpeningCredit += "<sClientName>" + 
                                        _Token.Dictionary.Translate("OpeningCredits", _Token.eLang) + "</sClientName>";
                                    sOpeningCredit += "<iInvoiceInternalKey>" + "0" + "</iInvoiceInternalKey>";
                                    sOpeningCredit += "<iInvoiceId>" + "0" + "</iInvoiceId>";
                                    sOpeningCredit += "<iInvoiceType>" + "1" + "</iInvoiceType>";
                                    sOpeningCredit += "<cInvoices>" + _Params.cOpeninCredits_Invoices + "</cInvoices>";
                                    sOpeningCredit += "<cReciepts>" + _Params.cOpeninCredits_Receipts + "</cReciepts>";
                                    sOpeningCredit += "<iStatus>" + "1" + "</iStatus>";
                                    sOpeningCredit += "</Table>";
                                    sXML =
                                        sXML.Replace("<NewDataSet>", "<NewDataSet>" + sOpeningCredit);
                                }
                            }
                            EZResMgr.frmSimpleHtml f = new EZResMgr.frmSimpleHtml(_Token);
                            f.sTitle = _Token.Dictionary.Translate(eReportTitle.ToString(), _Token.eLang);
                            // The stylesheet is named after eReportTitle, which stays
                            // RptOrderInvoices even in receipts-only mode, so it is always
                            // RptOrderInvoices.xsl.
                            f.sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, eReportTitle.ToString() + ".xsl");
                            f.sXML = sXML;
                            f.LoadHtml(0, 0, _mdb);

                            f.ShowDialog(this);

                        }
                        break;
                    }
                case "btUpdate":
                    {
                        // Re-entry guards: a run already in progress, or one started less than
                        // three seconds ago, makes the click do nothing.
                        if (_bInCCProcess) break;
                        if (_dtLastInCCProcess > DateTime.Now.AddSeconds(-3)) break;
                        try
                        {
                            // The flag and the timestamp are set first. The button is then
                            // disabled and the form repainted, so the disabled state shows during
                            // the blocking Produce call.
                            _bInCCProcess = true;
                            _dtLastInCCProcess = DateTime.Now;
                            oHTMLElement = webBrowser1.Document.GetElementById(sId);
                            oHTMLElement.SetAttribute("disabled", "disabled");
                            this.Refresh();

                            // The form's state is copied into the engine. Each ArrayList is turned
                            // into a typed list with Cast, and a null list stays null. Cast throws
                            // InvalidCastException if an element is of another type.
                            EZBrain.Invoice.InvoiceEngine IE = new EZBrain.Invoice.InvoiceEngine
                            {
                                Data = new EZdb.CDBInterface(_mdb, _Token.eAppMode == EZCommon.AppMode.Lan ? new EZdb.CWebService(_Token) : null, _Token.Cache),
                                User = this,
                                Invoice = _Invoice,
                                Reciept = _Reciept,
                                PrevReciepts = _lstPrevReciepts == null ? null : _lstPrevReciepts.Cast<EZBrain.Invoice.CPrevReciept>().ToList(),
                                RecieptClosingInvoices = _lstRecieptClosingInvoices == null ? null : _lstRecieptClosingInvoices.Cast<EZBrain.Invoice.BCInvoiceBase>().ToList(),
                                Cards = _Cards,
                                CCClearsucceeded = _lstCCClearsucceeded,
                                ReservationCards = _ResCards,
                                Delivery = _lstDelivery == null ? null : _lstDelivery.Cast<EZBrain.Invoice.BCInvoiceBase>().ToList(),
                                CouponsForInvoice = _lstCouponsForInvoice == null ? null : _lstCouponsForInvoice.Cast<EZBrain.Coupon.CCouponInvoiceLine>().ToList()
                            };
                            // After Produce, the engine's results are copied back and the typed
                            // lists become ArrayLists again. Later clicks and a later btCancel
                            // therefore see the produced invoice and receipt.
                            IE.Produce();
                            _Invoice = IE.Invoice == null ? null : (EZResMgr.BCInvoice)IE.Invoice;
                            _Reciept = IE.Reciept == null ? null : (EZResMgr.BCInvoice)IE.Reciept;
                            _lstPrevReciepts = IE.PrevReciepts == null ? null : new System.Collections.ArrayList(IE.PrevReciepts);
                            _lstRecieptClosingInvoices = IE.RecieptClosingInvoices == null ? null : new System.Collections.ArrayList(IE.RecieptClosingInvoices);
                            _lstDelivery = IE.Delivery == null ? null : new System.Collections.ArrayList(IE.Delivery);
                            _lstCouponsForInvoice = IE.CouponsForInvoice == null ? null : new System.Collections.ArrayList(IE.CouponsForInvoice);

                            // A message is shown only when the engine failed and gave a non-empty
                            // text. Exceptions show their own message.
                            if ((!IE.Ok) && (IE.Message != null) && (!string.IsNullOrEmpty(IE.Message.Msg)))
                                EZMiscForms.CMsg.Show(_Token, IE.Message.Msg, MessageBoxButtons.OK, (MessageBoxIcon)IE.Message.Icon);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from building, producing or copying is shown as an
                            // error message and does not reach the page.
                            EZMiscForms.CMsg.Show(_Token, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        finally
                        {
                            // The button is re-enabled and the in-process flag cleared on every
                            // outcome. The three-second timestamp still blocks a quick repeat
                            // click.
                            try
                            {
                                oHTMLElement = webBrowser1.Document.GetElementById(sId);
                                oHTMLElement.SetAttribute("disabled", "");
                            }
                            catch { }
                            _bInCCProcess = false;
                        }
                        break;
                    }
                case "btAddCoupon":
                    {
                        try
                        {
                            // The connection is kept open across both queries and both dialogs.
                            // The finally block always resets it.
                            _mdb.bKeepConnOpen = true;
                            // Lists the coupon companies that have active coupon types for this
                            // item or its parent. The grouping yields one row per company.
                            string sSql = string.Format("select iCouponCompanyId as iClientId from CouponTypes where (iItemId = {0} or iItemId = {1}) and bActive = 1 group by iCouponCompanyId",
                                _GGlobals.Item.iItemId, _GGlobals.Item.iParentItemId);
                            DataSet dsCompanies = _mdb.ds(sSql);
                            System.Collections.ArrayList lstOptions = new System.Collections.ArrayList();
                            EZCommon.CListItem ListItem = new EZCommon.CListItem();
                            for (int i = 0; i < dsCompanies.Tables[0].Rows.Count; i++)
                            {
                                DataRow drCompany = dsCompanies.Tables[0].Rows[i];
                                ListItem = new EZCommon.CListItem();
                                ListItem.sKey = drCompany["iClientId"].ToString();
                                string sText = null;
                                // Company 0 gets the generic translated CouponCompany label. Other
                                // ids are shown by their client name.
                                if (ListItem.sKey == "0")
                                {
                                    sText = _mdb.Translate("CouponCompany", _Token.eLang);
                                }
                                else
                                {
                                    sText = _mdb.sClientName(_Token.Item, Convert.ToInt32(ListItem.sKey));
                                }
                                ListItem.sText = sText;
                                lstOptions.Add(ListItem);
                            }
                            // If no company is found, the click ends without showing any dialog.
                            if (lstOptions.Count > 0)
                            {
                                System.Drawing.Point ptCursor = Cursor.Position;
                                EZMiscForms.Forms.DlgTouchScreen_SelectItemFromList dlg = new EZMiscForms.Forms.DlgTouchScreen_SelectItemFromList(_Token, _mdb, ptCursor.X - 5, ptCursor.Y - 5);
                                dlg.sCaption = _mdb.Translate("select", _Token.eLang) + " " + _mdb.Translate("CouponCompany", _Token.eLang);
                                dlg.Lst = lstOptions;
                                dlg.ShowDialog(this);
                                if (dlg.DialogResult == DialogResult.OK)
                                {
                                    // A failed parse leaves 0, which still passes the >= 0 test,
                                    // so the coupons of company 0 are listed.
                                    int iCouponCompanyId = 0;
                                    try
                                    {
                                        iCouponCompanyId = Convert.ToInt32(((EZCommon.CListItem)dlg.RetVal).sKey);
                                    }
                                    catch
                                    {}
                                    if (iCouponCompanyId >= 0)
                                    {
                                        lstOptions = new System.Collections.ArrayList();
                                        // Coupon types whose bActive is null count as active. Keys
                                        // take the form "itemId~couponId", for example "5~12".
                                        sSql = string.Format("SELECT T.iItemId, T.iCouponId, T.sDesc, case when T.bActive is null then 1 else T.bActive end as bActive FROM CouponTypes as T where (iItemId = {0} or iItemId = {1}) and iCouponCompanyId = {2} ORDER BY T.sDesc, iCouponId",
                                            _GGlobals.Item.iItemId, _GGlobals.Item.iParentItemId, iCouponCompanyId);
                                        DataSet dsCoupons = _mdb.ds(sSql);
                                        for (int j = 0; j < dsCoupons.Tables[0].Rows.Count; j++)
                                        {
                                            DataRow drCoupon = dsCoupons.Tables[0].Rows[j];
                                            if (Convert.ToBoolean(drCoupon["bActive"]))
                                            {
                                                ListItem = new EZCommon.CListItem();
                                                ListItem.sKey = drCoupon["iItemId"].ToString() + "~" + drCoupon["iCouponId"].ToString();
                                                ListItem.sText = drCoupon["sDesc"].ToString();
                                                lstOptions.Add(ListItem);
                                            }
                                        }
                                        // If the company has no active coupon types, the click
                                        // ends without a second dialog.
                                        if (lstOptions.Count > 0)
                                        {
                                            ptCursor = Cursor.Position;
                                            dlg = new EZMiscForms.Forms.DlgTouchScreen_SelectItemFromList(_Token, _mdb, ptCursor.X - 5, ptCursor.Y - 5);
                                            dlg.sCaption = _mdb.Translate("select", _Token.eLang) + " " + _mdb.Translate("Coupon", _Token.eLang);
                                            dlg.Lst = lstOptions;
                                            dlg.ShowDialog(this);
                                            if (dlg.DialogResult == DialogResult.OK)
                                            {
                                                try
                                                {
                                                    // The key is split back into the coupon's item id
                                                    // and coupon id, which GetsBarcodeKey uses to build
                                                    // the coupon barcode.
                                                    string[] aKey = ((EZCommon.CListItem)dlg.RetVal).sKey.Split(Convert.ToChar("~"));
                                                    short iCouponItemId = Convert.ToInt16(aKey[0]);
                                                    int iCouponId = Convert.ToInt32(aKey[1]);
                                                    string sBarcode = GetsBarcodeKey(iCouponItemId, eBarcodeEntityType_t.Coupon, iCouponId);
                                                    // Uses the same search for the last line as
                                                    // btAddMultipleResAdds. If the page has no
                                                    // tbsDesc;0, the index becomes -1, the lookup
                                                    // returns null, and the empty catch swallows the
                                                    // NullReferenceException.
                                                    int iLines = 0;
                                                    oHTMLElement = webBrowser1.Document.GetElementById("tbsDesc;" + iLines.ToString());
                                                    while (oHTMLElement != null)
                                                    {
                                                        oHTMLElement = webBrowser1.Document.GetElementById("tbsDesc;" + (++iLines).ToString());
                                                    }
                                                    --iLines;
                                                    oHTMLElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLines.ToString());
                                                    // Uses the same NeedFill handling as the
                                                    // cash-register path, so a barcode that has no
                                                    // option yet still gets one before it is selected.
                                                    string sNeedFill = oHTMLElement.GetAttribute("NeedFill");
                                                    if (sNeedFill == true.ToString())
                                                    {
                                                        for (int lines = 0; lines < _aItemsList.Count; lines++)
                                                        {
                                                            if (((EZdb.CSimpleItem)(_aItemsList[lines])).sBarcode == sBarcode)
                                                            {
                                                                webBrowser1.Document.InvokeScript("AddOption", new string[] { oHTMLElement.Id.ToString(), 
                                                                ((EZdb.CSimpleItem)(_aItemsList[lines])).sDesc, ((EZdb.CSimpleItem)(_aItemsList[lines])).sBarcode });
                                                            }
                                                        }
                                                    }
                                                    // Only this one line receives the coupon. ddl_Change
                                                    // then runs the item-change logic for it.
                                                    oHTMLElement.SetAttribute("value", sBarcode);
                                                    ddl_Change(oHTMLElement.Id);
                                                }
                                                catch
                                                {}
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Reset on every path, including failures, so later queries do not
                            // keep the connection open.
                            _mdb.bKeepConnOpen = false;
                        }
                        break;
                    }
                // Ids with no matching case do nothing beyond the click mark set at the top.
                default:
                    {
                        break;
                    }
            }
        }
    }
}
