/*
 * A report window that turns XML into HTML with an XSL stylesheet and shows it in an embedded
 * browser under a print button. Callers set sXslPath and either sXML, or dsData with sRptName,
 * dtStart and dtEnd. They then call LoadHtml, which runs the transform into a cached string, and
 * then show the form. The Load handler hands that string to the browser, so LoadHtml must run
 * before the form is first shown.
 */
using EZMiscForms;
using System.Data;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// Shows a report: its XML (or data set) drawn by its stylesheet in a browser window, with a
    /// print button.
    /// </summary>
    public class frmSimpleHtml : Form
    {
        private CInfoToken _Token;
        private WebBrowser webBrowser1;
        /// <summary>
        /// This stays empty until LoadHtml runs, so a form shown earlier displays a blank page.
        /// </summary>
        private string _sHtml = "";

        public string sXslPath { get; set; }
        public string sXML { get; set; }

        public frmSimpleHtml(CInfoToken a_Token)
        {
            _Token = a_Token;
            StartPosition = FormStartPosition.CenterParent;
            Width = 800;
            Height = 600;
            if (_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            Name = "frmSimpleHtml";
            webBrowser1 = new WebBrowser { Name = "webBrowser1", Dock = DockStyle.Fill };
            Controls.Add(webBrowser1);
            // The button is added after the Fill-docked browser, so it is docked first and the
            // browser fills the space below it.
            Button btPrint = new Button { Name = "btPrint", Text = _Token.Dictionary.Translate("Print", _Token.eLang), Dock = DockStyle.Top };
            btPrint.Click += (s, e) => CHtmlPrinter.Print(webBrowser1, _Token);
            Controls.Add(btPrint);
            Load += new EventHandler(frmSimpleHtml_Load);
        }

        public string sTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Draws sXML (when empty, dsData with sRptName, sdtStart and sdtEnd) with sXslPath; a width
        /// and height above 0 size the window.
        /// </summary>
        public void LoadHtml(int iWidth, int iHeight, CMdb a_mdb)
        {
            string sData = sXML;
            // dsData is used only when sXML is null or empty; when both are missing, the transform
            // receives empty data.
            if (string.IsNullOrEmpty(sData) && dsData != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(dsData.GetXml());
                // Each header is prepended in turn, so they end up first in the root in the order
                // sRptName, sdtStart, sdtEnd. The dates are written as dd/MM/yyyy.
                string[,] aHead = { { "sdtEnd", dtEnd.ToString("dd/MM/yyyy") }, { "sdtStart", dtStart.ToString("dd/MM/yyyy") }, { "sRptName", sRptName } };
                for (int i = 0; i < aHead.GetLength(0); i++)
                {
                    XmlElement el = doc.CreateElement(aHead[i, 0]);
                    el.InnerText = aHead[i, 1];
                    doc.DocumentElement.PrependChild(el);
                }
                sData = doc.OuterXml;
            }
            // A zero or negative size keeps the current window size, which is 800 by 600 unless
            // changed.
            if (iWidth > 0)
                Width = iWidth;
            if (iHeight > 0)
                Height = iHeight;
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(sXslPath);
            StringWriter sw = new StringWriter();
            // The transform runs with no XSLT arguments. A missing stylesheet or malformed data
            // throws out of LoadHtml and leaves _sHtml unchanged.
            xsl.Transform(new XmlTextReader(new StringReader(sData)), null, sw);
            _sHtml = sw.ToString();
        }

        private void frmSimpleHtml_Load(object sender, EventArgs e)
        {
            // This runs once, when the form first loads, so a later call to LoadHtml does not
            // refresh the page.
            webBrowser1.DocumentText = _sHtml;
        }
        public string AddFilterOption { get; set; }
        public BCXmlRptFactory XmlRptFactory { get; set; }
        public bool bInvoiceHeader { get; set; }
        public bool bUseFilter { get; set; }
        public bool bXlsExport { get; set; }
        public bool bZeroExists1 { get; set; }
        public DataSet dsData { get; set; }
        public DateTime dtEnd { get; set; }
        public DateTime dtStart { get; set; }
        public eSimpleHtml_t eType { get; set; }
        public string sAltPrn { get; set; }
        public string sFilterName { get; set; }
        public string sPosPrintParams { get; set; }
        public string sRptName { get; set; }
        public string sRptName_UseForSourceName { get; set; }
    }
}
