/*
 * Event handlers and checks for an invoice form whose input fields live in an HTML page shown in
 * webBrowser1, so every value is read from and written to DOM elements by id. Pressing Enter in
 * the client-name box opens a list dialog filtered by the typed text. The chosen id goes to
 * LoadClientByClientId, which fills a new CClient, stores it in _Client and _eClientLang, and
 * copies its fields into the page. IsValidate runs a fixed sequence of checks that depend on
 * _eInvoiceType and the draft flag. Each failure is reported either in the "lblRemark2" element or
 * in a CMsg box. The form's size and position are saved through _mdb whenever a resize ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using EZCommon;
using EZdb;
using EZMiscForms;
using EZMisc;
using EZResMgr;
using EZBrain;
using EZBrain.Invoice;

namespace GarveZo
{
	public partial class frmInvoice : System.Windows.Forms.Form, InvoiceUser{

        /// <summary>
        /// The switch tests the whole sId, so an id that carries a ";index" suffix, such as
        /// "tbcExchangeRate;2", matches no case and nothing happens.
        /// </summary>
        public void OnEnter_Click(string sId)
        {
            string[] saID;
            saID = sId.Split((System.Convert.ToChar(";")));
            switch (sId)
            {
                case "tbsUserFullName":
                    // The typed name is read before the dialog opens: it becomes the list's search
                    // word, and it is written back if no client is chosen.
                    string sUserName = webBrowser1.Document.GetElementById("tbsUserFullName").GetAttribute("value");
                    frmList frm = new frmList(_Token, _mdb);
                    frm.Title = _Token.Dictionary.Translate("ClientsList", _Token.eLang);
                    // The list is rendered with the "List.xsl" stylesheet for the current
                    // language.
                    frm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                    string sTmpSql;
                    // The stored query has @iItemId replaced by the parent item id, and only the
                    // text before the first "~" is kept; for "A~B" the list gets "A".
                    sTmpSql = _mdb.SQLQuery("ClientList_Like");
                    sTmpSql = sTmpSql.Replace("@iItemId", _GGlobals.Item.iParentItemId.ToString());
                    sTmpSql = sTmpSql.Split((System.Convert.ToChar("~")))[0];
                    // Stays 0 when the dialog is cancelled or its return value is not an integer.
                    int iClientId = 0;
                    frm.sSQL = sTmpSql;
                    frm.sFindWord = sUserName;
                    frm.ShowDialog(this);
                    if (frm.DialogResult == DialogResult.OK)
                    {
                        try
                        {
                            // Convert.ToInt32 on a non-numeric string throws FormatException; the
                            // catch maps that case to 0.
                            iClientId = System.Convert.ToInt32(frm.sRetVal);
                        }
                        catch
                        {
                            iClientId = 0;
                        }
                    }
                    // The load runs even for id 0, and LoadClientByClientId may overwrite the name
                    // box with whatever Fill returned; that is why the typed name is written back
                    // when no client was picked.
                    LoadClientByClientId(_GGlobals.Item.iParentItemId, iClientId);
                    if (iClientId == 0)
                        webBrowser1.Document.GetElementById("tbsUserFullName").SetAttribute("value", sUserName);
                    else
                        bt_Click("chkbNoVat");
                    // The chosen id, or 0 when none was chosen, is kept in the shared globals for
                    // later use by the form.
                    _GGlobals.iClientId = iClientId;
                    break;
                // Pressing Enter in these two fields runs the same logic as leaving them, passing
                // an empty second argument to OnBlur.
                case "tbcExchangeRate":
                    OnBlur(sId, "");
                    break;
                case "tbcCPI":
                    OnBlur(sId, "");
                    break;
            }
        }

		/// <summary>
		/// Saves "width,height,left,top" under the key form name + "Size"; a form 800 wide and 600
		/// high at (10, 20) stores "800,600,10,20".
		/// </summary>
		private void frmInvoice_ResizeEnd(object sender, System.EventArgs e)
		{
			_mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
		}
		/// <summary>
		/// A fresh CClient is created on every call and assigned to _Client before Fill, so _Client
		/// always refers to the object just filled. The page is updated only when Fill leaves
		/// iClientId above -1; otherwise the fields keep their current values.
		/// </summary>
		private void LoadClientByClientId(short iItemId, int iClientId)
		{
			CClient Client = new CClient(_mdb);
            _Client = Client;
			Client.iItemId = iItemId;
			Client.iClientId = iClientId;
            Client.Fill(_DBInterface, iItemId, iClientId); 
            // The client language is taken from the filled record even when the page is not
            // updated.
            _eClientLang=(eLang_t)Client.iLang;
			if (Client.iClientId > -1)
			{				
				System.Windows.Forms.HtmlElement el;
                // This assignment alone is wrapped in try, so a page without "tbsTel2" or an sTel2
                // of null does not stop the load. The elements set later are used without such a
                // guard.
                try
                {
					el = webBrowser1.Document.GetElementById("tbsTel2");
					el.SetAttribute("value", Client.sTel2.Trim());
				}
				catch
				{}
                el = webBrowser1.Document.GetElementById("tbsTel");
                // A phone stored as "0" counts as no phone: " 0 " trims to "0" and the box is
                // cleared.
                if (Client.sTel1.Trim() != "0")
                    el.SetAttribute("value", Client.sTel1.Trim());
                else
                    el.SetAttribute("value", "");
				el = webBrowser1.Document.GetElementById("tbsEmail");
				el.SetAttribute("value", Client.sEmailAdd);
				el = webBrowser1.Document.GetElementById("tbsUserFullName");
				// "&amp;" in the stored name is turned back into "&" before it is put in the box.
				el.SetAttribute("value", Client.sFullName.Replace("&amp;", "&"));
				el = webBrowser1.Document.GetElementById("tbsFax");
				el.SetAttribute("value", Client.sFax.Trim());

                el = webBrowser1.Document.GetElementById("ddliLang");
                el.SetAttribute("value", Client.iLang.ToString());

                // The checkbox state is driven through the "checked" attribute, set to "checked"
                // or to an empty string.
                el = webBrowser1.Document.GetElementById("chkbNoVat");
                if (Client.bNoVat)
					el.SetAttribute("checked", "checked");
				else
					el.SetAttribute("checked", "");

                el = webBrowser1.Document.GetElementById("tbsID");
                // Like the phone, an ID of "0" is shown as an empty box.
                if (Client.sID.Trim() != "0")
                    el.SetAttribute("value", Client.sID.Trim());
                else
                    el.SetAttribute("value", "");
                el = webBrowser1.Document.GetElementById("tbsPassport");
                el.SetAttribute("value", Client.sPassport.Trim());
				el = webBrowser1.Document.GetElementById("tbsAddress");
				el.SetAttribute("value", Client.sAddress);
				el = webBrowser1.Document.GetElementById("tbsAddress2");
				el.SetAttribute("value", Client.sAddress2);
				el = webBrowser1.Document.GetElementById("tbsZipCode");
                el.SetAttribute("value", Client.sZipCode);

                el = webBrowser1.Document.GetElementById("tbsDelStreet");
                el.SetAttribute("value", Client.sDelStreet);
				el = webBrowser1.Document.GetElementById("tbsDelCity");
                el.SetAttribute("value", Client.sDelCity);
				el = webBrowser1.Document.GetElementById("tbsDelCountry");
                el.SetAttribute("value", Client.sDelCountry);
				el = webBrowser1.Document.GetElementById("tbsDelAttn");
                el.SetAttribute("value", Client.sDelAttn);

                el = webBrowser1.Document.GetElementById("ddliOrigin");
                el.SetAttribute("value", Client.iOrigin.ToString());
                el = webBrowser1.Document.GetElementById("ddliType");
                // This drop-down may be missing from the page, so it is null-checked before use.
                if (el != null)
                    el.SetAttribute("value", Client.iType.ToString());
                el = webBrowser1.Document.GetElementById("tbcJoinAllowance");
                el.SetAttribute("value", Client.cJoinAllowance.ToString());
                el = webBrowser1.Document.GetElementById("tbsClientNote");
                el.SetAttribute("value", Client.sNote);
                
                el = webBrowser1.Document.GetElementById("ddliIntroducedBy");
				el.SetAttribute("value", Client.iIntroducedBy.ToString());
				el = webBrowser1.Document.GetElementById("ddliUserDefine");
                el.SetAttribute("value", Client.iUserDefine.ToString());
				el = webBrowser1.Document.GetElementById("tbsINI");
				el.SetAttribute("value", Client.sINI);
                el = webBrowser1.Document.GetElementById("tbsINI2");
                el.SetAttribute("value", Client.sINI2);
                el = webBrowser1.Document.GetElementById("tbsCID");
                el.SetAttribute("value", Client.sCID);
                el = webBrowser1.Document.GetElementById("cPayoutAccountantIndex");
                // These two payout fields are optional on the page, so each lookup is
                // null-checked.
                if (el != null)
                    el.SetAttribute("value", Client.cPayoutAccountantIndex.ToString());
                el = webBrowser1.Document.GetElementById("sPayoutAllowed");
                if (el != null)
                    el.SetAttribute("value", Client.sPayoutAllowed);
			}
		}

		/// <summary>
		/// The checks run in a fixed order, and most of them return as soon as one fails. When
		/// bDraft is true, the POS-number check, the empty tender-row check and the ID-threshold
		/// check are skipped. The result is true only when every check that applies passes.
		/// </summary>
		private bool IsValidate(bool bDraft)
		{
			decimal cPrice= new decimal(0);
			decimal cTenderPayed= new decimal(0);
            bool bValid = true;
            System.Windows.Forms.HtmlElement el;
            int iType;
            DateTime dCreditCardValidity;
            bool bShowTenderArea=false;
            // The "show tender area" flag is read only for ProformaInvoiceOnAccount. It is
            // compared with true.ToString(), which is "True". A missing element throws, the
            // exception is caught, and the flag stays false.
            if (_eInvoiceType == eInvoiceType_t.ProformaInvoiceOnAccount)
            {
                try
                {
                    el = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea");
                    bShowTenderArea = (el.GetAttribute("checked") == true.ToString());
                }
                catch { }
            }
            //Mandatory Client name
            webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = "";
            // tbValidate looks up "tbsUserFullName" and sets the "ValidsUserFullName" marker.
            if (!tbValidate("sUserFullName"))
                bValid = false;
            if (!bValid)
            {
                webBrowser1.Document.GetElementById("lblRemark2").InnerHtml=_Token.Dictionary.Translate("mandatory", _Token.eLang) + " - " + _Token.Dictionary.Translate("Client", _Token.eLang);
                return bValid;
            }
            if (!bDraft)
            {
                if (bValid)
                {
                    // A register number of -1 means no POS is selected; a final, non-draft save is
                    // refused in that case.
                    if (iCashRegistrNo == -1)
                    {
                        bValid = false;
                        CMsg.Show(_Token,
                        _Token.Dictionary.Translate("mandatory") + " - " + _Token.Dictionary.Translate("POS number"),
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return bValid;
                    }
                }
            }
            //check tender prices
            int iTenderId;
            int k;
            if (!bDraft)
            {
                if (_eInvoiceType == eInvoiceType_t.Invoice || _eInvoiceType == eInvoiceType_t.FinalPriceSetP ||
                _eInvoiceType == eInvoiceType_t.InvoicePaid || _eInvoiceType == eInvoiceType_t.Receipt ||
                (_eInvoiceType == eInvoiceType_t.ProformaInvoiceOnAccount && bShowTenderArea) || _eInvoiceType == eInvoiceType_t.Quotation ||
                _eInvoiceType == eInvoiceType_t.DealInvoice)
                {
                    // Tender rows use ids "TenderId;0", "TenderId;1" and so on, and the loop stops
                    // at the first missing index. A row whose tender id is 0 or unparsable must
                    // carry a zero price. For example, an empty last row with price "" gives 0
                    // through the catch and passes, while a row with id 0 and price 50 fails with
                    // message 116.
                    el = webBrowser1.Document.GetElementById("TenderId;0");
                    k = 0;
                    while (bValid & el != null)
                    {
                        if (bValid)
                        {
                            try
                            {
                                iTenderId = System.Convert.ToInt32(el.GetAttribute("value"));
                            }
                            catch
                            {
                                iTenderId = 0;
                            }
                            //skip empty last line
                            if (iTenderId == 0)
                            {
                                el = webBrowser1.Document.GetElementById("TendercPrice;" + k.ToString());
                                try
                                {
                                    cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                                }
                                catch
                                {
                                    cPrice = System.Convert.ToDecimal(0);
                                }
                                bValid = (cPrice == 0);
                            }
                            if (!bValid)
                            {
                                webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = _mdb.Msg(116, _Token.eLang);
                                return bValid;
                            }
                        }
                        k++;
                        el = webBrowser1.Document.GetElementById("TenderId;" + (k).ToString());
                    }
                }
            }
            //Check currency
            el = webBrowser1.Document.GetElementById("ddliLinesCurrency;0");
                    int iLinesCurrency;
                    int l = 0;
                    decimal cLinesPrice;
            while (bValid & el != null)
            {
                el = webBrowser1.Document.GetElementById("ddliLinesCurrency;" + l.ToString());
                if (el != null)
                {
                    cLinesPrice = 0;
                    iLinesCurrency = System.Convert.ToInt32(el.GetAttribute("value"));
                    el = webBrowser1.Document.GetElementById("tbcPrice;" + l.ToString());
                    try
                    {
                        cLinesPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                    }
                    catch
                    {
                    }
                    // An empty or unparsable price leaves cLinesPrice at 0, so that row skips the
                    // rate test.
                    if (cLinesPrice != decimal.Zero && iLinesCurrency != _Token.iCountryCurrency)
                    {
                        bValid = (_Params.lstExchangeRates.GetExchangeRate(iLinesCurrency)) != 1;
                    }
                }
                l++;
            }
            //Check currency
            el = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
            int iTenderCurrency;
            int i = 0;
            decimal cTenderPrice;
            while (bValid & el != null)
            {
                el = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + i.ToString());
                if (el != null)
                {
                    cTenderPrice = 0;
                    iTenderCurrency = System.Convert.ToInt32(el.GetAttribute("value"));
                    el = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                    try
                    {
                        cTenderPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                    }
                    catch
                    {
                    }
                    if (cTenderPrice != decimal.Zero && iTenderCurrency != _Token.iCountryCurrency)
                    {
                        bValid = (_Params.lstExchangeRates.GetExchangeRate(iTenderCurrency)) != 1;
                    }
                }
                i++;
            }
            if (bValid)
            {
                try
                {
                    // When there is an order and its reservation uses a foreign currency, the page
                    // field "tbcExchangeRate;" + that currency id must not be empty. If that field
                    // is missing or the cast fails, the exception is swallowed and bValid keeps
                    // its previous value.
                    if (bValid && _GGlobals.iOrderId > 0 && _Params.m_Reservation != null && ((BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency && webBrowser1.Document.GetElementById("tbcExchangeRate;" + ((BCReservation)_Params.m_Reservation).iCurrency.ToString()).GetAttribute("value") == "")
                    {

                        bValid = false;
                    }
                }
                catch { }
            }
            // Message 84 covers a failure of any of the three currency checks above.
            if (!bValid)
            {
                CMsg.Show(_Token, _mdb.Msg(84, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (!bValid)
                {
                    return bValid;
                }

            }
            // The partial-payment flag is read the same way as bShowTenderArea, but here a missing
            // element is handled by a null test instead of a catch.
            bool bIsPartialPaymnet=false;
            if (_eInvoiceType == eInvoiceType_t.ProformaInvoiceOnAccount)
            {
                el = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea");
                if (el != null)
                {
                    bIsPartialPaymnet = (el.GetAttribute("checked") == true.ToString());
                }
            }
            // For invoice types that take payment, the tender total at the bottom of the tender
            // area must be positive. For InvoicePaid this applies only when the invoice total is
            // above zero, so an InvoicePaid with total 0 and tender 0 passes. Any exception, such
            // as a missing total element, makes the check fail silently.
            if ((_eInvoiceType == eInvoiceType_t.Invoice || _eInvoiceType == eInvoiceType_t.InvoicePaid || _eInvoiceType == eInvoiceType_t.FinalPriceSetP || _eInvoiceType == eInvoiceType_t.Receipt) || bIsPartialPaymnet || _eInvoiceType == eInvoiceType_t.DealInvoice || _eInvoiceType == eInvoiceType_t.Quotation)
            {
                el = webBrowser1.Document.GetElementById("cTenderPriceTotal");
                try
                {
                    // cTenderPayed is kept for the comparison with the invoice total further down.
                    cTenderPayed = System.Convert.ToDecimal(el.GetAttribute("value"));//tender totak (bottom of tender)
                    if (_eInvoiceType == eInvoiceType_t.InvoicePaid)
                    {
                        // "tbcPrice" is preferred; when the page has no such element, the total
                        // after VAT is used instead.
                        el = webBrowser1.Document.GetElementById("tbcPrice");//invoice total (before vat)
                        if (el == null)
                        {
                            el = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                        }
                        try
                        {
                            cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                        }
                        catch
                        {
                            cPrice = System.Convert.ToDecimal(0);
                        }
                        if (cPrice > decimal.Zero)
                        {
                            if (cTenderPayed <= 0)
                                bValid = false;
                        }
                    }
                    else
                    {
                        if (cTenderPayed <= 0)
                            bValid = false;
                    }
                    if (!bValid)
                    {
                        webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = _Token.Dictionary.Translate("mandatory", _Token.eLang) + " - " + _Token.Dictionary.Translate("amount", _Token.eLang);
                        return bValid;
                    }
                }
                catch
                {
                    bValid = false;
                }
                if (!bValid)
                {
                    return bValid;
                }
                #region validate Vouchers dates
                // Tender rows are walked again to check the extra fields of cheque rows (type 2)
                // and voucher rows (type 5). A failure does not return at once: it ends the loop
                // through the bValid condition.
                el = webBrowser1.Document.GetElementById("TenderId;0");
                int i1 = 0;
                while (el != null & bValid)
                {
                    try
                    {
                        iType = System.Convert.ToInt32(el.GetAttribute("value"));
                    }
                    catch
                    {
                        iType = 0;
                    }
                    if (iType == 2)//Cheque
                    {
                        el = webBrowser1.Document.GetElementById("tbs;4;" + i1.ToString());
                        string sTmp = el.GetAttribute("value");
                        // A cheque date typed without "/" or "." and exactly 6 or 8 characters
                        // long is split as two digits, two digits and the rest. For example,
                        // "010203" becomes "01/02/03"; it is parsed with the current culture, and
                        // on success it is written back as a short date.
                        if (sTmp.IndexOf("/") == -1 && sTmp.IndexOf(".") == -1)
                        {
                            if (sTmp.Length == 8 || sTmp.Length == 6)
                            {
                                string d = sTmp.Substring(0, 2);
                                string m = sTmp.Substring(2, 2);
                                string y = sTmp.Substring(4);
                                sTmp = d + "/" + m + "/" + y;
                                try
                                {
                                    dCreditCardValidity = System.Convert.ToDateTime(sTmp);
                                    el.SetAttribute("value", dCreditCardValidity.ToShortDateString());
                                }
                                catch { }
                            }
                        }
                        // The date, whether rebuilt or not, must parse as a DateTime; if it does
                        // not, the remark is shown and the cheque date box gets focus.
                        try
                        {
                            dCreditCardValidity = System.Convert.ToDateTime(sTmp);
                        }
                        catch
                        {
                            bValid = false;
                        }
                        if (!bValid)
                        {
                            webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = _Token.Dictionary.Translate("mandatory", _Token.eLang) + " - " + _Token.Dictionary.Translate("date", _Token.eLang);
                            el.InvokeMember("focus");
                        }
                    }
                    else if (iType == 5)//Vouchers
                    {
                        // A voucher row must have more than one character in its "tbs;0;" field.
                        el = webBrowser1.Document.GetElementById("tbs;0;" + i1.ToString());
                        bValid = (el.GetAttribute("value").Length > 1);
                        string sMsg = _Token.Dictionary.Translate("Vouchers", _Token.eLang) + " - " + _Token.Dictionary.Translate("Type", _Token.eLang) + ", - " + _Token.Dictionary.Translate("mandatory", _Token.eLang);
                        if (!bValid)
                        {
                            CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    el = webBrowser1.Document.GetElementById("TenderId;" + (i1 + 1).ToString());
                    i1++;
                }

                #endregion
            }
            // The amount rule depends on the invoice type. None and ReceiptLetter need the first
            // line price to be zero or more. Receipt, FinalPriceSetP, DealInvoice and Quotation
            // are not checked here. Every other type needs a total after VAT above zero.
            if (bValid)
            {
                switch (_eInvoiceType)
                {
                    case eInvoiceType_t.None:
                    case eInvoiceType_t.ReceiptLetter:
                        el = webBrowser1.Document.GetElementById("tbcPrice;0");
                        try
                        {
                            cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                        }
                        catch
                        {
                            cPrice = 0;
                        }
                        bValid = (cPrice >= 0);
                        break;
                    case eInvoiceType_t.Receipt:
                    case eInvoiceType_t.FinalPriceSetP:
                    case eInvoiceType_t.DealInvoice:
                    case eInvoiceType_t.Quotation:
                        break;
                    default:
                        el = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                        try
                        {
                            cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                        }
                        catch
                        {
                            cPrice = 0;
                        }
                        bValid = (cPrice > 0);
                        break;
                }
                if (!bValid)
                {
                    webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = _Token.Dictionary.Translate("mandatory", _Token.eLang) + " - " + _Token.Dictionary.Translate("amount", _Token.eLang);
                    return bValid;
                }
            }
            //Mandatory
            if (!bDraft)
            {
                
                //Validate if must have ID
                if (_Params.bInvMustHaveID)
                {
                    if (_eInvoiceType == eInvoiceType_t.Invoice || _eInvoiceType == eInvoiceType_t.InvoicePaid
                        || _eInvoiceType == eInvoiceType_t.ProformaInvoiceOnAccount || _eInvoiceType == eInvoiceType_t.InvoiceCredit)
                    {
                        el = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                        cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                        if (cPrice >= _Params.cInvMustHaveID)
                        {
                            el = webBrowser1.Document.GetElementById("tbsID");
                            if (el.GetAttribute("value").Length <= 1)
                            {
                                bValid = false;
                                webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = _Token.Dictionary.Translate("mandatory", _Token.eLang) + " - " + _Token.Dictionary.Translate("ID", _Token.eLang) + " / " + _Token.Dictionary.Translate("business No.", _Token.eLang);
                                return bValid;
                            }
                        }
                    }
                }
            }
            //Validate for Invoice: invoice lines total and tender lines total are equal
            if (bValid)
            {
                // The tender total must match the invoice total to within less than 1 unit: 100
                // against 100.50 passes, and 100 against 101 fails because the difference is
                // exactly 1. cTenderPayed was set by the tender-total block, which always runs for
                // these same types.
                if (_eInvoiceType == eInvoiceType_t.Invoice || _eInvoiceType == eInvoiceType_t.InvoicePaid || bIsPartialPaymnet)
                {
                    el = webBrowser1.Document.GetElementById("tbcPrice");
                    if (el == null)
                    {
                        el = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                    }
                    try
                    {
                        cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                    }
                    catch
                    {
                        cPrice = System.Convert.ToDecimal(0);
                    }
                    bValid = (Math.Abs(cTenderPayed - cPrice) < 1);
                    if (!bValid)
                    {
                        CMsg.Show(_Token, _mdb.Msg(38, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            //Mandatory Barcode
            if (bValid && _bForceBarcode && _eInvoiceType != eInvoiceType_t.Receipt && _eInvoiceType != eInvoiceType_t.FinalPriceSetP && _eInvoiceType != eInvoiceType_t.DealInvoice)
            {
                k = 0;
                el = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + k.ToString());

                while (bValid && el != null)
                {
                    if (webBrowser1.Document.GetElementById("tbsDesc;" + k.ToString()).GetAttribute("value").Length > 0)
                    {
                        if (webBrowser1.Document.GetElementById("chkYesno;" + k.ToString()).GetAttribute("checked") == "True")
                        {
                            bValid = (el.GetAttribute("value") != "0");
                            if (!bValid)
                                CMsg.Show(_Token, _mdb.Msg(91, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    el = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + (++k).ToString());
                }
            }

            //Mandatory lines with no description has zero price
            if (bValid && _eInvoiceType != eInvoiceType_t.Receipt && _eInvoiceType != eInvoiceType_t.FinalPriceSetP && _eInvoiceType != eInvoiceType_t.DealInvoice && _eInvoiceType != eInvoiceType_t.Quotation)
            {
                k = 0;
                el = webBrowser1.Document.GetElementById("tbsDesc;" + k.ToString());
                while (bValid && el != null)
                {
                    if (el.GetAttribute("value").Length == 0)
                    {
                        if (webBrowser1.Document.GetElementById("chkYesno;" + k.ToString()).GetAttribute("checked") == "True")
                        {
                            el = webBrowser1.Document.GetElementById("tbcPrice;" + k.ToString());
                            try
                            {
                                if (el.GetAttribute("value") == "")
                                    cPrice = 0;
                                else
                                    cPrice = System.Convert.ToDecimal(el.GetAttribute("value"));
                            }
                            catch
                            {
                                cPrice = System.Convert.ToDecimal(0);
                            }
                            bValid = (cPrice == 0);
                            if (!bValid)
                            {
                                CMsg.Show(_Token, _mdb.Msg(96, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                try
                                {
                                    el = webBrowser1.Document.GetElementById("tbsDesc;" + k.ToString());
                                    el.Style = "width:98%;border:1px solid orange";
                                    el.InvokeMember("focus");
                                }
                                catch { }
                            }
                        }
                    }
                    el = webBrowser1.Document.GetElementById("tbsDesc;" + (++k).ToString());
                }
            }
            return bValid;
        }
        /// <summary>
        /// Finds the input "tb" + sName and sets the marker element "Valid" + sName to "*" when the
        /// input is empty, or clears the marker otherwise. A missing marker is ignored, and the
        /// return value depends only on whether the input is empty.
        /// </summary>
        private bool tbValidate(string sName)
        {
            bool bValid = true;
            System.Windows.Forms.HtmlElement el;
            el = webBrowser1.Document.GetElementById("tb" + sName);
            if (el.GetAttribute("value").Length == 0)
            {
                el = webBrowser1.Document.GetElementById("Valid" + sName);
                try { el.SetAttribute("InnerHTML", "*"); }
                catch { }
                bValid = false;
            }
            else
            {
                el = webBrowser1.Document.GetElementById("Valid" + sName);
                try
                {
                    el.SetAttribute("InnerHTML", "");
                }
                catch { }
                return bValid;
            }
            return bValid;
        }
    }
}
