/*
 * Handles the leave event of each input on an HTML invoice form hosted in webBrowser1, choosing
 * its work from the text before the first ';' in the element id and, in most cases, using the text
 * after it as a row index. Edits to a line's unit price, discount, quantity or checkbox all end by
 * re-entering OnBlur with a "tbcPrice;n" id. That branch re-totals every active line from
 * FrmGui.Lines, applies the global discount and VAT, stores the results in the form's _cPrice and
 * _cTotal fields, and writes the amount due. It then re-enters with "TendercPrice;0", which
 * converts every tender row through _Params.lstExchangeRates, proposes the remainder on the next
 * row and writes the tender total. Exchange-rate and advance changes also restart at the total,
 * phone fields look up a client, and CPI and description fields have their own side effects.
 */
namespace GarveZo
{
    using System;
    using System.Windows.Forms;
    using EZBrain;
    using EZBrain.Invoice;
    using EZBrain.RoomsBoard;
    using EZCommon;
    using EZdb;
    using GarveZo.MyClasses;
    using EZMisc;
    using EZMiscForms;

    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// sId has the form "field;row" or just "field". Only tbsDesc, tbsTel and tbsTel2 read
        /// sValue, and tbsDesc overwrites it from the page. Internal re-entries always pass "".
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            // asId[0] selects the case and asId[1] is the row. An id with no ';' gives a
            // one-element array. Cases that read asId[1] without a try block then throw.
            string[] asId = sId.Split(new char[]
            {
                Convert.ToChar(";")
            });
            HtmlElement htmlElement;
            HtmlElement htmlElement2;
            CGui_InvLine cgui_InvLine;
            int iLine;
            int iCurrency;
            // A quantity that is missing, not numeric or outside the short range stays at 1.
            short iQty = 1;
            // These are scratch values shared by all cases. Each case sets the ones it reads
            // before using them.
            decimal cPrice = default(decimal);
            decimal cUnitPrice = default(decimal);
            decimal cDiscount = default(decimal);
            decimal cValue;

            switch (asId[0])
            {
                case "tbcUnitPrice":
                    try
                    {
                        // A missing or non-numeric index falls back to row 0. The global
                        // tbcDiscount field has no index, so blurring it also lands on row 0 and
                        // still ends in a full re-total.
                        iLine = Convert.ToInt32(asId[1]);
                    }
                    catch
                    {
                        iLine = 0;
                    }
                    // FrmGui.Lines is indexed by the same row number used in the element ids. The
                    // tbcPrice branch relies on the same match.
                    cgui_InvLine = FrmGui.Lines[iLine];
                    // This resets the line to its calculated price. The tbcPrice re-entry below
                    // then reads the row's price input and stores that value in cPrice.
                    cgui_InvLine.cPrice = cgui_InvLine.cCalaculatedPrice;
                    htmlElement = webBrowser1.Document.GetElementById("tbcPrice;" + iLine);
                    // Re-entering with the element's own id ("tbcPrice;n") runs the full re-total
                    // for this row. The row's tbcPrice element must exist, or this call throws.
                    OnBlur(htmlElement.Id, "");
                    break;

                case "tbcDiscount":
                    try
                    {
                        iLine = Convert.ToInt32(asId[1]);
                    }
                    catch
                    {
                        iLine = 0;
                    }
                    cgui_InvLine = FrmGui.Lines[iLine];
                    // This is the same reset and re-total as the unit-price case, applied to the
                    // row whose discount was edited.
                    cgui_InvLine.cPrice = cgui_InvLine.cCalaculatedPrice;
                    htmlElement = webBrowser1.Document.GetElementById("tbcPrice;" + iLine);
                    OnBlur(htmlElement.Id, "");
                    break;

                case "tbiQty":
                    {
                        // Unlike the price cases, there is no fallback here. A missing row index
                        // throws.
                        iLine = Convert.ToInt32(asId[1]);
                        iQty = 1;
                        htmlElement = webBrowser1.Document.GetElementById(sId);
                        try
                        {
                            iQty = Convert.ToInt16(htmlElement.GetAttribute("value"));
                        }
                        catch
                        {
                        }
                        cUnitPrice = default(decimal);
                        cDiscount = default(decimal);
                        // An unreadable unit price or discount counts as 0. A zero unit price then
                        // makes the line price 0.
                        try
                        {
                            htmlElement = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iLine);
                            cUnitPrice = Convert.ToDecimal(htmlElement.GetAttribute("value"));
                        }
                        catch
                        {
                        }
                        try
                        {
                            htmlElement = webBrowser1.Document.GetElementById("tbcDiscount;" + iLine);
                            cDiscount = Convert.ToDecimal(htmlElement.GetAttribute("value"));
                        }
                        catch
                        {
                        }
                        htmlElement = webBrowser1.Document.GetElementById("tbcPrice;" + iLine);
                        // The discount is a percentage of the gross line amount. For example, qty
                        // 3, unit price 100 and discount 10 give 300 - 30 = 270.
                        cPrice = iQty * cUnitPrice - iQty * cUnitPrice * cDiscount / 100m;
                        // A zero price is written as an empty value, and any other price uses "N2"
                        // in the current culture (270 becomes "270.00"). The tbcPrice branch
                        // parses it back with Convert.ToDecimal under the same culture.
                        htmlElement.SetAttribute("value", (cPrice == 0m) ? "" : cPrice.ToString("N2"));
                        // The recalculated price reaches the line object only through this
                        // re-entry, which reads the input just written.
                        OnBlur(htmlElement.Id, "");
                        break;
                    }

