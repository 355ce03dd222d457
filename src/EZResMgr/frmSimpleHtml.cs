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
    /// Shows a report: its XML drawn by its stylesheet in a browser window.
    /// </summary>
    public class frmSimpleHtml : Form
    {
        private CInfoToken _Token;
        private WebBrowser webBrowser1;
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
            webBrowser1 = new WebBrowser { Name = "webBrowser1", Dock = DockStyle.Fill };
            Controls.Add(webBrowser1);
            Load += new EventHandler(frmSimpleHtml_Load);
        }

        public string sTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Draws sXML with sXslPath; a width and height above 0 size the window.
        /// </summary>
        public void LoadHtml(int iWidth, int iHeight, CMdb a_mdb)
        {
            if (iWidth > 0)
                Width = iWidth;
            if (iHeight > 0)
                Height = iHeight;
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(sXslPath);
            StringWriter sw = new StringWriter();
            xsl.Transform(new XmlTextReader(new StringReader(sXML)), null, sw);
            _sHtml = sw.ToString();
        }

        private void frmSimpleHtml_Load(object sender, EventArgs e)
        {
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
