/*
 * Shows an item-barcode editing grid inside a WebBrowser and saves the barcode and account values
 * the user changes. The form's HTML comes from the database. Its handler names are rewritten to
 * window.external so that page script calls the public methods of this form. When the page
 * finishes loading, the sales-segment list and the two account boxes are filled, then LoadGui
 * builds one row per item. bt_Click dispatches the page events: a segment change rebuilds the
 * rows, export writes the shown rows to CSV, and update writes every field whose value differs
 * from its loaded value. iSalesSegment and _dsAll are shared between LoadGui and bt_Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using EZCommon;
using EZdb;
using EZBrain;
using EZMisc;
using EZMiscForms;
using System.Data.SqlClient;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using EZResMgr.MyClasses;


namespace GarveZo.Forms
{
    /// <summary>
    /// ComVisible is needed so the WebBrowser can expose this form's public methods to page script
    /// through window.external.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]

    public class frmItemBarcodes : System.Windows.Forms.Form
    {

        /// <summary>
        /// Supplies the language, the CSS and image folders, the item ids used in queries and
        /// parameters, the app mode and the translation dictionary.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Database access used for translations, stored parameters, SQL text, queries and
        /// messages.
        /// </summary>
        CMdb _mdb;

        // Special
        Int16 iSalesSegment = 0;

        /// <summary>
        /// Holds a copy of the rows LoadGui last displayed, after segment filtering, and is the
        /// source for the CSV export.
        /// </summary>
        DataSet _dsAll = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser1;

        /// <summary>
        /// InitializeComponent sets RightToLeft to Yes, so only non-Hebrew sessions switch it off
        /// here.
        /// </summary>
        public frmItemBarcodes(CInfoToken a_Token, CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            if (_Token.eLang != eLang_t.hebrew)
            {
                this.RightToLeft = RightToLeft.No;
            }
        }

        private void frmItemBarcodes_Load(object sender, EventArgs e)
        {
            // This must be set before the document loads so that the rewritten window.external
            // calls reach this form.
            webBrowser1.ObjectForScripting = this;
            this.Text = _mdb.Translate(this.Name, _Token.eLang);


            // AutoResize :frm size per User's Pc
            try
            {
                // The stored value is "width,height,left,top", written by
                // frmItemBarcodes_ResizeEnd. For "800,600,10,20" the form gets Width 800, Height
                // 600, Left 10 and Top 20. A missing or malformed value throws, and the catch
                // keeps the designer size.
                string[] s = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(s[1]);
                this.Width = Convert.ToInt32(s[0]);
                this.Left = Convert.ToInt32(s[2]);
                this.Top = Convert.ToInt32(s[3]);
            }
            catch
            {
            }

            // Fetches the page template for this form in the session language.
            string sHtml = CWasMisc.InnerHTML("frmItemBarcodes.htm", _mdb, _Token, _Token.eLang);

            // Enviroment
            sHtml = sHtml.Replace(@"Css\", _Token.sCssDir);
            // Points the page at the hotel stylesheet instead of the default one.
            sHtml = sHtml.Replace("Default.css", "Hotel.css");
            sHtml = sHtml.Replace(@"Images\", _Token.sImagesDir);
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            // The page markup calls plain bt_Click(...), btCancel_Click(), On_Activate and
            // On_Blur. Prefixing window.external sends these calls to the scripting object set
            // above.
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("btCancel_Click()", "window.external.btCancel_Click()");
            sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");
            sHtml = sHtml.Replace("On_Blur", "window.external.On_Blur");

            // Loading from a string is asynchronous, so the page elements can only be used once
            // DocumentCompleted fires.
            webBrowser1.DocumentText = sHtml;

            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        /// <summary>
        /// Runs when the page is parsed. It fills the segment drop-down, then the account boxes,
        /// then the grid through LoadGui.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            DataRow dr;
            HtmlElement tb;
            string sSql;
            string s;

            DataSet ds = null;

            // 1. Load Sales Segment Ddl
            tb = webBrowser1.Document.GetElementById("ddliSalesSegment");
            // The first option, "General", has value 0. bt_Click turns that into iSalesSegment 0,
            // which LoadGui treats as showing every segment.
            webBrowser1.Document.InvokeScript("AddOption", new string[] { tb.Id
                                 , _mdb.Translate("General", _Token.eLang)
                                 , "0" });
            // Lists the sales segments defined for the parent item, ordered by id, aliased to the
            // column names read below.
            sSql = "select iStatusId as iSaleSegment, sDesc from tblStatus where sTblName = ";
            sSql += "'" + "SalesSegment" + "'" + " and iItemId = @iItemId ";
            sSql += " order by iStatusId ";
            // The item id is placed into the SQL as text, not as a command parameter.
            sSql = sSql.Replace("@iItemId", _Token.iParentItemId.ToString());
            ds = _mdb.ds(sSql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];
                webBrowser1.Document.InvokeScript("AddOption", new string[] { tb.Id
                                    , dr["sDesc"].ToString()
                                    , Convert.ToInt32(dr["iSaleSegment"]).ToString() });
            }

            // 2. Load Accounts
            tb = webBrowser1.Document.GetElementById("tbsAccIncome_MustVat");
            // A missing account parameter comes back as null and is shown as an empty box.
            s = _mdb.GetParam(_Token.iInvoiceItemId, "sAccIncome_MustVat");
            if (s == null) { s = ""; }
            tb.SetAttribute("value", s); // OnChnage
            // The name attribute keeps the loaded value. btUpdate saves the account only when
            // value and name differ.
            tb.SetAttribute("name", s); // OnChnage Logic
            tb = webBrowser1.Document.GetElementById("tbsAccIncome_NoNeedVat");
            s = _mdb.GetParam(_Token.iInvoiceItemId, "sAccIncome_NoNeedVat");
            if (s == null) { s = ""; }
            tb.SetAttribute("value", s); // OnChnage
            tb.SetAttribute("name", s); // OnChnage Logic

            // 3. Load Gui
            LoadGui();
        }

        /// <summary>
        /// Rebuilds the grid rows and _dsAll for the current iSalesSegment. It is called on page
        /// load and whenever the segment drop-down changes.
        /// </summary>
        private void LoadGui()
        {
            // LOAD ALL ITEMS : based On iSalesSegment
            bool b = true;
            // The flag is on only when the stored text equals bool.ToString() of true, exactly
            // "True". Null or any other text turns it off.
            string sParam = _mdb.GetParam(_Token.iInvoiceItemId, "bHash_Export_MoveinX_csv");
            b = (sParam == b.ToString() ? true : false);

            // Clear removes the rows but keeps the table, so after the first load the schema-copy
            // step below is skipped.
            if (_dsAll == null)
            {
                _dsAll = new DataSet();
            }
            else
            {
                _dsAll.Clear();
            }

            HtmlElement tb;
            string s;

            // CLear Messages
            webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "";

            // SQL
            string[] arrSQL = _mdb.SQLQuery("ItemBarcodes")
                .Replace("@iSalesSegment", iSalesSegment.ToString())
                .Replace("@iInvoiceItemId", _Token.iInvoiceItemId.ToString())
                .Split(Convert.ToChar("~"));

            // Append 1st Row
            int iRowNum = 0;
            // The page template already holds row 0, so InsertRow(0) only asks the script to add a
            // row and creates no inputs.
            InsertRow(iRowNum);

            // The named query may hold several statements separated by "~". Each one runs on its
            // own, and their rows are appended in order.
            for (int j = 0; j < arrSQL.Length; j++)
            {
                DataSet ds = _mdb.ds(arrSQL[j]);
                // The guard skips a statement that returned no data set, no table or no rows.
                for (int i = 0; ((ds != null)&&(ds.Tables.Count>0)&&(ds.Tables[0].Rows.Count>0))
                                    && (i < ds.Tables[0].Rows.Count); i++)
                {

                    DataRow dr = ds.Tables[0].Rows[i];

                    // Filter by Segment
                    bool bDoNotAddItem = false;
                    // With segment 0 or below, every type is shown except type 30, which needs the
                    // flag above. For example, type 30 with the flag "False" is skipped. With a
                    // positive segment, types 2, 20 and 30 are always hidden.
                    if (iSalesSegment <= 0)
                    {
                        // All
                        if (Convert.ToInt16(dr["iItemType"]) == 30)
                        {
                            bDoNotAddItem = !b;
                        }
                    }
                    else
                    {
                        // By Segment
                        switch (Convert.ToInt16(dr["iItemType"]))
                        {
                            case 2:
                            case 20:
                            case 30:
                                bDoNotAddItem = true;
                                break;
                            default:
                                break;
                        }
                    }
                    // Skipped rows take no row number, which keeps the element ids contiguous.
                    if (bDoNotAddItem) { continue; }
                    // End

                    // Save Data per Row
                    try
                    {
                        // The first accepted row's table is copied for its columns and then
                        // emptied to become the schema of _dsAll.
                        if (_dsAll.Tables.Count == 0)
                        {
                            _dsAll.Tables.Add(ds.Tables[0].Copy());
                            _dsAll.Tables[0].Clear();
                        }
                        DataRow drAll = _dsAll.Tables[0].NewRow();
                        // Columns are copied by position, so each statement's columns must line up
                        // with the first one's. Any failure is swallowed, and the row is still
                        // shown but left out of the export.
                        for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                        {
                            // Deep Copy
                            drAll[k] = dr[k];
                        }
                        _dsAll.Tables[0].Rows.Add(drAll);
                    }
                    catch (Exception)
                    {
                    }

                    // 1. Active row
                    InsertRow(iRowNum);
                    // 2. Load Type Row
                    tb = webBrowser1.Document.GetElementById("tbsRoomType;" + iRowNum.ToString());
                    // Turns the item type code into a translated label for the type column. Type
                    // 30 gets " 1" appended, and unknown types show empty.
                    switch (Convert.ToInt16(dr["iItemType"]))
                    {
                        case 1: s = _Token.Dictionary.Translate("Room", _Token.eLang); break;
                        case 2: s = _Token.Dictionary.Translate("Extras", _Token.eLang); break;
                        case 10: s = _Token.Dictionary.Translate("Dept", _Token.eLang); break;
                        case 11: s = _Token.Dictionary.Translate("SubDepartment", _Token.eLang); break;
                        case 20: s = _Token.Dictionary.Translate("SalesSegment", _Token.eLang); break;
                        case 30: s = _Token.Dictionary.Translate("Tamhir", _Token.eLang) + " 1"; break;
                        case 21: s = _Token.Dictionary.Translate("Item", _Token.eLang); break;
                        default: s = ""; break;
                    }
                    tb.SetAttribute("value", s);

                    // 2. load code item
                    tb = webBrowser1.Document.GetElementById("tbsInternalKey;" + iRowNum.ToString());
                    string sItemInternalKey;
                    // Builds "type-internalKey", plus "-roomId" when the room id is positive. Type
                    // 1, key 5, room 12 gives "1-5-12". Room 0 gives "1-5".
                    sItemInternalKey = dr["iItemType"].ToString() + "-" + dr["iItemInternalKey"].ToString();
                    sItemInternalKey += (Convert.ToInt32(dr["iRoomId"]) > 0 ? "-" + dr["iRoomId"].ToString() : "");
                    // The box shows the item id in front of the key. Item 7 with the key above
                    // shows "7-1-5-12".
                    tb.SetAttribute("value", dr["iItemId"].ToString() + "-" + sItemInternalKey);

                    // 3. Internal Key
                    tb.SetAttribute("iItemInternalKey", sItemInternalKey);
                    // These custom attributes are what btUpdate reads back as the item id and
                    // internal code.
                    tb.SetAttribute("iItemId", dr["iItemId"].ToString());
                    // 2. load desc 
                    tb = webBrowser1.Document.GetElementById("tbsDesc;" + iRowNum.ToString());
                    tb.SetAttribute("value", dr["sDesc"].ToString());


                    // 4. Load Code1
                    tb = webBrowser1.Document.GetElementById("tbsBarcode;" + iRowNum.ToString());
                    // Value and name both start as the database barcode. btUpdate compares them to
                    // detect an edit. The same holds for the second barcode and the profit center
                    // below.
                    tb.SetAttribute("value", dr["sBarcode"].ToString());
                    tb.SetAttribute("name", dr["sBarcode"].ToString());

                    // 5. Load Code2
                    tb = webBrowser1.Document.GetElementById("tbsBarcode2;" + iRowNum.ToString());
                    tb.SetAttribute("value", dr["sBarcode2"].ToString());
                    tb.SetAttribute("name", dr["sBarcode2"].ToString());

                    // 6. Load ProfitCenter
                    tb = webBrowser1.Document.GetElementById("tbsProfitCenter;" + iRowNum.ToString());
                    tb.SetAttribute("value", dr["sProfitCenter"].ToString());
                    tb.SetAttribute("name", dr["sProfitCenter"].ToString());

                    // Advances only for rows actually shown. The save loop stops at the first
                    // missing row id, so the ids must have no gaps.
                    iRowNum++;
                }
            }

        }

        /// <summary>
        /// Stores the geometry as width,height,left,top after each move or resize. Load reads it
        /// back in the same order.
        /// </summary>
        private void frmItemBarcodes_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString()
                + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Public so that the rewritten page script can close the dialog with Cancel.
        /// </summary>
        public void btCancel_Click()
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Receives the id of the page element that raised the event. Only the text before the
        /// first ";" picks the action, so "tbsBarcode;3" falls through to the default and does
        /// nothing.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] arr = sId.Split(Convert.ToChar(";"));
            Int16 iRow; HtmlElement tb;

            switch (arr[0])
            {
                case "btExportXls":

                    // Exports _dsAll, which holds the rows of the last LoadGui after segment
                    // filtering. It is not read back from the edited page.
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Filter = "csv|*.csv";
                    saveFileDialog1.Title = "Save an csv File";
                    saveFileDialog1.ShowDialog();
                    // A cancelled dialog leaves FileName empty, so nothing is written.
                    if (saveFileDialog1.FileName != "")
                    {
                        string fileName = saveFileDialog1.FileName;
                        bool b = true;
                        b = new CFileIO().DsToCsvFile(
                            _Token
                            ,_mdb
                            ,fileName, _dsAll
                        );
                    }

                    break;
                // The drop-down reports a new segment. Text that cannot be parsed as a short
                // integer falls back to 0, which means all segments. The grid is then rebuilt.
                case "ddliSalesSegment":
                    this.Cursor = Cursors.WaitCursor;
                    tb = webBrowser1.Document.GetElementById(sId);
                    try
                    {
                        iSalesSegment = Convert.ToInt16(tb.GetAttribute("value"));
                    }
                    catch
                    {
                        iSalesSegment = 0;
                    }
                    LoadGui();
                    this.Cursor = Cursors.Default;
                    break;
                case "btCancel":
                    this.DialogResult = DialogResult.Cancel;
                    break;
                // Saves the two accounts and every changed grid row, online through the web
                // service or offline through the local database.
                case "btUpdate":
                    CWebService _service = null;

                    // OnLine
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        if (_service == null) { _service = new CWebService(_Token); }
                        if (!_service.IsOnLine)
                        {
                            // If the service cannot be reached, the break leaves without saving
                            // anything, before the wait cursor is set.
                            if (!_service.LoopConnect()) { break; }
                        }
                    }

                    this.Cursor = Cursors.WaitCursor;

                    // Two Accounts
                    bool _bUpd = true; bool b1 = false;
                    // _bUpd ends true only if every online or row write reports success. b1
                    // records that at least one change was sent online, which triggers replication
                    // below.
                    String iKeyParam = "sAccIncome_MustVat"; tb = webBrowser1.Document.GetElementById("tbsAccIncome_MustVat");
                    if (tb.GetAttribute("value") != tb.GetAttribute("name"))
                    {
                        string s = tb.GetAttribute("value");
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            // Offline writes through SetParam return no status, so they never turn
                            // _bUpd false.
                            _bUpd = _service.InsUpdItemParam(_Token.iInvoiceItemId, iKeyParam, s);
                            b1 = true;
                        }
                        else
                        {
                            _mdb.SetParam(_Token.iInvoiceItemId, iKeyParam, s);
                        }
                    }
                    iKeyParam = "sAccIncome_NoNeedVat"; tb = webBrowser1.Document.GetElementById("tbsAccIncome_NoNeedVat");
                    if (tb.GetAttribute("value") != tb.GetAttribute("name"))
                    {
                        string s = tb.GetAttribute("value");
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            // The service call comes before && _bUpd, so it still runs after an
                            // earlier failure.
                            _bUpd = _service.InsUpdItemParam(_Token.iInvoiceItemId, iKeyParam, s) && _bUpd;
                            b1 = true;
                        }
                        else
                        {
                            _mdb.SetParam(_Token.iInvoiceItemId, iKeyParam, s);
                        }
                    }







                    // get 1st row
                    tb = webBrowser1.Document.GetElementById("tbsRoomType;0");

                    // Online
                    CItemBarcodeLine clOnLine;
                    // One line writer is created for the chosen mode. Its fields are overwritten
                    // for each row before InsUpd.
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        clOnLine = new CItemBarcodeLineOnLine(); ((CItemBarcodeLineOnLine)clOnLine).Service = _service;
                    }
                    else
                    {
                        clOnLine = new CItemBarcodeLineOffLine(_mdb);
                    }

                    tb = webBrowser1.Document.GetElementById("tbsInternalKey;0");
                    iRow = 0;
                    // Walks rows 0, 1, 2 and so on, and stops when the lookup of the next
                    // tbsInternalKey id returns null. Row 0 must exist.
                    while (tb != null)
                    {
                        tb = webBrowser1.Document.GetElementById("tbsInternalKey;" + iRow.ToString());

                        // Save Data , if Not Empty by Class
                        clOnLine.iItemId = Convert.ToInt16(tb.GetAttribute("iItemId"));
                        // Reads back the internal code and item id that LoadGui stored as custom
                        // attributes.
                        clOnLine.sItemInternalCode = tb.GetAttribute("iItemInternalKey");
                        tb = webBrowser1.Document.GetElementById("tbsBarcode;" + iRow.ToString());
                        clOnLine.sCode = tb.GetAttribute("value");
                        HtmlElement tb2 = webBrowser1.Document.GetElementById("tbsBarcode2;" + iRow.ToString());
                        clOnLine.sCode2 = tb2.GetAttribute("value");
                        HtmlElement tb3 = webBrowser1.Document.GetElementById("tbsProfitCenter;" + iRow.ToString());
                        clOnLine.sProfitCenter = tb3.GetAttribute("value");
                        // The same segment applies to every row; it is the one the grid was loaded
                        // with.
                        clOnLine.iSalesSegment = iSalesSegment;

                        // A row is written only if at least one of its three editable boxes
                        // differs from the value loaded into its name attribute.
                        if ( tb.GetAttribute("value") != tb.GetAttribute("name") ||
                            tb2.GetAttribute("value") != tb2.GetAttribute("name") ||
                            tb3.GetAttribute("value") != tb3.GetAttribute("name")
                             )
                        {
                            // InsUpd is called before && _bUpd, so every changed row is attempted
                            // even after a failure.
                            _bUpd = clOnLine.InsUpd() && _bUpd;
                            b1 = true;
                        }

                        // Next Row
                        tb = webBrowser1.Document.GetElementById("tbsInternalKey;" + (iRow + 1).ToString());

                        iRow++;
                    }// while (tb != null)

                    // Online On ofline
                    if ((_Token.eAppMode == AppMode.OnLine) & (b1))
                    {
                        // Replication runs on another thread, only online and only when something
                        // was sent.
                        CDoRepl.ReplOnDiferentThread(_Token);
                    }// Online On ofline

                    this.Cursor = Cursors.Default;

                    // Save
                    if (_bUpd)
                    {
                        // Message 6 is shown when all writes reported success, and message 45
                        // otherwise.
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(6, _Token.eLang);
                    }
                    else
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang);
                    }

                    break;
                default:
                    break;
            }//switch (sId)

        }

        // Gui Tools

        public void InsertRow(int i)
        {
            // Adds grid row i through the page script "AddRow". For i above 0 it also creates one
            // input per cell, copying attributes from the matching row-0 input.
            HtmlElement tb, tb2,tb3;

            // The script is expected to create cells with ids "td<field>;i", which are looked up
            // below and receive the new inputs.
            webBrowser1.Document.InvokeScript("AddRow", new string[] { i.ToString() });

            // Carefull =:  Get Data for new row FROM 0.Row

            // Add RoomType
            tb = webBrowser1.Document.GetElementById("tdtbsRoomType;" + i.ToString());
            // Row 0's inputs are in the page markup. Only later rows need inputs built here.
            if (i>0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsRoomType;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsRoomType;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                // Both the Style property and the style attribute are copied from the row-0 input.
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                // The name copied from row 0 is overwritten by LoadGui for the barcode and
                // profit-center boxes, where it holds the loaded value.
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));
                // readonly and disabled are copied only for the type, key and description columns.
                // The barcode and profit-center inputs do not receive these two attributes.
                tb2.SetAttribute("readonly", tb3.GetAttribute("readonly"));
                tb2.SetAttribute("disabled", tb3.GetAttribute("disabled"));

                tb.AppendChild(tb2);
            }


            // Add tbsInternalKey
            tb = webBrowser1.Document.GetElementById("tdtbsInternalKey;" + i.ToString());
            if (i>0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsInternalKey;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsInternalKey;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));
                tb2.SetAttribute("readonly", tb3.GetAttribute("readonly"));
                tb2.SetAttribute("disabled", tb3.GetAttribute("disabled"));

                tb.AppendChild(tb2);
            }

            // Add tbsDesc
            tb = webBrowser1.Document.GetElementById("tdtbsDesc;" + i.ToString());
            if (i>0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsDesc;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsDesc;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));
                tb2.SetAttribute("readonly", tb3.GetAttribute("readonly"));
                tb2.SetAttribute("disabled", tb3.GetAttribute("disabled"));

                tb.AppendChild(tb2);
            }

            // Add tbsBarcode
            tb = webBrowser1.Document.GetElementById("tdtbsBarcode;" + i.ToString());
            if (i>0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsBarcode;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsBarcode;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));
                // The barcode input receives class, style, size, maxlength, name and title from
                // row 0, without readonly or disabled.
                tb.AppendChild(tb2);
            }

            // Add tbsBarcode2
            tb = webBrowser1.Document.GetElementById("tdtbsBarcode2;" + i.ToString());
            if (i > 0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsBarcode2;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsBarcode2;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));

                // Attaches the new second-barcode input to its cell, copied from row 0 without
                // readonly or disabled.
                tb.AppendChild(tb2);
            }

            // Add tbsProfitCenter
            tb = webBrowser1.Document.GetElementById("tdtbsProfitCenter;" + i.ToString());
            if (i > 0)
            {
                tb2 = webBrowser1.Document.CreateElement("INPUT");
                tb2.SetAttribute("type", "text");
                tb2.SetAttribute("id", "tbsProfitCenter;" + i.ToString());
                tb3 = webBrowser1.Document.GetElementById("tbsProfitCenter;0");
                tb2.SetAttribute("classname", tb3.GetAttribute("classname"));
                tb2.Style = tb3.Style;
                tb2.SetAttribute("style", tb3.GetAttribute("style"));
                tb2.SetAttribute("size", tb3.GetAttribute("size"));
                tb2.SetAttribute("maxlength", tb3.GetAttribute("maxlength"));
                tb2.SetAttribute("name", tb3.GetAttribute("name"));
                tb2.SetAttribute("title", tb3.GetAttribute("title"));

                // The profit-center input is added last, completing the row that btUpdate reads by
                // id.
                tb.AppendChild(tb2);
            }
        }

        #region Custom Code

        #endregion Custom Code

        /// <summary>
        /// Disposes the designer container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the browser to fill the form, makes the form right-to-left by default, and wires
        /// the Load and ResizeEnd handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmItemBarcodes));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(292, 273);
            this.webBrowser1.TabIndex = 0;
            // 
            // frmItemBarcodes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmItemBarcodes";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "frmItemBarcodes";
            this.Load += new System.EventHandler(this.frmItemBarcodes_Load);
            this.ResizeEnd += new System.EventHandler(this.frmItemBarcodes_ResizeEnd);
            this.ResumeLayout(false);
        }

    }
}
