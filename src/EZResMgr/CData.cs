using EZBrain.RoomsBoard;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// The reports' XML.
    /// </summary>
    public static class CData
    {
        /// <summary>
        /// The first part of the report's named query with its values: @bHeadOffice, @iInvoiceItemId,
        /// @iItemId / @iResItemId, @iHPIndex, @dtStart, @dtEnd (yyyy-MM-dd), @iUserId, @iClientId,
        /// @iOrderId, @iInvoiceInternalKey, @iResLine, @lstResLines (the lines, "0" for none);
        /// @iInvoiceType -1 and @iInvoiceId 0 (all).
        /// </summary>
        private static DataSet dsRpt(CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex, string sRptName,
            int iUserId, DateTime dtStart, DateTime dtEnd, int iClientId, int iOrderId, int iInvoiceInternalKey, int iResLine, CLstReservationLines lstReservationLines)
        {
            // Invoices keeps its dates in quotes for the screens that write them into its text.
            string sSql = a_mdb.SQLQuery(sRptName).Split('~')[0].Replace("'@dtStart'", "@dtStart").Replace("'@dtEnd'", "@dtEnd");
            Dictionary<string, object> dicArgs = new Dictionary<string, object>
            {
                { "@bHeadOffice", bHeadOffice ? 1 : 0 }, { "@iInvoiceItemId", (int)iInvoiceItemId }, { "@iResItemId", (int)iItemId },
                { "@iItemId", (int)iItemId }, { "@iHPIndex", iHPIndex }, { "@dtStart", dtStart.ToString("yyyy-MM-dd") },
                { "@dtEnd", dtEnd.ToString("yyyy-MM-dd") }, { "@iUserId", iUserId }, { "@iClientId", iClientId }, { "@iOrderId", iOrderId },
                { "@iInvoiceInternalKey", iInvoiceInternalKey }, { "@iInvoiceType", -1 }, { "@iInvoiceId", 0 }, { "@iResLine", iResLine }
            };
            // One parameter a line: @lstResLines0, @lstResLines1, ...
            List<int> lstResLines = lstReservationLines == null || lstReservationLines.Count == 0 ? new List<int> { 0 } : lstReservationLines.lst;
            List<string> lstNames = new List<string>();
            for (int i = 0; i < lstResLines.Count; i++)
            {
                lstNames.Add("@lstResLines" + i);
                dicArgs.Add(lstNames[i], lstResLines[i]);
            }
            sSql = sSql.Replace("@lstResLines", string.Join(", ", lstNames.ToArray()));
            DataSet ds = a_mdb.ds(sSql, dicArgs);
            ds.DataSetName = "NewDataSet";
            return ds;
        }

        /// <summary>
        /// The report's XML: NewDataSet{sRptName (the title), sdtStart, sdtEnd (the last day), bHideDraftMarks, Table...}.
        /// </summary>
        private static string xmlRpt(DataSet ds, string sTitle, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ds.GetXml());
            XmlElement elDraft = doc.CreateElement("bHideDraftMarks");
            elDraft.InnerText = bHideDraftMarks ? "1" : "0";
            XmlElement elStart = doc.CreateElement("sdtStart");
            elStart.InnerText = dtStart.ToString("dd/MM/yyyy");
            XmlElement elEnd = doc.CreateElement("sdtEnd");
            elEnd.InnerText = dtEnd.AddDays(-1).ToString("dd/MM/yyyy");
            XmlElement elName = doc.CreateElement("sRptName");
            elName.InnerText = sTitle;
            doc.DocumentElement.PrependChild(elDraft);
            doc.DocumentElement.PrependChild(elEnd);
            doc.DocumentElement.PrependChild(elStart);
            doc.DocumentElement.PrependChild(elName);
            return doc.OuterXml;
        }

        /// <summary>
        /// The report's rows for a period, of a client, an order or one document (0 for all).
        /// </summary>
        public static DataSet dsInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey)
        {
            return dsRpt(a_mdb, bHeadOffice, iInvoiceItemId, iItemId, iHPIndex, sRptName, iUserId, dtStart, dtEnd, iClientId, iOrderId, iInvoiceInternalKey, 0, null);
        }

        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey)
        {
            return xmlInvoiceRpt(a_Token, a_mdb, bHeadOffice, iInvoiceItemId, iItemId, iHPIndex, sRptName, sTitle, iUserId, dtStart, dtEnd,
                bHideDraftMarks, iClientId, iOrderId, iInvoiceInternalKey, 0, null);
        }

        /// <summary>
        /// As above, for one reservation line (iResLine) or a list of lines of the order (0 and empty: the whole order).
        /// </summary>
        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey,
            int iResLine, CLstReservationLines lstReservationLines)
        {
            DataSet ds = dsRpt(a_mdb, bHeadOffice, iInvoiceItemId, iItemId, iHPIndex, sRptName, iUserId, dtStart, dtEnd, iClientId, iOrderId,
                iInvoiceInternalKey, iResLine, lstReservationLines);
            return xmlRpt(ds, sTitle, dtStart, dtEnd, bHideDraftMarks);
        }

        /// <summary>
        /// The XML of the report sRptName for a period: the first part of its named query
        /// (@bHeadOffice, @iInvoiceItemId, @iItemId, @iHPIndex, @dtStart, @dtEnd), as
        /// NewDataSet{sRptName (the title), sdtStart, sdtEnd, Table...}.
        /// </summary>
        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, short iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks)
        {
            string sSql = a_mdb.SQLQuery(sRptName).Split('~')[0];
            DataSet ds = a_mdb.ds(sSql, new Dictionary<string, object>
            {
                { "@bHeadOffice", bHeadOffice ? 1 : 0 }, { "@iInvoiceItemId", (int)iInvoiceItemId }, { "@iItemId", (int)iItemId },
                { "@iHPIndex", (int)iHPIndex }, { "@dtStart", dtStart.ToString("yyyy-MM-dd") }, { "@dtEnd", dtEnd.ToString("yyyy-MM-dd") }
            });
            ds.DataSetName = "NewDataSet";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ds.GetXml());
            XmlElement elStart = doc.CreateElement("sdtStart");
            elStart.InnerText = dtStart.ToString("dd/MM/yyyy");
            XmlElement elEnd = doc.CreateElement("sdtEnd");
            elEnd.InnerText = dtEnd.AddDays(-1).ToString("dd/MM/yyyy");
            XmlElement elName = doc.CreateElement("sRptName");
            elName.InnerText = sTitle;
            doc.DocumentElement.PrependChild(elEnd);
            doc.DocumentElement.PrependChild(elStart);
            doc.DocumentElement.PrependChild(elName);
            return doc.OuterXml;
        }
    }
}
