/*
 * Shows a report for a date range or a month, optionally narrowed to one sub-item, in a form split
 * into two WebBrowser panes: a header with a sub-item dropdown and buttons, and a body that
 * receives the rendered report. Load fills both panes from HTML templates and rewrites bt_Click(
 * and ddl_Change( calls to window.external, so page scripts call this form's public methods.
 * Whichever pane finishes loading last triggers the first "btShow". That action builds report XML
 * for the chosen sub-item, transforms it with the report's XSL file and injects the result into
 * the body. Window size and position are saved on ResizeEnd and restored on load.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarveZo.Reports
{
    /// <summary>
    /// These attributes expose the form to the pages' window.external calls.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class RptBySubItem : Form
    {
        EZMisc.CInfoToken _Token;
        EZdb.CMdb _mdb;
        string _sRpt;
        string _sRptName;
        DateTime _dtStart;
        DateTime _dtEnd;
        string _sMonth;
        int _iYear;
        /// <summary>
        /// Read from the dropdown on each btShow; 0 is the "Choose" entry.
        /// </summary>
        int _iSubItemId;
        /// <summary>
        /// Written only through bIsNotDialog; decides whether btExit closes the form or returns OK.
        /// </summary>
        bool _bIsNotDialog;

        private IContainer components = null;
        private SplitContainer splitContainer1;
        private WebBrowser webBrowser_Header;
        private WebBrowser webBrowser1;

        /// <summary>
        /// Stores the report parameters only; the sub-item is chosen later in the header, and
        /// nothing is loaded before Load.
        /// </summary>
        public RptBySubItem(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, string a_sRpt, string a_sMonth, int a_iYear, DateTime a_dtStart, DateTime a_dtEnd)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _sRpt = a_sRpt;
            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;
            _sMonth = a_sMonth;
            _iYear = a_iYear;
        }

        private void RptBySubItem_Load(object sender, EventArgs e)
        {
            // Both panes script into this form, which is why the handlers below are public.
            webBrowser_Header.ObjectForScripting = this;
            webBrowser1.ObjectForScripting = this;

            try
            {
                string sHtmlHeader = EZMiscForms.CWasMisc.InnerHTML(@"RptBySubItem_Header.htm", _mdb, _Token, _Token.eLang);

                sHtmlHeader = sHtmlHeader.Replace(@"Images", _Token.sImagesDir);
                // Redirects the template's bare handler calls to the host form. Only the header
                // also gets ddl_Change rewritten; the body page only rewrites bt_Click.
                sHtmlHeader = sHtmlHeader.Replace(@"bt_Click(", @"window.external.bt_Click(");
                sHtmlHeader = sHtmlHeader.Replace(@"ddl_Change(", @"window.external.ddl_Change(");

                sHtmlHeader = sHtmlHeader.Replace(@"Css\", _Token.sCssDir);

                // Hebrew uses Hotel.css; other languages get Hotel_ plus the language number, e.g.
                // language 2 gives Hotel_2.css.
                sHtmlHeader = sHtmlHeader.Replace(@"Default.css", _Token.eLang == EZCommon.eLang_t.eLang_Hebrew ? @"Hotel.css" : @"Hotel_" + _Token.iLang.ToString() + ".css");

                webBrowser_Header.DocumentText = sHtmlHeader;
                webBrowser_Header.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_Header_DocumentCompleted);

                sHtmlHeader = EZMiscForms.CWasMisc.InnerHTML(@"EmptyPage.htm", _mdb, _Token, _Token.eLang);

                sHtmlHeader = sHtmlHeader.Replace(@"Images", _Token.sImagesDir);
                sHtmlHeader = sHtmlHeader.Replace(@"bt_Click(", @"window.external.bt_Click(");

                sHtmlHeader = sHtmlHeader.Replace(@"Css\", _Token.sCssDir);

                sHtmlHeader = sHtmlHeader.Replace(@"Default.css", _Token.eLang == EZCommon.eLang_t.eLang_Hebrew ? @"Hotel.css" : @"Hotel_" + _Token.iLang.ToString() + ".css");

                webBrowser1.DocumentText = sHtmlHeader;
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
                
            }
            catch (Exception ex)
            {
                // A template failure is only logged; size restore and title translation still run.
                EZCommon.CLogger.LogErr(@"StatRpts.Load", ex);
            }
            try
            {
                // The saved parameter is "width,height,left,top", as written by
                // RptBySubItem_ResizeEnd. A missing or malformed value is ignored and the designer
                // size stays.
                var sSize = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(sSize[1]);
                this.Width = Convert.ToInt32(sSize[0]);
                this.Left = Convert.ToInt32(sSize[2]);
                this.Top = Convert.ToInt32(sSize[3]);

                // Re-saves the restored geometry and resets the splitter to 70.
                RptBySubItem_ResizeEnd(this, e); 
            }
            catch
            {
            }
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        /// <summary>
        /// Set by the two DocumentCompleted handlers. The first report runs only once both are
        /// true, since btShow reads the header dropdown and writes into the body.
        /// </summary>
        bool bWebBrowser1_DocumentCompleted = false;
        bool bWebBrowser_Header_DocumentCompleted = false;

        void webBrowser_Header_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string sSql = @"";
            // Head office sees every sub-item; otherwise only the sub-items of the token's item
            // are listed. The flag and the id are inserted as text before the query runs.
            sSql = "select iSubItemId, sName from SubItems where (@bHeadOffice = 1 or (@bHeadOffice = 0 and iItemId = @iItemId))";

            sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
            DataSet ds = _mdb.ds(sSql);

            // The "Choose" option has value 0 and is selected after the list is filled, so the
            // first report runs with sub-item 0.
            webBrowser_Header.Document.InvokeScript("AddOption", new string[] { "ddlSubItems", _mdb.Translate("Choose", _Token.eLang), "0" });
            for (int i1 = 0; i1 < ds.Tables[0].Rows.Count; i1++)
            {
                webBrowser_Header.Document.InvokeScript("AddOption", new string[] { "ddlSubItems", ds.Tables[0].Rows[i1]["sName"].ToString(), ds.Tables[0].Rows[i1]["iSubItemId"].ToString() });
            } 
            webBrowser_Header.Document.GetElementById("ddlSubItems").SetAttribute("value", "0");

            HtmlElement element = webBrowser_Header.Document.GetElementById("lblHeader");
            if (element != null)
            {
                element.InnerHtml = this.Text;
            }
            bWebBrowser_Header_DocumentCompleted = true;
            if (bWebBrowser1_DocumentCompleted)
            {
                bt_Click("btShow");
            }
        }

        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            bWebBrowser1_DocumentCompleted = true;
            if (bWebBrowser_Header_DocumentCompleted)
            {
                bt_Click("btShow");
            }
        }

        private void RptBySubItem_ResizeEnd(object sender, EventArgs e)
        {
            splitContainer1.SplitterDistance = 70;
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        public bool bIsNotDialog
        {
            set
            {
                _bIsNotDialog = value;
                this.MinimizeBox = _bIsNotDialog;
            }
        }

        /// <summary>
        /// Ids are normalized first: newlines are removed, the text is trimmed, then it is split on
        /// ';', or on '_' when there is no ';'. Only the first part selects the action, so
        /// "btShow_2" and "btShow;2" both run btShow.
        /// </summary>
        public void bt_Click(string sId)
        {
            sId = sId.Replace("\n", "").Trim();
            string[] SidArr = sId.Split(Convert.ToChar(";"));
            if (SidArr[0] == sId)
            {
                SidArr = sId.Split(Convert.ToChar("_"));
            }
            switch (SidArr[0])
            {
                case "btShow":

                    string sheaderHtml = "";

                    this.Cursor = Cursors.WaitCursor;

                    HtmlElement element = webBrowser_Header.Document.GetElementById("ddlSubItems");
                    if (element != null)
                    {
                        _iSubItemId = Convert.ToInt16(element.GetAttribute("value"));
                    }

                    string sRptPath;
                    string sRptHtml;

                    StringWriter s;
                    s = new StringWriter(new StringBuilder());
                    XmlDataDocument xDoc;
                    xDoc = new XmlDataDocument();

                    _sRptName = _mdb.Translate(_sRpt, _Token.eLang);
                    // With a month and a positive year, the title gets "month year"; otherwise it
                    // gets _dtEnd minus one day, then _dtStart.
                    if (_sMonth != "" && _iYear > 0)
                        _sRptName = _sRptName + " - " + _sMonth + " " + _iYear.ToString();
                    else
                        _sRptName = _sRptName +
                                    " - " +
                                    _dtEnd.AddDays(-1).ToShortDateString() +
                                    " - " +
                                    _dtStart.ToShortDateString();
                    // Head office stations prefix the title with the item's name.
                    if (_Token.bHeadOfficeStation)
                    {
                        _sRptName = _mdb.ItemName(_Token.iItemId, _Token.eLang) + " - " + _sRptName;
                    }

                    sheaderHtml = CLocalMdb.XmlRptBySubItem(_Token.bHeadOffice
                                                            , _mdb
                                                            , _Token.iItemId
                                                            , _sRpt
                                                            , _sRptName
                                                            , _dtStart
                                                            , _dtEnd
                                                            , _iSubItemId);

                    sRptPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, _sRpt + ".xsl");

                    // The XML from XmlRptBySubItem is transformed into a string with the report's
                    // own XSL file, named after _sRpt.
                    xDoc.LoadXml(sheaderHtml);
                    XslCompiledTransform myXslTrans = new XslCompiledTransform();
                    myXslTrans.Load(sRptPath);
                    myXslTrans.Transform((System.Xml.XPath.IXPathNavigable)xDoc, null, (System.IO.TextWriter)s);
                    sRptHtml = s.ToString();

                    element = webBrowser1.Document.GetElementById("Content");
                    sRptHtml = sRptHtml.Replace(@"Images", _Token.sImagesDir);
                    // Applies the same rewrite as the templates, so buttons inside the report
                    // reach bt_Click.
                    sRptHtml = sRptHtml.Replace(@"bt_Click(", @"window.external.bt_Click(");

                    element.InnerHtml = sRptHtml;

                    this.Cursor = Cursors.Default;

                    break;

                case "btCancel":
                    // Setting DialogResult closes the form only when it is shown modally, which is
                    // why btExit calls Close for a non-dialog window.
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case "btPrint":
                    EZMiscForms.CHtmlPrinter.Print(webBrowser1, _Token);
                    break;
                case "btExit":
                    if (_bIsNotDialog)
                    {
                        this.Close();
                    }
                    else
                    {
                        this.DialogResult = DialogResult.OK;
                    }
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Any dropdown change reruns the report with the newly selected sub-item.
        /// </summary>
        public void ddl_Change(string sId)
        {
            bt_Click("btShow");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: right-to-left panes with a 70-pixel header, and Load and ResizeEnd
        /// wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RptBySubItem));
            this.splitContainer1 = new SplitContainer();
            this.webBrowser_Header = new WebBrowser();
            this.webBrowser1 = new WebBrowser();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.webBrowser_Header);
            this.splitContainer1.Panel1.RightToLeft = RightToLeft.Yes;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.webBrowser1);
            this.splitContainer1.Panel2.RightToLeft = RightToLeft.Yes;
            this.splitContainer1.Size = new Size(619, 266);
            this.splitContainer1.SplitterDistance = 70;
            this.splitContainer1.TabIndex = 0;
            // 
            // webBrowser_Header
            // 
            this.webBrowser_Header.Dock = DockStyle.Fill;
            this.webBrowser_Header.Location = new Point(0, 0);
            this.webBrowser_Header.MinimumSize = new Size(20, 20);
            this.webBrowser_Header.Name = "webBrowser_Header";
            this.webBrowser_Header.Size = new Size(619, 70);
            this.webBrowser_Header.TabIndex = 0;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(619, 192);
            this.webBrowser1.TabIndex = 0;
            // 
            // RptBySubItem
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(619, 266);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RptBySubItem";
            this.RightToLeft = RightToLeft.Yes;
            this.Text = "RptBySubItem";
            this.Load += new EventHandler(this.RptBySubItem_Load);
            this.ResizeEnd += new EventHandler(this.RptBySubItem_ResizeEnd);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
