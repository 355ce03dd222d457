using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// Picks one row of a query: a find box above the rows drawn by the list stylesheet. The
    /// query's "@sFindWord" takes the find text; its first column is the row's key, returned
    /// in sRetVal when the row is clicked. A find shorter than iMinFindStringLengthAllow lists nothing.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class frmList : Form
    {
        private CMdb _mdb;
        private CInfoToken _Token;
        private TextBox tbFind;
        private WebBrowser webBrowser1;

        public string sXslPath { get; set; }
        public string sSQL { get; set; }
        public int iMinFindStringLengthAllow { get; set; }
        /// <summary>The find text the list opens with, quotes already doubled.</summary>
        public string sFindWord { get; set; }
        public string sRetVal { get; private set; }

        public frmList(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            sFindWord = "";
            sRetVal = "";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Width = 400;
            Height = 450;
            if (_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            webBrowser1 = new WebBrowser { Name = "webBrowser1", Dock = DockStyle.Fill };
            tbFind = new TextBox { Name = "tbFind", Dock = DockStyle.Top };
            Controls.Add(webBrowser1);
            Controls.Add(tbFind);
            Load += new EventHandler(frmList_Load);
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        private void frmList_Load(object sender, EventArgs e)
        {
            webBrowser1.ObjectForScripting = this;
            tbFind.Text = sFindWord.Replace("''", "'");
            tbFind.TextChanged += new EventHandler(tbFind_TextChanged);
            FillList();
        }

        private void tbFind_TextChanged(object sender, EventArgs e)
        {
            FillList();
        }

        /// <summary>
        /// Runs the query for the find text and draws its rows.
        /// </summary>
        private void FillList()
        {
            DataSet ds = new DataSet("NewDataSet");
            if (tbFind.Text.Length >= iMinFindStringLengthAllow)
            {
                try
                {
                    ds = _mdb.ds(sSQL.Replace("@sFindWord", tbFind.Text.Replace("'", "''")));
                    ds.DataSetName = "NewDataSet";
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("frmList.FillList", ex);
                }
            }
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(sXslPath);
            StringWriter sw = new StringWriter();
            xsl.Transform(new XmlTextReader(new StringReader(ds.GetXml())), null, sw);
            webBrowser1.DocumentText = sw.ToString().Replace("Row_Click(", "window.external.Row_Click(");
        }

        /// <summary>
        /// A row of the page was clicked: its key is the answer.
        /// </summary>
        public void Row_Click(string sKey)
        {
            sRetVal = sKey;
            DialogResult = DialogResult.OK;
        }
    }
}
