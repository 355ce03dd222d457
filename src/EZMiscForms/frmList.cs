/*
 * Lets the user pick a row from a query that a find box filters. Each change of the box reruns
 * sSQL through _mdb with the box text as a parameter and shows the rows in the browser through the
 * XSL file. A click in the page calls bt_Click, which stores the picked id in sRetVal and answers
 * OK. The caller sets sSQL, sXslPath, sFindWord and the minimum length before Load.
 */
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
    /// The list picker: the rows of sSQL (columns iId, sValue), where the text of the find box
    /// replaces @sFindWord, shown through the XSL sXslPath. A click on a row (id "lst;iId")
    /// returns its iId in sRetVal and answers OK. A find text shorter than
    /// iMinFindStringLengthAllow lists nothing.
    /// </summary>
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class frmList : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private TextBox tbFindWord;
        private WebBrowser webBrowser1;

        public string sXslPath { get; set; }
        public string sSQL { get; set; }
        public string sFindWord { get; set; }
        public int iMinFindStringLengthAllow { get; set; }
        public string sRetVal { get; private set; }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public frmList(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            sFindWord = "";
            sRetVal = "";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(400, 450);
            if (_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            tbFindWord = new TextBox { Name = "tbFindWord", Dock = DockStyle.Top };
            webBrowser1 = new WebBrowser { Name = "webBrowser1", Dock = DockStyle.Fill };
            // The Fill browser is added before the Top box, so docking gives the box its strip
            // first and the browser takes what remains.
            Controls.Add(webBrowser1);
            Controls.Add(tbFindWord);
            Load += frmList_Load;
        }

        private void frmList_Load(object sender, EventArgs e)
        {
            // The page's window.external becomes this form, which is why the class is COM-visible;
            // Fill rewrites the XSL output's bt_Click calls to go through it.
            webBrowser1.ObjectForScripting = this;
            tbFindWord.Text = sFindWord;
            // The handler is hooked after the initial text is set, so that assignment causes no
            // extra Fill; after that, every keystroke reruns the query and reloads the XSL.
            tbFindWord.TextChanged += (s, a) => Fill();
            Fill();
        }

        /// <summary>
        /// Lists the rows that match the find box.
        /// </summary>
        private void Fill()
        {
            // A @sFindWord inside a quoted literal becomes a concatenation with @p0, so
            // '%@sFindWord%' turns into '%' || @p0 || '%'. Below the minimum, an empty NewDataSet
            // gives the XSL the same root with no rows; a minimum of 0 lets an empty box query.
            DataSet ds = tbFindWord.Text.Length >= iMinFindStringLengthAllow ? _mdb.ds(sSQL.Replace("@sFindWord", "' || @p0 || '"), tbFindWord.Text) : new DataSet("NewDataSet");
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(sXslPath);
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(ds.GetXml());
            StringWriter sw = new StringWriter();
            xslt.Transform(xml, null, sw);
            webBrowser1.DocumentText = sw.ToString().Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
        }

        public void bt_Click(string sId)
        {
            // An id of "lst;42" sets sRetVal to "42" and closes with OK; an id with any other
            // first part does nothing.
            string[] aParams = sId.Split(';');
            if (aParams[0] == "lst")
            {
                sRetVal = aParams[1];
                DialogResult = DialogResult.OK;
            }
        }
        public bool bAllowZeroLengthFind { get; set; }
        public bool bHidebtNewClient { get; set; }
        public DataSet dsData { get; set; }
        public eListDataSourse_t eListDataSourse { get; set; }
    }
}
