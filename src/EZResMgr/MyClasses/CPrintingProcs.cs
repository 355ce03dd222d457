using System.Collections.Generic;
using System.Xml;
using EZdb;
using EZMisc;

namespace EZResMgr.MyClasses
{
    /// <summary>
    /// Printing on the receipt (POS) printer of the settings.
    /// </summary>
    public static class CPrintingProcs
    {
        /// <summary>
        /// Prints the card-clearing slip: every value of its XML, a line each ("name: value").
        /// </summary>
        public static void PosPrint_CCSlip(CInfoToken a_Token, CMdb a_mdb, string sXML)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXML);
            List<string> lstText = new List<string>();
            foreach (XmlNode node in doc.SelectNodes("//*[not(*)]"))
                lstText.Add(a_mdb.Translate(node.Name, a_Token.eLang) + ": " + node.InnerText);
            PosPrintLines(a_Token, a_mdb, lstText);
        }

        /// <summary>
        /// Opens the cash drawer hung on the station's receipt printer; none without one.
        /// </summary>
        public static void OpenDrawer(CInfoToken a_Token, CMdb a_mdb)
        {
            if (!a_Token.PrintSettings.bPosPrinter)
                return;
            bool bEditing = false, bHeb = false;
            BCMyPosPrinter pp = CPosPrnProcs.GetPosPrinter(a_Token, a_mdb, ref bEditing, ref bHeb);
            try
            {
                if (pp.Claim(a_Token.PrintSettings.sPosPrinterName, 0, 0))
                    pp.OpenDrawer();
            }
            finally
            {
                pp.Release();
            }
        }

        /// <summary>
        /// Prints lstText a line each, then cuts the paper.
        /// </summary>
        public static void PosPrintLines(CInfoToken a_Token, CMdb a_mdb, List<string> lstText)
        {
            bool bEditing = false, bHeb = false;
            BCMyPosPrinter pp = CPosPrnProcs.GetPosPrinter(a_Token, a_mdb, ref bEditing, ref bHeb);
            try
            {
                if (!pp.Claim(a_Token.PrintSettings.sPosPrinterName, 0, 0))
                    return;
                int iLineChars = pp.iRecLineChars();
                foreach (string sText in lstText)
                    pp.PrintLine(new CPosPrintLine(iLineChars) { sText = sText });
                pp.FeedLines(3);
                pp.CutPaper(eCutPaper_t.Feed);
            }
            finally
            {
                pp.Release();
            }
        }
    }
}