                case "tbcCPI":
                    htmlElement = webBrowser1.Document.GetElementById("tbcCPI");
                    // The CPI input is compared as text with the stored cLastCPI parameter.
                    // Nothing happens when the value is unchanged.
                    if (htmlElement.GetAttribute("value") != _mdb.GetParam("cLastCPI"))
                    {
                        // A changed value is saved first and then the form is closed.
                        _mdb.SetParam("cLastCPI", htmlElement.GetAttribute("value"));
                        Close();
                    }
                    break;

                case "tbsDesc":
                    {
                        // A new line is appended only when the blurred description is the last one
                        // on the page, meaning no "tbsDesc;n+1" element exists.
                        int iDescLine = Convert.ToInt32(asId[1]);
                        htmlElement2 = webBrowser1.Document.GetElementById("tbsDesc;" + (iDescLine + 1));
                        if (htmlElement2 == null)
                        {
                            // The passed sValue is replaced by the input's current value. An empty
                            // description therefore never adds a row.
                            sValue = webBrowser1.Document.GetElementById("tbsDesc;" + iDescLine).GetAttribute("value");
                            // New lines are allowed when _Params.bInvPayRes_NotAllowNewLines is
                            // off, or always on a manual invoice. For example, leaving a filled
                            // tbsDesc;4 with no tbsDesc;5 loads row 5.
                            if (sValue.Length > 0 && (!_Params.bInvPayRes_NotAllowNewLines || _Params.bManualInvoice))
                            {
                                LoadNewLine(iDescLine + 1);
                                // The new row's chkYesno checkbox is checked and disabled right
                                // after LoadNewLine, so it must already exist by then.
                                htmlElement2 = webBrowser1.Document.GetElementById("chkYesno;" + (iDescLine + 1));
                                htmlElement2.SetAttribute("checked", "checked");
                                htmlElement2.SetAttribute("disabled", "disabled");
                            }
                        }
                        break;
                    }

