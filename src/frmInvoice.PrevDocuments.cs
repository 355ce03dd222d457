/*
 * Loads an order's earlier payment and credit documents into the invoice form, using the data
 * access object _mdb and the embedded web page webBrowser1. Load_Prev_Invoices and
 * Load_Prev_Reciepts_as_Invoices both fill in the named query "PrevInvoices", split it on '~' and
 * pick one section. Each result row then passes a chain of count checks against InvoiceJoin,
 * InvoiceHeader, Reservations and Adds. A row that survives gets a new form line, numbered by the
 * shared iLineCounter, with a price that offsets the order. Load_Prev_Reciepts gathers unlinked
 * receipts and their tender totals into _lstPrevReciepts for the older screen, and
 * tblReciepts_AddRow builds or wires the HTML controls for one row of the receipts table.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.CodeDom;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using EZCommon;
using EZBrain;
using EZResMgr;
using EZBrain.Invoice;
using GarveZo.MyClasses;
using EZdb;
using EZMisc;
using EZMiscForms;



namespace GarveZo
{
    public partial class frmInvoice : System.Windows.Forms.Form, EZBrain.Invoice.InvoiceUser
    {


        /// <summary>
        /// Adds one form line for each earlier document of the order that passes the filters below.
        /// A credit invoice keeps its amount and every other type is negated. The line is filled
        /// through the CGui_InvLine object at FrmGui.Lines[iLineCounter], not by writing page
        /// elements directly.
        /// </summary>
        private void Load_Prev_Invoices(ref BCInvoice _Invoice, COrderKey OrderKey, bool bClientGroupByInvoice)
        {
            // _ItemParam.iInvoiceItemId is the item id used in all InvoiceJoin and InvoiceHeader
            // lookups. OrderKey.iItemId is used for the named query and for the Reservations and
            // Adds checks.
            CItem _ItemParam = _Token.GetItem(OrderKey.iItemId);

            string sql = _mdb.SQLQuery("PrevInvoices");

            // Placeholders are replaced as plain text, so every occurrence of each placeholder
            // gets the integer digits.
            sql = sql.Replace("@iOrderId", OrderKey.iOrderId.ToString());
            sql = sql.Replace("@iItemId", OrderKey.iItemId.ToString());

            if (_iReservationsLineId > 0)
            {
                sql = sql.Replace("/*OneRoomOnly", "");
                sql = sql.Replace("OneRoomOnly*/", "");
                sql = sql.Replace("@iReservationsLineId", _iReservationsLineId.ToString());
            }

            // The query text holds several statements separated by '~'. Section 0 is the normal
            // query and section 1 is used when barcodes are forced. If the text has fewer sections
            // than the index chosen, the array access throws.
            string[] split_sql = sql.Split(Convert.ToChar("~"));

            if (!_bForceBarcode)
            {
                sql = split_sql[0];
            }
            else
            {
                sql = split_sql[1];
            }

            // The loop condition checks ds and its first table on every pass, so a null or empty
            // result simply adds no lines.
            System.Data.DataSet ds = _mdb.ds(sql);
            int iInvoiceInternalKey;
            int iInvoiceType;

            decimal cAmount;
            short iCurrency;
            decimal cVat;

            bool bAppend;


            for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {

                // Each column read falls back to 0 when conversion fails, for example on DBNull.
                try
                {
                    iInvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceInternalKey"]);
                }
                catch
                {
                    iInvoiceInternalKey = 0;
                }

                try
                {
                    iInvoiceType = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceType"]);
                }
                catch
                {
                    iInvoiceType = 0;
                }


                // Rows whose cVat converts to 100 are skipped entirely. Convert.ToInt32 rounds, so
                // 99.6 also becomes 100 and is skipped. If the value cannot be converted, the row
                // continues.
                try
                {
                    if (Convert.ToInt32(ds.Tables[0].Rows[i]["cVat"]) == 100) continue;
                }
                catch
                {
                }

                // zeroAmount is set only on the type 3 path, and only when bAppend is already
                // false. It bypasses the credit checks below, and the row is still dropped.
                bool zeroAmount = false;
                // A type 3 document is kept only when no active InvoiceJoin line lists it as the
                // joined document (iInvInternalKey).
                if (iInvoiceType == 3){
                    sql = "select count(iInvInternalKey) from InvoiceJoin as IJ where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iInvInternalKey = " + iInvoiceInternalKey.ToString();
                    bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                    if (!bAppend) zeroAmount = true;
                }else{
                    // For every other type, this counts the active join lines of this document
                    // whose base document has an InvoiceHeader type of 3 or lower. The document
                    // stays appendable only when that count is 0.
                    int nonCredit = 0;
                    sql = "select iBaseInvInternalKey from InvoiceJoin as IJ where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iInvInternalKey = " + iInvoiceInternalKey.ToString();
                    foreach(DataRow row in _mdb.ds(sql).Tables[0].Rows){
                        int iBaseInvInternalKey = Convert.ToInt32(row["iBaseInvInternalKey"]);
                        sql = String.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",_ItemParam.iInvoiceItemId,iBaseInvInternalKey);
                        if(_mdb.ExecuteIntScalar(sql) <= 3){
                            nonCredit++;
                        }
                    }
                    bAppend = nonCredit == 0;
                } 
                if (!zeroAmount){
                    // An appendable document is dropped if any credit invoice names it as its base
                    // in InvoiceJoin.
                    if (bAppend)
                    {
                        sql = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and IJ.iBaseInvInternalKey = " + iInvoiceInternalKey.ToString()
                            + " and IH.iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.CreditInvoice).ToString();
                        bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                    }
                    else
                    {
                        // A document linked to a base can come back when that base was credited.
                        // Example: document 50 is joined to base 40, and a credit invoice exists
                        // on 40, so bAppend becomes true. Document 50 is then kept only if no
                        // credit invoice is based on 50 itself. With several bases, only the
                        // highest key is checked.
                        sql = "select max(iBaseInvInternalKey) from InvoiceJoin as IJ where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iInvInternalKey = " + iInvoiceInternalKey.ToString();
                        int iBaseInvInternalKey = _mdb.ExecuteIntScalar(sql);

                        sql = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and IJ.iBaseInvInternalKey = " + iBaseInvInternalKey.ToString()
                             + " and IH.iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.CreditInvoice).ToString(); ;

                        if (Convert.ToInt32(_mdb.ExecuteScaler(sql)) > 0)
                        {
                            bAppend = true;
                        }

                        if (bAppend)
                        {
                            sql = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and IJ.iBaseInvInternalKey = " + iInvoiceInternalKey.ToString()
                            + " and IH.iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.CreditInvoice).ToString();
                            bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                        }

                    }
                }

                //int-fix for duplicate lines.
                if (bAppend)
                {
                    short iRefType;
                    try
                    {
                        iRefType = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefType"]);
                    }
                    catch
                    {
                        iRefType = 0;
                    }
                    int iRefId;
                    try
                    {
                        iRefId = Convert.ToInt32(ds.Tables[0].Rows[i]["iRefId"]);
                    }
                    catch
                    {
                        iRefId = 0;
                    }

                    if (iRefType == 1) sql = "select count(iLineId) from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineId = @iLineId and iLineStatus = 1";
                    else if (iRefType == 2) sql = "select count(iLineId) from Adds where iItemId = @iItemId and iOrderId = @iOrderId and iLineId = @iLineId and iLineStatus = 1";

                    // The line id comes from iRefId, which falls back to 0 when that column cannot
                    // be read.
                    sql = sql.Replace("@iItemId", OrderKey.iItemId.ToString());
                    sql = sql.Replace("@iLineId", iRefId.ToString());
                    sql = sql.Replace("@iOrderId", OrderKey.iOrderId.ToString());

                    bAppend = _mdb.ExecuteIntScalar(sql) == 0;
                }


                if (bAppend)
                {
                    try
                    {
                        // The amount goes through ToString before ToDecimal, so it is parsed with
                        // the current culture. A failure gives 0.
                        cAmount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount1"].ToString());
                    }
                    catch
                    {
                        cAmount = decimal.Zero;
                    }

                    try
                    {
                        iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                    }
                    catch
                    {
                        iCurrency = 0;
                    }
                    try
                    {
                        cVat = Convert.ToDecimal(ds.Tables[0].Rows[i]["cVat"].ToString());
                    }
                    catch
                    {
                        cVat = decimal.Zero;
                    }

                    // If the page's ddlVatIncluded value ("1" or not) differs from the row's
                    // bPriceWithNoVat, the amount is converted by (1 + cVat/100). Example: 117
                    // with cVat 17, flag false and page "1" gives 117 / 1.17 = 100. Flag true with
                    // any other page value gives 100 * 1.17 = 117. Any exception, such as a
                    // missing element or DBNull, leaves the amount unconverted.
                    bool bThisVatIncluded = false;



                    try
                    {
                        HtmlElement doc_elem = webBrowser1.Document.GetElementById("ddlVatIncluded");
                        bool invoice_vatincluded = doc_elem.GetAttribute("value") == "1";
                        bThisVatIncluded = Convert.ToBoolean(ds.Tables[0].Rows[i]["bPriceWithNoVat"]);
                        if (invoice_vatincluded != bThisVatIncluded)
                        {
                            if (!bThisVatIncluded)
                            {
                                cAmount = cAmount / (decimal.One + cVat / new decimal(100));
                            }
                            else
                            {
                                cAmount = cAmount * (decimal.One + cVat / new decimal(100));
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The counter is raised before LoadNewLine is called. The raised value
                        // then indexes FrmGui.Lines and the element ids below, so these steps must
                        // stay in this order. The finally block is empty, so an exception from
                        // LoadNewLine propagates after the counter has already moved.
                        this.iLineCounter++;
                        LoadNewLine(this.iLineCounter + 1);
                    }
                    finally
                    {
                    }

                    // The line object is taken from the same counter value that was just raised.
                    CGui_InvLine _CGui_InvLine = FrmGui.Lines[iLineCounter];

                    int iInvoiceId;
                    try
                    {
                        iInvoiceId = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceId"]);
                    }
                    catch
                    {
                        iInvoiceId = 0;
                    }

                    eInvoiceType_t eInvoiceType;
                    try
                    {
                        eInvoiceType = (eInvoiceType_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceType"]);
                    }
                    catch
                    {
                        eInvoiceType = (eInvoiceType_t)0;
                    }

  

                    string sDesc;
                    // The description depends on the document type: type 0, a credit invoice, or
                    // anything else. Hebrew clients get a fixed Hebrew literal, and other
                    // languages get a translated dictionary key. In both cases the document's
                    // iInvoiceId is appended, for example "... 56".
                    if (eInvoiceType == 0)
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "שולם - חשבונית " + iInvoiceId.ToString();
                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Paid - by invoice", _eClientLang) + " " + iInvoiceId.ToString();
                        }

                        // Only type 0 documents get the order prefix when grouping by invoice. For
                        // order 1234 this is the literal, then "1234 - ", then the description.
                        if (bClientGroupByInvoice == true)
                            sDesc = "הזמנה " + OrderKey.iOrderId + " - " + sDesc;


                    }
                    else if (eInvoiceType == eInvoiceType_t.CreditInvoice)
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "זיכוי - חשבונית זיכוי " + iInvoiceId.ToString();
                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Credit - invoice credit", _eClientLang) + " " + iInvoiceId.ToString();
                        }
                    }
                        
                    else
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "שולם - חשבונית מס קבלה " + iInvoiceId.ToString();
                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Paid - by invoice reciept", _eClientLang) + " " + iInvoiceId.ToString();
                        }

                    }

                    _CGui_InvLine.sDesc = sDesc;

                    _CGui_InvLine.bActive = true;
                    // The source document's internal key is stored on the line, so the line stays
                    // tied to the row it came from.
                    _CGui_InvLine.iInvoiceInternalKey = iInvoiceInternalKey;

                    // Price and unit price are equal because quantity is 1 and discount is 0. A
                    // payment of 100 becomes -100 and lowers the total, while a credit stays at
                    // +100.
                    if (eInvoiceType == eInvoiceType_t.CreditInvoice)
                    {
                        _CGui_InvLine.cPrice = _CGui_InvLine.cUnitPrice = cAmount;
                    }
                    else
                    {
                        _CGui_InvLine.cPrice = _CGui_InvLine.cUnitPrice = decimal.MinusOne * cAmount;
                    }

                    _CGui_InvLine.iCurrency = iCurrency;
                    // The no-VAT flag is set only when cVat is exactly zero, which includes the
                    // case where reading cVat failed.
                    _CGui_InvLine.bNoVat = cVat == decimal.Zero;

                    _CGui_InvLine.iQty = 1;

                    _CGui_InvLine.cDiscount = decimal.Zero;

                    // The barcode is iResItemId~iRefType~iItemInternalKey, with ~iRefRoomId added
                    // when the room id is positive. Example: 2~1~345~7. These reads are not
                    // guarded, so a DBNull in any of these columns throws.
                    if (_bForceBarcode)
                    {
                        string barcode;
                        if (Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]) > 0)
                        {
                            barcode = ds.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                                Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]) + "~" + Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]);
                        }
                        else
                        {
                            barcode = ds.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                                Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                        }

                        // The item dropdown for this line is found by id "ddliItemInternalKey;"
                        // plus the counter.
                        HtmlElement eState = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLineCounter.ToString());

                        if (eState != null)
                        {
                            // While the dropdown is flagged NeedFill ("True"), the page script
                            // AddOption adds every _aItemsList entry whose sBarcode equals this
                            // barcode, passing the element id, the text and the value.
                            if (eState.GetAttribute("NeedFill") == true.ToString())
                            {
                                for (int Ind = 0; Ind < _aItemsList.Count; Ind++)
                                {
                                    if (((CSimpleItem)_aItemsList[Ind]).sBarcode == barcode)
                                    {
                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { eState.Id.ToString(), ((CSimpleItem)_aItemsList[Ind]).sDesc, ((CSimpleItem)_aItemsList[Ind]).sBarcode });
                                    }
                                }

                            }

                            // If the browser reports an empty value after the set, no option
                            // matched. An option is then added with the barcode as both text and
                            // value, and the value is set again. The dropdown is then disabled and
                            // its NeedFill flag is cleared so it is not filled again.
                            eState.SetAttribute("value", barcode);
                            if (eState.GetAttribute("value") == "")
                            {
                                webBrowser1.Document.InvokeScript("AddOption", new string[] { eState.Id.ToString(), barcode, barcode });
                                eState.SetAttribute("value", barcode);
                            }
                            eState.SetAttribute("disabled", "disabled");
                            eState.SetAttribute("NeedFill", false.ToString());
                        }


                        // These fields tie the line to the order as its base document and mark it
                        // as a prepaid line.
                        _CGui_InvLine.sItemInternalKey = barcode;
                        _CGui_InvLine.iResItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResItemId"]);

                        _CGui_InvLine.eTaxBaseDocType = eTaxBaseDocType_t.Order;
                        _CGui_InvLine.iBaseDocId = OrderKey.iOrderId;
                        _CGui_InvLine.eTaxDealType = eTaxDealType_t.International;

                        _CGui_InvLine.eInvLineType = eInvLineType_t.PrePaid;


                    }

                }
            }
        }


        /// <summary>
        /// Loading previous "Reciepts", as regular "Invoices" where the user need to select each "Reciept" that he wants to
        /// transform to an Invoice in the new Hotel Interface
        /// Old Pms interface will not support this, only the new one.
        /// </summary>
        /// <param name="_Invoice"></param>
        /// <param name="OrderKey"></param>
        /// <param name="bClientGroupByInvoice"></param>
        private void Load_Prev_Reciepts_as_Invoices(ref BCInvoice _Invoice, COrderKey OrderKey, bool bClientGroupByInvoice)
        {
            // Uses the same named query and the same placeholder handling as Load_Prev_Invoices.
            CItem _ItemParam = _Token.GetItem(OrderKey.iItemId);

            string sql = _mdb.SQLQuery("PrevInvoices");

            sql = sql.Replace("@iOrderId", OrderKey.iOrderId.ToString());
            sql = sql.Replace("@iItemId", OrderKey.iItemId.ToString());

            if (_iReservationsLineId > 0)
            {
                sql = sql.Replace("/*OneRoomOnly", "");
                sql = sql.Replace("OneRoomOnly*/", "");
                sql = sql.Replace("@iReservationsLineId", _iReservationsLineId.ToString());
            }
            string[] split_sql = sql.Split(Convert.ToChar("~"));

            // Both branches pick section 3, so _bForceBarcode does not change the query in this
            // method.
            if (!_bForceBarcode)
            {
                sql = split_sql[3];
            }
            else
            {
                sql = split_sql[3];
            }

            System.Data.DataSet ds = _mdb.ds(sql);
            int iInvoiceInternalKey;

            decimal cAmount;
            short iCurrency;
            decimal cVat;

            bool bAppend;


            // The guarded loop adds nothing when the result is null or empty.
            for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                try
                {
                    iInvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceInternalKey"]);
                }
                catch
                {
                    iInvoiceInternalKey = 0;
                }
                {
                    // A document is kept only when no active InvoiceJoin line lists it as the
                    // joined document.
                    sql = "select count(iInvInternalKey) from InvoiceJoin as IJ where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iInvInternalKey = " + iInvoiceInternalKey.ToString();
                    bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                }

                if (bAppend)
                {

                    // A document is dropped when any credit invoice names it as its base.
                    sql = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and IJ.iBaseInvInternalKey = " + iInvoiceInternalKey.ToString()
                        + " and IH.iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.CreditInvoice).ToString();
                    bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                }

                if (bAppend)
                {
                    // A document is also dropped when a receipt with a negative cAmount names it
                    // as its base.
                    sql = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _ItemParam.iInvoiceItemId.ToString() + " and IJ.iBaseInvInternalKey = " + iInvoiceInternalKey.ToString()
                        + " and IH.iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.Reciept).ToString() + " and IH.cAmount < 0"; ;
                    bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                }

                //int-fix for duplicate lines.
                if (bAppend)
                {
                    short iRefType;
                    try
                    {
                        iRefType = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefType"]);
                    }
                    catch
                    {
                        iRefType = 0;
                    }
                    int iRefId;
                    try
                    {
                        iRefId = Convert.ToInt32(ds.Tables[0].Rows[i]["iRefId"]);
                    }
                    catch
                    {
                        iRefId = 0;
                    }

                    // Unlike Load_Prev_Invoices, these checks do not filter by order. An active
                    // Reservations or Adds line with this id anywhere under the item drops the
                    // row.
                    if (iRefType == 1) sql = "select count(iLineId) from Reservations where iItemId = @iItemId and iLineId = @iLineId and iLineStatus = 1";
                    else if (iRefType == 2) sql = "select count(iLineId) from Adds where iItemId = @iItemId and iLineId = @iLineId and iLineStatus = 1";

                    sql = sql.Replace("@iItemId", OrderKey.iItemId.ToString());
                    sql = sql.Replace("@iLineId", iRefId.ToString());

                    bAppend = _mdb.ExecuteIntScalar(sql) == 0;
                }


                //Load the Details of that Invoice Reciept(as a reciept, and not as usual invoice recieprt)
                if (bAppend)
                {
                    try
                    {
                        // The amount, currency, VAT, id and type reads all fall back to zero
                        // values when conversion fails.
                        cAmount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount1"].ToString());
                    }
                    catch
                    {
                        cAmount = decimal.Zero;
                    }

                    try
                    {
                        iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                    }
                    catch
                    {
                        iCurrency = 0;
                    }
                    try
                    {
                        cVat = Convert.ToDecimal(ds.Tables[0].Rows[i]["cVat"].ToString());
                    }
                    catch
                    {
                        cVat = decimal.Zero;
                    }

                    int iInvoiceId;
                    try
                    {
                        iInvoiceId = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceId"]);
                    }
                    catch
                    {
                        iInvoiceId = 0;
                    }

                    eInvoiceType_t eInvoiceType;
                    try
                    {
                        eInvoiceType = (eInvoiceType_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceType"]);
                    }
                    catch
                    {
                        eInvoiceType = (eInvoiceType_t)0;
                    }

                    try
                    {
                        // The counter is raised before LoadNewLine, and the new value builds every
                        // element id below ("name;" plus the counter).
                        this.iLineCounter++;
                        LoadNewLine(this.iLineCounter + 1);
                    }
                    finally
                    {
                    }

                    string sDesc;
                    // Receipts, credit invoices and all other types get different descriptions,
                    // and only receipts get the order prefix when grouping by invoice.
                    // GetElementById returns null for an id that is not in the page, and the
                    // SetAttribute calls below would then throw.
                    if (eInvoiceType == eInvoiceType_t.Reciept)
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "שולם - קבלה " + iInvoiceId.ToString();

                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Paid - by Reciept", _eClientLang) + " " + iInvoiceId.ToString();

                        }

                        if (bClientGroupByInvoice == true)
                            sDesc = "הזמנה " + OrderKey.iOrderId + " - " + sDesc;


                    }
                    else if (eInvoiceType == eInvoiceType_t.CreditInvoice)
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "זיכוי - חשבונית זיכוי " + iInvoiceId.ToString();
                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Credit - invoice credit", _eClientLang) + " " + iInvoiceId.ToString();
                        }
                    }
                    else
                    {
                        if (_eClientLang == eLang_t.Hebrew)
                        {
                            sDesc = "שולם - חשבונית מס קבלה " + iInvoiceId.ToString();
                        }
                        else
                        {
                            sDesc = _Token.Dictionary.Translate("Paid - by invoice reciept", _eClientLang) + " " + iInvoiceId.ToString();

                        }

                    }

                    // The line's checkbox is checked, enabled, and named with the document's
                    // internal key, so the key can be read back from the page.
                    HtmlElement doc_elem = webBrowser1.Document.GetElementById("chkYesno;" + iLineCounter.ToString());
                    doc_elem.SetAttribute("checked", "checked");
                    doc_elem.SetAttribute("name", iInvoiceInternalKey.ToString());
                    doc_elem.SetAttribute("disabled","");


                    webBrowser1.Document.GetElementById("tbsDesc;" + iLineCounter.ToString()).SetAttribute("value", sDesc);

                    // The price text uses format N2 in the current culture, with the same sign
                    // rule as Load_Prev_Invoices. Example: an amount of 1234.5 on a receipt shows
                    // as -1,234.50 under an en-US culture.
                    if (eInvoiceType == eInvoiceType_t.CreditInvoice)
                    {
                        webBrowser1.Document.GetElementById("tbcPrice;" + iLineCounter.ToString()).SetAttribute("value", cAmount.ToString("N2"));
                    }
                    else
                    {
                        webBrowser1.Document.GetElementById("tbcPrice;" + iLineCounter.ToString()).SetAttribute("value", (decimal.MinusOne * cAmount).ToString("N2"));
                    }
                    webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iLineCounter.ToString()).SetAttribute("value", iCurrency.ToString());
                    doc_elem = webBrowser1.Document.GetElementById("chkNoVat;" + iLineCounter.ToString());
                    // The no-VAT checkbox reflects whether cVat is exactly zero and is then
                    // locked.
                    if (cVat == decimal.Zero)
                    {
                        doc_elem.SetAttribute("checked", "checked");
                    }
                    else
                    {
                        doc_elem.SetAttribute("checked", "");
                    }
                    doc_elem.SetAttribute("disabled", "disabled");

                    // Description and price are made read-only and shaded, so the loaded amount
                    // cannot be edited on the page.
                    webBrowser1.Document.GetElementById("tbsDesc;" + iLineCounter.ToString()).SetAttribute("ReadOnly", "ReadOnly");
                    webBrowser1.Document.GetElementById("tbcPrice;" + iLineCounter.ToString()).SetAttribute("ReadOnly", "ReadOnly");

                    webBrowser1.Document.GetElementById("tbsDesc;" + iLineCounter.ToString()).Style += ";background-color:#EFEDEA";
                    webBrowser1.Document.GetElementById("tbcPrice;" + iLineCounter.ToString()).Style += ";background-color:#EFEDEA;color:red";


                    webBrowser1.Document.GetElementById("ddliLinesCurrency;" + iLineCounter.ToString()).SetAttribute("disabled", "disabled");

                    // The barcode is built the same way as in Load_Prev_Invoices. Here it is only
                    // set on the dropdown, with no option filling and no empty-value retry.
                    if (_bForceBarcode)
                    {
                        string barcode;
                        if (Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]) > 0)
                        {
                            barcode = ds.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                                Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]) + "~" + Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]);
                        }
                        else
                        {
                            barcode = ds.Tables[0].Rows[i]["iResItemId"].ToString() + "~" +
                                Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]) + "~" + Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                        }
                        HtmlElement doc_element = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLineCounter.ToString());
                        if (doc_element != null)
                        {
                            doc_element.SetAttribute("value", barcode);
                            doc_element.SetAttribute("disabled", "disabled");
                        }
                  
                    }








                    // This also adds a matching line to the business invoice. Its price follows
                    // the same sign rule as the displayed price above. iLineId -1
                    // marks it as a line that is not a reservation line.
                    CInvoiceLine _BrainInvLine = new CInvoiceLine();

                    // This conversion is not guarded, so a DBNull iResItemId throws at this point.
                    _BrainInvLine.iResItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResItemId"]);
                    _BrainInvLine.sDesc = sDesc;
                    _BrainInvLine.cPrice = eInvoiceType == eInvoiceType_t.CreditInvoice ? cAmount : decimal.MinusOne * cAmount;
                    _BrainInvLine.iCurrency = iCurrency;
                    _BrainInvLine.bIsReservationLine = false;
                    _BrainInvLine.iLineId = -1;
                    _BrainInvLine.bInclude = true;

                    _BrainInvLine.eTaxBaseDocType = eTaxBaseDocType_t.Order;
                    _BrainInvLine.iBaseDocId = OrderKey.iOrderId;
                    _BrainInvLine.eTaxDealType = eTaxDealType_t.International;
                    
                    // In barcode mode, the business line is marked as a room reference with the
                    // row's room and item key. These reads are also unguarded.
                    if (_bForceBarcode)
                    {
                        _BrainInvLine.eRefType = eRefType_t.Room;
                        _BrainInvLine.iRefRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefRoomId"]);
                        _BrainInvLine.iItemInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iItemInternalKey"]);
                    }

                    ((BBCInvoice)_Invoice).lstInvoiceLines.Add(_BrainInvLine);

                }
            }
        }




        /// <summary>
        /// Old interface - who can't be able to deal with "Reciepts" as a loadable line.
        /// </summary>
        /// <param name="iOrderId"></param>
        private void Load_Prev_Reciepts(int iOrderId)
        {
            // cAmount is declared outside the loop, and the assignment in the catch gives every
            // kept receipt a value.
            string sql;
            int iInvoiceInternalKey;
            bool bAppend;
            decimal cAmount = 0;
            // The list is created only once. Entries from earlier calls stay, and a repeated call
            // adds its matches again.
            if (_lstPrevReciepts == null)
            {
                _lstPrevReciepts = new ArrayList();
            }

            // This selects receipts of the order with a nonzero header amount for the global
            // iResItemId.
            sql = "SELECT iInvoiceInternalKey FROM InvoiceHeader as IH WHERE cAmount <> 0 and iOrderId = " + iOrderId.ToString()
                + " AND iResItemId = " + _GGlobals.iResItemId.ToString() + " AND iInvoiceType = " + Convert.ToInt32(eInvoiceType_t.Reciept).ToString();
            
            // A null attribution counts as 0, so those receipts are kept.
            sql +=" and case when IH.iAttribution is null then 0 else IH.iAttribution end <> 3 /*3 - Coupon Company*/";

            if (_iReservationsLineId > 0)
            {
                // When a reservation line is set, the receipts are limited to that line.
                sql = sql + " AND iReservationsLineId = " + _iReservationsLineId.ToString();
            }


            CPrevReciept _CPrevReciept;

            DataSet ds = _mdb.ds(sql);
            for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                // This read is unguarded, unlike the ones in the other two loaders.
                iInvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceInternalKey"]);

                sql = "select count(iInvInternalKey) from InvoiceJoin where iItemId = " + _GGlobals.Item.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iInvInternalKey = " + iInvoiceInternalKey.ToString();
                bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;

                if (bAppend)
                {
                    sql = "select count(iInvInternalKey) from InvoiceJoin where iItemId = " + _GGlobals.Item.iInvoiceItemId.ToString() + " and iLineStatus = 1 and iBaseInvInternalKey = " + iInvoiceInternalKey.ToString();
                    bAppend = Convert.ToInt32(_mdb.ExecuteScaler(sql)) == 0;
                }




                if (bAppend)
                {
                    // The stored amount is the sum of the receipt's tenders, not the header
                    // cAmount. With no tender rows, SUM returns NULL, Convert.ToDecimal of DBNull
                    // throws, and the catch stores 0.
                    sql = "select sum(cAmount) as cAmount from InvoiceTender where iItemId = " + _GGlobals.Item.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + iInvoiceInternalKey.ToString();

                    try
                    {
                        cAmount = Convert.ToDecimal(_mdb.ExecuteScaler(sql));
                    }
                    catch
                    {
                        cAmount = decimal.Zero;
                    }

                    _CPrevReciept = new CPrevReciept();
                    _CPrevReciept.iInvoiceInternalKey = iInvoiceInternalKey;
                    _CPrevReciept.cAmount = cAmount;
                    _lstPrevReciepts.Add(_CPrevReciept);
                }
            }

            // The flag is true when the list holds any entry, including entries left from earlier
            // calls.
            _bHasPrevReciepts = (_lstPrevReciepts.Count > 0);
        }


        /// <summary>
        /// Prepares row i of the receipts table. When i is positive and the table tblPrevReciepts
        /// exists, the row is built only if its checkbox cell is not already there. An existing row
        /// is left untouched, so its handlers are not attached twice. Otherwise, the else branch
        /// expects the controls to be in the page already and only attaches the click handlers.
        /// </summary>
        private void tblReciepts_AddRow(int i)
        {
            
            HtmlElement doc_elem1;
            HtmlElement doc_elem2;
            HtmlElement doc_elem3 = webBrowser1.Document.GetElementById("tblPrevReciepts");

            if (i > 0 && doc_elem3 != null)
            {
                //On Client side is ok!
                doc_elem3 = webBrowser1.Document.GetElementById("tdchkAdvance;" + i.ToString());
                if (doc_elem3 == null)
                {
                    // The page script creates the cells with ids such as "tdchkAdvance;" plus i,
                    // and only after that can they be looked up. If the script does not create a
                    // cell, the lookup returns null and SetAttribute throws.
                    webBrowser1.Document.InvokeScript("tblPrevReciepts_AddRow", new string[] { i.ToString() });
                    doc_elem3 = webBrowser1.Document.GetElementById("tdchkAdvance;" + i.ToString());
                    doc_elem3.SetAttribute("bordercolor", "#A69E52");
                    if (i >= 0)
                    {
                        doc_elem1 = webBrowser1.Document.CreateElement("INPUT");
                        doc_elem1.SetAttribute("type", "checkbox");
                        doc_elem1.SetAttribute("id", "chkAdvance;" + i.ToString());
                        // The checkbox and the print image both send their clicks to eNew_Click.
                        doc_elem1.Click += new HtmlElementEventHandler(eNew_Click);
                        doc_elem3.AppendChild(doc_elem1);
                        doc_elem3 = webBrowser1.Document.GetElementById("tdlblReciept;" + i.ToString());
                        doc_elem1 = webBrowser1.Document.CreateElement("SPAN");
                        doc_elem1.SetAttribute("id", "lblReciept;" + i.ToString());
                        doc_elem3.AppendChild(doc_elem1);

                        doc_elem3 = webBrowser1.Document.GetElementById("tdbtPrintInvoice;" + i.ToString());
                        doc_elem1 = webBrowser1.Document.CreateElement("IMG");
                        doc_elem1.SetAttribute("id", "btPrintInvoice;" + i.ToString());
                        doc_elem1.SetAttribute("src",_Token.sImagesDir + "btMore.png");
                            doc_elem1.SetAttribute("class", "btSmall");
                        doc_elem3.AppendChild(doc_elem1);
                        doc_elem1.Click += new HtmlElementEventHandler(eNew_Click);
                    }



                    //textbox
                    doc_elem3 = webBrowser1.Document.GetElementById("tdtbcAdvance;" + i.ToString());
                    doc_elem3.SetAttribute("bordercolor", "#A69E52");
                    if (i > 0)
                    {
                        doc_elem1 = webBrowser1.Document.CreateElement("INPUT");
                        doc_elem1.SetAttribute("type", "text");
                        doc_elem1.SetAttribute("id", "tbcAdvance;" + i.ToString());
                        // The amount text box copies its class, style, size and read-only state
                        // from the page's tbcVat box, so that element must exist.
                        doc_elem2 = webBrowser1.Document.GetElementById("tbcVat");
                        doc_elem1.SetAttribute("classname", doc_elem2.GetAttribute("classname"));
                        doc_elem1.Style = doc_elem2.Style;
                        doc_elem1.SetAttribute("style", doc_elem2.GetAttribute("style"));
                        doc_elem1.SetAttribute("size", doc_elem2.GetAttribute("size"));
                        doc_elem1.SetAttribute("readonly", doc_elem2.GetAttribute("readonly"));
                        doc_elem1.SetAttribute("dir", "ltr");
                        // Edits in the text box are handled in e_LostFocus when focus leaves it.
                        doc_elem1.LostFocus += new HtmlElementEventHandler(e_LostFocus);

                        doc_elem3.AppendChild(doc_elem1);
                    }
                }
            }
            //On SAAS
            else
            {
                // In this branch, both chkAdvance;i and btPrintInvoice;i must already exist,
                // because a missing element returns null and attaching the handler throws.
                doc_elem2 = webBrowser1.Document.GetElementById("chkAdvance;" + i.ToString());
                doc_elem2.Click += new HtmlElementEventHandler(eNew_Click);
                doc_elem2 = webBrowser1.Document.GetElementById("btPrintInvoice;" + i.ToString());
                doc_elem2.Click += new HtmlElementEventHandler(eNew_Click);
            }
        }

    }
}
