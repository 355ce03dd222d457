/*
 * Fills the invoice form's embedded HTML page and its invoice objects from existing documents: one
 * stored service invoice, a list of coupons, or a list of delivery notes. Each loader first calls
 * LoadNewLine(0) and clears _Invoice.lstInvoiceLines, then calls LoadNewLine with the next row
 * index for every source line and writes that line's values into the page elements whose ids end
 * in ";" plus the index, locking most of them. The service-invoice and delivery loaders also build
 * one CInvoiceLine per source row into _Invoice.lstInvoiceLines, while the coupon loader writes
 * its values onto the FrmGui.Lines row objects. When _bForceBarcode is set, each row's item
 * dropdown is filled and fixed to a "~"-joined item key. Every loader ends with one call to OnBlur
 * for "tbcPrice;0" after all rows are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Linq;

using EZBrain.Coupon;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using GarveZo.MyClasses;
using EZResMgr;
using EzModel.Data.Entity;

namespace GarveZo
{
    public partial class frmInvoice : System.Windows.Forms.Form, EZBrain.Invoice.InvoiceUser 
    {
        #region users
        /// <summary>
        /// Reads the service invoice header for iItemId and iInvoiceInternalKey to set the
        /// VAT-included dropdown, remark, discount area, attribution and order id, then copies each
        /// of its lines into a locked form row and into _Invoice.lstInvoiceLines. The header query
        /// must return a row, since Rows[0] throws when it returns none.
        /// </summary>
        private void LoadInvoiceReciept_BasedOnServiceInvoice(short iItemId, int iInvoiceInternalKey)
        {//manual based on service invoice, reservation is null
            String sql;
            int iInvoiceLine = -1;
            HtmlElement el;
            decimal cAmount;
            int iInvoiceId;
            DataSet ds;
            DataRow dr;
            short iCurrency = 0;
            decimal cExchangeRate = 1;
            decimal cVat;
            decimal cDiscount = 0;
            decimal cLineDiscount = 0;
            decimal cPrice = 0;
            
            cVat = 0;
            int iInvoiceType;
            int i;

            // The nested CASE falls back to IH.iItemId when iResItemId is null or 0, so null gives
            // iItemId and 7 gives 7. The other nullable columns come back as 0, so the Convert
            // calls below never see DBNull.
            sql = "select case case when IH.iResItemId is null then 0 else IH.iResItemId end when 0 then IH.iItemId else IH.iResItemId end as iResItemId, iInvoiceType, iInvoiceId, case when cDiscount is null then 0 else cDiscount end as cDiscount, case when bPriceWithNoVat is null then 0 else bPriceWithNoVat end as bPriceWithNoVat";
            sql += " , case when IH.iAttribution is null then 0 else  IH.iAttribution end as iAttribution";
            sql += " , case when IH.iOrderId is null then 0 else  IH.iOrderId end as iOrderId";
            // The header is looked up under the invoice item id of iItemId, and the lines query
            // further down uses the same invoice item id.
            sql += " from InvoiceHeader as IH where iItemId = " + _Token.GetItem(iItemId).iInvoiceItemId + " and iInvoiceInternalKey = " + iInvoiceInternalKey;
            ds = _mdb.ds(sql);
            dr = ds.Tables[0].Rows[0];

            iInvoiceType = Convert.ToInt32(dr["iInvoiceType"]);
            iInvoiceId = Convert.ToInt32(dr["iInvoiceId"]);
            // The discount goes through its string form, so Convert.ToDecimal parses it with the
            // current culture.
            cDiscount = Convert.ToDecimal(dr["cDiscount"].ToString());
            bool bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
            // Attribution and order id go into the shared _Params and _GGlobals objects rather
            // than locals, so they stay set after this method returns.
            _Params.eAttribution = (eAttribution_t)Convert.ToInt16(dr["iAttribution"]);
            _GGlobals.iOrderId = Convert.ToInt32(dr["iOrderId"]);

            // set bPriceWithNoVat
            el = webBrowser1.Document.GetElementById("ddlVatIncluded");
            // The dropdown gets "1" when the source invoice's prices excluded VAT and "0"
            // otherwise.
            if (bPriceWithNoVat)
                el.SetAttribute("value", "1");
            else
                el.SetAttribute("value", "0");


            // remark
            string sText = _Token.Dictionary.Translate("Based On", (eLang_t)(int)_Client.iLang) + " "+ _Token.Dictionary.Translate("ServiceInvoice", (eLang_t)(int)_Client.iLang) + " "+ _Token.Dictionary.Translate("No.", (eLang_t)(int)_Client.iLang) + " "+ iInvoiceId;
            // The remark is built from translated parts in the client's language, giving text such
            // as "Based On ServiceInvoice No. 1234" for invoice id 1234.
            webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", sText);

            // The discount area is shown only for a positive header discount. tbcDiscount is
            // looked up only after the area's markup has been set from _DiscountArea, and its
            // value is then locked.
            if (cDiscount > 0)
            {
                webBrowser1.Document.InvokeScript("Show", new string[] { "DiscountArea" });
                el = webBrowser1.Document.GetElementById("DiscountArea");
                el.InnerHtml = _DiscountArea;
                el = webBrowser1.Document.GetElementById("tbcDiscount");
                el.SetAttribute("value", cDiscount.ToString());
                el.SetAttribute("disabled", "disabled");
            }




            // load lines to invoice object
            LoadNewLine(0);
            // Clearing the list keeps lines from any earlier load out of this invoice;
            // LoadNewLine(0) has already reset the first form row.
            _Invoice.lstInvoiceLines.Clear();
            // Each line column falls back when null: iRefType to 1, the ids and keys to 0, and
            // currency, exchange rate and VAT to the header's values. For example, a null IL.cVat
            // with IH.cVat 17 yields 17.
            sql = " SELECT IH.iResItemId, case when IL.iRefType is null then 1 else IL.iRefType end as iRefType, case when IL.iRefId is null then 0 else IL.iRefId end as iRefId, case when IL.iItemInternalKey is null then 0 else IL.iItemInternalKey end as iItemInternalKey, case when IL.iRefRoomId is null then 0 else IL.iRefRoomId end as iRefRoomId, IL.cAmount, case when IL.iBaseDocType is null then 0 else IL.iBaseDocType end as iBaseDocType, case when IL.iBaseDocId is null then 0 else IL.iBaseDocId end as iBaseDocId, case when IL.iCurrency is null then IH.iCurrency else IL.iCurrency end as iCurrency,case when IL.cExchangeRate is null then IH.cExchangeRate else IL.cExchangeRate end as cExchangeRate, case when IL.cVat is null then IH.cVat else IL.cVat end as cVat";
            sql += ", IL.sDesc, IL.iQty, IL.cUnitPrice, IL.cDiscount";
            sql += " FROM InvoiceHeader AS IH inner join InvoiceLines AS IL ON IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey";
            sql += " WHERE IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iInvoiceInternalKey";

            // The placeholders are replaced as plain text, so both keys end up as literal numbers
            // in the SQL.
            sql = sql.Replace("@iItemId", _Token.GetItem(iItemId).iInvoiceItemId.ToString());
            sql = sql.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
            ds = _mdb.ds(sql);
            // The extra tests stop the loop at once for a null DataSet, a DataSet with no tables,
            // or an empty table, so no rows or invoice lines are added.
            for (i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                // iInvoiceLine starts at -1, so the pre-increment puts the first query row in form
                // row 0, the next in row 1, and so on in query order.
                LoadNewLine(++iInvoiceLine);
                CGui_InvLine line = FrmGui.Lines[iInvoiceLine];
                if (_bForceBarcode)
                {
                    string sBarcode;
                    // The key is resItem~refType~internalKey, with ~room added only for a positive
                    // room id. Values 5, 1, 12, 3 give "5~1~12~3", and room 0 gives "5~1~12".
                    if (Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]) > 0)
                        sBarcode = ds.Tables[0].Rows[i]["iResItemId"] + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]) + "~" + Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]) ;
                    else
                        sBarcode = ds.Tables[0].Rows[i]["iResItemId"] + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                    el = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iInvoiceLine);
                    if (el != null)
                    {
                        // A dropdown marked NeedFill gets only the _aItemsList entries whose
                        // barcode equals this row's key, added through the page script AddOption.
                        if (el.GetAttribute("NeedFill") == true.ToString())
                        {
                            for (int k = 0; k < _aItemsList.Count; k++)
                            {
                                if (((CSimpleItem)_aItemsList[k]).sBarcode == sBarcode)
                                    webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, ((CSimpleItem)_aItemsList[k]).sDesc, ((CSimpleItem)_aItemsList[k]).sBarcode });
                            }
                        }

                        el.SetAttribute("value", sBarcode);

                        // An empty value after the assignment means no option matched. For refType
                        // 2 the extra's description is then read from ItemExtrasPriceList under
                        // _Token.iItemId, added as an option, and the value is set again.
                        if (el.GetAttribute("value") == "" && (Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) == 2))
                        {
                            int iExtraId = Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                            sql = string.Format("SELECT sDesc FROM ItemExtrasPriceList WHERE iItemId = {0} and iExtraId = {1}", _Token.iItemId, iExtraId);
                            string sDesc = _mdb.ExecuteScaler(sql);
                            webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, sDesc, sBarcode });
                            el.SetAttribute("value", sBarcode);

                        }

                        // The dropdown is locked after the key is set, so the row's item cannot be
                        // changed.
                        el.SetAttribute("disabled", "disabled");

                    }
                }
                iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                cExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i]["cExchangeRate"].ToString());
                cVat = Convert.ToDecimal(ds.Tables[0].Rows[i]["cVat"].ToString());
                // A null or non-numeric quantity makes the conversion throw, and the row falls
                // back to quantity 1.
                try { line.iQty = Convert.ToInt16(ds.Tables[0].Rows[i]["iQty"]); }
                catch { line.iQty = 1; }
                // For a client flagged bNoVat, a line that carries VAT has its include checkbox
                // renamed to "bExtra".
                if (_Client.bNoVat == true && cVat > 0)
                    webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine).SetAttribute("name", "bExtra");
                // For a foreign currency, the line's currency dropdown and that currency's
                // exchange rate box are set and locked. The rate box id uses the currency code,
                // not the row index, so every line in the same currency writes to the same box.
                if (iCurrency != _Token.iCountryCurrency)
                {
                    el = webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iInvoiceLine);
                    el.SetAttribute("value", iCurrency.ToString());
                    el.SetAttribute("disabled", "disabled");
                    el = webBrowser1.Document.GetElementById("tbcExchangeRate;" + iCurrency);
                    el.SetAttribute("value", cExchangeRate.ToString());
                    el.SetAttribute("disabled", "disabled");
                }

                string sLineDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                cAmount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount"].ToString());

                try { cPrice = Convert.ToDecimal(ds.Tables[0].Rows[i]["cUnitPrice"]); }
                catch { }
                // A null line discount makes the conversion throw and is taken as 0.
                try { cLineDiscount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cDiscount"]); }
                catch { cLineDiscount = 0; }

                // Every copied line is ticked as included and locked in that state.
                webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine).SetAttribute("checked", "checked");
                webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine).SetAttribute("disabled", "disabled");

                el = webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine);
                el.SetAttribute("value", sLineDesc);
                // Lines with a positive iRefId and refType 1 or 2 get ";IsFromReservation" added
                // to the description box's name. The IndexOf test adds it only once, so a name "x"
                // becomes "x;IsFromReservation".
                if (Convert.ToInt32(ds.Tables[0].Rows[i]["iRefId"]) > 0)
                {
                    if ((Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) == 1 || Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) == 2))
                    {
                        string s = el.GetAttribute("name");
                        if (s.IndexOf("IsFromReservation") == -1)
                            s += ";IsFromReservation";
                        el.SetAttribute("name", s);
                    }
                }


                webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iInvoiceLine).SetAttribute("disabled", "disabled");
                line.cPrice = cAmount;
                line.cDiscount = cLineDiscount;
                // cUnitPrice is copied from cCalaculatedUnitPrice only after cPrice and cDiscount
                // hold this row's values.
                line.cUnitPrice = line.cCalaculatedUnitPrice;
                el = webBrowser1.Document.GetElementById("chkNoVat;" + iInvoiceLine);
                // The no-VAT box is ticked when the line's VAT is zero or less and cleared
                // otherwise.
                el.SetAttribute("checked", (cVat > 0 ? "" : "checked"));
                line.cPrice = cAmount;
                line.cDiscount = cLineDiscount;
                line.cUnitPrice = line.cCalaculatedUnitPrice;

                webBrowser1.Document.GetElementById("chkNoVat;" + iInvoiceLine).SetAttribute("disabled", "disabled");


                // Description and price become read-only and shaded, so the copied text and amount
                // cannot be edited.
                webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine).SetAttribute("ReadOnly", "ReadOnly");
                webBrowser1.Document.GetElementById("tbcPrice;" + iInvoiceLine).SetAttribute("ReadOnly", "ReadOnly");
                webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine).Style += ";background-color:#EFEDEA";
                webBrowser1.Document.GetElementById("tbcPrice;" + iInvoiceLine).Style += ";background-color:#EFEDEA;color:red";





                // save invoice lines
                CInvoiceLine invLine = new CInvoiceLine();
                invLine.iResItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResItemId"]);
                invLine.sDesc = sLineDesc;
                invLine.cPrice = cAmount;
                invLine.bIsReservationLine = false;
                invLine.iLineId = -1;
                invLine.bInclude = true;
                invLine.eTaxBaseDocType = (eTaxBaseDocType_t)Convert.ToInt16(ds.Tables[0].Rows[i]["iBaseDocType"]);
                invLine.iBaseDocId = Convert.ToInt32(ds.Tables[0].Rows[i]["iBaseDocId"]);
                invLine.eTaxDealType = (eTaxDealType_t)1; //coupons and packages are fixed priced in all lines.
                invLine.eRefType = (eRefType_t)Convert.ToInt16(ds.Tables[0].Rows[i]["iRefType"]);
                invLine.iRefId = Convert.ToInt32(ds.Tables[0].Rows[i]["iRefId"]);
                invLine.iRefRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]);
                invLine.iItemInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                invLine.iCurrency = iCurrency;
                invLine.cExchangeRate = cExchangeRate;
                invLine.cVat = cVat;

                // The GUI row gets the same base document, reference and deal type values as the
                // invoice line, so both objects agree.
                line.eTaxBaseDocType = invLine.eTaxBaseDocType;
                line.iBaseDocId = invLine.iBaseDocId;
                line.eRefType = invLine.eRefType;
                line.eTaxDealType = invLine.eTaxDealType;
                line.iRefId = invLine.iRefId;
                line.iRefId2 = invLine.iRefId2;
                line.iRefRoomId = invLine.iRefRoomId;

                _Invoice.lstInvoiceLines.Add(invLine);



            }
            // The scan keeps the last non-zero base document type. If every line has 0, or there
            // are no lines, _bIsManualInvoice is set to true; otherwise it keeps whatever value it
            // already had.
            eTaxBaseDocType_t eTaxBaseDocType = 0;
            for (i = 0; i < _Invoice.lstInvoiceLines.Count; i++)
            {
                CInvoiceLine oLine = _Invoice.lstInvoiceLines[i];
                if (oLine.eTaxBaseDocType != 0)
                    eTaxBaseDocType = oLine.eTaxBaseDocType;
            }
            if (eTaxBaseDocType == 0) _bIsManualInvoice = true;
            // OnBlur runs once for row 0's price box after all rows are written, not once per row.
            OnBlur("tbcPrice;0", "");
        }

        /// <summary>
        /// Builds one form row per CCouponInvoiceLine in _lstCouponsForInvoice and writes its
        /// values onto the FrmGui.Lines objects. _Invoice.lstInvoiceLines is cleared and nothing is
        /// added to it here. One extra row is then appended after the coupons.
        /// </summary>
        private void LoadInvoice_ByCouponList()
        {
            int iInvoiceLine = -1;
            HtmlElement el;

            short iCur = 0;
            decimal exchangeRate = 1;
            decimal cVat = 0;

            LoadNewLine(0);
            _Invoice.lstInvoiceLines.Clear();
            for (int i = 0; i < _lstCouponsForInvoice.Count; i++)
            {
                LoadNewLine(++iInvoiceLine);

                // Lines[i] is the same row as iInvoiceLine: both start at 0 on the first pass and
                // rise by one each time.
                CGui_InvLine line = FrmGui.Lines[i];

                CCouponInvoiceLine co = (CCouponInvoiceLine)_lstCouponsForInvoice[i];
                if (_bForceBarcode)
                {
                    String skey;
                    skey = GetsBarcodeKey(co.iCouponItemId, eBarcodeEntityType_t.Coupon, (int)co.iCouponId);
                    // This key is built from the reservation's item, sub-item and room, with
                    // entity type Res for iCouponType 1 and ResRoom for any other type. It is the
                    // key used for the dropdown and for sItemInternalKey.
                    skey = GetsBarcodeKey(co.iItemId, co.iCouponType==1?eBarcodeEntityType_t.Res:eBarcodeEntityType_t.ResRoom, co.iSubItemId, (int)co.iRoomId);
                    el = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iInvoiceLine);
                    if (el != null)
                    {
                        if (el.GetAttribute("NeedFill") == true.ToString())
                        {
                            for (int k = 0; k < _aItemsList.Count; k++)
                            {
                                if (((CSimpleItem)_aItemsList[k]).sBarcode == skey)
                                    webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, ((CSimpleItem)_aItemsList[k]).sDesc, ((CSimpleItem)_aItemsList[k]).sBarcode });
                            }
                        }
                        el.SetAttribute("value", skey);
                        el.SetAttribute("disabled", "disabled");
                    }
                    // The key is also kept on the row object, so it is stored there as well as in
                    // the page's dropdown.
                    line.sItemInternalKey = skey;
                    
                }

                // Every coupon row uses the country currency at rate 1, with VAT from
                // _Params.cVat.
                iCur = _Token.iCountryCurrency;
                exchangeRate = 1;
                cVat = _Params.cVat;
                line.iCurrency = iCur;

                if (iCur != _Token.iCountryCurrency)
                {
                    el = webBrowser1.Document.GetElementById("tbcExchangeRate;" + iCur);
                    el.SetAttribute("value", exchangeRate.ToString());
                    el.SetAttribute("disabled", "disabled");
                }


                string sDesc = "";
                // Gives text such as "Coupon: C123 Reservation: 45". When the coupon's item
                // differs from its invoice item, the item id is added first, as in "7-45".
                sDesc = _Token.Dictionary.Translate("Coupon", _Token.eLang) + ": " + co.sCouponNumber;
                sDesc = sDesc + " " + _Token.Dictionary.Translate("Reservation", _Token.eLang) + ": ";
                if (co.iItemId != _Token.GetItem(co.iItemId).iInvoiceItemId)
                    sDesc = sDesc + co.iItemId + "-";
                sDesc = sDesc + co.iBaseDocId;


                //add name and id of client
                if (_Params.bShowClientNameOnCouponList || _Params.bShowClientIDOnCouponList)
                {
                    CClient cli = null;
                    int iClientId = 0;
                    try
                    {
                        iClientId = _mdb.ExecuteIntScalar(string.Format("select iClientId from Orders where iItemId={0} and iOrderId = {1} and iLineType = 0", co.iItemId, co.iBaseDocId));
                    }
                    catch { }
                    if (iClientId > 0)
                    {
                        cli = new CClient(_mdb);
                        // The client is filled under the parent item of the coupon's item, not
                        // under the item itself.
                        cli.Fill(_DBInterface, _Token.GetItem(co.iItemId).iParentItemId, iClientId);
                        if (_Params.bShowClientNameOnCouponList)
                            sDesc = sDesc + ". " + cli.sFullName;
                        // The ID is added only when it is non-empty, so a client with no ID gets
                        // no trailing ". " part.
                        if (_Params.bShowClientIDOnCouponList && cli.sID.Length > 0)
                            sDesc = sDesc + ". " + cli.sID;
                    }
                }
                line.sDesc = sDesc;
                line.cPrice = co.cValue;
                line.bActive = true;
                // bNoVat follows the single _Params.cVat value, so it is the same for every coupon
                // row.
                line.bNoVat = cVat <= 0;
                line.iQty = (short)co.iQty;
                // The unit price is the coupon value divided by its quantity, so 300 over 3 gives
                // 100. A quantity of 0 throws DivideByZeroException.
                line.cUnitPrice = line.cPrice / (decimal)line.iQty;
                line.cDiscount = 0;
                line.eTaxBaseDocType = co.eBaseDocType;
                line.iBaseDocId = co.iBaseDocId;
                line.eTaxDealType = (eTaxDealType_t)1; //coupons and packages are fixed priced in all lines.
                // A coupon type of 1 maps to Res and any other type to ResRoom. The table line id
                // becomes iRefId and the coupon id becomes iRefId2.
                line.eRefType = co.iCouponType == 1 ? eRefType_t.Res : eRefType_t.ResRoom;
                line.iRefId = co.iTblLineId;
                line.iRefRoomId = co.iRoomId;
                line.iItemInternalKey = co.iSubItemId;
                line.eInvLineType = eInvLineType_t.PreCoupon;
                line.iRefId2 = co.iCouponId;
            }

            //add on more line for not exists..
            LoadNewLine(++iInvoiceLine);
            try
            {
                el = webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine);
                el.SetAttribute("checked", "checked");
            }
            catch { }
            OnBlur("tbcPrice;0", "");
        }

        /// <summary>
        /// Copies the lines of each delivery note in _lstDelivery into one invoice and links every
        /// line to its delivery's order id. Any exception leaves the form partly filled and shows
        /// its message.
        /// </summary>
        public void LoadInvoice_By_DeliveryList()
        {
            int iInvoiceLine = -1;
            HtmlElement el;
            decimal cAmount;
            int iInvoiceInternalKey;
            DataSet ds1;
            DataRow dr, dr1;
            short iCurrency = 0;
            decimal cExchangeRate = 1;
            decimal cVat = 0;

            // Any exception in the loop below ends the whole load at the catch at the end.
            try
            {
                //fill to first line with questions and clients details
                LoadNewLine(0);

                _Invoice.lstInvoiceLines.Clear();
                for (int j = 0; j < _lstDelivery.Count; j++)
                {
                    // Header and lines are read under _GGlobals.Item.iInvoiceItemId for each
                    // delivery's internal key.
                    iInvoiceInternalKey = ((CInvoice)_lstDelivery[j]).iInvoiceInternalKey;
                    dr = _mdb.ds(string.Format("select * from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", _GGlobals.Item.iInvoiceItemId, iInvoiceInternalKey)).Tables[0].Rows[0];
                    ds1 = _mdb.ds(string.Format("select * from InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1}", _GGlobals.Item.iInvoiceItemId, iInvoiceInternalKey));
                    if (_lstDelivery.Count == 1) //the remark is prepared in the client frm, only if it is exactly one delivery
                    {
                        string sDesc;
                        sDesc = _Token.Dictionary.Translate("Delivery", _eClientLang) + " " + dr["iInvoiceId"].ToString();
                        webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", sDesc);
                    }

                    // iInvoiceLine is not reset between deliveries, so rows are numbered across
                    // all of them: deliveries of 2 and 3 lines fill rows 0 to 4.
                    for (int i = 0; i < ds1.Tables[0].Rows.Count; i++)
                    {
                        dr1 = ds1.Tables[0].Rows[i];

                        LoadNewLine(++iInvoiceLine);
                        if (_bForceBarcode)
                        {
                            string sBarcode;
                            short iRoomCode = 0;
                            // A null room id makes Convert.ToInt16 throw, and the catch leaves
                            // iRoomCode at 0, so no room part is added.
                            try
                            {
                                iRoomCode = Convert.ToInt16(dr1["iRefRoomId"]);
                            }
                            catch { }
                            // The raw column values are joined with "~", and a null column turns
                            // into an empty part, so a null iRefType gives "5~~12".
                            sBarcode = dr1["iItemId"] + "~" + dr1["iRefType"] + "~" + dr1["iItemInternalKey"] + (iRoomCode > 0 ? "~" + iRoomCode : "");
                            el = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iInvoiceLine);
                            if (el != null)
                            {
                                if (el.GetAttribute("NeedFill") == true.ToString())
                                {
                                    for (int k = 0; k < _aItemsList.Count; k++)
                                    {
                                        if (((CSimpleItem)_aItemsList[k]).sBarcode == sBarcode)
                                            webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, ((CSimpleItem)_aItemsList[k]).sDesc, ((CSimpleItem)_aItemsList[k]).sBarcode });
                                    }
                                }
                                el.SetAttribute("value", sBarcode);
                                el.SetAttribute("disabled", "disabled");
                            }
                        }
                        // Currency, exchange rate and VAT must be non-null here, because DBNull
                        // makes these conversions throw and ends the load.
                        iCurrency = Convert.ToInt16(dr1["iCurrency"]);
                        cExchangeRate = Convert.ToDecimal(dr1["cExchangeRate"]);
                        cVat = Convert.ToDecimal(dr1["cVat"]);
                        if (iCurrency != _Token.iCountryCurrency)
                        {
                            el = webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iInvoiceLine);
                            el.SetAttribute("value", iCurrency.ToString());
                            el.SetAttribute("disabled", "disabled");
                            el = webBrowser1.Document.GetElementById("tbcExchangeRate;" + iCurrency);
                            el.SetAttribute("value", cExchangeRate.ToString());
                            el.SetAttribute("disabled", "disabled");
                        }


                        string sDesc = dr1["sDesc"].ToString();
                        // With more than one delivery, each description gets a prefix, as in
                        // "Delivery 17 - Widget". With a single delivery, the remark carries that
                        // number instead.
                        if (_lstDelivery.Count > 1)
                            sDesc = _Token.Dictionary.Translate("Delivery", _eClientLang) + " " + dr["iInvoiceId"].ToString() + " - " + sDesc;

                        cAmount = Convert.ToDecimal(dr1["cAmount"]);

                        webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine).SetAttribute("checked", "checked");
                        webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine).SetAttribute("disabled", "");
                        el = webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine);
                        el.SetAttribute("value", sDesc);
                        webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iInvoiceLine).SetAttribute("disabled", "disabled");
                        el = webBrowser1.Document.GetElementById("chkNoVat;" + iInvoiceLine);
                        el.SetAttribute("checked", (cVat > 0 ? "" : "checked"));
                        webBrowser1.Document.GetElementById("chkNoVat;" + iInvoiceLine).SetAttribute("disabled", "disabled");
                        el = webBrowser1.Document.GetElementById("tbcPrice;" + iInvoiceLine);
                        // "N2" shows the amount with two decimals and the current culture's group
                        // separator.
                        el.SetAttribute("value", cAmount.ToString("N2"));
                        el.SetAttribute("disabled", "disabled");
                        // sets the quantity from the db
                        el = webBrowser1.Document.GetElementById("tbiQty;" + iInvoiceLine);
                        el.SetAttribute("value", Convert.ToInt32(dr1["iQty"]).ToString());
                        el.SetAttribute("disabled", "disabled");
                        el = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iInvoiceLine);
                        // The displayed unit price is amount over quantity, so 150 over 4 shows
                        // 37.50. A quantity of 0 throws DivideByZeroException, which the outer
                        // catch reports.
                        el.SetAttribute("value", (cAmount / (decimal)Convert.ToInt32(dr1["iQty"])).ToString("N2"));
                        el.SetAttribute("disabled", "disabled");
                        el = webBrowser1.Document.GetElementById("tbcDiscount;" + iInvoiceLine);
                        el.SetAttribute("disabled", "disabled");



                        webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine).SetAttribute("ReadOnly", "ReadOnly");
                        webBrowser1.Document.GetElementById("tbcPrice;" + iInvoiceLine).SetAttribute("ReadOnly", "ReadOnly");
                        webBrowser1.Document.GetElementById("tbsDesc;" + iInvoiceLine).Style += ";background-color:#EFEDEA";

                        // save invoice lines
                        CInvoiceLine invLine = new CInvoiceLine();
                        invLine.iResItemId = Convert.ToInt16(dr1["iResItemId"]);
                        invLine.sDesc = sDesc;
                        invLine.cPrice = cAmount;
                        // sets the quantity
                        invLine.iQty = Convert.ToInt16(dr1["iQty"]);
                        // The stored unit price uses the same division without rounding, so it
                        // holds 37.5 while the page shows 37.50.
                        invLine.cUnitPrice = invLine.cPrice / (decimal)invLine.iQty;

                        invLine.bIsReservationLine = false;
                        invLine.iLineId = -1;
                        invLine.bInclude = true;
                        // Every line of a delivery gets base type Invoice and that delivery
                        // header's iOrderId.
                        invLine.eTaxBaseDocType = eTaxBaseDocType_t.Invoice;
                        invLine.iBaseDocId = Convert.ToInt32(dr["iOrderId"]);
                        invLine.eTaxDealType = (eTaxDealType_t)1; //coupons and packages are fixed priced in all lines.
                        invLine.eRefType = (eRefType_t)Convert.ToInt32(dr1["iRefType"]);
                        invLine.iRefId = Convert.ToInt32(dr1["iRefId"]);
                        // Here a null room id is checked explicitly and becomes 0 instead of
                        // throwing.
                        invLine.iRefRoomId = dr1["iRefRoomId"] == DBNull.Value ? (short)0 : Convert.ToInt16(dr1["iRefRoomId"]);
                        invLine.iItemInternalKey = Convert.ToInt32(dr1["iItemInternalKey"]);
                        invLine.iCurrency = iCurrency;
                        invLine.cExchangeRate = cExchangeRate;
                        invLine.cVat = cVat;

                        _Invoice.lstInvoiceLines.Add(invLine);
                    }


                }
                // last blank line
                try
                {
                    // No new row is added here: the last loaded row's checkbox is ticked. With no
                    // lines at all the id is "chkYesno;-1", the lookup finds nothing, and the
                    // resulting exception is swallowed.
                    el = webBrowser1.Document.GetElementById("chkYesno;" + iInvoiceLine);
                    el.SetAttribute("checked", "checked");
                }
                catch { }
                OnBlur("tbcPrice;0", "");
            }
            catch (Exception ex) { EZMiscForms.CMsg.Show(_Token, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        #endregion users
    }
}