                case "tbcPrice":
                    {
                        // The totals are split two ways. The first split is reservation lines
                        // against other lines, because only the reservation part takes the global
                        // discount. The second is regular VAT against rooms VAT.
                        decimal cResTotal = default(decimal);
                        decimal cOtherTotal = default(decimal);
                        decimal cResVatable = default(decimal);
                        decimal cOtherVatable = default(decimal);
                        decimal cResRoomsVatable = default(decimal);
                        decimal cOtherRoomsVatable = default(decimal);
                        // The rate list is refilled before any conversion. The exchange-rate case
                        // shows that this refill can change the list.
                        Fill_Params_LstExchangeRate();
                        bool bPriceWithNoVat = false;
                        htmlElement = webBrowser1.Document.GetElementById("ddlVatIncluded");
                        if (htmlElement != null)
                        {
                            // A ddlVatIncluded value of "1" means entered prices exclude VAT, so
                            // VAT is added on top below. With no dropdown, or any other value, VAT
                            // is extracted from the prices.
                            bPriceWithNoVat = htmlElement.GetAttribute("value") == "1";
                        }
                        bool bRatesOk = true;
                        // An id without a row index, or with an unreadable one, leaves iLine at
                        // -1. In that case no line is updated and only the totals are recomputed.
                        iLine = -1;
                        try
                        {
                            if (asId.Length > 1)
                            {
                                iLine = Convert.ToInt32(asId[1]);
                            }
                        }
                        catch
                        {
                        }
                        if (iLine > -1)
                        {
                            cgui_InvLine = FrmGui.Lines[iLine];
                            htmlElement = webBrowser1.Document.GetElementById("tbcPrice;" + iLine);
                            cPrice = default(decimal);
                            try
                            {
                                // A missing or unparsable price input sets the line's price to 0.
                                cPrice = (htmlElement == null) ? 0m : Convert.ToDecimal(htmlElement.GetAttribute("value"));
                            }
                            catch
                            {
                            }
                            // A reservation line's discounts are cleared only when the typed price
                            // moves more than 1 away from the calculated price. For example, with
                            // a calculated price of 500, typing 500.80 keeps them and typing 502
                            // clears them.
                            if (cgui_InvLine.bIsFromReservation && Math.Abs(cPrice - cgui_InvLine.cCalaculatedPrice) > 1m)
                            {
                                cgui_InvLine.cResDiscount = 0m;
                                cgui_InvLine.cDiscount = 0m;
                            }
                            cgui_InvLine.cPrice = cPrice;
                            // The unit price is reset to its calculated value whatever price was
                            // typed.
                            cgui_InvLine.cUnitPrice = cgui_InvLine.cCalaculatedUnitPrice;
                            if (cgui_InvLine.cPrice != cgui_InvLine.cCalaculatedPrice)
                            {
                                cgui_InvLine.cUnitPrice = cgui_InvLine.cCalaculatedUnitPrice;
                            }
                        }
                        // The loop stops at the first line whose currency has no usable rate.
                        // bRatesOk then drives the error branch.
                        for (int iRow = 0; bRatesOk && iRow < FrmGui.Lines.lst.Count; iRow++)
                        {
                            cgui_InvLine = FrmGui.Lines[iRow];
                            decimal cLinePrice = cgui_InvLine.cPrice;
                            // Inactive lines and lines with a zero price add nothing to any total.
                            if (cgui_InvLine.bActive && cLinePrice != 0m)
                            {
                                iCurrency = cgui_InvLine.iCurrency;
                                // A rate check happens only for a positive currency id other than
                                // the country currency. If GetExchangeRate returns exactly 1 or
                                // throws, the rate counts as missing.
                                if (iCurrency != _Token.iCountryCurrency && iCurrency > 0)
                                {
                                    try
                                    {
                                        bRatesOk = _Params.lstExchangeRates.GetExchangeRate(iCurrency) != 1m;
                                    }
                                    catch
                                    {
                                        bRatesOk = false;
                                    }
                                }
                                // Conversion also covers ids of 0 or below that skipped the check
                                // above. A failed lookup leaves the price in its own currency.
                                if (iCurrency != _Token.iCountryCurrency)
                                {
                                    try
                                    {
                                        cLinePrice *= _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                                    }
                                    catch
                                    {
                                    }
                                }
                                // On a manual invoice every line goes into the reservation totals,
                                // so the global discount then applies to all lines.
                                bool bFromReservation = cgui_InvLine.bIsFromReservation || _bIsManualInvoice;
                                if (bFromReservation)
                                {
                                    cResTotal += cLinePrice;
                                }
                                else
                                {
                                    cOtherTotal += cLinePrice;
                                }
                                if (!cgui_InvLine.bNoVat)
                                {
                                    bool bRegularVat = true;
                                    // The rooms/regular split applies only to rows that have an
                                    // item dropdown on the page. Their sItemInternalKey is split
                                    // on '~', and a second part of "1" marks rooms VAT ("A~1" is
                                    // rooms; "A" or "A~0" is regular).
                                    htmlElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iRow);
                                    if (htmlElement != null)
                                    {
                                        string[] asItemKey = cgui_InvLine.sItemInternalKey.Split(new char[]
                                        {
                                            Convert.ToChar("~")
                                        });
                                        bool bRoomsVat = asItemKey.Length > 1 && asItemKey[1] == "1";
                                        bRegularVat = !bRoomsVat;
                                    }
                                    if (bRegularVat)
                                    {
                                        if (bFromReservation)
                                        {
                                            cResVatable += cLinePrice;
                                        }
                                        else
                                        {
                                            cOtherVatable += cLinePrice;
                                        }
                                    }
                                    else if (bFromReservation)
                                    {
                                        cResRoomsVatable += cLinePrice;
                                    }
                                    else
                                    {
                                        cOtherRoomsVatable += cLinePrice;
                                    }
                                }
                            }
                        }
                        if (bRatesOk)
                        {
                            htmlElement = webBrowser1.Document.GetElementById("lblRemark");
                            htmlElement.InnerText = "";
                            // The global discount is a percentage read from the unindexed
                            // tbcDiscount input. It is 0 when the input is absent or unreadable.
                            decimal cGlobalDiscount = default(decimal);
                            htmlElement2 = webBrowser1.Document.GetElementById("tbcDiscount");
                            if (htmlElement2 != null)
                            {
                                try
                                {
                                    cGlobalDiscount = Convert.ToDecimal(htmlElement2.GetAttribute("value"));
                                }
                                catch
                                {
                                    cGlobalDiscount = default(decimal);
                                }
                            }
                            decimal cBeforeDiscount = cResTotal + cOtherTotal;
                            // Only reservation amounts are discounted. For example, reservation
                            // 1000, other 200 and a 10% discount give 1000 - 100 + 200 = 1100,
                            // with 1200 stored as the price before discount.
                            cPrice = cResTotal - cResTotal * cGlobalDiscount / 100m + cOtherTotal;
                            decimal cVatable = cResVatable - cResVatable * cGlobalDiscount / 100m + cOtherVatable;
                            decimal cRoomsVatable = cResRoomsVatable - cResRoomsVatable * cGlobalDiscount / 100m + cOtherRoomsVatable;
                            this._cPriceBeforeDiscount = cBeforeDiscount;
                            this._cPriceAfterDiscount = cPrice;
                            decimal cVatRegular;
                            decimal cVatOfRooms;
                            decimal cVatTotal;
                            decimal cBeforeVat;
                            if (!bPriceWithNoVat)
                            {
                                // When both rates are 100, the whole vatable amount is taken as
                                // VAT. The extraction formula would give only half at that rate.
                                if (_cVat == 100m && _cVatRooms == 100m)
                                {
                                    cVatRegular = cVatable;
                                    cVatOfRooms = cRoomsVatable;
                                }
                                else
                                {
                                    // VAT is extracted from gross amounts. For example, 1170 at a
                                    // _cVat of 17 gives 1170 - 1170/1.17 = 170. Rooms VAT uses
                                    // _cVatRooms the same way.
                                    cVatRegular = cVatable - cVatable / (1m + _cVat / 100m);
                                    cVatOfRooms = cRoomsVatable - cRoomsVatable / (1m + _cVatRooms / 100m);
                                }
                                cVatTotal = cVatRegular + cVatOfRooms;
                                cBeforeVat = cPrice - cVatTotal;
                            }
                            else
                            {
                                // Prices without VAT get VAT added on top. For example, 1000 at 17
                                // gives 170, and the stored after-VAT total is 1170.
                                cVatRegular = cVatable * _cVat / 100m;
                                cVatOfRooms = cRoomsVatable * _cVatRooms / 100m;
                                cVatTotal = cVatRegular + cVatOfRooms;
                                cBeforeVat = cPrice;
                            }
                            this._cTotal_PriceBeforeVat = cBeforeVat;
                            this._cTotal_Vat = cVatTotal;
                            this._cTotal_PriceAfterVat = cBeforeVat + cVatTotal;
                            // In VAT-included mode this leaves cPrice unchanged. In the other mode
                            // it becomes net plus VAT.
                            cPrice = cBeforeVat + cVatTotal;
                            decimal cAdvances = default(decimal);
                            if (this._eInvoiceType == eInvoiceType_t.eInvoiceReciept)
                            {
                                // Advances are deducted only on an invoice-receipt. The first
                                // lookup only checks that row 0 exists. The loop walks rows 0, 1,
                                // ... until an id is missing, and adds each checked row's amount.
                                // Unreadable values count as 0.
                                htmlElement = webBrowser1.Document.GetElementById("chkAdvance;0");
                                int iAdvance = 0;
                                while (htmlElement != null)
                                {
                                    htmlElement = webBrowser1.Document.GetElementById("chkAdvance;" + iAdvance);
                                    decimal cAdvance;
                                    try
                                    {
                                        // GetAttribute returns "True" for a checked box, which
                                        // matches true.ToString().
                                        if (htmlElement != null && htmlElement.GetAttribute("checked") == true.ToString())
                                        {
                                            htmlElement = webBrowser1.Document.GetElementById("tbcAdvance;" + iAdvance);
                                            cAdvance = Convert.ToDecimal(htmlElement.GetAttribute("value"));
                                        }
                                        else
                                        {
                                            cAdvance = default(decimal);
                                        }
                                    }
                                    catch
                                    {
                                        cAdvance = default(decimal);
                                    }
                                    cAdvances += cAdvance;
                                    iAdvance++;
                                }
                            }
                            htmlElement2 = webBrowser1.Document.GetElementById("tbcPrice");
                            if (htmlElement2 != null)
                            {
                                // The amount due is the gross total minus checked advances. For
                                // example, 1170 with a 200 advance is written as "970.00".
                                htmlElement2.SetAttribute("value", (cPrice - cAdvances).ToString("N2"));
                            }
                            // Tender 0 gets the amount due only where a tender area applies. On a
                            // credit invoice this depends on its checkbox. On a receipt it
                            // depends on mixed or detailed mode and on having no closing-invoice
                            // list.
                            if (this._eInvoiceType == eInvoiceType_t.Refaund || this._eInvoiceType == eInvoiceType_t.eInvoiceReciept || (this._eInvoiceType == eInvoiceType_t.eCreditInvoice && webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString()) || (this._eInvoiceType == eInvoiceType_t.Reciept && (_Params.bRecieptsMixMode || _Params.bPrintRecieptDetails) && this._lstRecieptClosingInvoices == null))
                            {
                                htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;0");
                                if (htmlElement2 != null)
                                {
                                    htmlElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                                    // The tender currency must parse, because there is no fallback
                                    // here, unlike in the TendercPrice branch.
                                    iCurrency = Convert.ToInt32(htmlElement.GetAttribute("value"));
                                    // A tender row that already has a validation number keeps its
                                    // amount. Only rows without one are prefilled.
                                    if (htmlElement2.GetAttribute("sValidationNumber").Length == 0)
                                    {
                                        // Currency ids below 10, and the country's additional
                                        // currency, are converted at their rate. For example, 970
                                        // at a rate of 3.5 becomes 277.14. Other ids receive the
                                        // local amount unconverted.
                                        if (iCurrency < 10 || iCurrency == _Params.iCountryAdditionalCurrency)
                                        {
                                            htmlElement2.SetAttribute("value", ((cPrice - cAdvances) / _Params.lstExchangeRates.GetExchangeRate(iCurrency)).ToString("N2"));
                                        }
                                        else
                                        {
                                            htmlElement2.SetAttribute("value", (cPrice - cAdvances).ToString("N2"));
                                        }
                                        // The chosen currency id is stored in the amount input's
                                        // name attribute.
                                        htmlElement2.SetAttribute("name", iCurrency.ToString());
                                    }
                                    // The tender sum and remainder are recomputed even when the
                                    // row kept a validated amount.
                                    OnBlur("TendercPrice;0", "");
                                }
                            }
                            else if (this._eInvoiceType == eInvoiceType_t.Reciept)
                            {
                                // A receipt outside the tender-area conditions still re-sums its
                                // tenders.
                                OnBlur("TendercPrice;0", "");
                            }
                        }
                        else
                        {
                            // With a missing rate, a stored message replaces the remark and every
                            // stored total is zeroed. The amount-due and tender inputs keep their
                            // previous values.
                            HtmlElement htmlElement4 = this.webBrowser1.Document.GetElementById("lblRemark");
                            htmlElement4.InnerText = this._mdb.Msg(84, this._Token.eLang);
                            this._cPriceAfterDiscount = 0m;
                            this._cPriceBeforeDiscount = 0m;
                            this._cTotal_PriceBeforeVat = 0m;
                            this._cTotal_Vat = 0m;
                            this._cTotal_PriceAfterVat = 0m;
                        }
                        break;
                    }

                case "TendercPrice":
                    {
                        // cPrice serves here as the running local-currency sum of all tender rows.
                        cPrice = default(decimal);
                        iLine = Convert.ToInt32(asId[1]);
                        htmlElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iLine);
                        try
                        {
                            // An unreadable currency falls back to 0. That id is then stored in
                            // the dropdown's own name attribute.
                            iCurrency = Convert.ToInt32(htmlElement.GetAttribute("value"));
                        }
                        catch
                        {
                            iCurrency = 0;
                        }
                        htmlElement.SetAttribute("name", iCurrency.ToString());
                        Fill_Params_LstExchangeRate();
                        iLine = Convert.ToInt32(asId[1]);
                        bool bShowTenderArea = this._eInvoiceType == eInvoiceType_t.Refaund || this._eInvoiceType == eInvoiceType_t.eInvoiceReciept || (this._eInvoiceType == eInvoiceType_t.eCreditInvoice && webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString());
                        // Receipts clear later rows only in mixed mode and without a coupon list,
                        // a different condition from the tbcPrice branch. Editing row 1 blanks
                        // rows 2, 3 and so on, except those with a validation number.
                        if (bShowTenderArea || (this._eInvoiceType == eInvoiceType_t.Reciept && _Params.bRecieptsMixMode && this._lstCouponsForInvoice == null))
                        {
                            int iNext = iLine + 1;
                            htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + iNext);
                            while (htmlElement2 != null)
                            {
                                if (htmlElement2.GetAttribute("sValidationNumber").Length == 0)
                                {
                                    htmlElement2.SetAttribute("value", "");
                                }
                                iNext++;
                                htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + iNext);
                            }
                        }
                        htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;0");
                        int iTender = 0;
                        // Each tender amount is multiplied by its currency's rate. For example,
                        // 100 at rate 1 plus 50 at rate 3.5 sums to 275. Unreadable amounts or
                        // currencies count as 0.
                        while (htmlElement2 != null)
                        {
                            try
                            {
                                cValue = Convert.ToDecimal(htmlElement2.GetAttribute("value"));
                            }
                            catch
                            {
                                cValue = 0m;
                            }
                            htmlElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iTender);
                            try
                            {
                                iCurrency = Convert.ToInt32(htmlElement.GetAttribute("value"));
                            }
                            catch
                            {
                                iCurrency = 0;
                            }
                            cPrice += cValue * _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                            iTender++;
                            htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + iTender);
                        }
                        // The remainder logic also runs for receipts that close invoices, which
                        // the clearing step above does not cover.
                        if (bShowTenderArea || (this._bRecieptClosingInvoices && this._eInvoiceType == eInvoiceType_t.Reciept) || (this._eInvoiceType == eInvoiceType_t.Reciept && _Params.bRecieptsMixMode && this._lstCouponsForInvoice == null))
                        {
                            htmlElement = webBrowser1.Document.GetElementById("TenderId;" + iLine);
                            // The edited row's TenderId element must exist, or this lookup throws.
                            if (htmlElement.GetAttribute("value") == "3")
                            {
                                ddl_Change("tbs;2;" + iLine);
                            }
                            // The amount due comes from the global tbcPrice input, or from
                            // tbcPriceAfterVat when the page has no tbcPrice. An unreadable value
                            // counts as 0.
                            htmlElement = webBrowser1.Document.GetElementById("tbcPrice");
                            if (htmlElement == null)
                            {
                                htmlElement = webBrowser1.Document.GetElementById("tbcPriceAfterVat");
                            }
                            decimal cDue = default(decimal);
                            try
                            {
                                cDue = Convert.ToDecimal(htmlElement.GetAttribute("value"));
                            }
                            catch
                            {
                            }
                            if (_bRecieptClosingInvoices)
                            {
                                // When closing invoices, the amount due is replaced. Previous
                                // receipts are subtracted when flagged, and then _cNikuyMasBaMakor
                                // percent is taken off. For example, 1000 minus 200, at 5%, gives
                                // 800 - 40 = 760.
                                decimal cClosing = _cRecieptClosingInvoices;
                                if (_bTakeInAccountPrevOpenReciepts)
                                {
                                    for (int iPrev = 0; iPrev < _lstPrevReciepts.Count; iPrev++)
                                    {
                                        cClosing -= ((CPrevReciept)_lstPrevReciepts[iPrev]).cAmount;
                                    }
                                }
                                if (_cNikuyMasBaMakor > 0m)
                                {
                                    cDue = cClosing - cClosing * (_cNikuyMasBaMakor / 100m);
                                }
                                else
                                {
                                    cDue = cClosing;
                                }
                            }
                            htmlElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + (iLine + 1));
                            try
                            {
                                // A missing next row, or an unreadable currency on it, falls back
                                // to currency 0 for the conversion below.
                                iCurrency = (htmlElement == null) ? 0 : Convert.ToInt32(htmlElement.GetAttribute("value"));
                            }
                            catch
                            {
                                iCurrency = 0;
                            }
                            htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + (iLine + 1));
                            if (htmlElement2 != null && htmlElement2.GetAttribute("sValidationNumber").Length == 0)
                            {
                                // The unpaid rest is expressed in the next row's currency. For
                                // example, a due of 970 with 275 paid at rate 1 proposes 695. A
                                // rest of 1 or less is not written, so that row stays as cleared
                                // earlier.
                                decimal cRest = (cDue - cPrice) / _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                                if (cRest > 1m)
                                {
                                    // The rest is rounded to 2 places and written with plain
                                    // ToString, so it carries no group separators, unlike the "N2"
                                    // values.
                                    htmlElement2.SetAttribute("value", Math.Round(cRest, 2).ToString());
                                }
                                htmlElement = webBrowser1.Document.GetElementById("TenderId;" + (iLine + 1));
                                if (htmlElement.GetAttribute("value") == "3")
                                {
                                    ddl_Change("tbs;2;" + (iLine + 1));
                                }
                            }
                            // The tenders are re-summed so that the total includes the remainder
                            // just proposed.
                            cPrice = default(decimal);
                            htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;0");
                            iTender = 0;
                            while (htmlElement2 != null)
                            {
                                try
                                {
                                    cValue = Convert.ToDecimal(htmlElement2.GetAttribute("value"));
                                }
                                catch
                                {
                                    cValue = 0m;
                                }
                                htmlElement = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iTender);
                                try
                                {
                                    iCurrency = Convert.ToInt32(htmlElement.GetAttribute("value"));
                                }
                                catch
                                {
                                    iCurrency = 0;
                                }
                                cPrice += cValue * _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                                iTender++;
                                htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + iTender);
                            }
                        }
                        if (_cNikuyMasBaMakor > 0m)
                        {
                            // A positive _cNikuyMasBaMakor grosses the paid sum up by that
                            // percentage, and the difference is shown in its own input. For
                            // example, 950 at 5% becomes 1000, with 50.00 shown.
                            cPrice /= 1m - _cNikuyMasBaMakor / 100m;
                            htmlElement = webBrowser1.Document.GetElementById("cNikuyMasBaMakor");
                            htmlElement.SetAttribute("value", (cPrice * _cNikuyMasBaMakor / 100m).ToString("N2"));
                        }
                        webBrowser1.Document.GetElementById("cTenderPriceTotal").SetAttribute("value", cPrice.ToString("N2"));
                        // An empty "disabled" value is written to the next row's tender type and
                        // amount inputs, where they exist.
                        htmlElement2 = webBrowser1.Document.GetElementById("TenderId;" + (iLine + 1));
                        if (htmlElement2 != null)
                        {
                            htmlElement2.SetAttribute("disabled", "");
                        }
                        htmlElement2 = webBrowser1.Document.GetElementById("TendercPrice;" + (iLine + 1));
                        if (htmlElement2 != null)
                        {
                            htmlElement2.SetAttribute("disabled", "");
                        }
                        break;
                    }

                case "tbsTel":
                    // A phone lookup runs only for non-empty input. Its result always replaces
                    // _GGlobals.iClientId, and a client is loaded only for a positive id.
                    if (sValue != null && sValue.Length > 0)
                    {
                        _GGlobals.iClientId = _mdb.ClientIdByTel(_GGlobals.Item.iInvoiceItemId, sValue);
                        if (_GGlobals.iClientId > 0)
                        {
                            LoadClientByClientId(_GGlobals.Item.iInvoiceItemId, _GGlobals.iClientId);
                        }
                    }
                    break;

                case "tbsTel2":
                    // The second phone field is used only while no client is set yet.
                    if (_GGlobals.iClientId == 0 && sValue != null && sValue.Length > 0)
                    {
                        _GGlobals.iClientId = _mdb.ClientIdByTel(_GGlobals.Item.iInvoiceItemId, sValue);
                        if (_GGlobals.iClientId > 0)
                        {
                            LoadClientByClientId(_GGlobals.Item.iInvoiceItemId, _GGlobals.iClientId);
                        }
                    }
                    break;

                case "TenderId":
                    // Leaving the tender type forwards its id to ddl_Change unchanged.
                    ddl_Change("TenderId;" + asId[1]);
                    break;

                case "chkYesno":
                    // The re-total below reads this row's price from its input, and only lines
                    // with bActive set count toward the totals.
                    cgui_InvLine = FrmGui.Lines[Convert.ToInt32(asId[1])];
                    cgui_InvLine.bActive = cgui_InvLine.bActive;
                    OnBlur("tbcPrice;" + asId[1], "");
                    break;

                case "tbcExchangeRate":
                    // Rates are refilled only when an order is open. The reservation balance is
                    // recalculated only if the list's text form changes, using the reservation
                    // item and order ids.
                    if (_GGlobals.iOrderId > 0)
                    {
                        string sRatesBefore = _Params.lstExchangeRates.ToString();
                        Fill_Params_LstExchangeRate();
                        if (sRatesBefore != _Params.lstExchangeRates.ToString())
                        {
                            COrderKey order = new COrderKey
                            {
                                iItemId = _GGlobals.iResItemId,
                                iOrderId = _GGlobals.iOrderId
                            };
                            _Ext.CalcResBalance(order, this._iReservationsLineId, _lstReservationLines);
                        }
                    }
                    // The re-total always runs here, with row 0 as the edited line. The tbcPrice
                    // branch then re-reads row 0's price from its input.
                    OnBlur("tbcPrice;0", "");
                    break;

                case "chkAdvance":
                    // Toggling an advance re-runs the totals, so the checked advances are deducted
                    // again from the amount due.
                    OnBlur("tbcPrice;0", "");
                    break;
            }
        }
    }
}
