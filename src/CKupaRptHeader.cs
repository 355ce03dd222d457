/*
 * Keeps one report header and its line rows, reads them from the KupaRptHeader and KupaRptLines
 * tables, saves them either directly through _mdb or through _Service when one is set, and renders
 * the header with its tender rows as an XML string. Callers set _mdb, and optionally _Service,
 * before calling anything. LoadFromDB fills the fields and lstLines, which InsUpd, Del and sXML
 * then read. Each method catches its own exceptions: the database methods return false, and sXML
 * logs the error and returns an empty string.
 */
namespace GarveZo
{
	using System;
    using System.Data;
    using System.Xml;
    using System.Collections;
    using EZdb;
    using EZMisc;
    using EZMiscForms;
    using EZCommon;

    public class CKupaRptHeader
    {
        /// <summary>
        /// Defaults to true, so InsUpd saves a newly built header as active unless a caller clears
        /// it first.
        /// </summary>
        public bool bActive = true;
        /// <summary>
        /// iItemId and iKupaId together key the header row and its line rows.
        /// </summary>
        public Int16 iItemId;
        /// <summary>
        /// A value of 0 means the header has not been saved yet, which is the only case in which
        /// InsUpd writes anything.
        /// </summary>
        public Int16 iKupaId;
        public int iClerkId;
        public DateTime dtCreated;
        /// <summary>
        /// Holds CKupaRptLine objects; InsUpd iterates it, so it must be non-null before that call.
        /// </summary>
        public ArrayList lstLines;
        public CMdb _mdb;
        /// <summary>
        /// When null, all writes go through _mdb; otherwise InsUpd and Del go through this service
        /// instead.
        /// </summary>
        public CWebService _Service;


        /// <summary>
        /// The ids are stored before the try, so they change even when the method returns false. If
        /// no header row matches, iClerkId, dtCreated and bActive keep their earlier values, but
        /// lines are still loaded.
        /// </summary>
        public bool LoadFromDB(Int16 a_iItemId, Int16 a_iKupaId)
        {
            bool bRes = true;

            iItemId = a_iItemId;
            iKupaId = a_iKupaId;
            try
            {
                string sQuery = "select * from KupaRptHeader where iItemId = " + iItemId.ToString() +
                    " and iKupaId = " + iKupaId.ToString();
                DataSet ds = _mdb.ds(sQuery);
                DataRow dr;
                if (ds.Tables[0].Rows.Count > 0)
                {
                    dr = ds.Tables[0].Rows[0];
                    iClerkId = Convert.ToInt32(dr["iClerkId"]);
                    dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    bActive = Convert.ToBoolean(dr["bActive"]);
                }
                sQuery = "select * from KupaRptLines where iItemId = " + iItemId.ToString() +
                    " and iKupaId = " + iKupaId.ToString();
                ds = _mdb.ds(sQuery);
                // An existing list is cleared rather than replaced, so repeated loads do not pile
                // up lines.
                if (lstLines == null)
                {
                    lstLines = new ArrayList();
                }
                else
                {
                    lstLines.Clear();
                }
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    CKupaRptLine kpl = new CKupaRptLine();
                    // Int16 conversions throw on values above 32767; the catch then returns false,
                    // leaving lstLines partly filled.
                    kpl.iItemId = Convert.ToInt16(dr["iItemId"]);
                    kpl.iLineId = Convert.ToInt32(dr["iLineId"]);
                    kpl.iKupaId = Convert.ToInt16(dr["iKupaId"]);
                    kpl.iInvoiceTenderLineId = Convert.ToInt32(dr["iInvoiceTenderLineId"]);
                    lstLines.Add(kpl);
                }
            }
            catch (System.Exception err)
            {
                bRes = false;
            }
            return bRes;
        }


