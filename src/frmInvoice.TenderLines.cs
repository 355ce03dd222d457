/*
 * Reads client details from the form's embedded browser page and saves them, and builds the
 * payment (tender) rows and their per-type detail inputs inside that same page. InsUpdClient
 * compares each page field with the stored client and saves only when at least one differs.
 * LoadTenderNewLine asks a page script to create an empty row, then fills its method, currency and
 * amount cells. LoadTenderDetailsArea later fills that row's column 1 cell for the chosen payment
 * type, using _mdb for voucher types and dropping any matching entry from _Cards first. All these
 * methods share webBrowser1's document, the id naming scheme "Name;index", and _Token for
 * translations and currencies.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Security.Permissions;
using EzModel.Data;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;

namespace GarveZo
{
    public partial class frmInvoice : System.Windows.Forms.Form, InvoiceUser
    {
        #region Public instance methods
        /// <summary>
        /// Starts from the stored client when iClientId is positive and overlays the page's input
        /// values on it. It saves only when a field changed, and returns the client whether or not
        /// a save happened. Any exception is logged and gives null with nothing saved.
        /// </summary>
        public CClient InsUpdClient()
        {
            // Returns the inserted / updated client 
            CClient client;
            bool bChange = false;

            client = new CClient(_mdb);
            // With an id of 0 or less nothing is loaded, so each comparison below is against
            // whatever the CClient constructor leaves. Any non-matching page value then marks the
            // client as changed.
            if (_GGlobals.iClientId > 0)
            {
                client.Fill(_DBInterface, _GGlobals.Item.iParentItemId, _GGlobals.iClientId);
            }
            try
            {
                // Both ids are set from the globals after the optional Fill, so a save is always
                // keyed to the current parent item and client id.
                client.iItemId = _GGlobals.Item.iParentItemId;
                client.iClientId = _GGlobals.iClientId;

                String value;
                short cRes;

                // GetElementById returns null when no element has that id, so a missing field
                // makes the next call throw. The outer catch then returns null and skips the save
                // for every field, not just this one.
                HtmlElement NameElt = webBrowser1.Document.GetElementById("tbsUserFullName");
                value = NameElt.GetAttribute("value");
                if (client.sFullName != value)
                {
                    client.sFullName = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsEmail");
                value = NameElt.GetAttribute("value");
                if (client.sEmailAdd != value)
                {
                    client.sEmailAdd = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsTel");
                value = NameElt.GetAttribute("value");
                if (client.sTel1 != value)
                {
                    client.sTel1 = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsTel2");
                value = NameElt.GetAttribute("value");
                if (client.sTel2 != value)
                {
                    client.sTel2 = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsFax");
                value = NameElt.GetAttribute("value");
                if (client.sFax != value)
                {
                    client.sFax = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsAddress");
                value = NameElt.GetAttribute("value");
                if (client.sAddress != value)
                {
                    client.sAddress = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsAddress2");
                value = NameElt.GetAttribute("value");
                if (client.sAddress2 != value)
                {
                    client.sAddress2 = value;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("tbsZipCode");
                value = NameElt.GetAttribute("value");
                if (client.sZipCode != value)
                {
                    client.sZipCode = value;
                    bChange = true;
                }
                // A language value that fails to convert to short falls back to 0. Examples are
                // empty text, letters, or 40000, which is outside the short range.
                NameElt = webBrowser1.Document.GetElementById("ddliLang");
                try
                {
                    cRes = Convert.ToInt16(NameElt.GetAttribute("value"));
                }
                catch
                {
                    cRes = 0;
                }
                if (client.iLang != cRes)
                {
                    client.iLang = cRes;
                    bChange = true;
                }
                NameElt = webBrowser1.Document.GetElementById("chkbNoVat");
                // The checkbox counts as ticked only when its "checked" attribute reads exactly
                // the text of true.ToString(), which is "True". Any other text, including an empty
                // one, means false.
                if (client.bNoVat != (NameElt.GetAttribute("checked")==true.ToString()))
                {
                    client.bNoVat = NameElt.GetAttribute("checked") == true.ToString();
                    bChange = true;
                }
                // customer identification
                NameElt = webBrowser1.Document.GetElementById("tbsID");
                value = NameElt.GetAttribute("value");
                if (client.sID != value)
                {
                    client.sID = value;
                    bChange = true;
                }
                // bChange is true if any one of the eleven fields differed, so a single edited
                // field saves the whole client.
                if (bChange)
                {
                    // Only when the save reports success and the app runs in Demo mode is the
                    // "Clients" table replicated on another thread. The call passes the current
                    // time minus two minutes.
                    if (client.InsUpdClient(_Token, _mdb, _Service))
                        if (_Token.eAppMode == AppMode.Demo)
                            CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "Clients", DateTime.Now.AddMinutes(-2));
                }
                // The returned client holds the page values even when nothing was saved because
                // nothing had changed.
                return client;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("frmInvoice.InsUpdClient", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds tender row iNextLine once: if an element "TenderLine;&lt;index&gt;" already
        /// exists, the call does nothing, so repeating an index is harmless. It fills cells 0, 2
        /// and 3 of the row. Column 1 is left for LoadTenderDetailsArea, which clears and rebuilds
        /// it.
        /// </summary>
        private void LoadTenderNewLine(int iNextLine)
        {
            HtmlElement eParent, eElt, eElt2, eElt3;
            object[] oArr;
            int j = iNextLine;
            // Ids embed the row index. For row 2 the row is "TenderLine;2" and its first cell is
            // "TenderLineCell;Col;0;Row;2".
            if (webBrowser1.Document.GetElementById("TenderLine;" + j.ToString()) == null)
            {
                oArr = new object[1];
                oArr[0] = j.ToString();
                // The page script gets the index as a string. Every lookup that follows relies on
                // that script having created the row and its cells under exactly these ids.
                webBrowser1.Document.InvokeScript("Tender_AddRow", oArr);

                // eParent is looked up here but not used later in this method.
                eParent = webBrowser1.Document.GetElementById("TenderLine;" + j.ToString());
                eElt2 = webBrowser1.Document.GetElementById("TenderLineCell;Col;0;Row;" + j.ToString());

                eElt = webBrowser1.Document.CreateElement("FONT");
                eElt.Style = "font-size:9px";
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("PaymentMethod", _Token.eLang);
                eElt2.AppendChild(eElt);
                eElt = webBrowser1.Document.CreateElement("BR");
                eElt2.AppendChild(eElt);

                // The payment method list has id "TenderId;<index>" and option values "0" to "5".
                // "0" is the translated "select" prompt, and 1 to 5 follow the dictionary keys
                // Cash, check_payMath, credit card, bank transfer and Vouchers.
                eElt3 = webBrowser1.Document.CreateElement("SELECT");
                eElt3.Id = "TenderId;" + j.ToString();
                eElt3.Style = "width:110";

                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "0");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("select", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "1");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("Cash", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "2");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("check_payMath", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "3");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("credit card", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "4");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("bank transfer", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "5");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("Vouchers", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                // Only row 0 starts with an active method list; every later row is created
                // disabled.
                if (j > 0)
                {
                    eElt3.SetAttribute("disabled", "disabled");
                }
                // Clicks on this list go to e_Click, the same handler wired to the currency list
                // and the voucher type list.
                eElt3.Click += new HtmlElementEventHandler(e_Click);

                eElt2 = webBrowser1.Document.GetElementById("TenderLineCell;Col;3;Row;" + j.ToString());
                eElt2.Style = "border:0;padding:0px;border-spacing:0px";
                eElt = webBrowser1.Document.CreateElement("FONT");
                eElt.Style = "font-size:9px";
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("curr", _Token.eLang);
                eElt2.AppendChild(eElt);
                eElt = webBrowser1.Document.CreateElement("BR");
                eElt2.AppendChild(eElt);

                // The currency list, id "ddliTenderCurrency;<index>", is always created disabled.
                // It gets four fixed options with values "0" to "3", then one added by script per
                // currency row.
                eElt3 = webBrowser1.Document.CreateElement("SELECT");
                eElt3.Id = "ddliTenderCurrency;" + j.ToString();
                eElt3.Style = "width:52px";
                eElt3.SetAttribute("disabled", "disabled");
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "0");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("NIS", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "1");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("USD", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "2");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("EURO", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                eElt = webBrowser1.Document.CreateElement("option");
                eElt.SetAttribute("value", "3");
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("LIST", _Token.eLang);
                eElt3.AppendChild(eElt);
                eElt2.AppendChild(eElt3);
                // For each row of the first table in _Token.dsCurrency, AddOption receives the
                // list's id, the row's sShortDesc and its iCurrencyId, all as strings.
                for (int i = 0;i< _Token.dsCurrency.Tables[0].Rows.Count; i++)
                {
                    oArr = new object[3];
                    oArr[0] = eElt3.Id.ToString();
                    oArr[1] = _Token.dsCurrency.Tables[0].Rows[i]["sShortDesc"].ToString();
                    oArr[2] = _Token.dsCurrency.Tables[0].Rows[i]["iCurrencyId"].ToString();
                    webBrowser1.Document.InvokeScript("AddOption", oArr);
                }

                // The default currency is set only after every option has been added. A select
                // only takes a value that one of its options already carries.
                eElt3.SetAttribute("value", _Token.iCountryCurrency.ToString());
                eElt3.Click += new HtmlElementEventHandler(e_Click);

                // Column 2 holds the amount, while the currency sits in column 3 to its right in
                // id order.
                eElt2 = webBrowser1.Document.GetElementById("TenderLineCell;Col;2;Row;" + j.ToString());
                eElt2.Style = "border:0;padding:0px;border-spacing:0px";
                eElt = webBrowser1.Document.CreateElement("FONT");
                eElt.Style = "font-size:9px";
                eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("amount", _Token.eLang);
                eElt2.AppendChild(eElt);
                eElt = webBrowser1.Document.CreateElement("BR");
                eElt2.AppendChild(eElt);
                // The amount box has id "TendercPrice;<index>", starts disabled and uses name
                // "en". Its KeyPress, LostFocus and GotFocus events go to the form's shared e_
                // handlers.
                eElt = webBrowser1.Document.CreateElement("INPUT");
                eElt.SetAttribute("type", "text");
                eElt.Id = "TendercPrice;" + j.ToString();
                eElt.Style = "width:80px";
                eElt.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                eElt.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                eElt.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                eElt.SetAttribute("name", "en");
                eElt.SetAttribute("disabled", "disabled");
                eElt2.AppendChild(eElt);
            }

        }

        /// <summary>
        /// Rebuilds the column 1 details cell of tender row i for eTenderType. It first drops the
        /// selected card for that row and empties the cell, then has a page script create detail
        /// cells, then puts labelled inputs into them. Calling it again for the same row starts
        /// from an empty cell each time.
        /// </summary>
        private void LoadTenderDetailsArea(eTenderType_t eTenderType, int i)
        {
            HtmlElement eParent, eElt, eElt2;
            int j;

            // if Details cell is not empty, remove selected credit card
            try
            {
                // find selected credit card to remove it
                for (int m = 0; m < _Cards.Count; m++)
                {
                    // Only the first _Cards entry whose TenderId equals the row index is removed;
                    // the break stops the search there.
                    if (((TenderCard)_Cards[m]).TenderId == i)
                    {
                        _Cards.RemoveAt(m);
                        break;
                    }
                }

                // Failures while clearing, such as a missing cell, are swallowed by the empty
                // catch so the rebuild below still runs.
                webBrowser1.Document.GetElementById(string.Format("TenderLineCell;Col;1;Row;{0}", i)).InnerHtml = String.Empty;
            }
            catch
            {
            }

            try
            {
                // The connection is kept open for the voucher query below. The finally block turns
                // this off again even when building fails.
                _mdb.bKeepConnOpen = true;

                object[] oArr;
                // number of detail cells for the tender type
                int iDetailRow = 0;
                // Number of detail cells per type: Cash 1, Check 5, Transfer 2, Voucher 2. Any
                // other type, credit card for example, keeps 0.
                switch (eTenderType)
                {
                    case eTenderType_t.Cash:
                        iDetailRow = 1;
                        break;

                    case eTenderType_t.Check:
                        iDetailRow = 5;
                        break;

                    case eTenderType_t.Transfer:
                        iDetailRow = 2;
                        break;

                    case eTenderType_t.Voucher:
                        iDetailRow = 2;
                        break;
                }

                // iDetailRow starts at 0 and is never negative, so the script runs for every type,
                // with "0" cells for types not listed above.
                if (iDetailRow >= 0)
                {
                    oArr = new object[3];
                    oArr[0] = Convert.ToInt32(eTenderType).ToString();
                    oArr[1] = i.ToString();
                    oArr[2] = iDetailRow.ToString();
                    // The script receives the tender type's numeric value, the row index and the
                    // cell count, all as strings. For a check on row 1 the last two are "1" and
                    // "5".
                    webBrowser1.Document.InvokeScript("TenderDetails_AddRow", oArr);
                }

                // change tender details table padding
                eParent = webBrowser1.Document.GetElementById("tbl" + i.ToString());
                // The details table has id "tbl<row>". Its spacing is changed only when the script
                // actually produced it.
                if (eParent != null)
                {
                    eParent.SetAttribute("cellpadding", "0");
                    eParent.SetAttribute("cellspacing", "1");
                }

                // Every input gets id "tbs;<column>;<row>" inside cell
                // "DetailsCell;Col;<column>;Row;<row>". A check date on row 1 is therefore
                // "tbs;4;1".
                switch (eTenderType)
                {
                    // Cash gets one free-text box of up to 40 characters labelled with the
                    // "MoreInfo" translation.
                    case eTenderType_t.Cash:
                        j = 0;
                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("MoreInfo", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + 0.ToString() + ";" + i.ToString());
                        eElt.Style = "width:315px";
                        eElt.SetAttribute("maxlength", "40");
                        if (eTenderType == eTenderType_t.Cash)
                        {
                            eElt.SetAttribute("name", "he");
                        }
                        else
                        {
                            eElt.SetAttribute("name", "en");
                        }
                        eElt.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                        eParent.AppendChild(eElt);
                        break;

                    // A check gets five boxes in cells 0 to 4: number (max 8), bank (3), branch
                    // (3), account (10) and date (10). j steps by one after each box so ids and
                    // cells stay paired.
                    case eTenderType_t.Check:
                        j = 0;
                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("check #", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:70px";
                        eElt.SetAttribute("maxlength", "8");
                        eParent.AppendChild(eElt);
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("bank_short", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:30px";
                        eElt.SetAttribute("maxlength", "3");
                        eParent.AppendChild(eElt);
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("br_short", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:35px";
                        eElt.SetAttribute("maxlength", "3");
                        eParent.AppendChild(eElt);
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("acc_short", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:75px";
                        eElt.SetAttribute("maxlength", "10");
                        eParent.AppendChild(eElt);
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("check date", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:80px";
                        eElt.SetAttribute("maxlength", "10");
                        eParent.AppendChild(eElt);
                        break;

                    // A transfer gets a date box (max 10) in cell 0 and a reference box (max 30)
                    // in cell 1.
                    case eTenderType_t.Transfer:
                        j = 0;
                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("date", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:90px";
                        eElt.SetAttribute("maxlength", "10");
                        eParent.AppendChild(eElt);
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("ref", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:210px";
                        eElt.SetAttribute("maxlength", "30");
                        eParent.AppendChild(eElt);

                        break;

                    // A voucher gets a type list in cell 0 and a number box (max 30) in cell 1.
                    // The list is named "CardType", carries an sDesc attribute of "CardType", and
                    // sends clicks to e_Click.
                    case eTenderType_t.Voucher:
                    {
                        j = 0;
                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("type", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt2 = webBrowser1.Document.CreateElement("SELECT");
                        eElt2.Id = "tbs;" + j.ToString() + ";" + i.ToString();
                        eElt2.Name = "CardType";
                        eElt2.SetAttribute("sDesc", "CardType");
                        eElt2.Style = "width:150px";
                        eElt2.Click += new HtmlElementEventHandler(e_Click);
                        eElt = webBrowser1.Document.CreateElement("option");
                        eElt.SetAttribute("value", "0");
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("select", _Token.eLang);
                        eElt2.AppendChild(eElt);
                        eParent.AppendChild(eElt2);

                        // Active voucher types for the invoice item are read sorted by sDesc,
                        // while the connection is held open.
                        DataSet ds1 = _mdb.ds(String.Format("select iVoucherId, sDesc from VoucherTypes where iItemId = {0} and bActive = 1 order by sDesc",
                            _GGlobals.Item.iInvoiceItemId));

                        for (int k = 0; k < ds1.Tables[0].Rows.Count; k++)
                        {
                            eElt = webBrowser1.Document.CreateElement("option");
                            // Each option's value joins id and description with a dash, so id 7
                            // described as "Gift" gives "7-Gift". The visible text is the
                            // description alone.
                            eElt.SetAttribute("value", ds1.Tables[0].Rows[k]["iVoucherId"].ToString() + '-' + ds1.Tables[0].Rows[k]["sDesc"].ToString());
                            eElt.InnerText = ds1.Tables[0].Rows[k]["sDesc"].ToString();
                            eElt2.AppendChild(eElt);
                            eParent.AppendChild(eElt2);
                        }
                        j += 1;

                        eParent = webBrowser1.Document.GetElementById("DetailsCell;Col;" + j.ToString() + ";Row;" + i.ToString());
                        eElt = webBrowser1.Document.CreateElement("FONT");
                        eElt.Style = "font-size:9px";
                        eElt.InnerText = ((CDictionary)_Token.Dictionary).Translate("No.", _Token.eLang);
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("BR");
                        eParent.AppendChild(eElt);
                        eElt = webBrowser1.Document.CreateElement("INPUT");
                        eElt.SetAttribute("type", "text");
                        eElt.SetAttribute("id", "tbs;" + j.ToString() + ";" + i.ToString());
                        eElt.Style = "width:150px";
                        eElt.SetAttribute("maxlength", "30");
                        eParent.AppendChild(eElt);
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method returns normally. Whatever inputs were added
                // before the failure stay in the cell.
                CLogger.LogErr("frmInvoice.LoadTenderDetailsErea", ex);
            }
            finally
            {
                // Reset here so a failed build never leaves _mdb holding its connection open.
                _mdb.bKeepConnOpen = false;
            }
        }

        // to support transfer between input fields when pressing Enter etc.
        private void eNew_KeyPress(object sender, HtmlElementEventArgs e)
        {

            HtmlElement eElt;
            eElt = (HtmlElement)sender;

            // Forwards the pressed element's id and key code, as text, to On_KeyDown.
            On_KeyDown(eElt.Id, e.KeyPressedCode.ToString());
        }

        /// <summary>
        /// Does the same forwarding as eNew_KeyPress for key-down events, so both event kinds reach
        /// On_KeyDown in the same form.
        /// </summary>
        private void eNew_KeyDown(object sender, HtmlElementEventArgs e)
        {

            HtmlElement eElt;
            eElt = (HtmlElement)sender;

            On_KeyDown(eElt.Id, e.KeyPressedCode.ToString());
        }
        #endregion
    }
}
