/*
 * Downloads the Bank of Israel daily currency XML, loads it into a DataSet and copies the USD, EUR
 * and GBP rates into matching input elements of the page shown in webBrowser1. It returns true if
 * any of those three codes appeared in the feed; any exception is logged and not rethrown.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;
using EZCommon;
using System.Windows.Forms;
using EZBrain.Invoice;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using EZBrain;

namespace GarveZo
{
    /// <summary>
    /// Show Invoice(directly called from browser)
    ///
    /// </summary>
    public partial class frmInvoice : System.Windows.Forms.Form, InvoiceUser
    {

        /// <summary>
        /// update the exchange rate date with daily rate from the bank of israel
        /// </summary>
        /// <returns></returns>
        private bool RateFromBankIsrael()
        {
            HtmlElement hElement;
            bool fUpdated = false;
            try
            {
                string sUrl = @"http://www.bankisrael.gov.il/currency.xml";
                XmlTextReader xtReader = new XmlTextReader(sUrl);
                // Ignore makes the reader skip a DTD in the feed instead of throwing on it.
                xtReader.DtdProcessing = DtdProcessing.Ignore;

                CLogger.LogErr("sUrl: " + sUrl);
                StringBuilder sBuilder = new StringBuilder();

                DataSet dsBankiRate = new DataSet();
                DataRow drRate;
                string sCode;
                decimal decRate;
                int iIndex;
                decRate = 0;
                dsBankiRate.ReadXml(xtReader);

                // The loop assumes the second table inferred by ReadXml holds one row per currency
                // with CURRENCYCODE and RATE columns.
                for (Int32 iRow = 0; iRow < dsBankiRate.Tables[1].Rows.Count; iRow++)
                {
                    drRate = dsBankiRate.Tables[1].Rows[iRow];
                    sCode = drRate["CURRENCYCODE"].ToString();

                    // The code picks the element suffix, so USD targets "tbcExchangeRate;1"; any
                    // other code gets -1 and is skipped.
                    switch (sCode)
                    {
                        case "USD":
                            iIndex = 1;
                            break;
                        case "EUR":
                            iIndex = 2;
                            break;
                        case "GBP":
                            iIndex = 3;
                            break;
                        default:
                            iIndex = -1;
                            break;
                    }

                    // A non-numeric RATE throws here, which ends the loop through the catch and
                    // leaves later currencies unchanged.
                    decRate = Convert.ToDecimal(drRate["RATE"]);
                    if (iIndex >= 0)
                    {
                        // This is set once a code matches, even when the page has no element for
                        // it.
                        fUpdated = true;
                        hElement = webBrowser1.Document.GetElementById("tbcExchangeRate;" + iIndex.ToString());

                        if (hElement != null)
                        {
                            // The decimal is written using the current culture's number format.
                            hElement.SetAttribute("value", decRate.ToString());
                        }
                    }
         
                }
                xtReader.Close();

            }
            catch (Exception x)
            {
                CLogger.LogErr("RateFromBankIsrael", x);
            }
            return fUpdated;

        }
    }
}
