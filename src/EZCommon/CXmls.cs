/*
 * Turns the first table of ds into one XML string, a header followed by the payment lines.
 * Consecutive rows with the same tender and currency pair go into one Tender element, so the rows
 * must arrive ordered by that pair. If equal pairs are not adjacent, a second Tender element opens
 * for the same pair.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// The XML documents the report pages are transformed from.
    /// </summary>
    public static class CXmls
    {
        /// <summary>
        /// The payment lines to deposit (the Deposit query's rows, ordered by tender and
        /// currency) as a NewDataSet: the business name and one Tender element per tender and
        /// currency, holding its lines (Table) numbered from 0 in iLineCounter.
        /// </summary>
        public static string xmlDepositLines(short iInvoiceItemId, CMdb a_mdb, DataSet ds, bool bRpt, string sRptName)
        {
            StringBuilder sb = new StringBuilder();
            // -1 means no Tender element is open yet, so no closing tag is written before the
            // first group.
            short iCurrTender = -1, iCurrCurrency = -1;
            int iCounter = 0;

            sb.Append("<NewDataSet>");
            sb.Append("<bRpt>" + (bRpt ? "1" : "0") + "</bRpt>");
            sb.Append("<sRptName>" + CStr.ParseXmlCompitible(sRptName) + "</sRptName>");
            sb.Append("<sBusinessName>" + CStr.ParseXmlCompitible(a_mdb.GetParam(iInvoiceItemId, "InvoiceBusinessName")) + "</sBusinessName>");
            sb.Append("<sdtNow>" + dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString() + "</sdtNow>");
            sb.Append("<bHasRows>" + (ds.Tables[0].Rows.Count > 0 ? "1" : "0") + "</bHasRows>");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                short iTender = Convert.ToInt16(dr["iTenderId"]);
                short iCurrency = Convert.ToInt16(dr["iCurrency"]);
                // A change in either the tender or the currency starts a new group.
                if (iTender != iCurrTender || iCurrency != iCurrCurrency)
                {
                    // The previous group is closed only when one was opened.
                    if (iCurrTender > -1)
                        sb.Append("</Tender>");
                    sb.Append("<Tender>");
                    sb.Append("<iTenderId>" + iTender + "</iTenderId>");
                    sb.Append("<iCurrency>" + iCurrency + "</iCurrency>");
                    sb.Append("<sCurrencySymbol>" + CStr.ParseXmlCompitible(dr["sCurrencySymbol"].ToString()) + "</sCurrencySymbol>");
                    sb.Append("<sCurrencyShortDesc>" + CStr.ParseXmlCompitible(dr["sCurrencyShortDesc"].ToString()) + "</sCurrencyShortDesc>");
                    iCurrTender = iTender;
                    iCurrCurrency = iCurrency;
                    // Lines are numbered per group. Rows (1,1), (1,1), (2,1) get counters 0, 1,
                    // then 0.
                    iCounter = 0;
                }
                sb.Append("<Table>");
                sb.Append("<iLineId>" + dr["iLineId"] + "</iLineId>");
                // The postfix increment writes the current value and then advances it.
                sb.Append("<iLineCounter>" + iCounter++ + "</iLineCounter>");
                sb.Append("<iInvoiceType>" + dr["iInvoiceType"] + "</iInvoiceType>");
                sb.Append("<iInvoiceId>" + dr["iInvoiceId"] + "</iInvoiceId>");
                sb.Append("<sDetails>" + CStr.ParseXmlCompitible(dr["sDetails"].ToString()) + "</sDetails>");
                // Invariant culture keeps "." as the decimal separator, whatever the user's
                // culture is. The dates above and below use the current culture's short formats.
                sb.Append("<cAmount>" + Convert.ToDecimal(dr["cAmount"]).ToString(CultureInfo.InvariantCulture) + "</cAmount>");
                sb.Append("<dtValue>" + Convert.ToDateTime(dr["dtValue"]).ToShortDateString() + "</dtValue>");
                sb.Append("</Table>");
            }
            // With an empty table no Tender element is written, and bHasRows is already 0.
            if (iCurrTender > -1)
                sb.Append("</Tender>");
            sb.Append("</NewDataSet>");
            return sb.ToString();
        }
    }
}
