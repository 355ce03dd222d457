/*
 * Turns a DataSet of invoice-type rows into XML report strings rooted at NewDataSet, writing one
 * Table element per row that passes the iInvoiceType and iStatus tests. One builder lists open
 * proforma or estimate documents. The other walks the same table three times to build Invoices,
 * Reciepts and InvoiceCredit sections, optionally narrowed to one client. Client names go through
 * CStr.ParseXmlCompitible, while numbers and dates use their default or short-date culture
 * formatting.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using EZCommon;


namespace GarveZo
{
    /// <summary>
    /// Stateless XML builders; the report methods read only ds.Tables[0].
    /// </summary>
    public static class CMisc
    {
        /// <summary>
        /// Keeps rows with iStatus 0 whose type fits the requested report. A Proforma report takes
        /// Proforma and Quote rows, an Estimate report takes Estimate and Summary_Estimate rows,
        /// and any other eRptInvoiceType yields an empty list. iLineCounter numbers the written
        /// rows from 0.
        /// </summary>
        public static string xmlInvoiceSelection(
            DataSet ds, 
            string sRptName, 
            eInvoiceType_t eRptInvoiceType)
        {
            DataRow dr;
            StringBuilder sbRpt;
            int iLineCounter = 0;

            sbRpt = new StringBuilder();
            sbRpt.Append("<NewDataSet>");
            sbRpt.Append("<sRptName>" + sRptName + "</sRptName>");
            eInvoiceType_t eInvoiceType;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];
                // The numeric column is cast straight to the enum; a value with no named member
                // matches none of the cases and is skipped.
                eInvoiceType = (eInvoiceType_t)(Convert.ToInt32(dr["iInvoiceType"]));

                if ((eRptInvoiceType == eInvoiceType_t.Proforma 
                        && (eInvoiceType ==eInvoiceType_t.Proforma || eInvoiceType == eInvoiceType_t.Quote))
                    || (eRptInvoiceType==eInvoiceType_t.Estimate
                        && (eInvoiceType == eInvoiceType_t.Estimate || eInvoiceType == eInvoiceType_t.Summary_Estimate)) 
                    )
                {
                    if(Convert.ToInt32(dr["iStatus"])==0)
                    {
                        sbRpt.Append("<Table>");
                        sbRpt.Append("<iInvoiceInternalKey>" + dr["iInvoiceInternalKey"].ToString() + "</iInvoiceInternalKey>");
                        sbRpt.Append("<iInvoiceId>" + dr["iInvoiceId"].ToString() + "</iInvoiceId>");
                        sbRpt.Append("<sClientName>" + CStr.ParseXmlCompitible(dr["sClientName"].ToString()) + "</sClientName>");
                        sbRpt.Append("<iLineCounter>" + (iLineCounter++).ToString() + "</iLineCounter>");
                        sbRpt.Append("<cAmount>" + dr["cAmount"].ToString() + "</cAmount>");
                        // sdtInvoice must convert to a date here, because this method has no
                        // fallback; an unconvertible value throws out of the method.
                        sbRpt.Append("<dtValue>" + Convert.ToDateTime(dr["sdtInvoice"]).ToShortDateString() + "</dtValue>");
                        sbRpt.Append("</Table>");
                    }

                }
            }
            sbRpt.Append("</NewDataSet>");

            return sbRpt.ToString();
        }

        /// <summary>
        /// Overload that passes iClientId 0, which lets every row through the client filter of the
        /// Reciepts and InvoiceCredit sections.
        /// </summary>
        public static string xmlInvoiceJoinReciepts(DataSet ds, string sRptName)
        {
            return xmlInvoiceJoinReciepts(ds, sRptName, 0);
        }
        /// <summary>Switches the keyboard input language (EZMisc.CMisc.InputLang).</summary>
        public static void InputLang(string sLang) => EZMisc.CMisc.InputLang(sLang);
        /// <summary>
        /// Builds three sections from the same rows. Invoices takes types 0 and 3 with status 0 or
        /// -1 and ignores iClientId. Reciepts takes type 1 with status 0 or -1. InvoiceCredit takes
        /// type 3 with status 0 only, so such a row appears both under Invoices (signed cAmount)
        /// and under InvoiceCredit (absolute amount).
        /// </summary>
        public static string xmlInvoiceJoinReciepts(DataSet ds, string sRptName, int iClientId)
        {
            
            DataRow dr;
            StringBuilder sbRpt;
            // Invoices have their own counter, while iLineCounter_IR is shared by Reciepts and
            // InvoiceCredit: two receipts get 0 and 1, and the first credit then gets 2.
            int iLineCounter = 0;
            int iLineCounter_IR = 0;

            sbRpt = new StringBuilder();
            sbRpt.Append("<NewDataSet>");
            sbRpt.Append("<sRptName>" + sRptName + "</sRptName>");

            sbRpt.Append("<Invoices>");
            int i;
            int iInvoiceType;
            int iStatus;
            // 2001-01-01 marks an sdtInvoice that did not convert, in which case the raw column
            // text is written instead of a short date. A real date of 2001-01-01 also compares
            // equal and is written as raw text.
            DateTime dt = Convert.ToDateTime("2001-01-01");

            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];
                iInvoiceType = Convert.ToInt32(dr["iInvoiceType"]);
                iStatus = Convert.ToInt16(dr["iStatus"]);
                
                if (Convert.ToInt32(dr["iInvoiceType"]) == 0
                    || Convert.ToInt32(dr["iInvoiceType"]) == 3
                    )     // Invoices
                {
                    if (Convert.ToInt32(dr["iStatus"]) == 0 || Convert.ToInt32(dr["iStatus"]) == -1)
                    {
                        sbRpt.Append("<Table>");
                        sbRpt.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                        sbRpt.Append("<iInvoiceInternalKey>" + dr["iInvoiceInternalKey"].ToString() + "</iInvoiceInternalKey>");
                        sbRpt.Append("<iInvoiceId>" + dr["iInvoiceId"].ToString() + "</iInvoiceId>");
                        sbRpt.Append("<sClientName>" + CStr.ParseXmlCompitible(dr["sClientName"].ToString()) + "</sClientName>");
                        sbRpt.Append("<iLineCounter>" + (iLineCounter++).ToString() + "</iLineCounter>");
                        sbRpt.Append("<cAmount>" + dr["cAmount"].ToString() + "</cAmount>");
                        dt = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dt = Convert.ToDateTime(dr["sdtInvoice"]);
                        }
                        catch
                        {
                        }
                        if (dt != Convert.ToDateTime("2001-01-01"))
                        {
                            sbRpt.Append("<dtValue>" + dt.ToShortDateString() + "</dtValue>");
                        }
                        else
                        {
                            sbRpt.Append("<dtValue>" + dr["sdtInvoice"].ToString() + "</dtValue>");
                        }
                        sbRpt.Append("</Table>");
                    }
                }
            }
            sbRpt.Append("</Invoices>");


            sbRpt.Append("<Reciepts>");
            // Each section rescans all rows from the start, so rows within a section keep the
            // table's order.
            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];
                if ( Convert.ToInt32(dr["iInvoiceType"]) == 1)       // Reciepts
                {
                    if (Convert.ToInt32(dr["iStatus"]) == 0 || Convert.ToInt32(dr["iStatus"]) == -1)
                    {
                        // iClientId 0 passes every row, a positive id passes only rows with that
                        // iClientId, and a negative id passes none.
                        if (iClientId == 0
                            || (iClientId > 0
                            && Convert.ToInt32(dr["iClientId"]) == iClientId))
                        {
                            sbRpt.Append("<Table>");
                            sbRpt.Append("<iInvoiceType>" + Convert.ToInt32(dr["iInvoiceType"]).ToString() + "</iInvoiceType>");
                            sbRpt.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                            sbRpt.Append("<iInvoiceInternalKey>" + dr["iInvoiceInternalKey"].ToString() + "</iInvoiceInternalKey>");
                            sbRpt.Append("<iInvoiceId>" + dr["iInvoiceId"].ToString() + "</iInvoiceId>");
                            sbRpt.Append("<sClientName>" + CStr.ParseXmlCompitible(dr["sClientName"].ToString()) + "</sClientName>");
                            sbRpt.Append("<iLineCounter>" + (iLineCounter_IR++).ToString() + "</iLineCounter>");
                            // Receipt amounts come from the cReciepts column, not cAmount.
                            sbRpt.Append("<cAmount>" + dr["cReciepts"].ToString() + "</cAmount>");
                            dt = Convert.ToDateTime("2001-01-01");
                            try
                            {
                                dt = Convert.ToDateTime(dr["sdtInvoice"]);
                            }
                            catch
                            {}
                            if(dt!= Convert.ToDateTime("2001-01-01"))
                            {
                                sbRpt.Append("<dtValue>" + dt.ToShortDateString() + "</dtValue>");
                            }
                            else
                            {
                                sbRpt.Append("<dtValue>" + dr["sdtInvoice"].ToString() + "</dtValue>");
                            }
                            sbRpt.Append("</Table>");
                        }
                    }
                }
            }
            sbRpt.Append("</Reciepts>");

            sbRpt.Append("<InvoiceCredit>");
            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];
                if (Convert.ToInt32(dr["iInvoiceType"]) == 3 
                    && Convert.ToInt32(dr["iStatus"]) == 0)       //  Invoice Credit
                {
                    if (iClientId == 0
                        || (iClientId > 0
                        && Convert.ToInt32(dr["iClientId"]) == iClientId))
                    {
                        sbRpt.Append("<Table>");
                        sbRpt.Append("<iInvoiceType>" + Convert.ToInt32(dr["iInvoiceType"]).ToString() + "</iInvoiceType>");
                        sbRpt.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                        sbRpt.Append("<iInvoiceInternalKey>" + dr["iInvoiceInternalKey"].ToString() + "</iInvoiceInternalKey>");
                        sbRpt.Append("<iInvoiceId>" + dr["iInvoiceId"].ToString() + "</iInvoiceId>");
                        sbRpt.Append("<sClientName>" + CStr.ParseXmlCompitible(dr["sClientName"].ToString()) + "</sClientName>");
                        sbRpt.Append("<iLineCounter>" + (iLineCounter_IR++).ToString() + "</iLineCounter>");
                        // Credits are reported as the absolute value of cAmount, so a negative
                        // credit amount prints as positive.
                        sbRpt.Append("<cAmount>" + Math.Abs(Convert.ToDecimal(dr["cAmount"])).ToString() + "</cAmount>");
                        dt = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dt = Convert.ToDateTime(dr["sdtInvoice"]);
                        }
                        catch
                        { }
                        if (dt != Convert.ToDateTime("2001-01-01"))
                        {
                            sbRpt.Append("<dtValue>" + dt.ToShortDateString() + "</dtValue>");
                        }
                        else
                        {
                            sbRpt.Append("<dtValue>" + dr["sdtInvoice"].ToString() + "</dtValue>");
                        }
                        sbRpt.Append("</Table>");
                    }
                }
            }
            sbRpt.Append("</InvoiceCredit>");

            sbRpt.Append("</NewDataSet>");

            return sbRpt.ToString();
        }
    }
}
