/*
 * Sets up the invoice form once its HTML page has loaded in the embedded browser, driving the page
 * through element ids and the page's Show/Hide scripts. The handler picks the active item, then
 * reads that item's parameters (VAT rates, currencies, the HP number and business name, invoice
 * type defaults) into _Params and form fields. Several page areas are captured as markup for later
 * use before they are cleared or hidden. It then loads the first invoice and tender lines and
 * either fills the form from the open arguments or prepares a manual invoice. A missing VAT, HP
 * number or business name, or any error in the main setup, closes or cancels the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices; 

using EZMisc;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using GarveZo.MyClasses;
using EZResMgr.MyClasses;
using EZMiscForms;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Returns the business name that the DocumentCompleted handler stores once it has been
        /// read and checked; it is empty until then.
        /// </summary>
        public string InvoiceBusinessName { get { return _sInvoiceBusinessName; } } 
        /// <summary>
        /// Reads through to _GGlobals.Item, which the DocumentCompleted handler chooses, so it
        /// reflects whichever item the head-office rules picked.
        /// </summary>
        public CItem   Item { get { return _GGlobals.Item; } }


        /// <summary>
        /// Runs when the browser control finishes loading the invoice page, because every step
        /// below reads or changes page elements by id. Three checks (VAT, HP number, business name)
        /// end it early by closing the form, while other errors drop through to the Cancel/Close
        /// tail.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // A new GUI helper is built for this form each time the page completes.
            FrmGui = new CGui_FrmInvoice(this);

            // Errit is never changed here, so the setup block always runs and the Cancel/Close
            // path at the end is reached only if that block is skipped or fails.
            int Errit = 0;

            LoadDdlInvoiceType();

            // The forced off-line setting only triggers a warning; setup carries on afterwards.
            // The comparison is against true.ToString(), which is "True", so only that exact text
            // counts.
            if (_mdb.GetParam("bForceOffLine") == true.ToString())
            {
                string sMsg = _Token.Dictionary.Translate("Notice") + "\n";
                sMsg += _Token.Dictionary.Translate("tempOffLine") + "\n";
                sMsg += _mdb.Msg(436, _Token.eLang);
                CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (Errit == 0)
            {
                // The extension object is built with the same _Params instance that the lines
                // below keep filling in.
                _Ext = new frmInvoiceExt(this, _Token, _mdb, _Params);

                _Params.webBrowser1 = webBrowser1;

                // Language starts at 1. A null parameter falls back to the token's language enum
                // value, and a value that cannot be converted leaves 1 in place.
                int iLang = 1;
                try
                {
                    string sLang = _mdb.GetParam(_Token.iItemId, "iDefaultClientLang");
                    if (sLang == null)
                    {
                        sLang = ((int)_Token.eLang).ToString();
                    }
                    iLang = Convert.ToInt32(sLang);
                }
                catch { }
                HtmlElement hEle = webBrowser1.Document.GetElementById("ddliLang");
                hEle.SetAttribute("value", iLang.ToString());

                // Coordinated monthly payments are switched off only when the parameter is exactly
                // "0"; any other value, or null, leaves the current setting.
                if (_mdb.GetParam(_GGlobals.iResItemId, "MnthlyPay_CoordinatePayments") == "0")
                {
                    _Params.bMnthlyPay_CoordinatePayments = false;
                }
                try
                {
                    // If the walk-in customer value cannot be converted, the earlier value of
                    // iWalkInCustomer is kept.
                    _Params.iWalkInCustomer = Convert.ToInt32(_mdb.GetParam(_GGlobals.iResItemId, "iWalkInCustomer"));
                }
                catch { }


                // This choice must come before the lines below, which all read parameters through
                // _GGlobals.Item. At head office an explicit invoice item wins, then a res item
                // that differs from the token's own item. Otherwise, and always outside head
                // office, the token's item is used.
                if (_Token.bHeadOffice)
                {
                    if (_GGlobals.iInvoiceItemId > 0)
                    {
                        _GGlobals.Item = _Token.GetItem(_GGlobals.iInvoiceItemId);
                    }
                    else if (_GGlobals.iResItemId != _Token.iItemId)
                    {
                        _GGlobals.Item = _Token.GetItem(_GGlobals.iResItemId);
                    }
                    else
                    {
                        _GGlobals.Item = _Token.Item;
                    }

                }
                else
                {
                    _GGlobals.Item = _Token.Item;
                }

                // Each flag is true only when its parameter text equals "True" exactly, so "true",
                // "1" or a missing value all give false. Note that bNoItemsMix is read from the
                // key "bNoItemsMixOnOneInvoice".
                _Params.bRecieptsOnly = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bRecieptsOnly") == true.ToString();

                _Params.bRecieptsMixMode = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bRecieptsMixMode") == true.ToString();
                _Params.bInvPayRes_NotAllowNewLines = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bInvPayRes_NotAllowNewLines") == true.ToString();
                _Params.bPrintRecieptDetails = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bPrintRecieptDetails") == true.ToString();
                _Params.bInvLine_DetailedByNight = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bInvLine_DetailedByNight") == true.ToString();
                _Params.bShowClientNameOnCouponList = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bShowClientNameOnCouponList") == true.ToString();
                _Params.bShowClientIDOnCouponList = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bShowClientIDOnCouponList") == true.ToString();
                _Params.bNoItemsMix = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bNoItemsMixOnOneInvoice") == true.ToString();
                try
                {
                    // A missing parameter gives invoice type 2. Text that cannot be converted
                    // leaves _iDefaultInvoiceType at its earlier value, because the catch does
                    // nothing.
                    string i = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iDefaultInvoiceType");
                    if (i == null) { i = "2"; }
                    _iDefaultInvoiceType = Convert.ToInt32(i);
                }
                catch { }

                try { _Token.iCountryCurrency = Convert.ToInt16(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iCountryCurrency")); } catch { }

                try
                {
                    _Params.iCountryAdditionalCurrency =
                    Convert.ToInt16(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iCountryCurrency2"));
                }
                catch { _Params.iCountryAdditionalCurrency = 0; }

                // Additional currency codes below 4 are treated as none, so only codes of 4 and up
                // count as an extra currency. For example, a stored 2 becomes 0.
                if (_Params.iCountryAdditionalCurrency < 4) _Params.iCountryAdditionalCurrency = 0;


                // Codes 1 to 3 name one of the three exchange-rate cells, and the country's own
                // currency has its cell hidden. For example, currency 2 passes "tdExchangeRate;2"
                // to Hide. The fourth cell is shown for an additional currency that differs from
                // the country currency.
                if (_Token.iCountryCurrency > 0 && _Token.iCountryCurrency < 4) 
                    webBrowser1.Document.InvokeScript("Hide", new String[] {"tdExchangeRate;"+_Token.iCountryCurrency.ToString()});

                if(_Params.iCountryAdditionalCurrency > 0 && _Params.iCountryAdditionalCurrency != _Token.iCountryCurrency)
                    webBrowser1.Document.InvokeScript("Show", new String[] { "tdExchangeRate;4" });

                try
                {
                    // cVat is required; if it is missing or unreadable the error is logged, the
                    // user is told and the form closes.
                    _cVatRooms = _cVat = Convert.ToDecimal(
                        _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cVat"));
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("Must have Vat in Params.", ex);
                    _cVatRooms = _cVat = 0;
                    CMsg.Show(_Token, "Must have Vat in Params.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Close();
                    return;
                }

                // Room VAT falls back to the general VAT whenever it is missing, unreadable or
                // zero. For example, with cVat 17 and no cVatRooms, both end up as 17.
                try
                {
                    _cVatRooms = Convert.ToDecimal(
                     _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cVatRooms"));
                }
                catch (Exception)
                {
                    _cVatRooms = _cVat;
                }

                if (_cVatRooms == decimal.Zero)
                {
                    _cVatRooms = _cVat;
                }

                try
                {
                    // A value that cannot be read gives 0 for cInvMustHaveID.
                    _Params.cInvMustHaveID = Convert.ToDecimal(
                        _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cInvMustHaveID"));
                }
                catch (Exception) { _Params.cInvMustHaveID = 0; }

                // The two price-list modes are read from the token's item, not the invoice item. A
                // failed conversion keeps the previous enum value, and a number outside the enum
                // is still cast without a check.
                try
                {
                    _Params.eRoomsPriceListIncVat =
                         (eExtraPriceListIncVat_e)Convert.ToInt32(
                         _mdb.GetParam(_Token.iItemId, "iRoomsPriceListIncVat"));
                }
                catch { }

                try
                {
                    _Params.eExtrasPriceListIncVat =
                         (eExtraPriceListIncVat_e)Convert.ToInt32(
                         _mdb.GetParam(_Token.iItemId, "iExtrasPriceListIncVat"));
                }
                catch { }

                // The line discount type is read from the item's iItemId rather than its
                // iInvoiceItemId.
                try
                {
                    _Params.eLineDiscountType = 
                    (eLineDiscountType_t)Convert.ToInt32(_mdb.GetParam(
                     _GGlobals.Item.iItemId, "eResFrmLineDiscountType"));
                }
                catch { }

                _bForceBarcode = true; //.. Remove ddl from Form

                try
                {
                    // Keeping the connection open covers the many parameter reads and queries in
                    // this block. The finally clause resets it on every way out of the try,
                    // including the early returns.
                    _mdb.bKeepConnOpen = true;

                    HtmlElement hEl = webBrowser1.Document.GetElementById("lblLineDiscountType");
                    // The label's tooltip names the discount type. Only the percent case also
                    // rewrites the visible label to add a "%" sign.
                    if (_Params.eLineDiscountType == eLineDiscountType_t.Amount)
                    {
                        hEl.SetAttribute("title",
                        _Token.Dictionary.Translate("Line Discount") + " - " +
                        _Token.Dictionary.Translate("Amount"));
                    }
                    else
                    {
                        hEl.SetAttribute("title",
                        _Token.Dictionary.Translate("Line Discount") + " - " +
                        _Token.Dictionary.Translate("Percent"));

                        hEl.InnerHtml = _Token.Dictionary.Translate("Line Discount") + " %";
                    }

                    // The markup of these areas is saved in fields before the page is changed, so
                    // the original templates stay available after the discount area is hidden.
                    hEl = webBrowser1.Document.GetElementById("InvoiceArea;0");
                    _InvoiceArea_0 = hEl.InnerHtml;

                    hEl = webBrowser1.Document.GetElementById("InvoiceArea;1");
                    _InvoiceArea_1 = hEl.InnerHtml;

                    hEl = webBrowser1.Document.GetElementById("DiscountArea");
                    _DiscountArea = hEl.InnerHtml;
                    webBrowser1.Document.InvokeScript("Hide", new String[] { "DiscountArea" });

                    hEl = webBrowser1.Document.GetElementById("Examples");
                    hEl.InnerHtml = "";

                    // The previous-receipts area is optional on the page. When it is present its
                    // markup is saved, and it is emptied when there are no previous receipts.
                    hEl = webBrowser1.Document.GetElementById("PrevRecieptsArea");

                    if (hEl != null)
                    {
                        _PrevRecieptsArea = hEl.InnerHtml;
                        if (!_bHasPrevReciepts)
                        {
                            hEl.InnerHtml = "";
                        }
                    }

                    // iHPIndex chooses which numbered set of HP parameters is used. Index 0 reads
                    // "sHPNumber" and "InvoiceBusinessName", while index 2 reads "sHPNumber2" and
                    // "InvoiceBusinessName2".
                    _Params.iHPIndex = 0;
                    try
                    {
                        _Params.iHPIndex = Convert.ToInt16(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iHPIndex"));
                    }catch{}

                    try
                    {
                        // A cash register number that cannot be converted leaves iCashRegistrNo
                        // unchanged.
                        iCashRegistrNo = Convert.ToInt16(_mdb.GetParam("iCashRegistrNo"));
                    }
                    catch { }
                    // When changing the register number is allowed, the register dropdown gets an
                    // empty disabled attribute and the value "-1".
                    if (_mdb.GetParam("bInvAllowChngCashRegNo") == true.ToString())
                    {
                        hEl = webBrowser1.Document.GetElementById("ddliCashRegistrNo");
                        hEl.SetAttribute("disabled", "");
                        hEl.SetAttribute("value", "-1");
                    }

                    string sHPNumber = "";

                    // sHPNumber starts empty, so this lookup always runs and reads the number from
                    // the invoice item.
                    if (sHPNumber == null || sHPNumber.Length == 0)
                    {
                        sHPNumber = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId,
                             "sHPNumber" + (_Params.iHPIndex > 0 ? _Params.iHPIndex.ToString() : ""));
                    }

                    // A demo invoice uses a placeholder number, so the empty check below cannot
                    // stop it.
                    if (_bDemoInvoice) sHPNumber = "XXXXXXXX";

                    if (sHPNumber == null || sHPNumber == "")
                    {
                        CMsg.Show(_Token, _mdb.Msg(39, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Close();
                        return;
                    }

                    bool bNoMixTakeHP = false;

                    // With item mixing off, an HP number on the item itself (iItemId) replaces the
                    // invoice item's number, but only if it is longer than 5 characters.
                    // bNoMixTakeHP then makes the business name come from that same item, and that
                    // item's id is recorded.
                    if (_Params.bNoItemsMix)
                    { 
                        string iso = _mdb.GetParam(_GGlobals.Item.iItemId, 
                             "sHPNumber" + (_Params.iHPIndex > 0 ? _Params.iHPIndex.ToString() : ""));
                        if (iso != null && iso.Length > 5)
                        {
                            sHPNumber = iso;
                            bNoMixTakeHP = true;
                            _iHPItemId_when_NoMixItems = _GGlobals.Item.iItemId;
                        }
                    }

                    _sHPNumber = sHPNumber;

                    string sInvoiceBusinessName = "";

                    if (bNoMixTakeHP)
                    {
                        sInvoiceBusinessName = _mdb.GetParam(_GGlobals.Item.iItemId,
                        "InvoiceBusinessName" + (_Params.iHPIndex > 0 ? _Params.iHPIndex.ToString() : ""));
                    }
                    else
                    {
                        sInvoiceBusinessName = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId,
                        "InvoiceBusinessName" + (_Params.iHPIndex > 0 ? _Params.iHPIndex.ToString() : ""));
                    }

                    if (_bDemoInvoice) sInvoiceBusinessName = "XXXXXXXX";

                    if (sInvoiceBusinessName == null || sInvoiceBusinessName == "")
                    {
                        CMsg.Show(_Token, _mdb.Msg(55, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Close();
                        return;
                    }

                    // The business name label is optional on the page. When present it shows the
                    // name and HP number together, for example "Name - 12345678".
                    hEl = webBrowser1.Document.GetElementById("lblInvoiceBusinessName");
                    if (hEl != null)
                    {
                        hEl.InnerHtml = sInvoiceBusinessName + " - " + _sHPNumber;
                    }

                    _sInvoiceBusinessName = sInvoiceBusinessName;

                    // The highest HP index already used on this item's invoice headers is read. A
                    // failure leaves 0, which skips the whole check.
                    string sql = "select max(iHPIndex) from InvoiceHeader where iItemId = "
                         + _GGlobals.Item.iInvoiceItemId.ToString();
                    short iNumberOfPS = 0;
                    try
                    {
                        iNumberOfPS = Convert.ToInt16(_mdb.ExecuteIntScalar(sql));
                    }
                    catch { }
                    // When a main HP index is configured, it replaces the stored maximum. The user
                    // is warned if the current index is below the maximum (no main index set) or
                    // differs from the main index. For example, maximum 2, current 0 and no
                    // iMainHP shows the message, and @2 is filled from "InvoiceBusinessName2" on
                    // the call-centre item.
                    if (iNumberOfPS > 0)
                    {
                        short iMainHP = -1;
                        try
                        {
                            if (_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iMainHP") != null)
                            {
                                iMainHP = Convert.ToInt16(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iMainHP"));
                                iNumberOfPS = iMainHP;
                            }
                        }
                        catch { }

                        bool bShowMsg = false;
                        if (iMainHP == -1)
                        {
                            if (_Params.iHPIndex < iNumberOfPS) bShowMsg = true;
                        }
                        else
                        {
                            if (iMainHP != _Params.iHPIndex)
                            {
                                bShowMsg = true;
                            }
                        }

                        if (bShowMsg)
                        {
                            string sMsg = _mdb.Msg(334, _Token.eLang);
                            sMsg = sMsg.Replace("@1", sInvoiceBusinessName);
                            sMsg = sMsg.Replace("@2",
                                   _mdb.GetParam(_GGlobals.Item.iCallCntrItemId,
                                   "InvoiceBusinessName" + (iNumberOfPS > 0 ? iNumberOfPS.ToString() : "")));
                            CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }

                    Set_lblsAdvancePayment();

                    int iDefaultCurrency;

                    hEl = webBrowser1.Document.GetElementById("ddliCurrency");

                    // The default currency falls back to 0 when it cannot be read. The dropdown is
                    // set only if the page has it.
                    try { iDefaultCurrency = Convert.ToInt32(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "iDefaultCurrency")); }
                    catch { iDefaultCurrency = 0; }

                    if (hEl != null)
                    {
                        hEl.SetAttribute("value", iDefaultCurrency.ToString());
                    }

                    bool bAutoRates = false;
                    string sCurrencyShortDesc = _Token.sCurrencyShortDesc;
                    try { bAutoRates = Convert.ToBoolean(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bAutoRates")); } catch { bAutoRates = false; }

                    // Automatic rates are allowed only when the base currency is "ILS" or "TL".
                    // Otherwise they are turned back on only when the additional currency's short
                    // description is "TL", and that code is then used for the rate fill.
                    if (bAutoRates)
                    {
                        if (_Token.sCurrencyShortDesc != "ILS" && _Token.sCurrencyShortDesc != "TL") bAutoRates = false;
                        if (! bAutoRates && _Params.iCountryAdditionalCurrency > 0)
                        {
                            if (_Token.lstCurrencyInfo.GetCurrencyInfo(_Params.iCountryAdditionalCurrency).sShortDesc == "TL")
                            {
                                bAutoRates = true;
                                sCurrencyShortDesc = _Token.lstCurrencyInfo.GetCurrencyInfo(_Params.iCountryAdditionalCurrency).sShortDesc; 
                            }
                        }

                    }

                    if (bAutoRates)
                    {
                        // The AutoRates checkbox is ticked and rates are filled for the chosen
                        // code. The LnkBankIsrael element is shown only for "ILS".
                        if (sCurrencyShortDesc == "ILS" || sCurrencyShortDesc == "TL")
                        {
                            hEl = webBrowser1.Document.GetElementById("chkbAutoRates");
                            hEl.SetAttribute("checked", "checked");
                            if (sCurrencyShortDesc == "ILS")
                            {
                                hEl = webBrowser1.Document.GetElementById("LnkBankIsrael");
                                webBrowser1.Document.InvokeScript("Show", new object[] { hEl.Id });
                            }
                            new CExchangeRates().FillToken(_Token, _mdb, _GGlobals.Item, sCurrencyShortDesc);

                        }
                    }
                   
                    // If the rate at index 1 is not 1, the token already holds rates. Indexes 1 to
                    // 3 are copied to their input boxes, except that the country currency's own
                    // index is written into box 4. For example, with country currency 2, rate 2
                    // goes to "tbcExchangeRate;4".
                    if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) != Convert.ToDecimal(1))
                    {
                        for (int i = 1; i < 4; i++)
                        {

                            if (_Token.iCountryCurrency == i)
                            {
                                hEl = webBrowser1.Document.GetElementById("tbcExchangeRate;4");
                            }
                            else
                            {
                                hEl = webBrowser1.Document.GetElementById("tbcExchangeRate;" + i.ToString());
                            }
                            if (hEl != null)
                            {
                                hEl.SetAttribute("value", _Token.aExchangeRates.GetValue(i).ToString());
                            }
                        }

                    }
                    else if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) == Convert.ToDecimal(1))
                    {
                        // If the rate at index 1 is exactly 1, rates are taken from today's
                        // invoices instead. The query unions line-level and header-level rates for
                        // one currency created after today's date and orders them newest first.
                        // The first row's rate (a value above 0) then fills that currency's box.
                        try
                        {
                            sql = "SELECT	IL.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH "
                                + "inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey "
                                + "WHERE     (IL.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate')";
                            sql = sql + " UNION "
                                + "SELECT	IH.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH "
                                + "WHERE     (IH.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate') ORDER BY IH.dtCreated desc";

                            // Only the date part in "yyyy-MM-dd" form is inserted, so the filter
                            // compares against the start of the current day.
                            sql = sql.Replace("@dtDate", EZCommon.dt.Now().ToString("yyyy-MM-dd"));

                            for (int i = 1; i < 4; i++)
                            {
                                string sql2 = sql.Replace("@iCurrency", i.ToString());
                                DataSet ds = _mdb.ds(sql2);
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    decimal cExchRate;
                                    try
                                    {
                                        cExchRate = Convert.ToDecimal(ds.Tables[0].Rows[0][0].ToString());
                                    }
                                    catch { cExchRate = 0; }
                                    if (cExchRate > 0)
                                    {
                                        hEl = webBrowser1.Document.GetElementById("tbcExchangeRate;" + i.ToString());
                                        if (hEl != null)
                                        {
                                            hEl.SetAttribute("value", cExchRate.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Query failures here are only logged, and setup goes on with the
                            // boxes left as they are.
                            CLogger.LogErr("frmInvoice.GetTodays_ExchengeRates", ex);
                        }
                    }
                    // The AutoRates section is hidden whenever a country currency is set, unless
                    // the code in use is "TL".
                    if (_Token.iCountryCurrency != 0
                        && sCurrencyShortDesc != "TL")
                    {
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "AutoRates" });
                    }

                    hEl = webBrowser1.Document.GetElementById("ddlVatIncluded");
                    bool bPriceWithNoVat;
                    try
                    {
                        bPriceWithNoVat = Convert.ToBoolean(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bPriceWithNoVat"));
                    }
                    catch { bPriceWithNoVat = false; }
                    // When prices are stored without VAT, the VAT-included dropdown is set to "1".
                    // Unreadable text counts as false.
                    if (bPriceWithNoVat)
                    {
                        hEl.SetAttribute("value", "1");
                    }

                    if (_bDemoInvoice)
                    {
                        CMsg.Show(_Token, _mdb.Msg(53, _Token.eLang) + "\n" + _mdb.Msg(54, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    CLogger.LogErr("//.. Remove ddl from Form");

                    if (!(_bForceBarcode))
                    { 
                        webBrowser1.Document.GetElementById("InvoiceLineCell5;0").InnerHtml = "";
                    }

                    // The first invoice line and first tender line are loaded at index 0 before
                    // the invoice type logic runs below.
                    LoadNewLine(0);

                    LoadTenderNewLine(0);

                    // For default invoice type 0 the tender area is saved as markup and then
                    // removed from the page.
                    if (_iDefaultInvoiceType == 0)
                    {
                        hEl = webBrowser1.Document.GetElementById("InvoiceTenderArea");
                        _InvoiceTenderArea = hEl.InnerHtml;
                        hEl.InnerHtml = "";
                    }



                    try
                    {
                        // Errors while focusing or setting the checkbox are ignored. With no
                        // order, the first yes/no box is checked and locked.
                        hEl = webBrowser1.Document.GetElementById("tbsUserFullName");
                        hEl.InvokeMember("focus");

                        hEl = webBrowser1.Document.GetElementById("chkYesno;0");
                        if (_GGlobals.iOrderId == 0)
                        {
                            hEl.SetAttribute("checked", "checked");
                            hEl.SetAttribute("disabled", "disabled");
                        }
                    }
                    catch { }

                    // Any open argument (a client, order, coupon, credit or service base, coupon
                    // list, owner lines or delivery list) fills the form through LoadByOpenArgs.
                    // Otherwise the form is set up as a manual invoice.
                    if (_GGlobals.iClientId > 0 || _GGlobals.iOrderId > 0 || _iPreSaleCouponId > 0 
                        || _iInvoiceCreditBasedOn > 0 || _lstCouponsForInvoice != null || _iServiceInvoiceBasedOn > 0
                        || _lstMonthlyPropertyOwner_LinesForInvoice != null  || _lstDelivery != null)
                    {
                        LoadByOpenArgs();
                    }
                    else
                    {
                        // A manual invoice starts as type "2" with an editable discount box whose
                        // grey background colour is swapped for white. ddl_Change is then called
                        // for both dropdowns so anything that depends on them is updated.
                        _Params.bManualInvoice = true;


                        hEl = webBrowser1.Document.GetElementById("AddMultipleResAdds");
                        webBrowser1.Document.InvokeScript("Show", new object[] { hEl.Id });

                        hEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                        hEl.SetAttribute("value", "2");
                        _bIsManualInvoice = true;

                        hEl = webBrowser1.Document.GetElementById("tbcDiscount");
                        hEl.SetAttribute("readonly", "");

                        hEl.Style = hEl.Style.Replace("#efedea", "white");

                        ddl_Change("ddlInvoiceType");
                        ddl_Change("ddliCurrency");
                    }

                    // The invoice type rules are skipped for SalesHotelCS attribution and for
                    // credit or service invoices based on another document.
                    if ((EZCommon.eAttribution_t)_Params.eAttribution != EZCommon.eAttribution_t.SalesHotelCS 
                        && _iInvoiceCreditBasedOn == 0 && _iServiceInvoiceBasedOn == 0)
                    {
                        // When clerks are limited by bInv_Clrk_OnlyHMK and the user's permission
                        // is at or below FreeInvoice, the invoice type is locked.
                        if (_mdb.GetParam(_Token.iInvoiceItemId, "bInv_Clrk_OnlyHMK") == true.ToString()
                            && (int)_Token.eUserPermission <= (int)eAttribution_t.FreeInvoice)
                        {
                            hEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                            hEl.SetAttribute("disabled", "disabled");
                        }
                        else
                        {
                            // A default type below 2 is applied unless this is receipts-only for
                            // an order. _bFalseAlarm is raised only while ddl_Change runs for that
                            // change. Default type 2 with receipts-only is applied without the
                            // flag.
                            if ((_iDefaultInvoiceType < 2)
                                &&
                                !(_Params.bRecieptsOnly && _GGlobals.iOrderId > 0)
                                )
                            {
                                hEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                                hEl.SetAttribute("value", _iDefaultInvoiceType.ToString());
                                _bFalseAlarm = true;
                                ddl_Change("ddlInvoiceType");
                                _bFalseAlarm = false;
                            }
                            else if (_iDefaultInvoiceType == 2 && _Params.bRecieptsOnly)
                            {
                                hEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                                hEl.SetAttribute("value", "2");
                                ddl_Change("ddlInvoiceType");
                            }
                        }

                    }
                    
                    // Successful setup returns here, so the Cancel/Close tail below runs only
                    // after the catch.
                    return;
                }
                catch (Exception ex)
                {
                    // Any error is logged, the user is told, and setup stops; the form is then
                    // cancelled or closed below.
                    CLogger.LogErr("frmInvoice.webbrowser1_DocCompleted", ex);
                    CMsg.Show(_Token, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    _mdb.bKeepConnOpen = false;
                }

            }

            // A dialog instance reports Cancel to its caller, and a modeless form simply closes.
            if (_bIsDialog) 
            {
                this.DialogResult = DialogResult.Cancel;
                return; 
            }
            Close();
        }
    }
}
