using System;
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
        /// The XML of the report sRptName for a period: the first part of its named query
        /// (@bHeadOffice, @iInvoiceItemId, @iItemId, @iHPIndex, @dtStart, @dtEnd), as
        /// NewDataSet{sRptName (the title), sdtStart, sdtEnd, Table...}.
        /// </summary>
        public static DataSet dsInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }

        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }

        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, int iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks, int iClientId, int iOrderId, int iInvoiceInternalKey,
            int iResLine, EZBrain.RoomsBoard.CLstReservationLines lstReservationLines)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }

        public static string xmlInvoiceRpt(CInfoToken a_Token, CMdb a_mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, short iHPIndex,
            string sRptName, string sTitle, int iUserId, DateTime dtStart, DateTime dtEnd, bool bHideDraftMarks)
        {
            string sSql = a_mdb.SQLQuery(sRptName).Split('~')[0];
            sSql = sSql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSql = sSql.Replace("@iInvoiceItemId", iInvoiceItemId.ToString());
            sSql = sSql.Replace("@iItemId", iItemId.ToString());
            sSql = sSql.Replace("@iHPIndex", iHPIndex.ToString());
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            DataSet ds = a_mdb.ds(sSql);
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
