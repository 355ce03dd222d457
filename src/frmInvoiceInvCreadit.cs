/*
 * Turns an existing invoice into a credit document on the form's embedded HTML page, refilling the
 * page from the original invoice's stored data. The header is read first: it sets the VAT-included
 * flag, the cancel remark, the attribution, the register number and any whole-invoice discount.
 * Each stored invoice line then becomes a new on-page line, created by LoadNewLine before its GUI
 * object and element ids are used, and gets the original prices, references and tax data with its
 * fields locked. After that the tax base type of the collected invoice lines decides whether the
 * credit counts as manual, and the price blur handler runs once. Last, any stored tenders are
 * rebuilt in the tender area, with detail fields split from a semicolon-joined string.
 */
using System;
using System.Data;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Security.Permissions;
using System.Data.OleDb;

using EZBrain;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using GarveZo.MyClasses;
using EZResMgr;
using EZMisc;

namespace GarveZo
{
    public partial class frmInvoice : System.Windows.Forms.Form, EZBrain.Invoice.InvoiceUser
    {
        /// <summary>
        /// Needs the page to be loaded and the invoice header row to exist: Rows[0] throws on an
        /// empty result. The header is looked up by the iItemId argument, while the line and tender
        /// queries use _GGlobals.iResItemId.
        /// </summary>
        private void LoadInvoiceCredit_BasedOnInvoice(Int16 iItemId, Int32 iInvoiceInternalKey)
        {
            // Index of the last GUI line loaded from the stored lines. It starts at -1 so the
            // pre-increment gives row i the index e == i.
            int e = -1;
            String m_str;

            // Null columns are turned into 0 in SQL, so the conversions below never see DBNull. A
            // null or zero iResItemId falls back to iItemId.
            m_str = @"select case case when IH.iResItemId is null then 0 else IH.iResItemId end when 0 
                                    then IH.iItemId else IH.iResItemId end as iResItemId, iInvoiceType, iInvoiceId, 
                                    case when cDiscount is null then 0 else cDiscount end as cDiscount, 
                                    case when bPriceWithNoVat is null then 0 else bPriceWithNoVat end as bPriceWithNoVat
                       , case when IH.iAttribution is null then 0 else  IH.iAttribution end as iAttribution
                       , case when IH.iCashRegistrNo is null then 0 else  IH.iCashRegistrNo end as iCashRegistrNo
                      from InvoiceHeader as IH where iItemId = " + iItemId.ToString() + " and iInvoiceInternalKey = " +
                              iInvoiceInternalKey.ToString() + " ";
            DataSet tDS = _mdb.ds(m_str);
            // Only the first row is used, since the item and internal key are expected to match a
            // single header.
            DataRow row = tDS.Tables[0].Rows[0];
            Int32 iInvoiceType = Convert.ToInt32(row["iInvoiceType"]);
            Int32 iInvoiceId = Convert.ToInt32(row["iInvoiceId"]);
            Decimal cDiscountInvoice = Convert.ToDecimal(row["cDiscount"].ToString());
            Boolean bPriceWithNoVat = Convert.ToBoolean(row["bPriceWithNoVat"]);
            // The stored attribution and register number are put into form state, so the credit
            // keeps the original's values.
            _Params.eAttribution = (eAttribution_t)Convert.ToInt16(row["iAttribution"]);
            iCashRegistrNo = Convert.ToInt16(row["iCashRegistrNo"]);
            System.Windows.Forms.HtmlElement element1 = null;

            // The dropdown gets "1" when the original prices were entered without VAT, and "0"
            // otherwise.
            element1 = webBrowser1.Document.GetElementById("ddlVatIncluded");
            if (bPriceWithNoVat)
                element1.SetAttribute("value", "1");
            else
                element1.SetAttribute("value", "0");


            Decimal cVat;
            String m_desc;

            String m_desc1;
            // Plain invoices get "cancel Invoice No. N". Any other type also gets the translated
            // "Receipt" word, e.g. invoice 1234 gives "cancel Invoice Receipt No. 1234".
            if (iInvoiceType == (int)eInvoiceType_t.Invoice)
                m_desc1 = _Token.Dictionary.Translate("cancel", _Client.iLang) + " " + _Token.Dictionary.Translate("Invoice", _Client.iLang) + " " +
                          _Token.Dictionary.Translate("No.", _Client.iLang) + " " + iInvoiceId.ToString();
            else
                m_desc1 = _Token.Dictionary.Translate("cancel", _Client.iLang) + " " + _Token.Dictionary.Translate("Invoice", _Client.iLang) + " " +
                          _Token.Dictionary.Translate("Receipt", _Client.iLang) + " " + _Token.Dictionary.Translate("No.", _Client.iLang) + " " + iInvoiceId.ToString();

            webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", m_desc1);

            // The discount area is shown only for a positive header discount. Its HTML is replaced
            // before tbcDiscount is looked up, so the lookup finds the newly injected field, which
            // is then locked.
            if ((cDiscountInvoice > Convert.ToDecimal(0)))
            {
                webBrowser1.Document.InvokeScript("Show", new object[] { "DiscountArea" });

                element1 = webBrowser1.Document.GetElementById("DiscountArea");
                element1.InnerHtml = _DiscountArea;
                element1 = webBrowser1.Document.GetElementById("tbcDiscount");
                element1.SetAttribute("value", cDiscountInvoice.ToString());
                element1.SetAttribute("disabled", "disabled");
            }
            LoadNewLine(0);
			//Clear CE invoice lines List
			_Invoice.lstInvoiceLines.Clear();

            // Line currency, exchange rate and VAT fall back to the header's values when the
            // line's own are null. A null iRefType becomes 1.
            m_str = @" SELECT IH.iResItemId, case when IL.iRefType is null then 1 else IL.iRefType end as iRefType
                              , case when IL.iRefId is null then 0 else IL.iRefId end as iRefId
                              , case when IL.iRefId2 is null then 0 else IL.iRefId2 end as iRefId2
                              , case when IL.iItemInternalKey is null then 0 else IL.iItemInternalKey end as iItemInternalKey
                              , case when IL.iRefRoomId is null then 0 else IL.iRefRoomId end as iRefRoomId
                              , IL.cAmount, case when IL.iBaseDocType is null then 0 else IL.iBaseDocType end as iBaseDocType
                              , case when IL.iBaseDocId is null then 0 else IL.iBaseDocId end as iBaseDocId
                              , case when IL.iCurrency is null then IH.iCurrency else IL.iCurrency end as iCurrency
                              ,case when IL.cExchangeRate is null then IH.cExchangeRate else IL.cExchangeRate end  as cExchangeRate
                              ,case when IL.cVat is null then IH.cVat else IL.cVat end as cVat " + @"
                              , IL.sDesc, IL.iQty, IL.cUnitPrice, IL.cDiscount"
                        + @" FROM InvoiceHeader AS IH inner join InvoiceLines AS IL ON IH.iItemId = IL.iItemId and
                                                            IH.iInvoiceInternalKey = IL.iInvoiceInternalKey";
            m_str = m_str + @" WHERE IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iInvoiceInternalKey";
            // The placeholders are filled by plain text replacement, not by bound parameters.
            m_str = m_str.Replace("@iItemId", _GGlobals.iResItemId.ToString());
            m_str = m_str.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
            tDS = _mdb.ds(m_str);
            // The extra guards let a null or empty result skip the loop instead of throwing.
            for (int i = 0; tDS != null && tDS.Tables.Count > 0 && tDS.Tables[0].Rows.Count > 0 && i < tDS.Tables[0].Rows.Count; i++)
            {
                LoadNewLine(++e);
                // The GUI line at index e exists only after LoadNewLine(e) has run.
                CGui_InvLine InVline = FrmGui.Lines[e];


                // In barcode mode the line's item dropdown is set to a search key of the form
                // resItem~refType~internalKey, with ~room added when a room is set. For example,
                // 3, 2 and 15 give "3~2~15".
                if (_bForceBarcode)
                {
                    element1 = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + e.ToString());

                    String m_sSearchKey;
                    Int32 iItemInternalKeyType = 0;
                    try
                    {
                        // If the conversion fails, the type stays 0. Both general transaction
                        // types are folded into one value, but only for the key without a room.
                        iItemInternalKeyType = Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefType"]);
                        if (iItemInternalKeyType == (int)eRefType_t.GeneralTransaction || iItemInternalKeyType == (int)eRefType_t.GeneralTransaction2)
                            iItemInternalKeyType = (int)eRefType_t.GeneralTransaction;
                    }
                    catch { }

                    // When a room is set, the key uses the raw iRefType and skips the folding
                    // above.
                    if (Convert.ToInt16(tDS.Tables[0].Rows[i]["iRefRoomId"]) > 0)
                        m_sSearchKey = tDS.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                       Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefType"]).ToString() + "~" +
                       Convert.ToInt32(tDS.Tables[0].Rows[i]["iItemInternalKey"]).ToString() + "~" + Convert.ToInt16(tDS.Tables[0].Rows[i]["iRefRoomId"]).ToString();
                    else
                        m_sSearchKey = tDS.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                       iItemInternalKeyType.ToString() + "~" +
                       Convert.ToInt32(tDS.Tables[0].Rows[i]["iItemInternalKey"]).ToString();

                    //FILL AUTO COMPLETE!!!!!!!!!
                    if (element1 != null)
                    {
                        // When the dropdown still needs filling, only the items whose barcode
                        // equals the key are added as options, so the value set next matches an
                        // option.
                        if (element1.GetAttribute("NeedFill") == "True")
                        {
                            for (int j = 0; j < _aItemsList.Count; ++j)
                            {
                                if (((CSimpleItem)(_aItemsList[j])).sBarcode == m_sSearchKey)
                                    webBrowser1.Document.InvokeScript("AddOption", new object[] { element1.Id, ((CSimpleItem)(_aItemsList[j])).sDesc, ((CSimpleItem)(_aItemsList[j])).sBarcode });
                            }
                        }

                        //auto search:
                        element1.SetAttribute("value", m_sSearchKey);
                        element1.SetAttribute("disabled", "disabled");
                    }
                    // The key is stored on the GUI line even when the dropdown element is missing.
                    InVline.sItemInternalKey = m_sSearchKey;
                }

                Int16 m_iCurrency = Convert.ToInt16(tDS.Tables[0].Rows[i]["iCurrency"]);
                Decimal m_cExchangeRate = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cExchangeRate"].ToString());
                // Under a no-VAT client, a line with positive VAT is marked as extra.
                cVat = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cVat"].ToString());
                //###########################EXTRA LINES##########################
                if (_Client.bNoVat)
                    if (cVat > Convert.ToDecimal(0))
                        InVline.bExtra = true;
                //################################################################

                if (m_iCurrency != _Token.iCountryCurrency)
                {
                    // For a foreign-currency line, the shared exchange-rate field for that
                    // currency code gets the line's rate and is locked.
                    InVline.iCurrency = m_iCurrency;
                    element1 = webBrowser1.Document.GetElementById("tbcExchangeRate;" + m_iCurrency);
                    element1.SetAttribute("value", m_cExchangeRate.ToString());
                    element1.SetAttribute("disabled", "disabled");
                }

                //fill description
                try
                {
                    // A null description reads as an empty string, which gives the generic "cancel
                    // InvoiceLine" text. Otherwise the text is "cancel - " followed by the
                    // original description.
                    m_desc = tDS.Tables[0].Rows[i]["sDesc"].ToString();
                }
                catch
                {
                    m_desc = "";
                }
                if (m_desc.Length > 0)
                    m_desc1 = _Token.Dictionary.Translate("cancel", _Client.iLang) + " - " + m_desc;
                else
                    m_desc1 = _Token.Dictionary.Translate("cancel", _Client.iLang) + " " + _Token.Dictionary.Translate("InvoiceLine", _Client.iLang);

                // The stored line total. It is put on the line as cPrice and shown in the price
                // field.
                Decimal cTotalPrice = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cAmount"].ToString());
                Decimal cUnitPrice;
                try
                {
                    // A null unit price reads as an empty string, and its conversion failure gives
                    // 0. The same fallback applies to the discount, and for quantity the fallback
                    // is 1.
                    cUnitPrice = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cUnitPrice"].ToString());
                }
                catch
                {
                    cUnitPrice = 0;
                }
                Decimal cDiscount;
                try
                {
                    cDiscount = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cDiscount"].ToString());
                }
                catch
                {
                    cDiscount = 0;
                }
                Decimal cDiscountPercent;
                try
                {
                    // The per-unit discount as a percent of the unit price, e.g. 10 off 50 gives
                    // 20. A zero unit price throws on the decimal division, so the percent becomes
                    // 0.
                    cDiscountPercent = cDiscount * 100 / cUnitPrice;
                }
                catch
                {
                    cDiscountPercent = 0;
                }
                Int16 iQty;
                try
                {
                    iQty = Convert.ToInt16(tDS.Tables[0].Rows[i]["iQty"].ToString());
                }
                catch
                {
                    iQty = 1;
                }
                if (cUnitPrice == 0)
                {
                    try
                    {
                        // A missing unit price is rebuilt from the total. Because the percent is
                        // then 0, this is total / qty, e.g. 90 / 3 gives 30. A zero quantity
                        // throws and leaves the unit price at 0.
                        cUnitPrice = cTotalPrice / (1 - cDiscountPercent / 100) / iQty;
                    }
                    catch { }
                }
                // These lines are marked active and typed as a credit that is based on an invoice.
                InVline.bActive = true;
                InVline.eInvLineType = eInvLineType_t.InvoiceCredit_BasedOnInvoice;
                InVline.sDesc = m_desc1;
                if (Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefId"]) > 0)
                    if (Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefType"]) == (int)eRefType_t.Reservation || Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefType"]) == (int)eRefType_t.ReservationTC)
                    {
                        // The line's description box is tagged, as LoadNewLine expects. The name is
                        // tagged only once, because IndexOf guards against adding the tag twice.
                        element1 = webBrowser1.Document.GetElementById("tbsDesc;" + e.ToString());
                        String m_NameText = element1.GetAttribute("name");
                        if (m_NameText.IndexOf("IsFromReservation") == -1)
                            m_NameText = m_NameText + ";IsFromReservation";
                        element1.SetAttribute("name", m_NameText);
                    }
                // Any VAT of zero or less marks the line as having no VAT.
                InVline.bNoVat = !(cVat > Convert.ToDecimal(0));
                InVline.cPrice = cTotalPrice;
                InVline.iQty = iQty;
                InVline.cUnitPrice = cUnitPrice;
                // With item-price discounts the stored amount is kept as is. Otherwise it goes
                // through CMisc.DiscountPercent together with the unit price and quantity.
                if (_Params.eLineDiscountType == eLineDiscountType_t.ItemPrice)
                    InVline.cDiscount = cDiscount;
                else
                    InVline.cDiscount = EZMisc.CMisc.DiscountPercent(InVline.cUnitPrice, (int)InVline.iQty, cDiscount);
                // The price field shows the line total formatted with two decimals.
                webBrowser1.Document.GetElementById("tbcPrice;" + e.ToString()).SetAttribute("value", cTotalPrice.ToString("N2"));
                // The original line's item, tax document, references, room and internal key are
                // copied, so the credit points at the same sources.
                InVline.iResItemId = Convert.ToInt16(tDS.Tables[0].Rows[i]["iResItemId"]);
                InVline.eTaxBaseDocType = (eTaxBaseDocType_t)Convert.ToInt16(tDS.Tables[0].Rows[i]["iBaseDocType"]);
                InVline.eTaxDealType = eTaxDealType_t.Sale;
                InVline.iBaseDocId = Convert.ToInt32(tDS.Tables[0].Rows[i]["iBaseDocId"]);
                InVline.eRefType = (eRefType_t)(Convert.ToInt16(tDS.Tables[0].Rows[i]["iRefType"]));
                InVline.iRefId = Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefId"]);
                InVline.iRefId2 = Convert.ToInt32(tDS.Tables[0].Rows[i]["iRefId2"]);
                InVline.iRefRoomId = Convert.ToInt16(tDS.Tables[0].Rows[i]["iRefRoomId"]);
                InVline.iItemInternalKey = Convert.ToInt32(tDS.Tables[0].Rows[i]["iItemInternalKey"]);
            }//*** END LINES FILL