        /// <summary>
        /// Soft-deletes the header: without a service it sets bActive to 0 and stamps dtRepl. Line
        /// rows are left untouched. It returns true without doing anything when iKupaId is 0 or
        /// negative.
        /// </summary>
        public bool Del()
        {
            bool bRes = true;

            try
            {
                if (_Service == null)
                {
                    if (iKupaId > 0)
                    {
                        string sQuery = "update KupaRptHeader set bActive = 0, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and " +
                            "iKupaId = @iKupaId";

                        sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                        sQuery = sQuery.Replace("@iKupaId", iKupaId.ToString());
                        sQuery = sQuery.Replace("@dtRepl", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        bRes = _mdb.ExecuteSQL(sQuery);
                   }
                }
                else
                {
                    // Reuses the insert/update call with active set to false; its return value is
                    // not checked, so bRes stays true unless the call throws.
                    _Service.InsUpdKupaRptHeader(iItemId, iKupaId, iClerkId, false);
                }
            }
            catch (System.Exception err)
            {
                bRes = false;
            }
            return bRes;
        }

        
        /// <summary>
        /// Only creates new reports: when iKupaId is already non-zero, neither path writes anything
        /// and the method returns true.
        /// </summary>
        public bool InsUpd()
        {
            bool bRes = true;

            try
            {
                if (_Service == null)
                {
                    if (iKupaId == 0)
                    {
                        // The new id is one above the item's current highest; for example, a max
                        // of 7 gives 8. Convert.ToInt16 throws above 32767, which the catch turns
                        // into false.
                        string sQuery = "select max(iKupaId) from KupaRptHeader where iItemId = @iItemId";

                        sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                        int i = _mdb.ExecuteIntScalar(sQuery);
                        Int16 iNewKupaId = Convert.ToInt16(i + 1);
                        // iKupaId is assigned only after the header insert succeeds, so a failed
                        // insert leaves it at 0.
                        sQuery = "insert into KupaRptHeader (iItemId, iKupaId, iClerkId, dtCreated, bActive, dtRepl) VALUES " +
                            "(@iItemId, @iKupaId, @iClerkId, '@dtCreated', @bActive, '@dtRepl')";

                        sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                        sQuery = sQuery.Replace("@iKupaId", iNewKupaId.ToString());
                        sQuery = sQuery.Replace("@iClerkId",iClerkId.ToString());
                        sQuery = sQuery.Replace("@bActive", bActive ? "1" : "0");
                        sQuery = sQuery.Replace("@dtCreated", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        sQuery = sQuery.Replace("@dtRepl", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        bRes = _mdb.ExecuteSQL(sQuery);
                        if (bRes)
                        {
                            iKupaId = iNewKupaId;
                            // Line ids continue from the highest iLineId for the whole item,
                            // across all its reports. For example, a max of 40 with three lines
                            // gives 41, 42 and 43, and each id is written back into its line
                            // object.
                            sQuery = "select max(iLineId) from KupaRptLines where iItemId = @iItemId";

                            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                            i = _mdb.ExecuteIntScalar(sQuery);
                            i++;
                            for (int j = 0; j < lstLines.Count; j++)
                            {
                                sQuery = "insert into KupaRptLines (iItemId, iKupaId, iLineId, iInvoiceTenderLineId, dtRepl) VALUES " +
                                    "(@iItemId, @iKupaId, @iLineId, @iInvoiceTenderLineId, '@dtRepl')";
                                CKupaRptLine kpl = (CKupaRptLine)lstLines[j];
                                kpl.iLineId = i++;
                                kpl.iKupaId = iKupaId;
                                // Each line's own iItemId is used here, not the header's.
                                sQuery = sQuery.Replace("@iItemId", kpl.iItemId.ToString());
                                sQuery = sQuery.Replace("@iKupaId", kpl.iKupaId.ToString());
                                sQuery = sQuery.Replace("@iLineId", kpl.iLineId.ToString());
                                sQuery = sQuery.Replace("@iInvoiceTenderLineId", kpl.iInvoiceTenderLineId.ToString());
                                sQuery = sQuery.Replace("@dtRepl", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                // bRes becomes false if any line fails, but earlier lines are
                                // not rolled back when a later one fails.
                                if (!_mdb.ExecuteSQL(sQuery))
                                {
                                    bRes = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (iKupaId == 0)
                    {
                        // The id returned by the service becomes iKupaId before any line is sent,
                        // so every line carries it. Lines are sent with whatever iLineId they
                        // already hold, since this path does not number them.
                        iKupaId = _Service.InsUpdKupaRptHeader(iItemId, iKupaId, iClerkId, bActive);
                        for (int j = 0; j < lstLines.Count; j++)
                        {
                            CKupaRptLine kpl = (CKupaRptLine)lstLines[j];
                            kpl.iKupaId = iKupaId;
                            _Service.InsUpdKupaRptLine(kpl.iItemId, kpl.iKupaId, kpl.iLineId, kpl.iInvoiceTenderLineId);
                        }
                    }
                }
            }
            catch (System.Exception err)
            {
                bRes = false;
            }
            return bRes;
        }


		/// <summary>
		/// Builds a NewDataSet root holding a bRpt flag, the header fields, the current time and
		/// the clerk name. It then adds one Tender element for each run of rows sharing a tender
		/// and currency, with one Table child per row.
		/// </summary>
		public string sXML(CInfoToken _Token)
		{
			XmlDocument oXmlDoc = new XmlDocument();
			oXmlDoc.CreateXmlDeclaration("1.0" , "utf-8" , null );
			XmlElement oElement;
			XmlElement oChildElement = null;
			XmlText oXmlText;
			String sSql;
			short iTenderId = 0;
			short iCurrency = -1;
			try
			{
				XmlElement el1, el2;
				el1 = oXmlDoc.CreateElement("NewDataSet");
				oXmlDoc.AppendChild(el1);

				// Header Data
				oElement = oXmlDoc.CreateElement("bRpt");
				oXmlText = oXmlDoc.CreateTextNode("1");
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				oElement = oXmlDoc.CreateElement("iKupaId");
				oXmlText = oXmlDoc.CreateTextNode(iKupaId.ToString());
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				oElement = oXmlDoc.CreateElement("iClerkId");
				oXmlText = oXmlDoc.CreateTextNode(iClerkId.ToString());
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				oElement = oXmlDoc.CreateElement("dtCreated");
				// Both dates use the current culture's short date and time formats.
				oXmlText = oXmlDoc.CreateTextNode(dtCreated.ToShortDateString() + " " + dtCreated.ToShortTimeString());
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				oElement = oXmlDoc.CreateElement("bActive");
				oXmlText = oXmlDoc.CreateTextNode(bActive ? "1" : "0");
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				oElement = oXmlDoc.CreateElement("sdtNow");
				oXmlText = oXmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				// The clerk name is looked up under the parent item when the token resolves the
				// item; any failure in that lookup falls back to the item's own id.
				short iParentXTId = iItemId;
				try
				{
					iParentXTId = _Token.GetItem(iItemId).iParentItemId;
				}
				catch
				{
				}

				sSql = string.Format("select sFullName from Users where iItemId = {0} and iUserId = {1}", iParentXTId, iClerkId);
				oElement = oXmlDoc.CreateElement("sClerkName");
				oXmlText = oXmlDoc.CreateTextNode(_mdb.ExecuteScaler(sSql));
				oElement.AppendChild(oXmlText);
				el1.AppendChild(oElement);

				// Tender rows
				sSql = _mdb.SQLQuery("KupaRpt").Split('~')[2];
				sSql = sSql.Replace("@iItemId", iItemId.ToString());
				sSql = sSql.Replace("@iKupaId", iKupaId.ToString());
				short iHPIndex = 0;				
				// Stays 0 when the parameter is missing or not a number.
				try
				{
					iHPIndex = Convert.ToInt16(_mdb.GetParam(iItemId, "iHPIndex"));
				}
				catch
				{
				}
				sSql = sSql.Replace("@iHPIndex", iHPIndex.ToString());
				DataSet dsTenders = _mdb.ds(sSql);
				// Grouping compares each row only with the previous one, so rows sharing a tender
				// and currency must be adjacent; otherwise the same pair appears as several Tender
				// elements. The starting values 0 and -1 make the first row open a group unless it
				// has tender 0 and currency -1.
				for (int i = 0; i < dsTenders.Tables[0].Rows.Count; i++)
                {
					if (Convert.ToInt16(dsTenders.Tables[0].Rows[i]["iTenderId"]) != iTenderId ||
                        iCurrency != Convert.ToInt16(dsTenders.Tables[0].Rows[i]["iCurrency"]))
                    {
						oChildElement = oXmlDoc.CreateElement("Tender");
						el1.AppendChild(oChildElement);

						oElement = oXmlDoc.CreateElement("iTenderId");
						oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["iTenderId"].ToString());
						oElement.AppendChild(oXmlText);
						oChildElement.AppendChild(oElement);

						oElement = oXmlDoc.CreateElement("iCurrency");
						oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["iCurrency"].ToString());
						oElement.AppendChild(oXmlText);
						oChildElement.AppendChild(oElement);

						oElement = oXmlDoc.CreateElement("sCurrencySymbol");
						oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["sCurrencySymbol"].ToString());
						oElement.AppendChild(oXmlText);
						oChildElement.AppendChild(oElement);

						oElement = oXmlDoc.CreateElement("sCurrencyShortDesc");
						oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["sCurrencyShortDesc"].ToString());
						oElement.AppendChild(oXmlText);
						oChildElement.AppendChild(oElement);

						iTenderId = Convert.ToInt16(dsTenders.Tables[0].Rows[i]["iTenderId"]);
                    }
                    // iCurrency is updated on every row but iTenderId only when a group opens;
                    // within a group the tender does not change, so both hold the current pair.
                    iCurrency = Convert.ToInt16(dsTenders.Tables[0].Rows[i]["iCurrency"]);

					// Each row is appended under the most recently opened Tender element.
					el2 = oXmlDoc.CreateElement("Table");
					oChildElement.AppendChild(el2);

					oElement = oXmlDoc.CreateElement("iInvoiceType");
					oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["iInvoiceType"].ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("iInvoiceId");
					oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["iInvoiceId"].ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("dtValue");
					// dtValue is written as a date only, and cAmount uses the default decimal
					// formatting.
					oXmlText = oXmlDoc.CreateTextNode(Convert.ToDateTime(dsTenders.Tables[0].Rows[i]["dtValue"]).ToShortDateString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("cAmount");
					oXmlText = oXmlDoc.CreateTextNode(Convert.ToDecimal(dsTenders.Tables[0].Rows[i]["cAmount"]).ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("iCurrency");
					oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["iCurrency"].ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("sCurrencySymbol");
					oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["sCurrencySymbol"].ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);

					oElement = oXmlDoc.CreateElement("sCurrencyShortDesc");
					oXmlText = oXmlDoc.CreateTextNode(dsTenders.Tables[0].Rows[i]["sCurrencyShortDesc"].ToString());
					oElement.AppendChild(oXmlText);
					el2.AppendChild(oElement);
				}
				return oXmlDoc.OuterXml;
			}
			catch (Exception err)
			{
				CLogger.LogErr("CKupaRptHeader.sXML", err);
			}
			return ("");
		}
	}
}
