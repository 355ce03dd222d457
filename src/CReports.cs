/*
 * Builds report output from stored SQL texts. Each public method of CReports loads a query by name
 * through the CMdb object and fills its @-placeholders by plain string replacement. It then runs
 * the query and returns the rows as XML text or a DataSet. RptInvoiceJoinResciepts nests related
 * rows into Join blocks. RptIncomeForcast combines a grouped income DataSet with per-order invoice
 * sums held in a dictionary, and uses a database scratch table along the way. The methods share no
 * state, and CRptZ2Line is a plain field holder with two defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Reports;
using EZMisc;
using EZResMgr;

namespace GarveZo
{
    public static class CReports
    {

        /// <summary>
        /// Returns hand-built XML with two sections. The first holds rows whose iInvoiceType1 is 1
        /// and is tagged with marker 0; the second holds rows whose iInvoiceType1 is 3 and is
        /// tagged with marker 1. Within a section, rows are nested into Join blocks that each
        /// contain Invoice and Reciept elements.
        /// </summary>
        public static string RptInvoiceJoinResciepts(bool bHeadOffice, Int16 iItemId, Int16 iHPIndex, CMdb mdb, string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd, int iClientId)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            Int32 iInvInternalKey = 0;
            Int32 iRecieptKeyNext = 0;
            Int32 iInvoiceKey = 0;
            Int32 iInvoiceKeyNext = 0;

            Int16 iItemIdNext = 0;
            Int16 iItemIdOld = 0;

            bool bDataExists = false;

            string sSql = "";
            bool bCredit = false;
            // Contains matches "_2" anywhere in the name, and the next line's Replace strips every
            // occurrence before the query is looked up. The credit variant runs the same stored
            // query, with the date filter moved onto other columns.
            bCredit = sRpt.Contains("_2");

            sSql = mdb.SQLQuery(sRpt.Replace("_2", ""));
            // Only the text before the first '~' is executed. Any further sections of this stored
            // query are ignored.
            sSql = sSql.Split(System.Convert.ToChar("~"))[0];
            // This replacement needs the query to contain the filter text exactly, spacing
            // included. If it does not, the credit variant silently filters on the original
            // columns.
            if (bCredit)
                sSql = sSql.Replace("AND '@dtStart' <= IH1.dtCreated AND IH1.dtCreated < '@dtEnd'", "AND '@dtStart' <= IH2.dtCreated AND IH2.dtCreated < '@dtEnd'");

            // Placeholders are replaced as plain text in this order. A placeholder that is the
            // prefix of a longer one would corrupt the longer one, so new names must not share
            // prefixes with these.
            sSql = sSql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSql = sSql.Replace("@iItemId", iItemId.ToString());
            sSql = sSql.Replace("@iClientId", iClientId.ToString());
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            // The invoice id and invoice type placeholders get the fixed values 0 and -1 here;
            // this method exposes no parameter for them.
            sSql = sSql.Replace("@iInvoiceId", "0");
            sSql = sSql.Replace("@iInvoiceType", "-1");
            sSql = sSql.Replace("@iHPIndex", iHPIndex.ToString());
            DataSet ds = mdb.ds(sSql);
            text.Append("<NewDataSet>");
            text.Append("<sRptName>" + sRptName + "</sRptName>");
            // Each section is an element that contains a first child of the same name holding the
            // section marker, followed by the Join blocks.
            text.Append("<Reciepts0_InvoiceCredit1>");


            text.Append("<Reciepts0_InvoiceCredit1>0</Reciepts0_InvoiceCredit1>");

            // Grouping only compares each matched row with the previous matched row. Rows that
            // belong together must therefore be adjacent in the order the query returns them.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow row = ds.Tables[0].Rows[i];
                if (System.Convert.ToInt32(row["iInvoiceType1"]) == 1)
                {
                    bDataExists = true;
                    iInvInternalKey = System.Convert.ToInt32(row["iInvInternalKey"]);
                    iInvoiceKeyNext = System.Convert.ToInt32(row["iBaseInvInternalKey"]);
                    iItemIdNext = System.Convert.ToInt16(row["iItemId"]);

                    // && binds tighter than ||, so a new Join starts when the item changes or when
                    // both keys change. Example: after (item 5, receipt 10, invoice 20), a row (5,
                    // 11, 20) stays in the same Join, while (5, 12, 21) closes it and opens a new
                    // one. The close tag is written only once a previous row has set
                    // iRecieptKeyNext above 0.
                    if (iItemIdNext != iItemIdOld || iInvInternalKey != iRecieptKeyNext && iInvoiceKeyNext != iInvoiceKey)
                    {
                        if (iRecieptKeyNext > 0)
                            text.Append("</Join>");
                        text.Append("<Join>");
                    }
                    // One Invoice element is written per change of base invoice key or item, taken
                    // from the "2" columns. The base key is written under the iRecieptInternalKey
                    // tag.
                    if (iItemIdNext != iItemIdOld || iInvoiceKeyNext != iInvoiceKey)
                    {
                        text.Append("<Invoice>");
                        text.Append("<iItemId>");
                        text.Append(row["iItemId"].ToString());
                        text.Append("</iItemId>");
                        text.Append("<iRecieptInternalKey>");
                        text.Append(row["iBaseInvInternalKey"].ToString());
                        text.Append("</iRecieptInternalKey>");
                        text.Append("<iInvoiceId>");
                        text.Append(row["iInvoiceId2"].ToString());
                        text.Append("</iInvoiceId>");
                        text.Append("<cAmount>");
                        text.Append(row["cAmount2"].ToString());
                        text.Append("</cAmount>");
                        text.Append("<dtCreated>");
                        text.Append(row["dtCreated2"].ToString());
                        text.Append("</dtCreated>");
                        text.Append("</Invoice>");
                    }

                    // One Reciept element is written per change of receipt key or item, taken from
                    // the "1" columns.
                    if (iItemIdNext != iItemIdOld || iInvInternalKey != iRecieptKeyNext)
                    {
                        text.Append("<Reciept>");
                        text.Append("<iItemId>");
                        text.Append(row["iItemId"].ToString());
                        text.Append("</iItemId>");
                        text.Append("<iRecieptInternalKey>");
                        text.Append(row["iInvInternalKey"].ToString());
                        text.Append("</iRecieptInternalKey>");
                        text.Append("<iInvoiceId>");
                        text.Append(row["iInvoiceId1"].ToString());
                        text.Append("</iInvoiceId>");
                        text.Append("<cAmount>");
                        text.Append(row["cAmount1"].ToString());
                        text.Append("</cAmount>");
                        text.Append("<dtCreated>");
                        text.Append(row["dtCreated1"].ToString());
                        text.Append("</dtCreated>");
                        text.Append("</Reciept>");
                    }
                    // These values become the comparison point for the next matched row. Rows with
                    // other invoice types do not update them.
                    iRecieptKeyNext = iInvInternalKey;
                    iInvoiceKey = iInvoiceKeyNext;
                    iItemIdOld = iItemIdNext;

                }
            }
            // Closes the last Join only if at least one row matched. An empty section therefore
            // contains just its marker.
            if (bDataExists)
                text.Append("</Join>");
            text.Append("</Reciepts0_InvoiceCredit1>");

            // The chained assignment sets every tracker to 0, so the second pass starts from the
            // same state as the first. Without it, the first Join of that pass would compare
            // against the last row of type 1.
            iInvInternalKey = iInvoiceKeyNext = iInvoiceKey = iRecieptKeyNext = (short)(iItemIdNext = (iItemIdOld = 0));
            bDataExists = false;
            text.Append("<Reciepts0_InvoiceCredit1>");

            text.Append("<Reciepts0_InvoiceCredit1>1</Reciepts0_InvoiceCredit1>");

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow row = ds.Tables[0].Rows[i];
                // Second pass over the same DataSet: rows with type 3 go into the section marked
                // 1, using the same grouping logic.
                if (System.Convert.ToInt32(row["iInvoiceType1"]) == 3)
                {
                    bDataExists = true;
                    iInvInternalKey = System.Convert.ToInt32(row["iInvInternalKey"]);
                    iInvoiceKeyNext = System.Convert.ToInt32(row["iBaseInvInternalKey"]);

                    if (iItemIdNext != iItemIdOld || iInvInternalKey != iRecieptKeyNext && iInvoiceKeyNext != iInvoiceKey)
                    {
                        if (iRecieptKeyNext > 0)
                            text.Append("</Join>");
                        text.Append("<Join>");
                    }
                    if (iItemIdNext != iItemIdOld || iInvoiceKeyNext != iInvoiceKey)
                    {
                        text.Append("<Invoice>");
                        text.Append("<iItemId>");
                        text.Append(row["iItemId"].ToString());
                        text.Append("</iItemId>");
                        text.Append("<iRecieptInternalKey>");
                        text.Append(row["iBaseInvInternalKey"].ToString());
                        text.Append("</iRecieptInternalKey>");
                        text.Append("<iInvoiceId>");
                        text.Append(row["iInvoiceId2"].ToString());
                        text.Append("</iInvoiceId>");
                        text.Append("<cAmount>");
                        text.Append(row["cAmount2"].ToString());
                        text.Append("</cAmount>");
                        text.Append("<dtCreated>");
                        text.Append(row["dtCreated2"].ToString());
                        text.Append("</dtCreated>");
                        text.Append("</Invoice>");
                    }

                    if (iItemIdNext != iItemIdOld || iInvInternalKey != iRecieptKeyNext)
                    {
                        text.Append("<Reciept>");
                        text.Append("<iItemId>");
                        text.Append(row["iItemId"].ToString());
                        text.Append("</iItemId>");
                        text.Append("<iRecieptInternalKey>");
                        text.Append(row["iInvInternalKey"].ToString());
                        text.Append("</iRecieptInternalKey>");
                        text.Append("<iInvoiceId>");
                        text.Append(row["iInvoiceId1"].ToString());
                        text.Append("</iInvoiceId>");
                        text.Append("<cAmount>");
                        text.Append(row["cAmount1"].ToString());
                        text.Append("</cAmount>");
                        text.Append("<dtCreated>");
                        text.Append(row["dtCreated1"].ToString());
                        text.Append("</dtCreated>");
                        text.Append("</Reciept>");
                    }
                    iRecieptKeyNext = iInvInternalKey;
                    iInvoiceKey = iInvoiceKeyNext;
                    iItemIdOld = iItemIdNext;

                }
            }
            if (bDataExists)
                text.Append("</Join>");
            text.Append("</Reciepts0_InvoiceCredit1>");

            text.Append("</NewDataSet>");
            return text.ToString();
        }
        /// <summary>
        /// Returns a single-row XML summary for one item. It sums the revenue columns of the income
        /// grouped by order, plus the invoice amounts net of VAT for those same orders.
        /// </summary>
        public static string RptIncomeForcast(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            bool bNoVAT = false;
            try
            {
                // bool.ToString() yields "True", so only that exact parameter text enables bNoVAT.
                // A failing lookup leaves it false.
                bNoVAT = mdb.GetParam("bRptsWithNoVat") == true.ToString();
            }
            catch
            {
            }

            // The rate defaults to 17 when the item's cVat parameter cannot be read or converted.
            // The lookup key is the item's iInvoiceItemId.
            decimal cVat = 17;
            try
            {
                cVat = System.Convert.ToDecimal(mdb.GetParam(_Token.GetItem(iItemId).iInvoiceItemId, "cVat"));
            }
            catch (Exception)
            {
            }

            string sql = mdb.SQLQuery("Income_Detailed");
            sql = mdb.RemoveRemarks(sql);
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            // The query receives the day before dtEnd, while dsIncomeDetails below receives dtEnd
            // unchanged.
            sql = sql.Replace("@dtEnd", dtEnd.AddDays(-1.0).ToString("yyyy-MM-dd"));
            // sqlParts[26] is used later. The stored query must have at least 27 '~'-separated
            // sections, or the index throws.
            string[] sqlParts = sql.Split(System.Convert.ToChar("~"));

            CStat2 cStat2 = new CStat2(new CDBInterface(mdb), _Token.eLang);
            cStat2_ReportType_e eReportType = cStat2_ReportType_e.Regular;
            bool bShowCancelOrders_Manual = false;
            bool bShowCancelOrders_Code = false;
            bool bShowCancelOrders_Turist = false;
            bool bShowCancelOrders_Refused = false;
            int user_iClientId = 0;
            // All show-cancel flags are false and the client id is 0. The details come from both
            // fill sources for the token's branch.
            DataSet ds = cStat2.dsIncomeDetails(eFillSource_t.Both, iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bShowCancelOrders_Manual, bShowCancelOrders_Code, bShowCancelOrders_Turist, bShowCancelOrders_Refused, user_iClientId);

            CStat2.cStat2_EntityType_e eIncome_GroupBy = CStat2.cStat2_EntityType_e.Order;
            // The details are grouped per order, so each row of ds_GroupBy carries an item id, an
            // order id in iEntityId, and the revenue columns summed below.
            DataSet ds_GroupBy = cStat2.dsIncome_GroupBy(_Token.GetItem(iItemId), _Token.bHeadOffice, iItemId, ds.Tables[0].DefaultView, eIncome_GroupBy, 999);
            // The scratch table is emptied and then filled with one row per grouped order before
            // sqlParts[26] runs, so that order must be kept if the query reads it.
            sql = "delete from tmpIncomeDetailed_GroupBy";
            mdb.ExecuteSQL(sql);
            foreach (DataRow dr in ds_GroupBy.Tables[0].Rows)
            {
                Int16 Temp_iItemId = System.Convert.ToInt16(dr["iItemId"]);
                Int32 Temp_iOrderId = System.Convert.ToInt32(dr["iEntityId"]);

                // Only the two numeric values are formatted into this statement.
                sql = string.Format("insert into tmpIncomeDetailed_GroupBy (iItemId, iOrderId) Values({0}, {1})", Temp_iItemId, Temp_iOrderId);
                mdb.ExecuteSQL(sql);
            }

            sql = sqlParts[26];
            DataSet dsInvoices = mdb.ds(sql);
            Dictionary<COrderKey, decimal> dicInvoices = new Dictionary<COrderKey, decimal>();
            foreach (DataRow dr in dsInvoices.Tables[0].Rows)
            {
                Int16 Temp_iItemId = System.Convert.ToInt16(dr["iItemId"]);
                Int32 Temp_iOrderId = System.Convert.ToInt32(dr["iOrderId"]);
                Int16 Temp_iInvoiceType = System.Convert.ToInt16(dr["iInvoiceType"]);
                decimal cAmount = System.Convert.ToDecimal(dr["cAmount"]);
                decimal cVat_invoice = System.Convert.ToDecimal(dr["cVat"]);
                bool bClientNoVat = System.Convert.ToBoolean(dr["bClientNoVat"]);

                decimal cResult = 0.0m;
                // Invoices whose type is not 1 are taken gross, or reduced by their own cVat
                // column when bNoVAT is set. Type 1 invoices have VAT removed at the item rate
                // unless the client is flagged as having no VAT, whatever bNoVAT is. Example: 117
                // with cVat 17 gives 117 / 1.17 = 100.
                if (Temp_iInvoiceType != 1)
                    cResult = bNoVAT ? (cAmount - cVat_invoice) : cAmount;
                else
                {
                    cResult = cAmount;
                    if (!bClientNoVat)
                        cResult /= 1.0m + cVat / 100.0m;
                }
                // Sums every invoice of the same item and order under one key, relying on
                // COrderKey's equality.
                COrderKey clave = new COrderKey(Temp_iItemId, Temp_iOrderId);
                var dic = dicInvoices;
                if (dic.ContainsKey(clave))
                    dic[clave] += cResult;
                else
                    dic.Add(clave, cResult);
            }

            decimal cNoCoupons = 0.0m;
            decimal cCouponsOnly = 0.0m;
            decimal cAgent = 0.0m;
            decimal cInvoices = 0.0m;
            string sItemName = _Token.GetItem(iItemId).sName;
            // Lina and Extras amounts both feed the same two totals. Invoice sums are added only
            // for orders present in the grouped set, so invoices for other orders do not count.
            foreach (DataRow dr in ds_GroupBy.Tables[0].Rows)
            {
                cNoCoupons += System.Convert.ToDecimal(dr["cLina_NoCoupons"]);
                cCouponsOnly += System.Convert.ToDecimal(dr["cLina_CouponsOnly"]);
                cNoCoupons += System.Convert.ToDecimal(dr["cExtras_NoCoupons"]);
                cCouponsOnly += System.Convert.ToDecimal(dr["cExtras_CouponsOnly"]);
                cAgent += System.Convert.ToDecimal(dr["cAgent"]);

                Int16 Temp_iItemId = System.Convert.ToInt16(dr["iItemId"]);
                Int32 Temp_iOrderId = System.Convert.ToInt32(dr["iEntityId"]);

                if (dicInvoices.ContainsKey(new COrderKey(Temp_iItemId, Temp_iOrderId)))
                    cInvoices += dicInvoices[new COrderKey(Temp_iItemId, Temp_iOrderId)];
            }
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            System.Xml.XmlElement xmlNewDataSet = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.AppendChild(xmlNewDataSet);

            System.Xml.XmlElement xmlit;
            System.Xml.XmlText xmLitv;

            System.Xml.XmlElement xmlTable;

            xmlit = xmlDoc.CreateElement("sRptName");
            xmLitv = xmlDoc.CreateTextNode(sRptName.ToString());
            xmlit.AppendChild(xmLitv);
            xmlNewDataSet.AppendChild(xmlit);

            // The remark text is filled only when amounts are reported without VAT; otherwise the
            // element is empty.
            string sRemark = bNoVAT ? mdb.Msg(2021, _Token.eLang) : "";
            xmlit = xmlDoc.CreateElement("sRptRemark");
            xmLitv = xmlDoc.CreateTextNode(sRemark.ToString());
            xmlit.AppendChild(xmLitv);
            xmlNewDataSet.AppendChild(xmlit);

            xmlTable = xmlDoc.CreateElement("Table");
            xmlNewDataSet.AppendChild(xmlTable);

            xmlit = xmlDoc.CreateElement("iItemId");
            xmLitv = xmlDoc.CreateTextNode(iItemId.ToString());
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("sItemName");
            xmLitv = xmlDoc.CreateTextNode(sItemName);
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("cNoCoupons");
            xmLitv = xmlDoc.CreateTextNode(cNoCoupons.ToString());
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("cCouponsOnly");
            xmLitv = xmlDoc.CreateTextNode(cCouponsOnly.ToString());
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("cAgent");
            xmLitv = xmlDoc.CreateTextNode(cAgent.ToString());
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("cInvoices");
            xmLitv = xmlDoc.CreateTextNode(cInvoices.ToString());
            xmlit.AppendChild(xmLitv);
            xmlTable.AppendChild(xmlit);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Returns the orders that the RptExceptionalOrders query selects, as built by CRptOrders
        /// for the token's item and branch. The query only supplies order ids; the rows themselves
        /// come from CRptOrders.Get and are converted by ConvertTodsRptOrders.
        /// </summary>
        public static DataSet dsRptExceptionalOrders(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, RptOrders_ByWhat_e eByWhat, eLang_t eLang)
        {
            try
            {
                string sbNoVAT = mdb.GetParam("bRptsWithNoVat");
                bool bNoVAT = sbNoVAT == true.ToString();
            }
            catch
            {
            }

            int iOrderId = 0;
            int client_iClientId = 0;
            string sql = mdb.SQLQuery("RptExceptionalOrders");
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@iResItemId", _Token.iItemId.ToString());
            sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@iClientId", client_iClientId.ToString());
            sql = sql.Replace("@iOrderId", iOrderId.ToString());
            sql = sql.Replace("@iLineType", (-1).ToString());
            // The default is 20 percent. The query receives it as a fraction, so 20 becomes 0.2.
            decimal cDiscountPercent = 20;
            try
            {
                cDiscountPercent = Convert.ToDecimal(mdb.GetParam(iItemId, "RptExceptionalOrders_DiscountPercent"));
            }
            catch
            {
            }
            sql = sql.Replace("@cDiscountPercent", (cDiscountPercent / 100.0m).ToString());
            // For the Receipt mode, the query filters and orders on the order's creation date
            // instead of its start date.
            if (eByWhat == RptOrders_ByWhat_e.Receipt)
                sql = sql.Replace("O.dtStart", "O.dtCreated");
            var dv = mdb.ds(sql).Tables[0].DefaultView;
            string ids = "";
            var dicIds = new Dictionary<int, int>();
            // The first column is taken as the order id. Duplicates are dropped, and the first
            // occurrence keeps its place.
            foreach (DataRowView drv in dv)
            {
                var id = Convert.ToInt32(drv[0]);
                if (!dicIds.ContainsKey(id))
                {
                    if (ids.Length > 0) ids += ",";
                    ids += drv[0].ToString();
                    dicIds.Add(id, id);
                }
            }

            var iMode = 1;

            // With no rows, ids is "" and Split yields one empty string. Its conversion throws and
            // is caught, so an empty list is passed on.
            string[] ada = ids.Split(Convert.ToChar(","));
            var lstOrderIds = new List<int>();
            foreach (string s in ada)
            {
                try
                {
                    lstOrderIds.Add(Convert.ToInt32(s));
                }
                catch
                {
                }
            }
            var db = new CDBInterface(mdb, null, _Token.Cache);
            var iFilterAssoc = true;

            // The token's own item id is used here rather than the iItemId parameter. A line type
            // of -1 and mode 1 are passed as fixed values.
            var rptOrders = new CRptOrders(db, _Token.iItemId, _Token.eLang).Get(_Token.iItemId, _Token.iItemBranchId, eByWhat, (eOrderLineType_t)(-1), dtStart, dtEnd, (short)iMode, 0, 0, true, iFilterAssoc, lstOrderIds);
            DataSet ds = mdb.ConvertTodsRptOrders(rptOrders);

            return ds;
        }

        /// <summary>
        /// Returns the raw rows of the RptExceptionalOrders query as DataSet XML, with the report
        /// name added. Unlike dsRptExceptionalOrders, it never switches to the creation date.
        /// </summary>
        public static string RptExceptionalOrders(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            bool bNoVAT = false;
            try
            {
                bNoVAT = (mdb.GetParam("bRptsWithNoVat") == true.ToString());
            }
            catch
            {
            }

            int iOrderId = 0;
            int client_iClientId = 0;
            string sql = "";
            sql = mdb.SQLQuery("RptExceptionalOrders");
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@iResItemId", _Token.iItemId.ToString());
            sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@iClientId", client_iClientId.ToString());
            sql = sql.Replace("@iOrderId", iOrderId.ToString());
            sql = sql.Replace("@iLineType", (-1).ToString());
            decimal cDiscountPercent = 20;
            try
            {
                cDiscountPercent = Convert.ToDecimal(mdb.GetParam(iItemId, "RptExceptionalOrders_DiscountPercent"));
            }
            catch
            {
            }
            sql = sql.Replace("@cDiscountPercent", (cDiscountPercent / 100.0m).ToString());

            string sRpt = mdb.ds(sql).GetXml();
            // The name is inserted only if the XML text contains the literal <NewDataSet> tag.
            // Otherwise it is returned without it.
            sRpt = sRpt.Replace("<NewDataSet>", "<NewDataSet><sRptName>" + sRptName + "</sRptName>");
            return sRpt;
        }
        /// <summary>
        /// Returns one Table element per row of section 17 of the Misc query, with one child
        /// element per column. Dates are shortened, and an iColor value alternates between 1 and 2
        /// per iResLineId.
        /// </summary>
        public static string xmlResLines_AsIs(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName, Int32 iOrderId, eOrderLineType_t eLineType, eLang_t eLang)
        {
            string sql = mdb.SQLQuery("Misc");
            sql = sql.Split(System.Convert.ToChar("~"))[17];
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@iOrderId", iOrderId.ToString());
            sql = sql.Replace("@iLineType", ((int)eLineType).ToString());

            DataSet ds = mdb.ds(sql);

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            System.Xml.XmlElement xmlNewDataSet = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.AppendChild(xmlNewDataSet);

            System.Xml.XmlElement xmlit;
            System.Xml.XmlText xmLitv;

            System.Xml.XmlElement xmlTable;
            xmlit = xmlDoc.CreateElement("sRptName");
            xmLitv = xmlDoc.CreateTextNode(EZCommon.CStr.ParseXmlCompitible(sRptName));
            xmlit.AppendChild(xmLitv);
            xmlNewDataSet.AppendChild(xmlit);

            xmlit = xmlDoc.CreateElement("dtNow");
            xmLitv = xmlDoc.CreateTextNode(EZCommon.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
            xmlit.AppendChild(xmLitv);
            xmlNewDataSet.AppendChild(xmlit);

            // The element is written only when bHeadOffice is true, so its text is always "1".
            if (bHeadOffice)
            {
                xmlit = xmlDoc.CreateElement("bHeadOffice");
                xmLitv = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
                xmlit.AppendChild(xmLitv);
                xmlNewDataSet.AppendChild(xmlit);
            }

            int row_iResLineId = -1;
            int curColor = 1;
            for (int iRow = 0; iRow < ds.Tables[0].Rows.Count; iRow++)
            {
                xmlTable = xmlDoc.CreateElement("Table");
                xmlNewDataSet.AppendChild(xmlTable);
                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    string sRow = "";
                    ds.Tables[0].Columns[i].DataType.ToString();
                    // The column type is detected by its type name containing "DateTime".
                    // dtCreated and dtUpdate get date and time in the current culture's short
                    // formats; other date columns get the date only.
                    if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
                    {
                        string sCol = ds.Tables[0].Columns[i].ColumnName;
                        if (sCol == "dtCreated" || sCol == "dtUpdate")
                        {
                            try
                            {
                                sRow = Convert.ToDateTime(ds.Tables[0].Rows[iRow][i]).ToShortDateString() + " " + Convert.ToDateTime(ds.Tables[0].Rows[iRow][i]).ToShortTimeString();
                            }
                            catch
                            {
                                // A null date fails conversion and becomes an empty text.
                                sRow = "";
                            }
                        }
                        else
                        {
                            try
                            {
                                sRow = Convert.ToDateTime(ds.Tables[0].Rows[iRow][i]).ToShortDateString();
                            }
                            catch
                            {
                                sRow = "";
                            }
                        }
                    }
                    else
                    {
                        // Non-date values use ToString, which gives an empty text for DBNull.
                        sRow = ds.Tables[0].Rows[iRow][i].ToString();
                    }

                    // Column names become element names, so each must be a valid XML name or
                    // CreateElement throws.
                    xmlit = xmlDoc.CreateElement(ds.Tables[0].Columns[i].ColumnName);
                    xmLitv = xmlDoc.CreateTextNode(sRow);
                    xmlit.AppendChild(xmLitv);
                    xmlTable.AppendChild(xmlit);
                }



                // The color flips whenever iResLineId differs from the previous row. The start
                // value of -1 makes the first row flip to 2. Example: ids 7, 7, 8 give colors 2,
                // 2, 1. The column must exist and be non-null.
                if (row_iResLineId != Convert.ToInt32(ds.Tables[0].Rows[iRow]["iResLineId"]))
                {
                    row_iResLineId = Convert.ToInt32(ds.Tables[0].Rows[iRow]["iResLineId"]);
                    if (curColor == 1)
                        curColor = 2;
                    else
                        curColor = 1;
                }
                xmlit = xmlDoc.CreateElement("iColor");
                xmLitv = xmlDoc.CreateTextNode(curColor.ToString());
                xmlit.AppendChild(xmLitv);
                xmlTable.AppendChild(xmlit);
            }

            return xmlDoc.OuterXml;
        }


    }
    /// <summary>
    /// Holds one line's data in plain public fields. The exchange rate defaults to 1 and the
    /// sub-tender text to empty.
    /// </summary>
    public class CRptZ2Line
    {
        public eInvoiceType_t eInvoiceType;
        public int iInvoiceId;
        public DateTime dtCreated;
        public eTenderType_t eTenderType;
        public Int16 iCardId;
        public string sTender;
        public Int16 iCurrency;
        public decimal cExchangerate = 1;
        public decimal cAmount;
        public decimal cAmountCurrency;
        public Int32 iQty;
        public string sSubTender = "";
    }
}