            // This keeps the last non-NoTaxation base type found among the invoice lines. Because
            // the list was cleared before the line loop, only entries added since then count. If
            // the type stays at zero, the credit is flagged as manual.
            eTaxBaseDocType_t m_eTaxBaseDocType = 0;
            for (int i = 0; i < _Invoice.lstInvoiceLines.Count; i++)
            {
                CInvoiceLine iLine = _Invoice.lstInvoiceLines[i];
                if (iLine.eTaxBaseDocType != eTaxBaseDocType_t.NoTaxation)
                    m_eTaxBaseDocType = iLine.eTaxBaseDocType;
            }
            if (m_eTaxBaseDocType == 0)
                _bIsManualInvoice = true;

            // Runs the blur handler for the first line's price field once, after all lines are
            // filled.
            OnBlur("tbcPrice;" + "0", "");

            //LOAD TENDER

            m_str = @" SELECT IH.iResItemId, IT.iTenderId, IT.sDetails, IT.cAmount/ IT.cExchangerate as cAmount, case when IT.iCurrency is null then IH.iCurrency else IT.iCurrency end as iCurrency
                              , case when IT.cExchangeRate is null then IH.cExchangeRate else IT.cExchangeRate end as cExchangeRate";

            // The tender amount is the stored amount divided by the tender's exchange rate, e.g.
            // 370 / 3.7 gives 100.
            m_str = m_str + @" FROM InvoiceHeader AS IH inner join InvoiceTender AS IT ON IH.iItemId = IT.iItemId and
                                                            IH.iInvoiceInternalKey = IT.iInvoiceInternalKey";
            m_str = m_str + @" WHERE IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iInvoiceInternalKey";
            m_str = m_str.Replace("@iItemId", _GGlobals.iResItemId.ToString());
            m_str = m_str.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
            tDS = _mdb.ds(m_str);
            // With no tender rows the tender area stays hidden and untouched.
            if (tDS.Tables[0].Rows.Count > 0)
            {
                element1 = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea");
                element1.SetAttribute("checked", "checked");
                // The checkbox is checked and its click handler is run directly, so the tender
                // area is shown before any tender line is loaded.
                bt_Click("bInvoiceCreadit_ShowTenderArea");
                LoadTenderNewLine(0);

                for (int i = 0; tDS != null && tDS.Tables.Count > 0 && tDS.Tables[0].Rows.Count > 0 && i < tDS.Tables[0].Rows.Count; i++)
                {
                    // Each pass first creates line i + 1, so a blank line always sits after the
                    // one being filled.
                    LoadTenderNewLine(i + 1);
                    element1 = webBrowser1.Document.GetElementById("TenderId;" + i.ToString());
                    element1.SetAttribute("value", tDS.Tables[0].Rows[i]["iTenderId"].ToString());
                    // Setting a value through the DOM does not raise the change event, so the
                    // change handler is called by hand before the field is locked.
                    ddl_Change(element1.Id);
                    element1.SetAttribute("disabled", "disabled");

                    element1 = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + i.ToString());
                    element1.SetAttribute("value", tDS.Tables[0].Rows[i]["iCurrency"].ToString());
                    ddl_Change(element1.Id);
                    element1.SetAttribute("disabled", "disabled");

                    element1 = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                    Decimal TendercPrice = Convert.ToDecimal(tDS.Tables[0].Rows[i]["cAmount"].ToString());
                    element1.SetAttribute("value", TendercPrice.ToString("N2"));
                    // The blur handler is run for the amount field so the amount entered through
                    // the DOM is processed like a typed one.
                    OnBlur(element1.Id, "");
                    element1.SetAttribute("disabled", "disabled");

                    //**********DETAILS
                    Int16 iTenderId = Convert.ToInt16(tDS.Tables[0].Rows[i]["iTenderId"]);
                    String m_Details = "";
                    String[] SSeparator;
                    String m_str2;
                    Int32 iTenderParams = 0;
                    m_Details = tDS.Tables[0].Rows[i]["sDetails"].ToString();
                    // Sets how many detail fields each tender type has. Other tender ids keep 0,
                    // so no detail fields are filled for them.
                    switch (iTenderId)
                    {
                        case (int)eTenderType_t._ACHDebitCard: iTenderParams = 1; break;
                        case (int)eTenderType_t.DebitCard: iTenderParams = 5; break;
                        case (int)eTenderType_t.CreditCard: iTenderParams = 8; break;
                        case (int)eTenderType_t.Check: iTenderParams = 2; break;
                        case (int)eTenderType_t.OtherTender: iTenderParams = 2; break;
                    }

                    // The stored details must hold at least iTenderParams semicolon-separated
                    // parts, or SSeparator[k] throws.
                    SSeparator = m_Details.Split(System.Convert.ToChar(";"));

                    for (int k = 0; k < iTenderParams; k++)
                    {
                        // The detail field id combines the field position k and the tender line i.
                        HtmlElement element2 = webBrowser1.Document.GetElementById("tbs;" + k.ToString() + ";" + i.ToString());
                        m_str2 = SSeparator[k];
                        if (iTenderId == (Int16)eTenderType_t.CreditCard)
                        {
                            switch (element2.GetAttribute("sDesc"))
                            {
                                case "CardType": element2.SetAttribute("value", m_str2); //DISABLE FOREIGN CURRENCY TO CREDIT COMPANY!!    !!! because we dont know whart kind of tq is credit tender
                                    if (String.IsNullOrEmpty(element2.GetAttribute("value")) && Convert.ToInt32(m_str2) == (int)eCC_t.FC)
                                        m_str2 = "5";
                                    break;
                                // The stored credit card payment type is shifted down by one
                                // before it is put into its field.
                                case "CCPaymentType": m_str2 = (Convert.ToInt32(m_str2) - 1).ToString();
                                    break;
                            }
                        }
                        element2.SetAttribute("value", m_str2);
                        // Detail fields of other tender types are always locked. Credit card
                        // fields are locked only when they hold a value other than empty or "0",
                        // so unfilled card fields stay editable.
                        if (iTenderId != (Int16)eTenderType_t.CreditCard)
                            element2.SetAttribute("disabled", "disabled");
                        else
                            if (m_str2.Length > 0 && m_str2 != "0")
                            element2.SetAttribute("disabled", "disabled");
                    }

                }
                // The index equals the row count, so this targets the trailing blank line made by
                // the last LoadTenderNewLine call.
                element1 = webBrowser1.Document.GetElementById("TenderId;" + tDS.Tables[0].Rows.Count.ToString()); //Disables the last tender line
                element1.SetAttribute("disabled", "disabled");
            } //**********END LOAD TENDER

        }
    }
}
