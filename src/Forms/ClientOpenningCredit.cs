/*
 * A modal Windows Forms dialog for entering opening-credit lines (invoice and receipt amounts) per
 * client, drawn as an HTML table inside a hosted WebBrowser. On load it restores the saved window
 * bounds, loads an HTML template and rewrites its event-handler calls to window.external, so
 * script events reach this form's public methods. Once the document completes, the first table row
 * is kept as a template, and each stored line is added as a read-only row, followed by one blank
 * row. Edits mark a row through a bNeedUpdate attribute on its client-name input. On Update, each
 * marked row is read back from the DOM and saved through either the local database or a web
 * service.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using EZResMgr;
using System.Drawing;
using System.Collections.Generic;

namespace GarveZo.Forms
{
    /// <summary>
    /// ComVisible(true) is required because the form is assigned to WebBrowser.ObjectForScripting,
    /// which rejects objects that are not COM-visible.
    /// </summary>
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ClientOpenningCredit : Form
    {
        CInfoToken _Token;
        CMdb       _mdb;
        /// <summary>
        /// Created on first save in non-Single app modes, then reused for later rows and later
        /// Update clicks.
        /// </summary>
        CWebService _Service;
        /// <summary>
        /// Inner HTML of the first row cell, captured after the document loads; AddRow copies it
        /// with the ";x" id suffixes replaced by a row index.
        /// </summary>
        string     _sRowHtml;
        /// <summary>
        /// Set only by ddl_Change; when true in Repl mode, saving also starts a replication.
        /// </summary>
        bool       _bNeedUpdate;

        private IContainer components = null;
        private WebBrowser webBrowser1;

        /// <summary>
        /// The designer sets RightToLeft to Yes, so only non-Hebrew languages switch the layout
        /// back to left-to-right.
        /// </summary>
        public ClientOpenningCredit(CInfoToken a_Token, CMdb a_mdb)
        {
            InitializeComponent();

            _Token = a_Token;
            _mdb   = a_mdb;

            if (_Token.eLang != eLang_t.Hebrew)
                this.RightToLeft = RightToLeft.No;

            this.Text = _mdb.Translate("OpeningCredits", _Token.eLang);
        }

        /// <summary>
        /// Bounds are restored before the HTML is built; rows are filled only later, in the
        /// DocumentCompleted handler, because the DOM does not exist until then.
        /// </summary>
        private void ClientOpenningCredit_Load(object sender, EventArgs e)
        {
            // Makes every public method of this form callable from page script as
            // window.external.MethodName.
            webBrowser1.ObjectForScripting = this;

            try
            {
                // The parameter is the "Width,Height,Left,Top" string written by ResizeEnd; for
                // example, "800,600,100,50" gives Width 800, Height 600, Left 100 and Top 50. A
                // missing or malformed value is swallowed by the empty catch, and the designer
                // size stays.
                string[] aSize = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(aSize[1]);
                this.Width = Convert.ToInt32(aSize[0]);
                this.Left = Convert.ToInt32(aSize[2]);
                this.Top = Convert.ToInt32(aSize[3]);
            }
            catch { }

            string InnerHTML = CWasMisc.InnerHTML("OpeningCredits.htm", _mdb, _Token, _Token.eLang);
            // The template calls handlers as plain functions; prefixing them with window.external
            // routes the clicks, changes, blurs, focus and key events to the public methods of
            // this form.
            InnerHTML = InnerHTML.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            InnerHTML = InnerHTML.Replace("On_Click(", "window.external.On_Click(");
            InnerHTML = InnerHTML.Replace("On_Activate", "window.external.On_Activate");
            InnerHTML = InnerHTML.Replace("OnBlur(", "window.external.OnBlur(");
            InnerHTML = InnerHTML.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            // Relative image and stylesheet paths are pointed at the token's directories, and the
            // default stylesheet is swapped for Hotel.css.
            InnerHTML = InnerHTML.Replace("Images/", _Token.sImagesDir);
            InnerHTML = InnerHTML.Replace(@"Css\", _Token.sCssDir);
            InnerHTML = InnerHTML.Replace(@"Default.css", @"Hotel.css");
            InnerHTML = InnerHTML.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            webBrowser1.DocumentText = InnerHTML;

            webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
        }

        /// <summary>
        /// Runs after DocumentText has finished loading, so the row template and all table cells
        /// can be looked up by id.
        /// </summary>
        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Row index 0 of the template holds the ";x" placeholder ids; its HTML must be saved
            // before LoadFromDB calls AddRow(0), which overwrites this same cell.
            HtmlElement Row = webBrowser1.Document.GetElementById("td_tblMain;0");
            _sRowHtml = Row.InnerHtml;

            LoadFromDB();
        }
        #region Html Methods
        /// <summary>
        /// Called from script when a dropdown changes; only order dropdowns are handled, and any
        /// other id prefix is ignored.
        /// </summary>
        public void ddl_Change(string sId)
        {
            string[] aParams = sId.Split(Convert.ToChar(";"));

            switch (aParams[0])
            {
                case "ddlOrderId":
                    {
                        int iRow = Convert.ToInt32(aParams[1]);
                        // The update flag is always stored on the row's client-name input, because
                        // that is the element the Update loop reads it from.
                        webBrowser1.Document.GetElementById("tbsClientName;" + iRow.ToString()).SetAttribute("bNeedUpdate", true.ToString());
                        _bNeedUpdate = true;
                        break;
                    }
            }
        }
        /// <summary>
        /// Dispatches on the id prefix before ";", with the row index after it (for example
        /// "btdtStart;2" means the date button of row 2); it is also called directly from the
        /// client-lookup case to fill the order dropdown.
        /// </summary>
        public void bt_Click(string sId)
        {
            HtmlElement Element;
            string[] aParams = sId.Split(Convert.ToChar(";"));
            switch (aParams[0])
            {
                case "btCancel":
                    {
                        DialogResult = DialogResult.Cancel;
                        break;
                    }
                case "btUpdate":
                    {
                        // Walks rows 0, 1, 2… until a row has no client-name input, so row ids
                        // must stay contiguous from 0. A single Line object is reused, with every
                        // field reassigned for each row that is saved.
                        this.Cursor = Cursors.WaitCursor;
                        CClientOpeningCreditsLine Line = new CClientOpeningCreditsLine();
                        // If row 0 does not exist, Element is null and the loop body never runs.
                        Element = webBrowser1.Document.GetElementById("tbsClientName;0");
                        int i = 0;
                        while (Element != null)
                        {
                            Element = webBrowser1.Document.GetElementById("tbsClientName;" + i.ToString());

                            bool bNeedUpdate;
                            try
                            {
                                // An input that was never touched has no bNeedUpdate attribute;
                                // GetAttribute then returns an empty string, which
                                // Convert.ToBoolean rejects, so the row counts as unchanged.
                                bNeedUpdate = Convert.ToBoolean(Element.GetAttribute("bNeedUpdate"));
                            }
                            catch
                            {
                                bNeedUpdate = false;
                            }
                            if (bNeedUpdate)
                            {
                                try
                                {
                                    Line.iLineId = Convert.ToInt32(Element.GetAttribute("iLineId"));
                                }
                                catch
                                {
                                    Line.iLineId = 0;
                                }
                                try
                                {
                                    Line.iClientId = Convert.ToInt32(Element.GetAttribute("iClientId"));
                                }
                                catch
                                {
                                    Line.iClientId = 0;
                                }
                                // Each field is parsed in its own try block, so one bad value
                                // falls back to 0 or an empty string without skipping the rest of
                                // the row.
                                Element = webBrowser1.Document.GetElementById("ddlOrderId;" + i.ToString());
                                try
                                {
                                    Line.iOrderId = Convert.ToInt32(Element.GetAttribute("value"));
                                }
                                catch
                                {
                                    Line.iOrderId = 0;
                                }
                                Element = webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString());
                                try
                                {
                                    Line.dtValue = Convert.ToDateTime(Element.GetAttribute("value"));
                                }
                                catch
                                {
                                    // An empty or unparsable date is saved as today, the same
                                    // default a new row starts with.
                                    Line.dtValue = DateTime.Now;
                                }
                                Element = webBrowser1.Document.GetElementById("tbcInvoice;" + i.ToString());
                                try
                                {
                                    Line.cInvoice = Convert.ToDecimal(Element.GetAttribute("value"));
                                }
                                catch
                                {
                                    Line.cInvoice = 0;
                                }
                                Element = webBrowser1.Document.GetElementById("tbcReciept;" + i.ToString());
                                try
                                {
                                    Line.cReciept = Convert.ToDecimal(Element.GetAttribute("value"));
                                }
                                catch
                                {
                                    Line.cReciept = 0;
                                }
                                Element = webBrowser1.Document.GetElementById("tbsRemark;" + i.ToString());
                                try
                                {
                                    Line.sRemark = Element.GetAttribute("value");
                                }
                                catch
                                {
                                    Line.sRemark = "";
                                }
                                // Skips marked rows that would store nothing: for example, a new
                                // row with invoice 0, receipt 0 and no line id is not saved, while
                                // an existing line (iLineId > 0) is saved even if both amounts are
                                // now 0.
                                if (Line.cInvoice != 0 || Line.cReciept != 0 || Line.iLineId > 0)
                                {
                                    // In Single mode the line writes through the local database;
                                    // otherwise it goes through the shared web service field,
                                    // created only once.
                                    if (_Token.eAppMode == AppMode.Single)
                                    {
                                        Line.mdb = _mdb;
                                    }
                                    else
                                    {
                                        if (_Service == null)
                                            _Service = new CWebService(_Token);
                                        Line.Service = _Service;
                                    }
                                    Line.InsUpd(_Token.iItemId);
                                }
                            }
                            // Looks ahead to the next row's client input; a null result ends the
                            // loop after this row.
                            Element = webBrowser1.Document.GetElementById("tbsClientName;" + (i + 1).ToString());
                            i++;
                        }

                        // In Repl mode, replication is started on another thread only when an
                        // order dropdown was changed during this dialog; edits to amounts, dates
                        // or remarks alone do not start it.
                        if (_Token.eAppMode == AppMode.Repl && _bNeedUpdate)
                        {
                            CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        this.Cursor = Cursors.Default;

                        // With the form shown via ShowDialog, setting DialogResult closes it; the
                        // Cancel case closes it the same way.
                        DialogResult = DialogResult.OK;
                        break;
                    }
                // Opens a calendar near the mouse pointer for the row's date input and, on OK,
                // writes the chosen short date back and marks the row for saving.
                case "btdtStart":
                    {
                        int i = Convert.ToInt32(aParams[1]);

                        int iX;
                        int iY;
                        try
                        {
                            this.Cursor = new Cursor(Cursor.Current.Handle);

                            Point pXY = System.Windows.Forms.Cursor.Position;
                            // Places the calendar 20 pixels up and left of the pointer; if reading
                            // the cursor fails, it falls back to screen position 200,200.
                            iX = pXY.X - 20;
                            iY = pXY.Y - 20;
                        }
                        catch
                        {
                            iX = iY = 200;
                        }

                        frmCalendar1 frm = new frmCalendar1(_Token, _mdb, iX, iY);
                        CDateTime DateTimeHandler = new CDateTime();

                        Element = webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString());

                        DateTime dt;

                        // The calendar opens on the date currently in the input, or on today if
                        // that text does not parse.
                        try
                        {
                            dt = Convert.ToDateTime(Element.GetAttribute("value"));
                        }
                        catch
                        {
                            dt = DateTime.Now;
                        }

                        frm.dt = dt;
                        frm.MinDt = DateTime.Now.AddMonths(-12);    // לעדכן רק מהשנה הנוכחית או השנה הקודמת
                        frm.ShowDialog(this);

                        if (frm.DialogResult == DialogResult.OK)
                        {
                            Element.SetAttribute("value", frm.dt.ToShortDateString());
                            Element = webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString());

                            try
                            {
                                dt = Convert.ToDateTime(Element.GetAttribute("value"));
                            }
                            catch
                            {
                                dt = Convert.ToDateTime("01/01/01");
                            }
                            Element.SetAttribute("value", frm.dt.ToShortDateString());

                            // Only a confirmed calendar choice marks the row; cancelling leaves
                            // the row's update state as it was.
                            Element = webBrowser1.Document.GetElementById("tbsClientName;" + i.ToString());
                            Element.SetAttribute("bNeedUpdate", true.ToString());
                        }
                        break;
                    }
                // Typing in or clicking the client field, or pressing the find button, opens the
                // client list for the current item, and the chosen client is written into that
                // row.
                case "tbsClientName":
                case "btFind":
                    {
                        int iRow = Convert.ToInt32(aParams[1]);
                        frmList frm = new frmList(_Token, _mdb);
                        frm.Title = _mdb.Translate("ClientsList", _Token.eLang);
                        frm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");

                        string sSQL = _mdb.SQLQuery("ClientList_Like");
                        sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                        // The named query may hold several parts separated by "~"; only the part
                        // before the first "~" is given to the list form.
                        sSQL = sSQL.Split(Convert.ToChar("~"))[0];
                        int iClientId = 0;

                        frm.sSQL = sSQL;
                        frm.sFindWord = "";
                        frm.ShowDialog(this);
                        if (frm.DialogResult == DialogResult.OK)
                        {
                            try
                            {
                                // A non-numeric or empty return value becomes 0, which leaves the
                                // row unchanged below.
                                iClientId = Convert.ToInt32(frm.sRetVal);
                            }
                            catch
                            {
                                iClientId = 0;
                            }
                        }

                        string sClientName = "";
                        if (iClientId > 0)
                        {
                            // The client's full name is looked up by id within the current item
                            // and shown in the input; iClientId is stored as an attribute so the
                            // Update loop can read the id.
                            sSQL = "SELECT sFullName FROM Clients Where iClientId = " + iClientId.ToString() + " AND iItemId = " + _Token.iItemId.ToString();
                            sClientName = _mdb.ExecuteScaler(sSQL);

                            Element = webBrowser1.Document.GetElementById("tbsClientName;" + iRow.ToString());
                            Element.SetAttribute("value", sClientName);
                            Element.SetAttribute("iClientId", iClientId.ToString());
                            Element.SetAttribute("bNeedUpdate", true.ToString());

                            Element = webBrowser1.Document.GetElementById("ddlOrderId;" + iRow.ToString());
                            // Clearing the dropdown makes its InnerHtml null, which is the
                            // condition the ddlOrderId case checks before refilling it for the new
                            // client.
                            Element.InnerHtml = null;
                            bt_Click("ddlOrderId;" + iRow.ToString());
                        }
                        break;
                    }
                // Fills a row's order dropdown with the open orders (iStatus = 1) of the row's
                // client, matched either as the ordering client or as the paying client. Nothing
                // happens while the row has no client id.
                case "ddlOrderId":
                    {
                        int iRow = Convert.ToInt32(aParams[1]);
                        int iRelatedClient = 0;

                        Element = webBrowser1.Document.GetElementById("tbsClientName;" + iRow.ToString());
                        try
                        {
                            iRelatedClient = Convert.ToInt32(Element.GetAttribute("iClientId"));
                        }
                        catch { }
                        if (iRelatedClient > 0)
                        {
                            Element = webBrowser1.Document.GetElementById(sId);
                            // Refills only an empty list, or one tagged "NeedFill" by LoadFromDB;
                            // clearing the name afterwards means later clicks do not add the same
                            // options again.
                            if (Element.InnerHtml == null || Element.GetAttribute("name") == "NeedFill")
                            {
                                string sSQL = "select iOrderId from Orders where iStatus = 1 and iItemId = " + _Token.iItemId + " and (iClientId = " + iRelatedClient + " OR iPayClientId = " + iRelatedClient + ")";
                                DataSet ds = _mdb.ds(sSQL);

                                // The first option, with value 0, is a "choose" prompt: a fixed
                                // Hebrew label for Hebrew, a translated one otherwise. A row saved
                                // with it gets iOrderId 0.
                                if (_Token.eLang == eLang_t.Hebrew)
                                {
                                    webBrowser1.Document.InvokeScript("AddOption", new string[] { Element.Id.ToString(), "בחר", "0" });
                                }
                                else
                                {
                                    webBrowser1.Document.InvokeScript("AddOption", new string[] { Element.Id.ToString(), _mdb.Translate("Choose", _Token.eLang), "0" });
                                }

                                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                                {
                                    string sOrderId = ds.Tables[0].Rows[j]["iOrderId"].ToString();
                                    webBrowser1.Document.InvokeScript("AddOption", new string[] { Element.Id, sOrderId, sOrderId });
                                }
                                Element.SetAttribute("name", "");
                            }
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Only the ids tbcInvoice, tbsRemark and tbcReciept mark their row for saving here. Other
        /// ids are ignored.
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            string[] aParams = sId.Split(Convert.ToChar(";"));
            sId = aParams[0];

            if (aParams[0] == "tbcInvoice" || aParams[0] == "tbsRemark" || aParams[0] == "tbcReciept")
            {
                // For example, a blur of "tbcReciept;3" sets bNeedUpdate on "tbsClientName;3".
                int iRow = Convert.ToInt32(aParams[1]);
                webBrowser1.Document.GetElementById("tbsClientName;" + iRow.ToString()).SetAttribute("bNeedUpdate", true.ToString());
            }
        }
        /// <summary>
        /// Called when an input gains focus; it switches the keyboard input language, and it keeps
        /// one spare row at the end of the table.
        /// </summary>
        public void On_Activate(string sId, string sName)
        {
            try
            {
                // English always forces "en"; otherwise a name containing "en;" or "he;" is
                // reduced to that code, and any other name is passed on unchanged.
                if (_Token.eLang == eLang_t.English)
                {
                    sName = "en";
                }
                if (sName.IndexOf("en;") > -1)
                {
                    sName = "en";
                }
                else if (sName.IndexOf("he;") > -1)
                {
                    sName = "he";
                }
                CMisc.InputLang(sName);

                string[] aParams = sId.Split(Convert.ToChar(";"));
                HtmlElement Element;

                // Looks for the same field in the next row; for example, focusing "tbsRemark;2"
                // when no "tbsRemark;3" exists calls AddRow(3), so entering the last row appends a
                // new blank one.
                Element = webBrowser1.Document.GetElementById(aParams[0] + ";" + (Convert.ToInt16(aParams[1]) + 1).ToString());

                if (Element == null)
                    AddRow(Convert.ToInt16(aParams[1]) + 1);
            }
            catch (Exception Err)
            {
                CLogger.LogErr("RoomInfo.On_Activate", Err);
            }
        }
        #endregion Html Methods

        /// <summary>
        /// Requires _sRowHtml, so it can run only after DocumentCompleted. The page's tbl_AddRow
        /// script creates the row and its "td_tblMain;i" cell, and the cell is then filled from the
        /// template.
        /// </summary>
        void AddRow(int i)
        {
            webBrowser1.Document.InvokeScript("tbl_AddRow", new string[] { "tblMain", i.ToString() });

            // Renumbers every id in the template; for example, "tbcInvoice;x" becomes
            // "tbcInvoice;4" for row 4.
            string sRow = _sRowHtml.Replace(";x", ";" + i.ToString());
            webBrowser1.Document.GetElementById("td_tblMain;" + i.ToString()).InnerHtml = sRow;
            // A new row starts with today's date, the same default the Update loop uses for an
            // unparsable date.
            webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString()).SetAttribute("value", DateTime.Now.ToShortDateString());
        }
        /// <summary>
        /// Stored lines are shown in iLineId order as rows 0 to n-1. Their inputs and buttons are
        /// disabled, so they are read-only in the form, and one blank editable row is added at
        /// index n.
        /// </summary>
        void LoadFromDB()
        {
            string sSQL = "select * from ClientOpeningCredits where iItemId = @iItemId order by iLineId";
            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
            DataSet ds = _mdb.ds(sSQL);

            CClientOpeningCreditsLine Line = new CClientOpeningCreditsLine();

            // Convert.ToInt32, ToDecimal and ToDateTime throw on DBNull, so every column read here
            // must hold a value.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                AddRow(i);

                Line.iLineId   = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                Line.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                Line.iOrderId  = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);

                Line.dtValue   = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtValue"]);
                Line.cInvoice  = Convert.ToDecimal (ds.Tables[0].Rows[i]["cInvoice"]);
                Line.cReciept  = Convert.ToDecimal(ds.Tables[0].Rows[i]["cReciept"]);
                Line.sRemark   = ds.Tables[0].Rows[i]["sRemark"].ToString();
                
                HtmlElement Element;

                Element = webBrowser1.Document.GetElementById("tbsClientName;" + i.ToString());
                // iLineId is kept on the client input so that, if this row is marked and saved,
                // the Update loop sends the existing line id instead of 0.
                Element.SetAttribute("iLineId", Line.iLineId.ToString());
                Element.SetAttribute("iClientId", Line.iClientId.ToString());
                Element.SetAttribute("disabled", "disabled");
                string sClientName = "";
                if (Line.iClientId > 0)
                {
                    sSQL = "SELECT sFullName FROM Clients Where iClientId = " + Line.iClientId.ToString() + " AND iItemId = " + _Token.iItemId.ToString();
                    sClientName = _mdb.ExecuteScaler(sSQL);
                }
                Element = webBrowser1.Document.GetElementById("tbsClientName;" + i.ToString());
                Element.SetAttribute("value", sClientName);
                Element.SetAttribute("disabled", "disabled");

                // An order id of 0 or less leaves the dropdown empty; otherwise it shows only the
                // stored order, and the "NeedFill" name lets the ddlOrderId case load the full
                // list later.
                if (Line.iOrderId > 0)
                {
                    Element = webBrowser1.Document.GetElementById("ddlOrderId;" + i.ToString());
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { Element.Id.ToString(), Line.iOrderId.ToString(), Line.iOrderId.ToString() });
                    Element.SetAttribute("value", Line.iOrderId.ToString());
                    Element.SetAttribute("name", "NeedFill");
                    Element.SetAttribute("disabled", "disabled");
                }

                Element = webBrowser1.Document.GetElementById("btFind;" + i.ToString());
                Element.SetAttribute("disabled", "disabled");

                Element = webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString());
                Element.SetAttribute("value", Line.dtValue.ToShortDateString());
                Element.SetAttribute("disabled", "disabled");

                Element = webBrowser1.Document.GetElementById("btdtStart;" + i.ToString());
                Element.SetAttribute("disabled", "disabled");

                Element = webBrowser1.Document.GetElementById("tbcInvoice;" + i.ToString());
                // Amounts are shown with the "N2" format, two decimals in the current culture (for
                // example 1234.5 as "1,234.50"); the Update loop parses them back with
                // Convert.ToDecimal.
                Element.SetAttribute("value", Line.cInvoice.ToString("N2"));
                Element.SetAttribute("disabled", "disabled");

                Element = webBrowser1.Document.GetElementById("tbcReciept;" + i.ToString());
                Element.SetAttribute("value", Line.cReciept.ToString("N2"));
                Element.SetAttribute("disabled", "disabled");

                Element = webBrowser1.Document.GetElementById("tbsRemark;" + i.ToString());
                Element.SetAttribute("value", Line.sRemark);
                Element.SetAttribute("disabled", "disabled");
            }

            // The trailing blank row gets index n, directly after the stored rows; with no stored
            // lines this is row 0.
            AddRow(ds.Tables[0].Rows.Count);
        }

        /// <summary>
        /// Saves the bounds as "Width,Height,Left,Top", the order the Load handler reads them back
        /// in.
        /// </summary>
        private void ClientOpenningCredit_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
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
        /// Designer layout: the browser fills the whole form, which opens right-to-left by default.
        /// The Load and ResizeEnd handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ClientOpenningCredit));
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(292, 266);
            this.webBrowser1.TabIndex = 0;
            // 
            // ClientOpenningCredit
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 266);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientOpenningCredit";
            this.RightToLeft = RightToLeft.Yes;
            this.Text = "ClientOpenningCredit";
            this.Load += new EventHandler(this.ClientOpenningCredit_Load);
            this.ResizeEnd += new EventHandler(this.ClientOpenningCredit_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
