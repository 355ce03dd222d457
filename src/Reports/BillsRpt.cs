/*
 * Shows a bills report in two stacked WebBrowser controls: the upper one holds a date range and a
 * bill-type list, the lower one the rendered report. Load writes page templates into both and
 * waits until both have completed; the second completion sets the dates to today, loads the bill
 * types and runs btShow. btShow reads the header fields, runs the stored RptBills query, and wraps
 * the result in XML with a title and language. It then renders that XML through an XSL sheet into
 * the lower page's Content element. Scripts in both pages call back through window.external, and
 * the window's size and position are stored in a parameter.
 */
namespace GarveZo.Reports
{
    using EZCommon;
    using EZdb;
    using EZMisc;
    using EZMiscForms;
    using EZResMgr;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Text;
    using System.Xml;
    using System.Xml.Xsl;
    using System.Xml.XPath;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    
    /// <summary>
    /// ComVisible lets both browsers expose this form as window.external, so the rewritten bt_Click
    /// and ddl_Change calls can reach it.
    /// </summary>
    [ComVisibleAttribute(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class BillsRpt : System.Windows.Forms.Form
    {
        #region Fields
        private CInfoToken _Token;
        private CMdb _mdb;

        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Upper pane with the filter controls; all header values are read from and written to this
        /// document's elements.
        /// </summary>
        private WebBrowser webBrowser_Header;
        private WebBrowser webBrowser1;
        /// <summary>
        /// Counts completed documents so that the completion handler's setup runs once both pages
        /// are ready.
        /// </summary>
        private int _iPagesLoaded = 0;

        #endregion

        #region constructors
        /// <summary>
        /// Stores the session and database; all loading waits until Load.
        /// </summary>
        public BillsRpt(CInfoToken a_Token, CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
        }

        #endregion constructors

        #region Methods
        private void BillsRpt_Load(object sender, System.EventArgs e)
        {
            // Both documents call into this form from script, so each gets it as
            // ObjectForScripting before its text is set.
            this.webBrowser_Header.ObjectForScripting = this;
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                // Only the header page has its ddl_Change( calls redirected. Both pages get the
                // same folder swaps and the same stylesheet choice: Hotel.css for Hebrew,
                // Hotel_<iLang>.css otherwise.
                String sHTML = CWasMisc.InnerHTML("BillsRpt_Header.htm", _mdb, _Token, _Token.eLang);
                sHTML = sHTML.Replace("Images", _Token.sImagesDir);
                sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
                sHTML = sHTML.Replace("ddl_Change(", "window.external.ddl_Change(");
                sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
                sHTML = sHTML.Replace("Default.css", _Token.eLang == eLang_t.Hebrew ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                this.webBrowser_Header.DocumentText = sHTML;

                sHTML = CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);
                sHTML = sHTML.Replace("Images", _Token.sImagesDir);
                sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
                sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
                sHTML = sHTML.Replace("Default.css", _Token.eLang == eLang_t.Hebrew ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                this.webBrowser1.DocumentText = sHTML;
                // Both browsers' completions are handled. The last of the two fills the header
                // fields and then runs the first report.
                this.webBrowser_Header.DocumentCompleted += webBrowser1_DocumentCompleted;
                this.webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
            }
            catch (Exception Exc)
            {
                CLogger.LogErr("StatRpts.Load", Exc);
            }
            try
            {
                // The parameter holds Width,Height,Left,Top. After restoring them, ResizeEnd is
                // called to reset the splitter and write the same values back; a missing or bad
                // value is ignored and the designer size stays.
                String[] sSize = _mdb.GetParam((this.Name) + "Size").Split((Convert.ToChar(",")));
                this.Height = Convert.ToInt32(sSize[1]);
                this.Width = Convert.ToInt32(sSize[0]);
                this.Left = Convert.ToInt32(sSize[2]);
                this.Top = Convert.ToInt32(sSize[3]);
                BillsRpt_ResizeEnd(this, e);
            }
            catch
            {
            }
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }
        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The first completion raises the count to 1 and returns; the second reaches 2 and
            // runs the setup, so both the header elements and the Content element exist.
            if (++_iPagesLoaded < 2)
                return;
            HtmlElement he = webBrowser_Header.Document.GetElementById("tbdtStart");
            he.SetAttribute("value", (System.DateTime.Now.ToShortDateString()));
            he = webBrowser_Header.Document.GetElementById("tbdtEnd");
            he.SetAttribute("value", (System.DateTime.Now.ToShortDateString()));
            // Each BillsTypes row for this item is added through the page's AddOption script as
            // element id, description text and iBillId value, in iBillId order.
            he = webBrowser_Header.Document.GetElementById("ddlBillType");
            String sSQL = "select iBillId, sDesc from BillsTypes where iItemId = @iItemId order by iBillId";
            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
            DataSet ds = _mdb.ds(sSQL);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                this.webBrowser_Header.Document.InvokeScript("AddOption", new String[] { he.Id.ToString(), (ds.Tables[0].Rows[i]["sDesc"].ToString()), (ds.Tables[0].Rows[i]["iBillId"].ToString()) });
            }
            // The first report uses today for both dates and whichever bill type the list has
            // selected after filling.
            bt_Click("btShow");
        }

        /// <summary>
        /// Ids are split on ';', so a report link such as "btEdtReservation;123" carries the
        /// reservation id as its second part.
        /// </summary>
        public void bt_Click(String sId)
        {
            String[] sRoot = sId.Split((Convert.ToChar(";")));
            HtmlElement he;
            switch (sRoot[0])
            {
                case "btShow":
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    he = webBrowser_Header.Document.GetElementById("ddlBillType");
                    // The list value must be a number that fits Int16, and both date fields must
                    // parse as dates in the current culture.
                    Int16 i16BillId = Convert.ToInt16(he.GetAttribute("value"));
                    he = webBrowser_Header.Document.GetElementById("tbdtStart");
                    DateTime dStart = Convert.ToDateTime(he.GetAttribute("value"));
                    he = webBrowser_Header.Document.GetElementById("tbdtEnd");
                    DateTime dtEnd = Convert.ToDateTime(he.GetAttribute("value"));
                    // The end date sent to the query is one day after the picked date, e.g.
                    // picking 5 March sends the 6th. The title subtracts that day again and shows
                    // the end date first, then the start.
                    dtEnd = dtEnd.AddDays(1);
                    String sXslPath = "";
                    String sHTML = "";
                    System.IO.StringWriter swr = new System.IO.StringWriter(new System.Text.StringBuilder());
                    XmlDataDocument xdd = new XmlDataDocument();
                    StringBuilder sb = new StringBuilder();
                    String sQuery = "";
                    String sXML = "";
                    sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "RptBills.xsl");
                    sQuery = _mdb.SQLQuery("RptBills");
                    sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
                    sQuery = sQuery.Replace("@iBillId", i16BillId.ToString());
                    sQuery = sQuery.Replace("@dtStart", dStart.ToString("yyyy-MM-dd"));
                    sQuery = sQuery.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                    DataSet ds = _mdb.ds(sQuery);
                    String sTitle = _mdb.Translate("Bills", _Token.eLang) + " " + dtEnd.AddDays(-1).ToShortDateString() + " - " + dStart.ToShortDateString();
                    // The report XML puts iLang and sRptName beside the query result, whose own
                    // NewDataSet root is renamed Bills: <NewDataSet><Table>…</Table></NewDataSet>
                    // becomes <Bills><Table>…</Table></Bills> inside the outer root.
                    sb.Append("<NewDataSet><iLang>" + _Token.iLang.ToString() + "</iLang>");
                    sb.Append("<sRptName>" + sTitle + "</sRptName>");
                    sb.Append((ds.GetXml()).Replace("NewDataSet", "Bills"));
                    sb.Append("</NewDataSet>");
                    sXML = sb.ToString();
                    xdd.LoadXml(sXML);
                    XslCompiledTransform x = new XslCompiledTransform();
                    x.Load(sXslPath);
                    x.Transform(xdd, null, swr);
                    sHTML = swr.ToString();
                    // Unlike the templates in Load, only Images/ with its slash is replaced here,
                    // and only the exact text bt_Click(this.id) is rewired.
                    sHTML = sHTML.Replace("Images/", _Token.sImagesDir);
                    sHTML = sHTML.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
                    he = webBrowser1.Document.GetElementById("Content");
                    he.InnerHtml = sHTML;
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
                case "btPrint":
                    // Prints the lower report pane only.
                    CHtmlPrinter.Print(this.webBrowser1, _Token);
                    break;
                case "btdtStart":
                    {
                        Int32 iX, iY;
                        try
                        {
                            // The calendar opens 20 pixels up and to the left of the pointer, or
                            // at 200,200 if reading the pointer fails.
                            this.Cursor = new Cursor(Cursor.Current.Handle);
                            iX = Cursor.Position.X - 20;
                            iY = Cursor.Position.Y - 20;
                        }
                        catch
                        {
                            iX = iY = 200;
                        }
                        frmCalendar1 webForm = new frmCalendar1(_Token, _mdb, iX, iY);
                        CDateTime objDT = new CDateTime();
                        he = webBrowser_Header.Document.GetElementById("tbdtStart");
                        // If the start field cannot be read, the calendar opens on today.
                        try
                        {
                            objDT.dt = Convert.ToDateTime(he.GetAttribute("value"));
                        }
                        catch
                        {
                            objDT.dt = DateTime.Now;
                        }
                        webForm.dt = objDT.dt;
                        webForm.ShowDialog();
                        if (webForm.DialogResult == DialogResult.OK)
                        {
                            he = webBrowser_Header.Document.GetElementById("tbdtStart");
                            he.SetAttribute("value", (webForm.dt.ToShortDateString()));
                            he = webBrowser_Header.Document.GetElementById("tbdtEnd");
                            // If the end date is earlier than the new start, the end is moved to
                            // the new start before the report is rerun; an unreadable end falls
                            // back to ten years ago and is moved the same way. For example, a
                            // start of 10 March with an end of 5 March makes both 10 March.
                            try
                            {
                                objDT.dt = Convert.ToDateTime(he.GetAttribute("value"));
                            }
                            catch
                            {
                                objDT.dt = DateTime.Now.AddYears(-10);
                            }
                            if (objDT.dt < webForm.dt)
                                he.SetAttribute("value", (webForm.dt.ToShortDateString()));
                            bt_Click("btShow");
                        }
                        break;
                    }
                case "btdtEnd":
                    {
                        Int32 iX, iY;
                        try
                        {
                            this.Cursor = new Cursor(Cursor.Current.Handle);
                            iX = Cursor.Position.X - 20;
                            iY = Cursor.Position.Y - 20;
                        }
                        catch
                        {
                            iX = iY = 200;
                        }
                        frmCalendar1 webForm = new frmCalendar1(_Token, _mdb, iX, iY);
                        CDateTime objDT = new CDateTime();
                        he = webBrowser_Header.Document.GetElementById("tbdtEnd");
                        try
                        {
                            objDT.dt = Convert.ToDateTime(he.GetAttribute("value"));
                        }
                        catch
                        {
                            objDT.dt = DateTime.Now;
                        }
                        webForm.dt = objDT.dt;
                        he = webBrowser_Header.Document.GetElementById("tbdtStart");
                        try
                        {
                            objDT.dt = Convert.ToDateTime(he.GetAttribute("value"));
                        }
                        catch
                        {
                            objDT.dt = DateTime.Now;
                        }
                        // The current start date is passed to the calendar as MinDt; an unreadable
                        // start or end field falls back to today.
                        webForm.MinDt = objDT.dt;
                        webForm.ShowDialog();
                        // Cancelling the calendar leaves the fields and the report unchanged.
                        if (webForm.DialogResult == DialogResult.OK)
                        {
                            he = webBrowser_Header.Document.GetElementById("tbdtEnd");
                            he.SetAttribute("value", (webForm.dt.ToShortDateString()));
                            bt_Click("btShow");
                        }
                    }
                    break;
                case "btEdtReservation":
                    Int32 iItemId = 0;
                    // Opens the reservation editor modally for the id after the ';'.
                    iItemId = Convert.ToInt32(sRoot[1]);
                    frmOrder webDlg = new EZResMgr.frmOrder(_Token.iItemId, eOrderLineType_t.Reservation, iItemId, _Token, _mdb);
                    webDlg.ShowDialog();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Any list change in the header reruns the report with the current field values.
        /// </summary>
        public void ddl_Change(String sId)
        {
            bt_Click("btShow");
        }
        #endregion Methods

        private void BillsRpt_ResizeEnd(object sender, EventArgs e)
        {
            // The split is set back to 70 pixels for the header on every resize end, and then
            // Width,Height,Left,Top are saved for the next Load.
            splitContainer1.SplitterDistance = 70;
            _mdb.SetParam((this.Name) + "Size", (this.Width.ToString() + ("," + (this.Height.ToString() + ("," + (this.Left.ToString() + ("," + this.Top.ToString())))))));
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a horizontal split puts the header browser, without scrollbars, in the
        /// 70-pixel top panel and the report browser in the rest, with a 1-pixel splitter.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BillsRpt));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.webBrowser_Header = new System.Windows.Forms.WebBrowser();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.webBrowser_Header);
            this.splitContainer1.Panel2.Controls.Add(this.webBrowser1);
            this.splitContainer1.Size = new System.Drawing.Size(292, 266);
            this.splitContainer1.SplitterDistance = 70;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 0;
            // 
            // webBrowser_Header
            // 
            this.webBrowser_Header.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser_Header.Location = new System.Drawing.Point(0, 0);
            this.webBrowser_Header.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser_Header.Name = "webBrowser_Header";
            this.webBrowser_Header.ScrollBarsEnabled = false;
            this.webBrowser_Header.Size = new System.Drawing.Size(292, 70);
            this.webBrowser_Header.TabIndex = 0;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(292, 195);
            this.webBrowser1.TabIndex = 0;
            // 
            // BillsRpt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BillsRpt";
            this.Text = "BillsRpt";
            this.Load += new System.EventHandler(this.BillsRpt_Load);
            this.ResizeEnd += new System.EventHandler(this.BillsRpt_ResizeEnd);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
