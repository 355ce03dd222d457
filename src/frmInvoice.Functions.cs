/*
 * Supports an invoice form whose interface is an HTML page in a WebBrowser control, addressing
 * page elements by ids such as "tbcPrice;3" (field name, then row or index). It collects a
 * client's unpaid orders from the database and reads exchange rates from the page into _Params. It
 * pushes invoice exchange rates back to the orders, either locally or through _Service depending
 * on the app mode. Key events from the page script drive a client-name search and card-swipe
 * handling. LoadBarcodeList builds the sorted item list kept in _aItemsList and _lstItemsList,
 * which hold the same objects in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Text;
using System.Threading;
using System.Xml;
using EZCommon;
using EZBrain;
using EZdb;
using EZBrain.Invoice;
using EZResMgr;
using EZResMgr.MyClasses;
using EZMiscForms;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        #region "GUI"
        #region "Functions"
        /// <summary>
        /// Returns the keys of orders to invoice for a client, or for the explicit pairs in
        /// _lstOrderIds when that list is non-empty. The out flags tell whether every returned row
        /// shared the first row's iCurrency and bPriceWithNoVat. With no rows, both flags stay true
        /// and the list is empty.
        /// </summary>
        private List<COrderKey> GetUnpaidOrders(int iClientId, out bool bAllSameCurrency, out bool bAllSame_PriceWithNoVat)
        {
            // Both flags start true and are only ever cleared, so a single mismatching row is
            // enough to make either one false.
            bAllSameCurrency = true;
            bAllSame_PriceWithNoVat = true;

            string sSQL;
            string sWhereCase = "";
            List<COrderKey> lstOrderKeys = new List<COrderKey>();

            // Non-positive ids and the walk-in customer get no order lookup, only an empty list
            // with both flags true.
            if (iClientId <= 0 || iClientId == _Params.iWalkInCustomer)
            {
                return lstOrderKeys;
            }

            sSQL = _mdb.SQLQuery("OrderInvoice_Client");
            // The named query holds several '~'-separated sections, and only the fifth section
            // (index 4) is used here.
            sSQL = sSQL.Split('~')[4];

            // When explicit order pairs are supplied, the client condition is removed by exact
            // text match, so that orders paid by other clients can also be selected. The pairs are
            // injected after WHERE further down.
            if ((_lstOrderIds != null) && (_lstOrderIds.Count > 0))
            {
                sSQL = sSQL.Replace("AND (O.iClientId = @iClientId OR O.iPayClientId = @iClientId)", "");
            }

            sSQL = sSQL.Replace("@bHeadOffice", _GGlobals.Item.bHeadOffice ? "1" : "0");
            sSQL = sSQL.Replace("@iItemId", _GGlobals.Item.iItemId.ToString());
            sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
            // Starts 50 years back so that a failed or null lookup falls into the one-year clamp
            // below.
            DateTime tmMinInvoiceCreated = EZCommon.dt.Now().AddYears(-50);
            string sgetMinInvoiceCreated = "select min(dtCreated) from InvoiceHeader where iItemId = " + this._Token.GetItem(this._GGlobals.iResItemId).iInvoiceItemId.ToString();
            try { tmMinInvoiceCreated = Convert.ToDateTime(_mdb.ExecuteScaler(sgetMinInvoiceCreated)); }
            catch { }
            // Limits how far back orders are searched. If the earliest invoice is five years old,
            // the cutoff becomes one year ago. If it is three months old, the cutoff moves back
            // one extra month to four months ago. Either way one more day is subtracted when the
            // value is written into the query as yyyy-MM-dd.
            if (tmMinInvoiceCreated < (DateTime.Now.AddYears(-1)))
            {
                tmMinInvoiceCreated = DateTime.Now.AddYears(-1);
            }
            else
            {
                tmMinInvoiceCreated = tmMinInvoiceCreated.AddMonths(-1);
            }
            sSQL = sSQL.Replace("@dtMinInvoiceCreated", tmMinInvoiceCreated.AddDays(-1).ToString("yyyy-MM-dd"));
            // Builds an OR of (item, order) pairs. For two keys it gives " ((O.iItemId = 1 and
            // O.iOrderId = 10) or (O.iItemId = 1 and O.iOrderId = 11)) AND ", so the pairs are
            // ANDed with the query's own conditions.
            if ((_lstOrderIds != null) && (_lstOrderIds.Count > 0))
            {
                sWhereCase += " (";
                for (int iCnt = 0; iCnt < _lstOrderIds.Count; iCnt++)
                {
                    if (iCnt > 0)
                    {
                        sWhereCase += " or ";
                    }
                    sWhereCase += "(O.iItemId = " + _lstOrderIds[iCnt].iItemId.ToString()
                                + " and O.iOrderId = " + _lstOrderIds[iCnt].iOrderId.ToString() + ")";
                }
                sWhereCase += ") AND ";
            }
            if (sWhereCase.Length > 0)
            {
                // string.Replace changes every "WHERE" in the query text, so each WHERE clause in
                // the chosen section receives the pair filter.
                sSQL = sSQL.Replace("WHERE", "WHERE " + sWhereCase);
            }
            DataSet ds = _mdb.ds(sSQL);
            // A value of -1 marks that no row has been seen yet. The first row supplies the
            // reference currency and VAT mode that later rows are compared against.
            int liCurrency = -1;
            bool lbPriceWithNoVat = false;
            bool lAnswerYesTo1145 = false;
            bool lAsk_1145 = false;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (liCurrency == -1)
                {
                    liCurrency = Convert.ToInt32(dr["iCurrency"]);
                    lbPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                }
                else
                {
                    if (liCurrency != Convert.ToInt32(dr["iCurrency"]))
                    {
                        bAllSameCurrency = false;
                    }
                    if (lbPriceWithNoVat != Convert.ToBoolean(dr["bPriceWithNoVat"]))
                    {
                        bAllSame_PriceWithNoVat = false;
                    }
                }
                DateTime ldtStart = Convert.ToDateTime(dr["dtStart"]);
                // The question box is shown at most once per call, on the first row whose start
                // date is more than four days after today. Its outcome is kept in lAnswerYesTo1145
                // and applied to every later far-future row.
                if (!lAsk_1145)
                {
                    if (ldtStart > DateTime.Today.AddDays(4))
                    {
                        if (CMsg.Show(_Token, _mdb.Msg(1146, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            lAnswerYesTo1145 = true;
                        }
                        lAsk_1145 = true;
                    }
                }
                // Orders starting within four days of today are always included. Orders starting
                // later are included only when lAnswerYesTo1145 was set.
                if (((ldtStart > DateTime.Today.AddDays(4)) && lAnswerYesTo1145) || (ldtStart <= DateTime.Today.AddDays(4)))
                {
                    COrderKey oOrderKey = new COrderKey(Convert.ToInt16(dr["iItemId"]), Convert.ToInt32(dr["iOrderId"]));
                    lstOrderKeys.Add(oOrderKey);
                }
            }
            return lstOrderKeys;
        }

        /// <summary>
        /// Reads up to five exchange-rate text boxes, "tbcExchangeRate;0" to ";4", into
        /// _Params.lstExchangeRates. A missing, empty or unparsable box gives a rate of 1. Indexes
        /// 0 to 3 are used directly as currency codes, and index 4 maps to
        /// _Params.iCountryAdditionalCurrency.
        /// </summary>
        private void Fill_Params_LstExchangeRate()
        {
            try
            {

                HtmlElement oHtmlElement;
                decimal lcExchangeRate;
                for (int iElemId = 0; iElemId < 5; iElemId++)
                {
                    oHtmlElement = webBrowser1.Document.GetElementById("tbcExchangeRate;" + iElemId.ToString());

                    try
                    {
                        if (oHtmlElement == null || oHtmlElement.GetAttribute("value") == "")
                        {
                            lcExchangeRate = 1M;
                        }
                        else
                        {
                            oHtmlElement.GetAttribute("value");
                            lcExchangeRate = Convert.ToDecimal(oHtmlElement.GetAttribute("value"));
                        }
                    }
                    catch
                    {
                        lcExchangeRate = 1M;
                    }

                    int liCurrency = iElemId;
                    if (iElemId == 4)
                    {
                        liCurrency = _Params.iCountryAdditionalCurrency;
                    }

                    // Every index gets a rate, including the default of 1, so a cleared box resets
                    // that currency's rate.
                    _Params.lstExchangeRates.SetExchangeRate(Convert.ToInt16(liCurrency), lcExchangeRate);

                    // Writes the normalized value back to the box. A rate of 1 is shown as an
                    // empty box, and any other rate as its decimal text.
                    if (oHtmlElement != null)
                    {
                        oHtmlElement.SetAttribute("value", lcExchangeRate == 1 ? "" : lcExchangeRate.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                CLogger.LogErr("Fill_Params_LstExchangeRate", exc);
            }
        }

        /// <summary>
        /// Copies the exchange rates used on an invoice onto the related orders. With invoice lines
        /// present, included lines of base-document type 100 carry the order id. With no lines at
        /// all, each tender line is applied to _GGlobals.iOrderId. Any exception is logged and the
        /// rest of the work is dropped.
        /// </summary>
        private void Update_Order_cExchangeRate(BCInvoice Invoice)
        {
            try
            {
                // Record of the orders already written, kept as ";order-currency;" text. A pair
                // whose text already appears in it is not written again.
                string lsUpdatedOrders = ";";

                int liOrderId;
                short liCurrency;
                decimal lcExchangeRate;

                for (int iLine = 0; iLine < Invoice.lstInvoiceLines.Count; iLine++)
                {
                    CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[iLine];
                    // Only lines whose base document type casts to 100 carry an order id. Other
                    // lines get 0 and are skipped.
                    liOrderId = (oInvoiceLine.eTaxBaseDocType == (EZCommon.eTaxBaseDocType_t)100) ? (int)oInvoiceLine.iBaseDocId : 0;

                    if (oInvoiceLine.bInclude && liOrderId > 0)
                    {
                        liCurrency = oInvoiceLine.iCurrency;
                        lcExchangeRate = oInvoiceLine.cExchangeRate;

                        // A line priced in the country currency but carrying a rate other than 1
                        // takes its currency from the order's header row (iLineType = 0). If that
                        // lookup fails, it falls back to the country currency, which then skips
                        // the update below.
                        if (liCurrency == _Token.iCountryCurrency && oInvoiceLine.cExchangeRate != 1)
                        {
                            try
                            {
                                string lsSQL = "select iCurrency from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0";
                                lsSQL = string.Format(lsSQL, oInvoiceLine.iResItemId, liOrderId);
                                liCurrency = Convert.ToInt16(_mdb.ExecuteIntScalar(lsSQL));
                            }
                            catch
                            {
                                liCurrency = _Token.iCountryCurrency;
                            }
                        }

                        // Writes only for foreign currencies with a non-trivial rate. For example,
                        // currency 2 at rate 3.7 on order 15 is written once, and its key "15-2"
                        // is added to the record.
                        if (liCurrency != _Token.iCountryCurrency && lcExchangeRate != 1
                            && lsUpdatedOrders.IndexOf(liOrderId.ToString() + "-" + liCurrency.ToString()) < 0)
                        {
                            // With app mode 0 the local database is updated directly. In any other
                            // mode the service is called first, and the local copy is updated only
                            // when the service reports success, keeping the two in step.
                            if (_Token.eAppMode == 0)
                            {
                                _mdb.UpdateOrder_ExchangeRate(oInvoiceLine.iResItemId, liOrderId, liCurrency, lcExchangeRate);
                            }
                            else
                            {
                                bool lbStatus = _Service.UpdReservation_cExchangeRate(oInvoiceLine.iResItemId, liOrderId, liCurrency, lcExchangeRate);
                                // The service call and its result are logged through LogErr
                                // whether the call succeeded or not.
                                CLogger.LogErr(string.Format("UpdReservation_cExchangeRate iResItemId={0}, liCurrency={1}, lcExchangeRate={2}, bStatus = {3}", oInvoiceLine.iResItemId
                                    , liCurrency, lcExchangeRate, lbStatus));


                                if (lbStatus)
                                {
                                    _mdb.UpdateOrder_ExchangeRate(oInvoiceLine.iResItemId, liOrderId, liCurrency, lcExchangeRate);
                                }
                            }
                            lsUpdatedOrders += liOrderId.ToString() + "-" + liCurrency.ToString() + ";";
                        }
                    }
                }

                // This branch runs only when the invoice has no lines. It applies each tender
                // line's rate to the form's current order, without the duplicate check used for
                // invoice lines.
                if (Invoice.lstInvoiceLines.Count == 0)
                {
                    for (int iTenderLine = 0; iTenderLine < Invoice.lstTenderLines.Count; iTenderLine++)
                    {
                        CInvoiceTenderLine oTenderLine = Invoice.lstTenderLines[iTenderLine];

                        liCurrency = oTenderLine.iCurrency;
                        lcExchangeRate = oTenderLine.cExchangeRate;
                        liOrderId = _GGlobals.iOrderId;

                        if (liCurrency != _Token.iCountryCurrency && lcExchangeRate != 1)
                        {
                            if (_Token.eAppMode == 0)
                            {
                                _mdb.UpdateOrder_ExchangeRate(Invoice.iResItemId, liOrderId, liCurrency, lcExchangeRate);
                            }
                            else
                            {
                                bool lbStatus = _Service.UpdReservation_cExchangeRate(Invoice.iResItemId, _GGlobals.iOrderId, liCurrency, lcExchangeRate);
                                CLogger.LogErr(string.Format("UpdReservation_cExchangeRate_2 iResItemId={0}, liCurrency={1}, lcExchangeRate={2}, bStatus={3}", Invoice.iResItemId
                                    , liCurrency, lcExchangeRate, lbStatus));


                                if (lbStatus)
                                {
                                    _mdb.UpdateOrder_ExchangeRate(Invoice.iResItemId, liOrderId, liCurrency, lcExchangeRate);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CLogger.LogErr("Update_Order_cExchangeRate", exc);
            }
        }

        /// <summary>
        /// Resets the invoice to empty: clears both line lists, blanks every row of the lines
        /// table, and zeroes the running totals. Rows are walked by index while "chkYesno;N"
        /// exists. Each such row must also contain the description, currency, price, unit-price and
        /// discount elements, because those lookups are used without a null check.
        /// </summary>
        private void Clear()
        {
            _Invoice.lstInvoiceLines.Clear();
            _Invoice.lstTenderLines.Clear();

            HtmlElement oHtmlElement = webBrowser1.Document.GetElementById("chkYesno;0");
            int liCnt = 0;
            while (oHtmlElement != null)
            {
                oHtmlElement = webBrowser1.Document.GetElementById("chkYesno;" + liCnt.ToString());
                // Setting an attribute to an empty string is how the row's disabled and readonly
                // states are reset here, along with the grey background and red text styles.
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                oHtmlElement.SetAttribute("name", "");

                oHtmlElement = webBrowser1.Document.GetElementById("tbsDesc;" + liCnt.ToString());
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                oHtmlElement.Style = oHtmlElement.Style.Replace("#EFEDEA", "white");
                oHtmlElement.SetAttribute("value", "");

                oHtmlElement = webBrowser1.Document.GetElementById("ddliLinesCurrency;" + liCnt.ToString());
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                // The currency drop-down is reset to the country currency rather than left empty.
                oHtmlElement.SetAttribute("value", _Token.iCountryCurrency.ToString());

                oHtmlElement = webBrowser1.Document.GetElementById("tbcPrice;" + liCnt.ToString());
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                oHtmlElement.Style = oHtmlElement.Style.Replace("#EFEDEA", "white");
                oHtmlElement.Style = oHtmlElement.Style.Replace("red", "black");
                oHtmlElement.SetAttribute("value", "");

                oHtmlElement = webBrowser1.Document.GetElementById("tbcUnitPrice;" + liCnt.ToString());
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                oHtmlElement.Style = oHtmlElement.Style.Replace("#EFEDEA", "white");
                oHtmlElement.Style = oHtmlElement.Style.Replace("red", "black");
                oHtmlElement.SetAttribute("value", "");

                oHtmlElement = webBrowser1.Document.GetElementById("tbcDiscount;" + liCnt.ToString());
                oHtmlElement.SetAttribute("disabled", ""); oHtmlElement.SetAttribute("readonly", "");
                oHtmlElement.Style = oHtmlElement.Style.Replace("#EFEDEA", "white");
                oHtmlElement.Style = oHtmlElement.Style.Replace("red", "black");
                oHtmlElement.SetAttribute("value", "");

                oHtmlElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + liCnt.ToString());
                // Only the item drop-down is optional per row. NeedFill tells later code to
                // repopulate its options.
                if (oHtmlElement != null)
                {
                    oHtmlElement.SetAttribute("disabled", "");
                    oHtmlElement.SetAttribute("value", "0");
                    oHtmlElement.SetAttribute("NeedFill", true.ToString());
                }

                // Looks ahead to the next row's checkbox. When it is null the loop stops, so every
                // row from index 0 up to the first gap is cleared.
                oHtmlElement = webBrowser1.Document.GetElementById("chkYesno;" + (liCnt + 1).ToString());
                liCnt++;
            }

            oHtmlElement = webBrowser1.Document.GetElementById("lblRemark");
            if (oHtmlElement != null)
            {
                oHtmlElement.InnerText = "";
            }

            // The discount area's HTML is saved the first time only, before it is blanked, so
            // later calls do not overwrite the saved markup with an empty string. This element
            // must exist.
            oHtmlElement = webBrowser1.Document.GetElementById("DiscountArea");
            if (_DiscountArea == null)
            {
                _DiscountArea = oHtmlElement.InnerHtml;
            }
            oHtmlElement.InnerHtml = "";

            // Totals are zeroed here to match the emptied line lists, so later totals start from
            // nothing.
            _cPriceAfterDiscount = _cPriceBeforeDiscount = 0;

            _cTotal_PriceBeforeVat = 0;
            _cTotal_Vat = 0;
            _cTotal_PriceAfterVat = 0;
        }

        /// <summary>
        /// Shows the receipts area and adds one table row for each previous receipt in
        /// _lstPrevReciepts, doing nothing per row when the list is null or empty. Each row is
        /// pre-checked and labelled with the invoice id that the database returns for that
        /// receipt's internal key. It also shows the amount with two decimals and tags the print
        /// button with the item and key to print.
        /// </summary>
        private void Load_Gui_PrevReciepts()
        {
            string sSQL;
            string sType;

            HtmlElement oHtmlElement = webBrowser1.Document.GetElementById("InvoiceArea;1");
            string m_InnerHtml = oHtmlElement.InnerHtml;

            webBrowser1.Document.InvokeScript("Show", new[] { oHtmlElement.Id });
            for (int iCnt = 0; _lstPrevReciepts != null && iCnt < _lstPrevReciepts.Count; iCnt++)
            {
                tblReciepts_AddRow(iCnt);

                oHtmlElement = webBrowser1.Document.GetElementById("chkAdvance;" + iCnt.ToString());
                oHtmlElement.SetAttribute("checked", true.ToString());
                // Looks up the invoice number for the receipt under the current reservation item.
                // Rows with a null iAttribution count as 0 and are kept.
                sSQL = "select iInvoiceId from InvoiceHeader as IH where iResItemId = " + _GGlobals.iResItemId.ToString()
                            + " and iInvoiceInternalKey = "
                            + ((CPrevReciept)_lstPrevReciepts[iCnt]).iInvoiceInternalKey.ToString();
                sSQL += " and case when IH.iAttribution is null then 0 else IH.iAttribution end <> 3 /*3 - Coupon Company*/";
                sType = _mdb.ExecuteScaler(sSQL);
                // The label is a fixed prefix followed by the scalar result, which may be empty
                // when no invoice matches.
                sType = "קזז קבלה " + sType;
                oHtmlElement = webBrowser1.Document.GetElementById("lblReciept;" + iCnt.ToString());
                oHtmlElement.InnerText = sType;

                oHtmlElement = webBrowser1.Document.GetElementById("tbcAdvance;" + iCnt.ToString());
                oHtmlElement.SetAttribute("value", ((CPrevReciept)_lstPrevReciepts[iCnt]).cAmount.ToString("N2"));

                oHtmlElement = webBrowser1.Document.GetElementById("btPrintInvoice;" + iCnt.ToString());
                oHtmlElement.SetAttribute("iItemId", this._Token.GetItem(this._GGlobals.iResItemId).iInvoiceItemId.ToString());
                oHtmlElement.SetAttribute("iInvoiceInternalKey", ((CPrevReciept)_lstPrevReciepts[iCnt]).iInvoiceInternalKey.ToString());
            }
        }
        #endregion
        #region "GUI_Events"
        /// <summary>
        /// Type-ahead search for a client name, called from page script with the key's decimal
        /// character code. It does nothing once a client is chosen or for Enter (13). It rebuilds
        /// the name from the field's current value plus the key, then shows matching clients in
        /// "divLstUserNames" or hides that list.
        /// </summary>
        public void On_KeyPress(string sId, string sKeyKode)
        {
            DataSet ds = null;
            if (_GGlobals.iClientId > 0)
            {
                return;
            }
            if (sKeyKode == "13")
            {
                return;
            }
            HtmlElement oHtmlElement = webBrowser1.Document.GetElementById("tbsUserFullName");
            string lsName = oHtmlElement.GetAttribute("value");
            // sKeyKode must be a numeric character code, otherwise this conversion throws before
            // any search is done.
            char c = Convert.ToChar(Convert.ToInt32(sKeyKode));
            // Backspace (8) removes the last character from the value being searched. Any other
            // code appends its character.
            if (sKeyKode == "8")//BackSpce
            {
                if (lsName.Length > 0)
                {
                    lsName = lsName.Substring(0, lsName.Length - 1);
                }
            }
            else
            {
                lsName += Convert.ToChar(Convert.ToInt32(sKeyKode)).ToString();
            }

            // The client count is cached in _iClientsCount, where -1 means not yet loaded. A
            // failed count is stored as 0, which allows searching from the first character.
            if (_iClientsCount == -1)
            {
                string sgetClientsCount = string.Format("select count(iClientId) from Clients where iItemId = {0}"
                                                                             , _GGlobals.Item.iParentItemId);
                try
                {
                    _iClientsCount = _mdb.ExecuteIntScalar(sgetClientsCount);
                }
                catch
                {
                    _iClientsCount = 0;
                }
            }
            // Large client lists (over 10000) need at least four characters before a search runs.
            // Otherwise any non-empty text searches. An empty name leaves ds null, and the list is
            // hidden.
            if (lsName.Length > ((_iClientsCount > 10000) ? 3 : 0))
            {
                string sSQL;
                string[] larrNames = lsName.Split(' ');
                // One word uses the query's second section (index 1). Two or more words use the
                // third section (index 2) with the first two words only, and any further words are
                // ignored. Single quotes are doubled before being placed in the SQL text.
                if (larrNames.Length == 1)
                {
                    sSQL = _mdb.SQLQuery("ClientList_Like");
                    // Foreign items search the call-centre item's clients instead of their own.
                    sSQL = sSQL.Replace("@iItemId",
                                    _GGlobals.Item.bForeignItem ? _GGlobals.Item.iCallCntrItemId.ToString() :
                                              _GGlobals.Item.iItemId.ToString());
                    sSQL = sSQL.Split('~')[1];
                    sSQL = sSQL.Replace("@sName", lsName.Replace("'", "''"));
                }
                else
                {
                    string lsName1 = larrNames[0];
                    string lsName2 = larrNames[1];

                    sSQL = _mdb.SQLQuery("ClientList_Like");
                    sSQL = sSQL.Replace("@iItemId",
                                    _GGlobals.Item.bForeignItem ? _GGlobals.Item.iCallCntrItemId.ToString() :
                                              _GGlobals.Item.iItemId.ToString());
                    sSQL = sSQL.Split('~')[2];
                    sSQL = sSQL.Replace("@sName1", lsName1.Replace("'", "''"));
                    sSQL = sSQL.Replace("@sName2", lsName2.Replace("'", "''"));
                }
                ds = _mdb.ds(sSQL);
            }
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // The result set is turned into XML, run through the List_Small.xsl stylesheet for
                // the current language, and the HTML output is inserted into the page.
                string lsLang = ds.GetXml();
                System.IO.StringWriter sw = new System.IO.StringWriter(new StringBuilder());
                XmlDataDocument XmlDoc = new XmlDataDocument();
                XmlDoc.LoadXml(lsLang);
				var xslt = new System.Xml.Xsl.XslCompiledTransform();
				xslt.Load("" + XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List_Small.xsl"));
				xslt.Transform(XmlDoc, null, sw);

                string lsReservListHtml = sw.ToString();
                lsReservListHtml = lsReservListHtml.Replace("Images/", _Token.sImagesDir);
                // Button handlers in the generated HTML are redirected to window.external, so
                // clicks reach this form's bt_Click.
                lsReservListHtml = lsReservListHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
                // For languages other than Hebrew, left and right alignment are swapped through a
                // placeholder. align="left" becomes XXXleftXXX, right becomes left, and the
                // placeholder becomes right, so no value is swapped twice. The cancel image also
                // gets a per-language file name.
                if (_Token.eLang != eLang_t.HEB)
                {
                    lsReservListHtml = lsReservListHtml.Replace("align=\"left\"", "align=\"XXXleftXXX\"");
                    lsReservListHtml = lsReservListHtml.Replace("align=\"right\"", "align=\"left\"");
                    lsReservListHtml = lsReservListHtml.Replace("align=\"XXXleftXXX\"", "align=\"right\"");
                    lsReservListHtml = lsReservListHtml.Replace("btCancel.png", "btCancel_" + _Token.iLang.ToString() + ".png");
                }
                oHtmlElement = webBrowser1.Document.GetElementById("divLstUserNames");
                webBrowser1.Document.InvokeScript("Show", new[] { oHtmlElement.Id });
                oHtmlElement.InnerHtml = lsReservListHtml;
            }
            else
            {
                oHtmlElement = webBrowser1.Document.GetElementById("divLstUserNames");
                webBrowser1.Document.InvokeScript("Hide", new[] { oHtmlElement.Id });
            }
        }
        /// <summary>
        /// Handles key-down events from the page. For the name field, Backspace is forwarded to
        /// On_KeyPress, and Tab or Enter closes the suggestion list. In a card-number field
        /// ("tbs;5;row"), Enter with more than 20 characters is treated as magnetic-stripe data.
        /// Any other key in that field clears the stored stripe data.
        /// </summary>
        public void On_KeyDown(string sId, string sKeyKode)
        {
            HtmlElement oHtmlElement;
            // Ids are split on ';'. The card branches expect three parts, with the row index in
            // the third, and throw on shorter "tbs" ids.
            string[] lasId = sId.Split(Convert.ToChar(";"));
            if (lasId[0] == "tbsUserFullName")
            {
                if (sKeyKode == "8")//BackSpce
                {
                    On_KeyPress(sId, sKeyKode);
                    return;
                }

                if (sKeyKode == "9" || sKeyKode == "13")
                {
                    oHtmlElement = webBrowser1.Document.GetElementById("divLstUserNames");
                    webBrowser1.Document.InvokeScript("Hide", new[] { oHtmlElement.Id });
                    return;
                }
            }
            else if (lasId[0] == "tbs" && lasId[1] == "5" && sKeyKode == "13")
            {
                int iLine = Convert.ToInt32(lasId[2]);
                oHtmlElement = webBrowser1.Document.GetElementById(sId);
                string text = oHtmlElement.GetAttribute("value");
                if (text.Length > 20)
                {
                    // The raw stripe text is moved to the sCCNumber_ByMagneticReader attribute,
                    // and the visible value and CCNumber are cleared until a card number is known.
                    oHtmlElement.SetAttribute("value", "");
                    oHtmlElement.SetAttribute("CCNumber", "");
                    oHtmlElement.SetAttribute("sCCNumber_ByMagneticReader", text);
                    bool solveJob = false;
                    CCMagneticReader oCCMagneticReader = new CCMagneticReader(text);
                    // When the reader parses the track with its default separator and
                    // bIsraeliLocalIsracard is false, the card number and expiry are filled
                    // straight from the reader. The stored stripe text is replaced by the reader's
                    // sZCreditFormat, and no token request is made.
                    if (oCCMagneticReader.eTrackSaparator == eTrackSaparator_e.Default && !oCCMagneticReader.bIsraeliLocalIsracard)
                    {
                        string tsCardNo = oCCMagneticReader.sCardNo;
                        string tsCardExpr = oCCMagneticReader.sCardExpr;
                        int tiMonth = oCCMagneticReader.iMonth;
                        int tiYear = oCCMagneticReader.iYear;
                        text = oCCMagneticReader.sZCreditFormat;
                        oHtmlElement = webBrowser1.Document.GetElementById(sId);
                        oHtmlElement.SetAttribute("value", oCCMagneticReader.sCardNo);
                        oHtmlElement = webBrowser1.Document.GetElementById("tbs;6;" + iLine.ToString());
                        oHtmlElement.SetAttribute("value", tsCardExpr);
                        oHtmlElement = webBrowser1.Document.GetElementById("tbs;5;" + iLine.ToString());
                        oHtmlElement.SetAttribute("sCCNumber_ByMagneticReader", text);
                    }
                    else
                    {
                        CLogger.LogErr("sCCNumber_ByMagneticReader: Status NOT_OK");

                        // Otherwise a token is requested through CCreditCard, using terminal
                        // credentials read from parameters once per form while _sTermId is empty.
                        var oCCreditCard = new CCreditCard();

                        oCCreditCard.NeedToken = false;

                        if (_sTermId.Length == 0)
                        {
                            _sTermId = _mdb.GetParam(_Token.iItemId, "sEZCredit_TermId");
                            _sTermPwd = _mdb.GetParam(_Token.iItemId, "sEZCredit_TermPwd");
                            this._bPciSupport = (_mdb.GetParam(_Token.iItemId, "sEZCredit_PCISupport") == true.ToString());
                        }
                        oCCreditCard.sTermNo = _sTermId;
                        oCCreditCard.sTermPwd = _sTermPwd;
                        oCCreditCard.eActionType = eCC_ActionType_t.GetToken;
                        oCCreditCard.sCardNumber = "";
                        if (oCCMagneticReader.eTrackSaparator == eTrackSaparator_e.Default)
                        {
                            oCCreditCard.sCCNumber_ByMagneticReader = oCCMagneticReader.sZCreditFormat;
                        }
                        else
                        {
                            oCCreditCard.sCCNumber_ByMagneticReader = text;
                        }
                        // Expiry is taken from the two-digit pairs after the first '=': year, then
                        // month. For example "...=2709..." gives year "27" and month "09". If the
                        // text is too short, the catch leaves the values as they were.
                        int liSepPos = oCCreditCard.sCCNumber_ByMagneticReader.IndexOf("=");
                        if (liSepPos > 0)
                        {
                            try
                            {
                                oCCreditCard.sExpirationYear = oCCreditCard.sCCNumber_ByMagneticReader.Substring(liSepPos + 1, 2);
                                oCCreditCard.sExpirationMonth = oCCreditCard.sCCNumber_ByMagneticReader.Substring(liSepPos + 3, 2);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // With no '=' or no parsed values, expiry falls back to month "09" of
                            // next year, written as the last two digits of the year.
                            oCCreditCard.sExpirationYear = EZCommon.dt.Now().AddYears(1).Year.ToString().Substring(2);
                            oCCreditCard.sExpirationMonth = "09";
                        }
                        if (oCCreditCard.sExpirationYear == null || oCCreditCard.sExpirationMonth == null)
                        {
                            oCCreditCard.sExpirationYear = EZCommon.dt.Now().AddYears(1).Year.ToString().Substring(2);
                            oCCreditCard.sExpirationMonth = "09";
                        }
                        // The token request runs on a separate thread. This thread waits in 500 ms
                        // joins until it ends, so the method does not return before a status is
                        // available.
                        Thread MakePaymentThread;
                        MakePaymentThread = new Thread(new ThreadStart(oCCreditCard.MakePaymentThread));
                        MakePaymentThread.Name = "MakePaymentThread";
                        MakePaymentThread.Start();
                        do
                        {
                            solveJob = MakePaymentThread.Join(500);
                        } while (!solveJob);

                        string status = oCCreditCard.sStatus;
                        // Status "0" or "000" counts as success. The field then shows the
                        // formatted number, and CCNumber holds the full number returned.
                        if (status == "0" || status == "000")
                        {
                            oHtmlElement = webBrowser1.Document.GetElementById(sId);
                            oHtmlElement.SetAttribute("value", oCCreditCard.sFormatCardNumber);

                            string[] lasStr = sId.Split(';');
                            oHtmlElement.SetAttribute("CCNumber", oCCreditCard.sCardNumber);
                            // If the service returned an empty expiry, it is parsed again from the
                            // stripe text in the same year-then-month way as above.
                            if (oCCreditCard.sExpirationMonth.Length == 0 || oCCreditCard.sExpirationYear.Length == 0)
                            {
                                CLogger.LogErr("_sCCNumber_ByMagneticReader: expiration date missing");
                                liSepPos = oCCreditCard.sCCNumber_ByMagneticReader.IndexOf("=");
                                if (liSepPos > 0)
                                {
                                    try
                                    {
                                        oCCreditCard.sExpirationYear = oCCreditCard.sCCNumber_ByMagneticReader.Substring(liSepPos + 1, 2);
                                        oCCreditCard.sExpirationMonth = oCCreditCard.sCCNumber_ByMagneticReader.Substring(liSepPos + 3, 2);
                                    }
                                    catch
                                    {
                                    }
                                }

                            }
                            else
                            {
                                CLogger.LogErr("sCCNumber_ByMagneticReader: sExpirationMonth Year:" + oCCreditCard.sExpirationMonth + " , " + oCCreditCard.sExpirationYear);
                            }
                            oHtmlElement = webBrowser1.Document.GetElementById("tbs;6;" + iLine.ToString());
                            // Expiry is written into "tbs;6;row" as MM/YY, with any slash stripped
                            // from the year part first.
                            oHtmlElement.SetAttribute("value", oCCreditCard.sExpirationMonth + "/" + oCCreditCard.sExpirationYear.Replace("/", ""));
                        }
                        else
                        {
                            CLogger.LogErr("sCCNumber_ByMagneticReader: check Failed!");
                        }
                    }
                }
            }
            else if (lasId[0] == "tbs" && lasId[1] == "5")
            {
                oHtmlElement = webBrowser1.Document.GetElementById(sId);
                string text = oHtmlElement.GetAttribute("value");
                oHtmlElement.SetAttribute("sCCNumber_ByMagneticReader", "");
            }
        }
        /// <summary>
        /// Shorthand for a barcode key with no second entity id.
        /// </summary>
        private string GetsBarcodeKey(short iItemId, eBarcodeEntityType_t eBarcodeEntityType, int iEntityId)
        {
            return GetsBarcodeKey(iItemId, eBarcodeEntityType, iEntityId, 0);
        }
        /// <summary>
        /// Builds "item~type~entity", plus "~entity2" only when entity2 is positive. For example
        /// item 3, a type whose numeric value is 1, entity 12 and entity2 5 give "3~1~12~5". With
        /// entity2 0 the same values give "3~1~12".
        /// </summary>
        private string GetsBarcodeKey(short iItemId, eBarcodeEntityType_t eBarcodeEntityType, int iEntityId, int iEntityId2)
        {
            string lsBarcodeKey = iItemId.ToString() + "~" + ((int)eBarcodeEntityType).ToString()
                                + "~" + iEntityId.ToString();
            if (iEntityId2 > 0)
            {
                lsBarcodeKey += "~" + iEntityId2.ToString();
            }
            return lsBarcodeKey;
        }
        /// <summary>
        /// Fills _aItemsList and _lstItemsList with selectable items, all sharing one list of
        /// objects. These come from visible sub-items with quantity, the same sub-items per named
        /// room (keyed with the room id), extras with their price, and coupons with their value. A
        /// positive iItemId restricts each query to that item. The list is then sorted by
        /// description and the first item drop-down gets a placeholder option.
        /// </summary>
        private void LoadBarcodeList(short iItemId)
        {
            _aItemsList = new ArrayList();
            _lstItemsList = new List<CSimpleItem>();
            CSimpleItem oSimpleItem;

            string sSQL = "";
            sSQL = "SELECT iItemId, iSubItemId, sName FROM SubItems";
            if (iItemId > 0)
            {
                sSQL += " WHERE iQty > 0 and iItemId = " + iItemId.ToString();
            }
            else
            {
                sSQL += " WHERE iQty > 0";
            }
            sSQL += " AND case when bHide is null then 0 else bHide end = 0";

            DataSet ds = _mdb.ds(sSQL);

            for (int iRow = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && iRow < ds.Tables[0].Rows.Count; iRow++)
            {
                // Plain sub-items and per-room entries share the Room entity type. They differ
                // only by the extra room id in the key, so their keys stay distinct.
                oSimpleItem = new CSimpleItem(GetsBarcodeKey(Convert.ToInt16(ds.Tables[0].Rows[iRow]["iItemId"]), eBarcodeEntityType_t.Room, Convert.ToInt32(ds.Tables[0].Rows[iRow]["iSubItemId"])), ds.Tables[0].Rows[iRow]["sName"].ToString());
                _aItemsList.Add(oSimpleItem);
                _lstItemsList.Add(oSimpleItem);
            }

            sSQL = "SELECT SI.iItemId, SI.iSubItemId, SI.sName, RN.sRoomName, RN.iRoomId FROM SubItems as SI inner join tblSIRoomsNames RN on SI.iItemId = RN.iItemId and SI.iSubItemId = RN.iSubItemId";
            if (iItemId > 0)
            {
                sSQL += " WHERE SI.iQty > 0 and SI.iItemId = " + iItemId.ToString();
            }
            else
            {
                sSQL += " WHERE SI.iQty > 0";
            }
            sSQL += " AND case when SI.bHide is null then 0 else SI.bHide end = 0";

            ds = _mdb.ds(sSQL);

            for (int iRow = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && iRow < ds.Tables[0].Rows.Count; iRow++)
            {
                oSimpleItem = new CSimpleItem(GetsBarcodeKey(Convert.ToInt16(ds.Tables[0].Rows[iRow]["iItemId"]), eBarcodeEntityType_t.Room, Convert.ToInt32(ds.Tables[0].Rows[iRow]["iSubItemId"])
                                        , Convert.ToInt32(ds.Tables[0].Rows[iRow]["iRoomId"])), ds.Tables[0].Rows[iRow]["sName"].ToString() +
                                        " - " + ds.Tables[0].Rows[iRow]["sRoomName"].ToString());
                _aItemsList.Add(oSimpleItem);
                _lstItemsList.Add(oSimpleItem);
            }
            //Extras

            sSQL = "SELECT iItemId, iExtraId, sDesc, cPrice FROM ItemExtrasPriceList";
            if (iItemId > 0)
            {
                sSQL += " WHERE bActive = 1 AND iItemId = " + iItemId.ToString();
            }

            ds = _mdb.ds(sSQL);

            for (int iRow = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && iRow < ds.Tables[0].Rows.Count; iRow++)
            {
                oSimpleItem = new CSimpleItem(GetsBarcodeKey(Convert.ToInt16(ds.Tables[0].Rows[iRow]["iItemId"]), eBarcodeEntityType_t.Extra, Convert.ToInt32(ds.Tables[0].Rows[iRow]["iExtraId"])), ds.Tables[0].Rows[iRow]["sDesc"].ToString());
                // A price that cannot be converted, such as a database null, leaves the item's
                // unit price at its default.
                try
                {
                    oSimpleItem.cUnitPrice = Convert.ToDecimal(ds.Tables[0].Rows[iRow]["cPrice"]);
                }
                catch
                {
                }
                _aItemsList.Add(oSimpleItem);
                _lstItemsList.Add(oSimpleItem);
            }
            //Coupons
            sSQL = "SELECT iItemId, iCouponId, sDesc, cCouponValue FROM CouponTypes where bActive=1";
            if (iItemId > 0)
            {
                // With an item filter, coupons of the parent item (for slave items) or of the
                // current item are also included alongside the requested item's coupons.
                sSQL += " and (iItemId = " + (_GGlobals.Item.bSlave ? _GGlobals.Item.iParentItemId : _GGlobals.Item.iItemId).ToString() + " or iItemId = " + iItemId.ToString() + ")";
            }

            ds = _mdb.ds(sSQL);

            for (int iRow = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && iRow < ds.Tables[0].Rows.Count; iRow++)
            {
                oSimpleItem = new CSimpleItem(GetsBarcodeKey(Convert.ToInt16(ds.Tables[0].Rows[iRow]["iItemId"]), eBarcodeEntityType_t.Coupon, Convert.ToInt32(ds.Tables[0].Rows[iRow]["iCouponId"])), ds.Tables[0].Rows[iRow]["sDesc"].ToString());
                try
                {
                    oSimpleItem.cUnitPrice = Convert.ToDecimal(ds.Tables[0].Rows[iRow]["cCouponValue"]);
                }
                catch
                {
                }
                _aItemsList.Add(oSimpleItem);
                _lstItemsList.Add(oSimpleItem);
            }

            // After sorting, the ArrayList is rebuilt from the sorted list so both collections
            // keep the same order.
            SortItemsList(ref _lstItemsList);
            _aItemsList.Clear();
            foreach (CSimpleItem oaSimpleItem in _lstItemsList)
            {
                _aItemsList.Add(oaSimpleItem);
            }

            // Only drop-down ";0" gets the "select item" option with value 0. NeedFill tells later
            // code to populate the options, and the value 0 selects the placeholder.
            HtmlElement oHtmlElement = webBrowser1.Document.GetElementById("ddliItemInternalKey;0");
            webBrowser1.Document.InvokeScript("AddOption", new string[]
                                {  oHtmlElement.Id.ToString()
                                   , _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("item", _Token.eLang)
                                   , "0"
                                });
            oHtmlElement.SetAttribute("NeedFill", true.ToString());
            oHtmlElement.SetAttribute("value", "0");
        }
        /// <summary>
        /// Sorts in place by sDesc, using string.CompareTo, which compares with the current
        /// culture.
        /// </summary>
        private void SortItemsList(ref List<CSimpleItem> lstItemsList)
        {
            lstItemsList.Sort(delegate (CSimpleItem x, CSimpleItem y) {
                return x.sDesc.CompareTo(y.sDesc);
            });
        }
        #endregion
        #endregion
    }
}
