/*
 * Writes invoice documents of the invoice item and prints them. Both DBInsert forms start with
 * InsHeader, which numbers the new header and leaves its key in iInvoiceInternalKey; the lines or
 * payment rows written next use that key, so the header properties (InvoiceType, iHPIndex,
 * iClientId, OrderId and so on) must be set before either call. Printing reads the document back
 * by its key: Print gathers the rows with dsDoc, adds display names with AddNames and runs the
 * stylesheet, while PosPrinterPrint sends plain text lines to the receipt printer. Key 0 stands
 * for a document not yet written, built from the lists held in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Xsl;
using EZCommon;
using EZdb;
using EZMisc;
using EZBrain.Invoice;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item (InvoiceHeader, its InvoiceLines and InvoiceTender rows).
    /// </summary>
    public class BCInvoice : BBCInvoice
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;

        /// <summary>
        /// Leaves _Token and _mdb null, so the writing and printing methods need the other
        /// constructor.
        /// </summary>
        public BCInvoice()
        {
        }

        public BCInvoice(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public eInvoiceType_t InvoiceType { get; set; }
        public int OrderId { get; set; }
        public bool bClientNoVat { get; set; }
        public bool bLocationHeadOffice { get; set; }
        public bool bPriceWithNoVat { get; set; }
        public decimal cAdvance { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; } = 1;
        public decimal cNikuyMasBaMakor { get; set; }
        public decimal cVat { get; set; }
        public DateTime dtPayment { get; set; } = DateTime.Today;
        /// <summary>
        /// Stamped on each payment row a receipt writes, and used as the creation date in an
        /// unwritten document's printout.
        /// </summary>
        public DateTime dtValue { get; set; } = DateTime.Today;
        public eAttribution_t eAttribution { get; set; }
        public int iCashRegistrNo { get; set; }
        public int iClientId { get; set; }
        public short iCurrency { get; set; }
        /// <summary>
        /// Part of the numbering scope: InsHeader counts document numbers separately for each item,
        /// type and iHPIndex.
        /// </summary>
        public int iHPIndex { get; set; }
        public int iReservationsLineId { get; set; }
        public string sInvFixedDetails { get; set; } = "";
        public string sRemark { get; set; } = "";

        /// <summary>
        /// Writes the header (numbered in its item and type) and lstLines; answers the document's key, 0 on failure.
        /// </summary>
        public int DBInsert(CItem Item, List<CInvoiceLine> lstLines)
        {
            try
            {
                // Must come first: it sets iInvoiceInternalKey, which every line row below is
                // written under.
                InsHeader(Item.iInvoiceItemId, Item.iItemId, _Token.iCurrUserId);
                // Line ids start at 1 in each document and count only included lines; with lines
                // A, B and C where B is left out, A gets 1 and C gets 2.
                int iLineId = 0;
                foreach (CInvoiceLine line in lstLines)
                {
                    if (!line.bInclude)
                        continue;
                    // A line's price is stored as cAmount, and a line marked bLineNoVat stores VAT
                    // 0 whatever its cVat holds.
                    _mdb.Execute("INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, sDesc, iCurrency," +
                        " cExchangeRate, cAmount, cVat, iItemInternalKey, iQty) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                        (int)Item.iInvoiceItemId, iInvoiceInternalKey, ++iLineId, (int)line.iRefType, line.iRefId, line.sDesc, (int)line.iCurrency,
                        line.cExchangeRate, line.cPrice, line.bLineNoVat ? 0 : line.cVat, line.iItemInternalKey, (int)line.iQty);
                }
                // The answer is the internal key, not the printed document number iInvoiceId.
                return iInvoiceInternalKey;
            }
            catch (Exception ex)
            {
                // Any exception, in the header or in a line, ends here as 0; rows written before
                // it are not removed by this method.
                CLogger.LogErr("BCInvoice.DBInsert", ex);
                return 0;
            }
        }

        /// <summary>
        /// Writes the header and the payment lines (a receipt); answers the written rows as pairs of
        /// tables: the table's name, then its row.
        /// </summary>
        public DataSet DBInsert(CItem Item, int iUserId, int iTransType)
        {
            // Unlike the lines overload, nothing here catches exceptions; they reach the caller.
            InsHeader(Item.iInvoiceItemId, Item.iItemId, iUserId);
            // Payment line ids continue from the highest in the whole invoice item, not just this
            // document: if the item's highest is 7, this receipt's payments get 8 and 9.
            int iLineId = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iLineId), 0) FROM InvoiceTender WHERE iItemId = @p0", (int)Item.iInvoiceItemId));
            // A null list writes the header alone and marks it as having no payment lines.
            foreach (CInvoiceTenderLine line in lstTenderLines ?? new List<CInvoiceTenderLine>())
            {
                // The amount is stored converted by the line's rate: 100 at rate 3.5 is written as
                // 350, and AddNames divides it back for the printout.
                _mdb.Execute("INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate," +
                    " sDetails, dtValue) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    (int)Item.iInvoiceItemId, iInvoiceInternalKey, ++iLineId, line.iTenderId, line.cAmount * line.cExchangeRate,
                    (int)line.iCurrency, line.cExchangeRate, line.sDetails, dtValue);
            }
            // The flag is true only for a non-null, non-empty payment list.
            _mdb.Execute("UPDATE InvoiceHeader SET bHasTenderLines = @p2 WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1",
                (int)Item.iInvoiceItemId, iInvoiceInternalKey, lstTenderLines != null && lstTenderLines.Count > 0);
            // The first table holds the single value 'InvoiceHeader', naming the table whose row
            // follows.
            DataSet dsName = _mdb.ds("SELECT 'InvoiceHeader' AS sTblName");
            DataSet dsRow = _mdb.ds("SELECT * FROM InvoiceHeader WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", (int)Item.iInvoiceItemId, iInvoiceInternalKey);
            DataSet dsRetVal = new DataSet();
            // Copies are needed because a DataTable can belong to only one DataSet.
            dsRetVal.Tables.Add(dsName.Tables[0].Copy());
            DataTable dtRow = dsRow.Tables[0].Copy();
            // A fixed name keeps the two tables' names apart inside the answer.
            dtRow.TableName = "Table1";
            dsRetVal.Tables.Add(dtRow);
            return dsRetVal;
        }

        private void InsHeader(short iInvoiceItemId, short iSaleItemId, int iUserId)
        {
            // There are two counters: the internal key runs over the whole item across types,
            // while the document number runs within item, type and iHPIndex. With keys up to 41 in
            // the item and numbers up to 12 for this type and index, the new header gets key 42
            // and number 13; ifnull makes the first of each 1.
            iInvoiceInternalKey = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iInvoiceInternalKey), 0) + 1 FROM InvoiceHeader WHERE iItemId = @p0", (int)iInvoiceItemId));
            int iInvoiceId = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iInvoiceId), 0) + 1 FROM InvoiceHeader WHERE iItemId = @p0 AND iInvoiceType = @p1 AND iHPIndex = @p2",
                (int)iInvoiceItemId, (int)InvoiceType, iHPIndex));
            // The reservation item is iResItemId when positive, otherwise the sale item id passed
            // in; dtCreated takes the current time, and cAmount and the rest come from the
            // properties.
            _mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iResItemId, iOrderId, iClientId, dtCreated," +
                " cAmount, iHPIndex, iClerkId, bLocationHeadOffice, iCashRegistrNo) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
                (int)iInvoiceItemId, iInvoiceInternalKey, iInvoiceId, (int)InvoiceType, iResItemId > 0 ? iResItemId : iSaleItemId, OrderId,
                iClientId, DateTime.Now, cAmount, iHPIndex, iUserId, bLocationHeadOffice, iCashRegistrNo);
        }

        // A stored line's amount (IL.cAmount: its price in its currency, the document's VAT basis,
        // before the document's discount) in the country's currency, VAT included, after the discount.
        public const string sLineAmount = "round(IL.cAmount * ifnull(IL.cExchangeRate, 1) * (1 - ifnull(IH.cDiscount, 0) / 100.0)" +
            " * CASE WHEN IH.bPriceWithNoVat = 1 THEN 1 + ifnull(IL.cVat, 0) / 100.0 ELSE 1 END, 2)";

        /// <summary>
        /// The document's rows: NewDataSet{InvoiceHeader, InvoiceLines..., InvoiceTender...}.
        /// </summary>
        private DataSet dsDoc(short iInvoiceItemId, int iKey)
        {
            // Key 0 means the document is not written, so its rows come from the lists in memory
            // instead.
            if (iKey == 0)
                return dsUnwritten();
            DataSet ds = new DataSet("NewDataSet");
            foreach (string sTable in new[] { "InvoiceHeader", "InvoiceLines", "InvoiceTender" })
            {
                // Each table is copied out of its query's DataSet and renamed so the stylesheet
                // and AddNames can find it by table name; a key with no rows gives empty tables.
                DataTable dt = _mdb.ds("SELECT * FROM " + sTable + " WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", (int)iInvoiceItemId, iKey).Tables[0].Copy();
                dt.TableName = sTable;
                ds.Tables.Add(dt);
            }
            // A line prints its stored price, as the screen showed it; the header's discount, VAT and
            // total follow it.
            return ds;
        }

        /// <summary>
        /// A document not written (a draft) in the same shape, from its own lines and payments.
        /// </summary>
        private DataSet dsUnwritten()
        {
            DataSet ds = new DataSet("NewDataSet");
            DataTable dtHeader = ds.Tables.Add("InvoiceHeader");
            // Only the columns the printout reads are added; there is no iClientId, which AddNames
            // reads only for written documents.
            dtHeader.Columns.Add("iInvoiceType", typeof(int));
            dtHeader.Columns.Add("cAmount", typeof(decimal));
            dtHeader.Columns.Add("cVat", typeof(decimal));
            dtHeader.Columns.Add("dtCreated", typeof(DateTime));
            dtHeader.Columns.Add("cDiscount", typeof(decimal));
            dtHeader.Columns.Add("cNikuyMasBaMakor", typeof(decimal));
            // dtValue fills dtCreated, which AddNames prints as the document date.
            dtHeader.Rows.Add((int)InvoiceType, cAmount, cVat, dtValue, cDiscount, cNikuyMasBaMakor);
            DataTable dtLines = ds.Tables.Add("InvoiceLines");
            dtLines.Columns.Add("sDesc");
            dtLines.Columns.Add("iQty", typeof(int));
            dtLines.Columns.Add("cAmount", typeof(decimal));
            dtLines.Columns.Add("cVat", typeof(decimal));
            foreach (CInvoiceLine Line in lstInvoiceLines ?? new List<CInvoiceLine>())
                dtLines.Rows.Add(Line.sDesc, Line.iQty, Line.cPrice, Line.cVat);
            DataTable dtTender = ds.Tables.Add("InvoiceTender");
            dtTender.Columns.Add("iTenderId", typeof(int));
            dtTender.Columns.Add("cAmount", typeof(decimal));
            dtTender.Columns.Add("iCurrency", typeof(int));
            dtTender.Columns.Add("cExchangeRate", typeof(decimal));
            foreach (CInvoiceTenderLine TenderLine in lstTenderLines ?? new List<CInvoiceTenderLine>())
                dtTender.Rows.Add(TenderLine.iTenderId, TenderLine.cAmount, TenderLine.iCurrency, TenderLine.cExchangeRate);
            return ds;
        }

        /// <summary>
        /// What the printout shows beside the rows, as the screen shows it: the type's name, the
        /// business name and HP number, the client, the date; each payment's method and currency by
        /// the names of the screen's payment lists (frmInvoice.TenderLines.cs) and its amount in that currency.
        /// </summary>
        private void AddNames(DataSet ds, InvoiceUser User, CItem Item, int iKey)
        {
            // This takes the first header row; a key with no header row leaves this table empty,
            // and this index throws.
            DataRow drHeader = ds.Tables["InvoiceHeader"].Rows[0];
            // A draft takes the client name from the screen; a written document looks it up in
            // Clients under the item's parent item, by the header's iClientId.
            string sClient = iKey == 0 ? (User == null ? "" : User.UserFullName) :
                Convert.ToString(_mdb.Scalar("SELECT sFullName FROM Clients WHERE iItemId = @p0 AND iClientId = @p1", (int)Item.iParentItemId, drHeader["iClientId"]));
            // One row of display fields, added as its own Print table beside the document's rows.
            DataTable dtPrint = ds.Tables.Add("Print");
            foreach (string sColumn in new[] { "sTypeName", "sBusinessName", "sHPNumber", "sClientName", "sDate" })
                dtPrint.Columns.Add(sColumn);
            dtPrint.Rows.Add(User == null ? "" : User.InvoiceTypeName, User == null ? "" : User.InvoiceBusinessName, User == null ? "" : User.HPNumber,
                sClient, Convert.ToDateTime(drHeader["dtCreated"]).ToString("dd/MM/yyyy"));
            DataTable dtTender = ds.Tables["InvoiceTender"];
            dtTender.Columns.Add("sTenderName");
            dtTender.Columns.Add("sCurrencyName");
            dtTender.Columns.Add("cCurrencyAmount", typeof(decimal));
            // The lists are indexed by the stored ids: tender 2 prints the translated second name,
            // while tender 0 or an id past the list prints the number itself. Currencies 0 to 3
            // come from this list, and any other id, such as 11, uses its sShortDesc in
            // Currencies.
            string[] asTenders = { "", "Cash", "check_payMath", "credit card", "bank transfer", "Vouchers" };
            string[] asCurrencies = { "NIS", "USD", "EURO", "LIST" };
            foreach (DataRow dr in dtTender.Rows)
            {
                int iTenderId = Convert.ToInt32(dr["iTenderId"]);
                int iCurrency = Convert.ToInt32(dr["iCurrency"]);
                // A missing rate counts as 1.
                decimal cRate = dr["cExchangeRate"] == DBNull.Value ? 1 : Convert.ToDecimal(dr["cExchangeRate"]);
                dr["sTenderName"] = iTenderId > 0 && iTenderId < asTenders.Length ? _Token.Dictionary.Translate(asTenders[iTenderId], _Token.eLang) : iTenderId.ToString();
                dr["sCurrencyName"] = iCurrency >= 0 && iCurrency < asCurrencies.Length ? _Token.Dictionary.Translate(asCurrencies[iCurrency], _Token.eLang) :
                    Convert.ToString(_mdb.Scalar("SELECT sShortDesc FROM Currencies WHERE iCurrencyId = @p0", iCurrency));
                // Converts back to the payment's own currency: a stored 350 at rate 3.5 shows
                // 100.00. A rate of 0 is treated as 1 rather than dividing by zero.
                dr["cCurrencyAmount"] = Math.Round(Convert.ToDecimal(dr["cAmount"]) / (cRate != 0 ? cRate : 1), 2);
            }
        }

        /// <summary>
        /// Prints the document on the receipt printer: item name, type and number, date, lines, total.
        /// </summary>
        public void PosPrinterPrint(BCDictionary Dictionary, CItem Item, int iKey, eLang_t eLang)
        {
            // With no type name given, the header's type enum name is translated instead.
            PosPrinterPrint(Dictionary, Item, iKey, eLang, null);
        }

        /// <summary>
        /// As above, headed with sTypeName, the type's name as the screen's type list shows it.
        /// </summary>
        public void PosPrinterPrint(BCDictionary Dictionary, CItem Item, int iKey, eLang_t eLang, string sTypeName)
        {
            // Nothing prints when the key has no header in the invoice item.
            DataTable dt = _mdb.ds("SELECT iInvoiceId, iInvoiceType, cAmount, dtCreated FROM InvoiceHeader WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", (int)Item.iInvoiceItemId, iKey).Tables[0];
            if (dt.Rows.Count == 0)
                return;
            DataRow dr = dt.Rows[0];
            // The first three lines are the item's name, the type name with the document number,
            // and the creation date and time.
            List<string> lstText = new List<string> { Item.sName, (string.IsNullOrEmpty(sTypeName) ? Dictionary.Translate(((eInvoiceType_t)Convert.ToInt32(dr["iInvoiceType"])).ToString(), eLang) : sTypeName) + " " + dr["iInvoiceId"],
                Convert.ToDateTime(dr["dtCreated"]).ToString("dd/MM/yyyy HH:mm") };
            // Lines come in iLineId order, each with description, quantity and its amount from
            // sLineAmount; for example, a stored 100 under a 10% discount, with prices kept
            // without a 17% VAT, prints 105.30.
            foreach (DataRow drLine in _mdb.ds("SELECT IL.sDesc, IL.iQty, " + sLineAmount + " AS cAmount FROM InvoiceLines AS IL INNER JOIN InvoiceHeader AS IH ON IH.iItemId = IL.iItemId" +
                " AND IH.iInvoiceInternalKey = IL.iInvoiceInternalKey WHERE IL.iItemId = @p0 AND IL.iInvoiceInternalKey = @p1 ORDER BY IL.iLineId", (int)Item.iInvoiceItemId, iKey).Tables[0].Rows)
                lstText.Add(string.Format("{0} x{1} {2:0.00}", drLine["sDesc"], drLine["iQty"], drLine["cAmount"]));
            // The total is the header's stored cAmount, not a sum of the printed line amounts.
            lstText.Add(Dictionary.Translate("Total", eLang) + " " + Convert.ToDecimal(dr["cAmount"]).ToString("0.00"));
            MyClasses.CPrintingProcs.PosPrintLines(_Token, _mdb, lstText);
        }

        /// <summary>
        /// The document's printout: its rows drawn by Invoice.xsl into Invoice_<key>.htm in the data
        /// folder (the rows' XML in Invoice_<key>.xml when there is no stylesheet). bFirstPrint false
        /// marks a copy. The screen printing it (Owner) gives the names it shows.
        /// </summary>
        public void Print(Form Owner, CItem Item, int iKey, bool bPrint, object oAltPrn, bool bFirstPrint)
        {
            // Key 0 prints the unwritten document from memory.
            DataSet ds = dsDoc(Item.iInvoiceItemId, iKey);
            // An owner that is not an InvoiceUser gives a null here, and AddNames then prints
            // blank names.
            AddNames(ds, Owner as InvoiceUser, Item, iKey);
            string sDocXml = ds.GetXml();
            // A bCopy element is appended as the root's last child, marking this printout as a
            // copy for the stylesheet.
            if (!bFirstPrint)
                sDocXml = sDocXml.Replace("</NewDataSet>", "<bCopy>1</bCopy></NewDataSet>");
            // The stylesheet is looked up for the token's language.
            string sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Invoice.xsl");
            // The output name depends only on the key, so each print of a document, and every
            // draft (key 0), writes over the same file.
            string sFile = Path.Combine(_Token.sDataDir, "Invoice_" + iKey);
            if (!File.Exists(sXslPath))
            {
                // Without a stylesheet, the raw XML is saved and nothing is transformed.
                File.WriteAllText(sFile + ".xml", sDocXml);
                return;
            }
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(sXslPath);
            using (StringWriter sw = new StringWriter())
            {
                // The document XML is read back from the string, and the result is kept in memory
                // before being written as HTML.
                xsl.Transform(new System.Xml.XmlTextReader(new StringReader(sDocXml)), null, sw);
                File.WriteAllText(sFile + ".htm", sw.ToString());
            }
        }
    }
}
