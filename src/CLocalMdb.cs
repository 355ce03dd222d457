/*
 * Builds an XML report that pairs income lines with expense lines per sub-item (room) for one item
 * and date range, returned as a single string rooted at NewDataSet. Two SQL texts are fetched by
 * name from the CMdb and filled in by string replacement. Income rows with no sub-item are first
 * reassigned through Adds and Reservations lookups. Both result sets are then viewed sorted by
 * iSubItemId and walked with two cursors in a merge, emitting one Room element per sub-item that
 * holds an Income block, an Expenses block, or both. Errors inside the report are logged, and the
 * XML built so far is still closed and returned.
 */
using EZCommon;
using EZdb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace GarveZo
{
    /// <summary>
    /// Static helpers that read report data through a CMdb and render it as XML text.
    /// </summary>
    public static class CLocalMdb
    {
        /// <summary>
        /// Returns the report XML for sRpt; only "RptInExRoom" produces Room elements, and any
        /// other value yields just the NewDataSet wrapper with sRptName. An iSubItemId_FilterBy of
        /// 0 reports every sub-item. A positive value restricts income through the view filter and
        /// expenses through the query parameter to that one sub-item. Dates reach the SQL as
        /// yyyy-MM-dd, so only their date part is used.
        /// </summary>
        public static string XmlRptBySubItem(
            bool bHeadOffice, 
            CMdb _mdb, 
            short iItemId, 
            string sRpt, 
            string sRptName, 
            DateTime dtStart, 
            DateTime dtEnd,
            int iSubItemId_FilterBy)
        {
            // Scratch value for the sub-item resolved during the fix-up pass over income rows; the
            // merge below does not read it.
            int iSubItemId = 0;
            StringBuilder sbRpt = new StringBuilder();
            string sSql;

            DataSet ds;
            DataRow dr;

            // Merge cursor for the income view: the current row index and the sub-item id at that
            // row. An id of 0 means no usable row remains or none has been found yet.
            int iSubItemIdIncome = 0, iRowIncome = 0;
            // The same pair of cursor values for the expenses view.
            int iSubItemIdExpense = 0, iRowExpense = 0;

            int iLoopSubItem;

            string sSubItemName = "";

            // sRptName is written as given, unlike the text columns below, which go through
            // CStr.ParseXmlCompitible.
            sbRpt.Append("<NewDataSet>");
            sbRpt.Append("<sRptName>");
            sbRpt.Append(sRptName);
            sbRpt.Append("</sRptName>");
            sbRpt.Append("");

            if (sRpt == "RptInExRoom")
            {
                try
                {
                    // The income query is loaded by name, stripped of remarks and filled by plain
                    // text replacement. @iSubItemId always receives 0 here, whatever the caller's
                    // filter; that filter is applied afterwards on the DataView.
                    sSql = _mdb.SQLQuery("RoomsIncome_InvoiceLines");
                    sSql = _mdb.RemoveRemarks(sSql);
                    sSql = sSql.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                    sSql = sSql.Replace("@iSubItemId", "0");
                    sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                    sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                    ds = _mdb.ds(sSql);

                    int iRefId;
                    int iOrderId;
                    int iResLineId;
                    // Fix-up pass: an income row whose iSubItemId is 0 and whose iRefType is 2 has
                    // its sub-item looked up through Adds (by order and line id) and then
                    // Reservations (by order and reservation line). The row is rewritten in place
                    // when a positive id is found.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        if (dr["iSubItemId"].ToString()=="0" && dr["iRefType"].ToString() == "2")
                        {
                            // The method parameter iItemId is reassigned from the row here. The
                            // expenses query further down substitutes this variable, so once any
                            // row matches, that query gets the last matching row's item id.
                            iItemId = Convert.ToInt16(dr["iItemId"]);
                            iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                            iOrderId=Convert.ToInt32(dr["iOrderId"]);
                            iRefId=Convert.ToInt32(dr["iRefId"]);

                            //Check its add
                            sSql = "select iResLineId from Adds where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iLineId = @iLineId";

                            // The row's iRefId is used as the Adds line id.
                            sSql = sSql.Replace("@iItemId", iItemId.ToString());
                            sSql = sSql.Replace("@iLineId", iRefId.ToString());
                            sSql = sSql.Replace("@iOrderId", iOrderId.ToString());

                            // If the Adds lookup throws, iResLineId becomes 0, and the
                            // Reservations lookup below still runs with that 0.
                            try
                            {
                                iResLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                            }
                            catch (System.Exception ex)
                            {
                                iResLineId = 0;
                            }

                            // Reservations is matched on the reservation line found above and
                            // limited to iLineStatus 1 and iStatus 1; a lookup that throws yields
                            // 0.
                            sSql = "select iSubItemId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iResLineId = @iResLineId and iLineStatus = 1 and iStatus = 1";
                            sSql = sSql.Replace("@iItemId", iItemId.ToString());
                            sSql = sSql.Replace("@iSubItemId", iSubItemId.ToString());
                            sSql = sSql.Replace("@iOrderId", iOrderId.ToString());
                            sSql = sSql.Replace("@iResLineId", iResLineId.ToString());
                            try
                            {

                                iSubItemId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                            }
                            catch (Exception ex)
                            {
                                iSubItemId = 0;
                            }
                            // Only a positive result is written back, so unresolved rows keep
                            // iSubItemId 0, which the merge treats the same as having no row.
                            if (iSubItemId > 0) dr["iSubItemId"] = iSubItemId.ToString() ;
                        }
                    }

                    // DefaultView is a view over the same table, so it sees the ids rewritten
                    // above. With no filter, rows are sorted by iSubItemId for the merge. With a
                    // filter, only that sub-item's rows remain; they share one key, so no sort is
                    // set.
                    DataView dvIncome = ds.Tables[0].DefaultView;
                    if (iSubItemId_FilterBy == 0)
                    {
                        dvIncome.Sort = "iSubItemId";
                    }
                    else
                    {
                        dvIncome.RowFilter = "iSubItemId = " + iSubItemId_FilterBy.ToString() ;
                    }

                    // Expenses come from a second named query, which receives the caller's
                    // iSubItemId_FilterBy and the iItemId variable as it stands after the fix-up
                    // pass.
                    sSql = _mdb.SQLQuery("RptExpensesGroupByRoom");
                    sSql = _mdb.RemoveRemarks(sSql);
                    sSql = sSql.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                    sSql = sSql.Replace("@iSubItemId", iSubItemId_FilterBy.ToString());
                    sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                    sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                    DataView dvExpenses = _mdb.ds(sSql).Tables[0].DefaultView;
                    // Both views must be ascending by iSubItemId so that the two-cursor merge
                    // finds each sub-item's rows together.
                    dvExpenses.Sort = "iSubItemId";

                    // Primes the income cursor: it reads the first row's id and steps forward
                    // while the id is 0 or unreadable. Reading past the last row throws, and the
                    // catch turns that into 0. So when every row is 0, the scan stops with
                    // iRowIncome equal to the row count.
                    if (dvIncome.Count > 0)
                    {
                        try
                        {
                            iSubItemIdIncome = Convert.ToInt32(dvIncome[iRowIncome]["iSubItemId"]);
                        }
                        catch
                        {
                            iSubItemIdIncome = 0;
                        }
                        while (iSubItemIdIncome == 0 && iRowIncome < dvIncome.Count)
                        {
                            
                            iRowIncome++;
                            try
                            {
                                iSubItemIdIncome = Convert.ToInt32(dvIncome[iRowIncome]["iSubItemId"]);
                            }
                            catch
                            {
                                iSubItemIdIncome = 0;
                            }
                        }
                    }

                    // Primes the expense cursor the same way.
                    if (dvExpenses.Count > 0)
                    {
                        try
                        {
                            iSubItemIdExpense = Convert.ToInt32(dvExpenses[iRowExpense]["iSubItemId"]);
                        }
                        catch
                        {
                            iSubItemIdExpense = 0;
                        }
                        while (iSubItemIdExpense == 0 && iRowExpense < dvExpenses.Count)
                        {
                            
                            iRowExpense++;
                            try
                            {
                                iSubItemIdExpense = Convert.ToInt32(dvExpenses[iRowExpense]["iSubItemId"]);
                            }
                            catch
                            {
                                iSubItemIdExpense = 0;
                            }
                        }
                    }

                    // Each pass emits one Room for the smaller current id, or one shared Room when
                    // both ids are equal, and advances the chosen cursor past every row with that
                    // id. Example: income ids 3,3,5 and expense ids 3,7 give Room 3 with two
                    // income tables and one expense table, then Room 5 with income only, then Room
                    // 7 with expenses only. After that, both cursors read past the end and become
                    // 0, and the loop ends.
                    while ((iSubItemIdIncome > 0 || iSubItemIdExpense > 0) 
                        && (iRowIncome < dvIncome.Count || iRowExpense < dvExpenses.Count))
                    {
                        // Income-only branch: taken when the income id is positive and either
                        // below the expense id or the expense side is at 0.
                        if (iSubItemIdIncome < iSubItemIdExpense && iSubItemIdIncome > 0 || (iSubItemIdIncome > 0 && iSubItemIdExpense==0))
                        {
                            // List Income only

                            iLoopSubItem = iSubItemIdIncome;
                            sSubItemName = iLoopSubItem > 0 ? _mdb.SubItemName(iLoopSubItem) : "";

                            sbRpt.Append("<Room>");
                            sbRpt.Append("<iSubItemId>");sbRpt.Append(iLoopSubItem.ToString());sbRpt.Append("</iSubItemId>");
                            // The room name is looked up through _mdb.SubItemName and escaped with
                            // CStr.ParseXmlCompitible.
                            sbRpt.Append("<sSubItemName>");sbRpt.Append(iLoopSubItem > 0 ? CStr.ParseXmlCompitible(_mdb.SubItemName(iLoopSubItem)) : "");sbRpt.Append("</sSubItemName>");
                            sbRpt.Append("<Income>");
                            // Copies rows while they share iLoopSubItem, reading the next id after
                            // each row. Because 0 doubles as end-of-data, a row whose id is 0 or
                            // cannot be converted stops this side of the merge at that point.
                            while (iRowIncome < dvIncome.Count && iLoopSubItem == iSubItemIdIncome)
                            {
                                sbRpt.Append("<Table>");
                                sbRpt.Append("<iOrderId>");sbRpt.Append(dvIncome[iRowIncome]["iOrderId"].ToString());sbRpt.Append("</iOrderId>");
                                sbRpt.Append("<iInvoiceId>");sbRpt.Append(dvIncome[iRowIncome]["iInvoiceId"].ToString());sbRpt.Append("</iInvoiceId>");
                                // Dates and amounts use their default ToString form, so their text
                                // follows the current culture; of the row fields, only sDesc is
                                // escaped.
                                sbRpt.Append("<dtInvoice>");sbRpt.Append(dvIncome[iRowIncome]["dtInvoice"].ToString());sbRpt.Append("</dtInvoice>");
                                sbRpt.Append("<sDesc>");sbRpt.Append( CStr.ParseXmlCompitible( dvIncome[iRowIncome]["sDesc"].ToString() ) );sbRpt.Append("</sDesc>");
                                sbRpt.Append("<iCurrency>");sbRpt.Append(dvIncome[iRowIncome]["iCurrency"].ToString());sbRpt.Append("</iCurrency>");
                                sbRpt.Append("<cExchangeRate>");sbRpt.Append(dvIncome[iRowIncome]["cExchangeRate"].ToString());sbRpt.Append("</cExchangeRate>");
                                sbRpt.Append("<cAmount>");sbRpt.Append(dvIncome[iRowIncome]["cAmount"].ToString());sbRpt.Append("</cAmount>");
                                sbRpt.Append("<cAmountNoVat>");sbRpt.Append(dvIncome[iRowIncome]["cAmountNoVat"].ToString());sbRpt.Append("</cAmountNoVat>");
                                sbRpt.Append("");
                                sbRpt.Append("");
                                sbRpt.Append("</Table>");

                                iRowIncome++;
                                try
                                {
                                    iSubItemIdIncome = Convert.ToInt32(dvIncome[iRowIncome]["iSubItemId"]);
                                }
                                catch
                                {
                                    iSubItemIdIncome = 0;
                                }
                            }
                            sbRpt.Append("</Income>");
                            sbRpt.Append("</Room>");
                        } 
                        else if (iSubItemIdIncome == iSubItemIdExpense && iSubItemIdIncome>0)
                        {
                            // Both Income and expenses

                            iLoopSubItem = iSubItemIdIncome;
                            sSubItemName = iLoopSubItem > 0 ? _mdb.SubItemName(iLoopSubItem) : "";

                            // Equal ids: one Room carries this sub-item's income rows followed by
                            // its expense rows, and both cursors move past the id.
                            sbRpt.Append("<Room>");
                            sbRpt.Append("<iSubItemId>"); sbRpt.Append(iLoopSubItem.ToString()); sbRpt.Append("</iSubItemId>");
                            sbRpt.Append("<sSubItemName>"); sbRpt.Append(iLoopSubItem > 0 ? CStr.ParseXmlCompitible( _mdb.SubItemName(iLoopSubItem)) : ""); sbRpt.Append("</sSubItemName>");
                            sbRpt.Append("<Income>");
                            while (iRowIncome < dvIncome.Count && iLoopSubItem == iSubItemIdIncome)
                            {
                                sbRpt.Append("<Table>");
                                sbRpt.Append("<iOrderId>"); sbRpt.Append(dvIncome[iRowIncome]["iOrderId"].ToString()); sbRpt.Append("</iOrderId>");
                                sbRpt.Append("<iInvoiceId>"); sbRpt.Append(dvIncome[iRowIncome]["iInvoiceId"].ToString()); sbRpt.Append("</iInvoiceId>");
                                sbRpt.Append("<dtInvoice>"); sbRpt.Append(dvIncome[iRowIncome]["dtInvoice"].ToString()); sbRpt.Append("</dtInvoice>");
                                sbRpt.Append("<sDesc>"); sbRpt.Append(CStr.ParseXmlCompitible(dvIncome[iRowIncome]["sDesc"].ToString())); sbRpt.Append("</sDesc>");
                                sbRpt.Append("<iCurrency>"); sbRpt.Append(dvIncome[iRowIncome]["iCurrency"].ToString()); sbRpt.Append("</iCurrency>");
                                sbRpt.Append("<cExchangeRate>"); sbRpt.Append(dvIncome[iRowIncome]["cExchangeRate"].ToString()); sbRpt.Append("</cExchangeRate>");
                                sbRpt.Append("<cAmount>"); sbRpt.Append(dvIncome[iRowIncome]["cAmount"].ToString()); sbRpt.Append("</cAmount>");
                                sbRpt.Append("<cAmountNoVat>"); sbRpt.Append(dvIncome[iRowIncome]["cAmountNoVat"].ToString()); sbRpt.Append("</cAmountNoVat>");
                                sbRpt.Append("");
                                sbRpt.Append("");
                                sbRpt.Append("</Table>");

                                iRowIncome++;
                                try
                                {
                                    iSubItemIdIncome = Convert.ToInt32(dvIncome[iRowIncome]["iSubItemId"]);
                                }
                                catch
                                {
                                    iSubItemIdIncome = 0;
                                }
                            }
                            sbRpt.Append("</Income>");

                            sbRpt.Append("<Expenses>");
                            // Expense rows for the same id; the loop ends on a new id or when
                            // reading past the last row sets the id to 0.
                            while (iRowExpense < dvExpenses.Count && iLoopSubItem == iSubItemIdExpense)
                            {
                                sbRpt.Append("<Table>");
                                sbRpt.Append("<iLineId>"); sbRpt.Append(dvExpenses[iRowExpense]["iLineId"].ToString()); sbRpt.Append("</iLineId>");
                                sbRpt.Append("<iExpenseId>"); sbRpt.Append(dvExpenses[iRowExpense]["iExpenseId"].ToString()); sbRpt.Append("</iExpenseId>");
                                sbRpt.Append("<sDesc>");sbRpt.Append(CStr.ParseXmlCompitible(dvExpenses[iRowExpense]["sDesc"].ToString()));sbRpt.Append("</sDesc>");
                                sbRpt.Append("<iExpenseType>"); sbRpt.Append(dvExpenses[iRowExpense]["iExpenseType"].ToString()); sbRpt.Append("</iExpenseType>");
                                sbRpt.Append("<dtValue>"); sbRpt.Append(dvExpenses[iRowExpense]["dtValue"].ToString()); sbRpt.Append("</dtValue>");
                                sbRpt.Append("<cInputAmount>"); sbRpt.Append(dvExpenses[iRowExpense]["cInputAmount"].ToString()); sbRpt.Append("</cInputAmount>");
                                sbRpt.Append("<cAmountNoVat>"); sbRpt.Append(dvExpenses[iRowExpense]["cAmountNoVat"].ToString()); sbRpt.Append("</cAmountNoVat>");
                                sbRpt.Append("<cVat>"); sbRpt.Append(dvExpenses[iRowExpense]["cVat"].ToString()); sbRpt.Append("</cVat>");
                                sbRpt.Append("<cAmount>"); sbRpt.Append(dvExpenses[iRowExpense]["cAmount"].ToString()); sbRpt.Append("</cAmount>");
                                sbRpt.Append("");
                                sbRpt.Append("");
                                sbRpt.Append("</Table>");

                                iRowExpense++;
                                try
                                {
                                    iSubItemIdExpense = Convert.ToInt32(dvExpenses[iRowExpense]["iSubItemId"]);
                                }
                                catch
                                {
                                    iSubItemIdExpense = 0;
                                }
                            }
                            sbRpt.Append("</Expenses>");
                            sbRpt.Append("</Room>");
                        }
                        else if ((iSubItemIdExpense < iSubItemIdIncome || iSubItemIdIncome == 0) && iSubItemIdExpense > 0)
                        {
                            // List expense only

                            iLoopSubItem = iSubItemIdExpense;
                            // Expense-only branch (the expense id is positive and below the income
                            // id, or the income side is at 0). The room name here comes from the
                            // expense row's own sSubItemName column rather than from
                            // _mdb.SubItemName.
                            sSubItemName = dvExpenses[iRowExpense]["sSubItemName"].ToString();

                            sbRpt.Append("<Room>");
                            sbRpt.Append("<iSubItemId>"); sbRpt.Append(iLoopSubItem.ToString()); sbRpt.Append("</iSubItemId>");
                            sbRpt.Append("<sSubItemName>"); sbRpt.Append(CStr.ParseXmlCompitible(sSubItemName)); sbRpt.Append("</sSubItemName>");
                            sbRpt.Append("<Expenses>");
                            while (iRowExpense < dvExpenses.Count && iLoopSubItem == iSubItemIdExpense)
                            {
                                sbRpt.Append("<Table>");
                                sbRpt.Append("<iLineId>"); sbRpt.Append(dvExpenses[iRowExpense]["iLineId"].ToString()); sbRpt.Append("</iLineId>");
                                sbRpt.Append("<iExpenseId>"); sbRpt.Append(dvExpenses[iRowExpense]["iExpenseId"].ToString()); sbRpt.Append("</iExpenseId>");
                                sbRpt.Append("<sDesc>"); sbRpt.Append(CStr.ParseXmlCompitible(dvExpenses[iRowExpense]["sDesc"].ToString())); sbRpt.Append("</sDesc>");
                                sbRpt.Append("<iExpenseType>"); sbRpt.Append(dvExpenses[iRowExpense]["iExpenseType"].ToString()); sbRpt.Append("</iExpenseType>");
                                sbRpt.Append("<dtValue>"); sbRpt.Append(dvExpenses[iRowExpense]["dtValue"].ToString()); sbRpt.Append("</dtValue>");
                                sbRpt.Append("<cInputAmount>"); sbRpt.Append(dvExpenses[iRowExpense]["cInputAmount"].ToString()); sbRpt.Append("</cInputAmount>");
                                sbRpt.Append("<cAmountNoVat>"); sbRpt.Append(dvExpenses[iRowExpense]["cAmountNoVat"].ToString()); sbRpt.Append("</cAmountNoVat>");
                                sbRpt.Append("<cVat>"); sbRpt.Append(dvExpenses[iRowExpense]["cVat"].ToString()); sbRpt.Append("</cVat>");
                                sbRpt.Append("<cAmount>"); sbRpt.Append(dvExpenses[iRowExpense]["cAmount"].ToString()); sbRpt.Append("</cAmount>");
                                sbRpt.Append("");
                                sbRpt.Append("");
                                sbRpt.Append("</Table>");

                                iRowExpense++;
                                try
                                {
                                    iSubItemIdExpense = Convert.ToInt32(dvExpenses[iRowExpense]["iSubItemId"]);
                                }
                                catch
                                {
                                    iSubItemIdExpense = 0;
                                }
                            }
                            sbRpt.Append("</Expenses>");
                            sbRpt.Append("</Room>");
                        }
                    }
            }
            catch (Exception ex)
            {
                    // Any exception in the report is logged under this tag and swallowed. The text
                    // appended before the failure is kept and still receives the closing tag
                    // below.
                    CLogger.LogErr("GarveZo.CLocalMdb.RptInExRoom", ex);
            }
        }
            // Appended on every path, including the error path and a report name other than
            // RptInExRoom.
            sbRpt.Append("</NewDataSet>");
            return sbRpt.ToString();
        }
    }
}
