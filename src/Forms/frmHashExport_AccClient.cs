/*
 * Shows an HTML page in an embedded browser and uses it to edit two text values for each sales
 * segment and each branch of the current parent item, storing them as named database parameters.
 * Load rewrites the HTML so its script calls reach this form through window.external, then sets
 * the page text. When the page finishes loading, the table is filled from two queries, growing one
 * row at a time through InsertRow and InsertBranchRow. bt_Click reads the fields back by element
 * id and writes the parameters; in offline mode it then starts replication. The window's size and
 * position are saved on ResizeEnd and restored on Load.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EZCommon;
using EZMisc;
using EZMiscForms;
using EZdb;
using EZBrain;
using System.Security.Permissions;

namespace GarveZo.Forms
{
    /// <summary>
    /// The browser's ObjectForScripting needs a COM-visible object, so this attribute is what lets
    /// page script call the public methods bt_Click, InsertRow and InsertBranchRow through
    /// window.external.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class frmHashExport_AccClient : Form
    {
        /// <summary>
        /// Supplies the language, the CSS and image folders, the parent and invoice item ids and
        /// the app mode that every handler here reads.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Used for translation, for reading and writing the named parameters, and for running the
        /// segment and branch queries.
        /// </summary>
        CMdb _mdb;

        private System.ComponentModel.IContainer components = null;
        private WebBrowser webBrowser1;
        
        public frmHashExport_AccClient(CInfoToken a_Token, CMdb a_mdb)
        {
            InitializeComponent();

            _Token = a_Token;
            _mdb = a_mdb;

            // The designer sets RightToLeft.Yes, so only Hebrew keeps the right-to-left layout and
            // every other language switches it off.
            if (_Token.eLang != eLang_t.Heb)
            {
                this.RightToLeft = RightToLeft.No;
            }
        }

        private void frmHashExport_AccClient_Load(object sender, EventArgs e)
        {
            // Set before the page text is assigned, so that window.external in the page's script
            // already refers to this form.
            webBrowser1.ObjectForScripting = this;

            this.Text = _mdb.Translate(this.Name, _Token.eLang);

            try
            {
                // The saved value has the form "width,height,left,top", e.g. "800,600,10,20" gives
                // Width 800, Height 600, Left 10, Top 20. Any exception, such as a value with
                // fewer than four parts or a non-numeric part, is swallowed, and the values
                // assigned before the failure stay set.
                string[] sa = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));

                this.Height = Convert.ToInt32(sa[1]);
                this.Width = Convert.ToInt32(sa[0]);
                this.Left = Convert.ToInt32(sa[2]);
                this.Top = Convert.ToInt32(sa[3]);
            }
            catch
            {
            }

            // Insert HTML
            string sFile = CWasMisc.InnerHTML("frmHashExport_AccClient.htm", _mdb, _Token, _Token.eLang);
            // Relative CSS and image paths in the page are pointed at the token's folders, and the
            // default stylesheet is swapped for Hotel.css; image paths are rewritten for both
            // slash styles.
            sFile = sFile.Replace("Css\\", _Token.sCssDir);
            sFile = sFile.Replace("Default.css", "Hotel.css");
            sFile = sFile.Replace("Images\\", _Token.sImagesDir);
            sFile = sFile.Replace("Images/", _Token.sImagesDir);
            
            // Inline handler calls in the page are prefixed with window.external so that they
            // reach this form's public methods rather than page functions.
            sFile = sFile.Replace("bt_Click(", "window.external.bt_Click(");
            sFile = sFile.Replace("btCancel_Click()", "window.external.btCancel_Click()");
            sFile = sFile.Replace("On_Activate", "window.external.On_Activate");
            sFile = sFile.Replace("On_Blur", "window.external.On_Blur");

            webBrowser1.DocumentText = sFile;
            // The handler is attached after DocumentText is assigned; this works because the page
            // loads asynchronously and the completion event is raised later.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        /// <summary>
        /// Fills the page once it has loaded. Row i of each table uses element ids such as
        /// "tbsDesc;i", and row 0 must already exist in the HTML. After each filled row a new empty
        /// row is added, so n segments leave n+1 rows with a blank last one; bt_Click skips that
        /// row because it carries no id attribute.
        /// </summary>
        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            System.Data.DataSet dSaleSeg = null;
            System.Data.DataSet dBranches = null;
            System.Data.DataRow dr;
            string sSql;

            // The local was just set to null, so the query runs on every call.
            if (dSaleSeg == null)
            {
                sSql = "select iStatusId as iSaleSegment, sDesc";
                sSql += " from tblStatus";
                sSql += " where sTblName = 'SalesSegment'";
                sSql += " and iItemId = @iItemId";
                sSql += " order by iStatusId";
                // The placeholder is substituted as text, e.g. a parent item id of 12 gives "and
                // iItemId = 12".
                sSql = sSql.Replace("@iItemId", _Token.iParentItemId.ToString());
                dSaleSeg = _mdb.ds(sSql);
            }

            string sVal, sParam;
            int iSalesSegment = 0;
            for (int i = 0; i < dSaleSeg.Tables[0].Rows.Count; i++)
            {
                dr = dSaleSeg.Tables[0].Rows[i];

                // Sales Segment
                HtmlElement element1 = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
                element1.SetAttribute("value", dr["sDesc"].ToString());
                
                iSalesSegment = Convert.ToInt32(dr["iSaleSegment"]);
                // The segment id is stored on the input itself; bt_Click reads it back to know
                // which parameter names the row's fields belong to.
                element1.SetAttribute("iSalesSegment",iSalesSegment.ToString());
                
                //Value needed VAT
                sParam = "HashAccClient_SaleSeg_MustVat_" + iSalesSegment.ToString();
                // For segment 3 this reads "HashAccClient_SaleSeg_MustVat_3" under the parent item
                // id. A null result becomes empty, so the field shows blank.
                sVal = _mdb.GetParam(_Token.iParentItemId, sParam);
                if (sVal == null) { sVal = ""; }
                webBrowser1.Document.GetElementById("tbsBarcode;" + i.ToString()).SetAttribute("value", sVal);

                sParam = "HashAccClient_SaleSeg_NoNeedVat_" + iSalesSegment.ToString();
                sVal = _mdb.GetParam(_Token.iParentItemId, sParam);
                if (sVal == null) { sVal = ""; }
                webBrowser1.Document.GetElementById("tbsBarcode2;" + i.ToString()).SetAttribute("value", sVal);

                // Adds the inputs for row i+1, which the next iteration fills by id.
                InsertRow(i + 1);
            }
            
            if (dBranches == null)
            {
                sSql = "SELECT iItemId,sName ";
                sSql += " FROM Items ";
                sSql += " WHERE "; 
                sSql += " iInvoiceItemId  = @iItemId";
                // Branches are the items whose invoice item is the current parent item; the parent
                // itself may be among them and is skipped below.
                sSql = sSql.Replace("@iItemId", _Token.iParentItemId.ToString());
                dBranches = _mdb.ds(sSql);
            }

            // iBranches counts shown rows separately from i, so skipping the parent leaves no gap.
            // E.g. ids 5 (parent), 7 and 9 give row 0 for branch 7 and row 1 for branch 9. Ids
            // above 32767 make Convert.ToInt16 throw an OverflowException.
            short iBranch = 0;
            short iBranches = 0;
            for (int i = 0; i < dBranches.Tables[0].Rows.Count; i++)
            {
                dr = dBranches.Tables[0].Rows[i];
                iBranch = Convert.ToInt16(dr["iItemId"]);

                if (iBranch != Convert.ToInt16(_Token.iParentItemId))
                {
                    HtmlElement element1 = webBrowser1.Document.GetElementById("tbsBrDesc;" + iBranches.ToString());
                    element1.SetAttribute("value", dr["sName"].ToString());
                    element1.SetAttribute("iBranch", iBranch.ToString());

                    //Value needed VAT
                    sParam = "HashAccClient_Branch_MustVat_" + iBranch.ToString();
                    // Branch values are keyed under the invoice item id, while segment values use
                    // the parent item id; bt_Click writes them under the same ids.
                    sVal = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    if (sVal == null) { sVal = ""; }
                    webBrowser1.Document.GetElementById("tbsBrBarcode;" + iBranches.ToString()).SetAttribute("value", sVal);

                    //VAT NOT needed
                    sParam = "HashAccClient_Branch_NoNeedVat_" + iBranch.ToString();
                    sVal = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    if (sVal == null) { sVal = ""; }
                    webBrowser1.Document.GetElementById("tbsBrBarcode2;" + iBranches.ToString()).SetAttribute("value", sVal);

                    iBranches++;
                    // The count is incremented first, so the new row's index is the next free
                    // slot.
                    InsertBranchRow(iBranches);
                }
            }


        }

        private void frmHashExport_AccClient_ResizeEnd(object sender, EventArgs e)
        {
            // Written in the order width, height, left, top, which is the order Load reads back.
            // ResizeEnd is also raised when the user finishes moving the form.
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Called from page script with an id such as "btUpdate;..." whose first ';' part names the
        /// button. Cancel closes the dialog through DialogResult, Update saves, and any other id
        /// does nothing.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] sa = sId.Split(Convert.ToChar(";"));
            
            switch (sa[0])
            {
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    return;
                case "btUpdate":
                    break;
                default:
                    return;
            }

            CWebService oWebService = null;
            // In offline mode a web-service connection is required first; if LoopConnect fails,
            // the method returns without saving and the dialog stays open.
            if (_Token.eAppMode == AppMode.OffLine)
            {
                if (oWebService == null)
                {
                    oWebService = new CWebService(_Token);
                }
                if (!oWebService.IsOnLine)
                {
                    if (oWebService.LoopConnect() == false)
                    {
                        return;
                    }
                }
            }

            this.Cursor = Cursors.WaitCursor;
            
            int i;
            HtmlElement element1;
            string sParam;
            string sVal;
            bool bDoRepl = false;
            int iSalesSegment = 0;
            short iBranch = 0;

            // Each loop walks rows 0, 1, 2 … and stops at the first missing "tbsDesc;i" id; if row
            // 0 is missing, the body never runs.
            element1 = webBrowser1.Document.GetElementById("tbsDesc;" + "0");
            i = 0;
            while (element1 != null)
            {
                element1 = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
                if (element1 != null)
                {
                    try
                    {
                        // An input without the attribute yields an empty string, which makes
                        // Convert throw, so a blank row gets 0 and is skipped.
                        iSalesSegment = Convert.ToInt32(element1.GetAttribute("iSalesSegment"));
                    } 
                    catch 
                    {
                        iSalesSegment = 0;
                    }
                                
                    if (iSalesSegment > 0)
                    {
                        //Value needed VAT
                        sParam = "HashAccClient_SaleSeg_MustVat_" + iSalesSegment.ToString();
                        element1 = webBrowser1.Document.GetElementById("tbsBarcode;" + i.ToString());
                        sVal = element1.GetAttribute("value");
                        if (sParam == null) { sParam = ""; }
                        // Written under the parent item id with the same name that
                        // DocumentCompleted reads.
                        _mdb.SetParam(_Token.iParentItemId, sParam, sVal);

                        //VAT Not needed
                        sParam = "HashAccClient_SaleSeg_NoNeedVat_" + iSalesSegment.ToString();
                        element1 = webBrowser1.Document.GetElementById("tbsBarcode2;" + i.ToString());
                        sVal = element1.GetAttribute("value");
                        if (sParam == null) { sParam = ""; }
                        _mdb.SetParam(_Token.iParentItemId, sParam, sVal);
                        
                        // Set only when at least one row was saved, so replication is not started
                        // for a table with no stored ids.
                        bDoRepl = true;
                    }
                }
                    i++;
            }

            element1 = webBrowser1.Document.GetElementById("tbsBrDesc;" + "0");
            i = 0;
            while (element1 != null)
            {
                element1 = webBrowser1.Document.GetElementById("tbsBrDesc;" + i.ToString());
                if (element1 != null)
                {
                    try
                    {
                        // Parsed as Int16, as in DocumentCompleted.
                        iBranch = Convert.ToInt16(element1.GetAttribute("iBranch"));
                    } 
                    catch 
                    {
                        iBranch = 0;
                    }
                                
                    if (iBranch > 0)
                    {
                        //Value needed VAT
                        sParam = "HashAccClient_Branch_MustVat_" + iBranch.ToString();
                        element1 = webBrowser1.Document.GetElementById("tbsBrBarcode;" + i.ToString());
                        sVal = element1.GetAttribute("value");
                        if (sParam == null) { sParam = ""; }
                        // Written under the invoice item id, matching the branch reads in
                        // DocumentCompleted.
                        _mdb.SetParam(_Token.iInvoiceItemId, sParam, sVal);

                        //VAT Not needed
                        sParam = "HashAccClient_Branch_NoNeedVat_" + iBranch.ToString();
                        element1 = webBrowser1.Document.GetElementById("tbsBrBarcode2;" + i.ToString());
                        sVal = element1.GetAttribute("value");
                        if (sParam == null) { sParam = ""; }
                        _mdb.SetParam(_Token.iInvoiceItemId, sParam, sVal);
                        
                        bDoRepl = true;
                    }
                }
                    i++;
            }
            
            // Replication runs on another thread, so closing the dialog below does not wait for
            // it.
            if (_Token.eAppMode == AppMode.OffLine & bDoRepl)
            {
                CDoRepl.ReplOnDiferentThread(_Token);
            }

            this.Cursor = Cursors.Default;
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Invokes the page function AddBranchRow with the index as a string, then looks up the
        /// cells "tdtbsBrDesc;i", "tdtbsBrBarcode;i" and "tdtbsBrBarcode2;i". For i &gt; 0 it
        /// appends new inputs whose attributes are copied from row 0's inputs. If a cell is not
        /// found, AppendChild is called on null and throws.
        /// </summary>
        public void InsertBranchRow(int i)
        {
            HtmlDocument doc = this.webBrowser1.Document;
            String functionName = "AddBranchRow";
            Object[] args = { i.ToString() };//{ only the 'string' type from winform is exposed to scripting }
            doc.InvokeScript(functionName, args);

            HtmlElement element1;
            HtmlElement element2;
            HtmlElement element3;

            element1 = webBrowser1.Document.GetElementById("tdtbsBrDesc;" + i.ToString());
            // Row 0's inputs are part of the HTML itself, so only later rows get created inputs.
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsBrDesc;" + i.ToString());

                // Row 0's input serves as the template for class, style, size, length, name and
                // title, so new rows look and behave like it.
                element3 = webBrowser1.Document.GetElementById("tbsBrDesc;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));
                // Only the description input copies readonly and disabled; the two value inputs
                // below do not copy them.
                element2.SetAttribute("readonly", element3.GetAttribute("readonly"));
                element2.SetAttribute("disabled", element3.GetAttribute("disabled"));

                element1.AppendChild(element2);
            }

            element1 = webBrowser1.Document.GetElementById("tdtbsBrBarcode;" + i.ToString());
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsBrBarcode;" + i.ToString());

                element3 = webBrowser1.Document.GetElementById("tbsBrBarcode;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));

                element1.AppendChild(element2);
            }

            element1 = webBrowser1.Document.GetElementById("tdtbsBrBarcode2;" + i.ToString());
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsBrBarcode2;" + i.ToString());

                element3 = webBrowser1.Document.GetElementById("tbsBrBarcode2;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));

                element1.AppendChild(element2);
            }            
        }

        /// <summary>
        /// Same steps as InsertBranchRow for the sales-segment table: it calls the page function
        /// AddRow, then fills the cells "tdtbsDesc;i", "tdtbsBarcode;i" and "tdtbsBarcode2;i" with
        /// inputs copied from row 0.
        /// </summary>
        public void InsertRow(int i)
        {
            HtmlDocument doc = this.webBrowser1.Document;
            String functionName = "AddRow";
            Object[] args = { i.ToString() };//{ only the 'string' type from winform is exposed to scripting }
            doc.InvokeScript(functionName, args);

            HtmlElement element1;
            HtmlElement element2;
            HtmlElement element3;

            element1 = webBrowser1.Document.GetElementById("tdtbsDesc;" + i.ToString());
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsDesc;" + i.ToString());

                element3 = webBrowser1.Document.GetElementById("tbsDesc;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));
                element2.SetAttribute("readonly", element3.GetAttribute("readonly"));
                element2.SetAttribute("disabled", element3.GetAttribute("disabled"));

                element1.AppendChild(element2);
            }

            element1 = webBrowser1.Document.GetElementById("tdtbsBarcode;" + i.ToString());
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsBarcode;" + i.ToString());

                element3 = webBrowser1.Document.GetElementById("tbsBarcode;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));

                element1.AppendChild(element2);
            }

            element1 = webBrowser1.Document.GetElementById("tdtbsBarcode2;" + i.ToString());
            if (i > 0)
            {
                element2 = webBrowser1.Document.CreateElement("INPUT");
                element2.SetAttribute("type", "text");
                element2.SetAttribute("id", "tbsBarcode2;" + i.ToString());

                element3 = webBrowser1.Document.GetElementById("tbsBarcode2;" + "0");
                element2.SetAttribute("classname", element3.GetAttribute("classname"));
                element2.Style = element3.Style;
                element2.SetAttribute("style", element3.GetAttribute("style"));
                element2.SetAttribute("size", element3.GetAttribute("size"));
                element2.SetAttribute("maxlength", element3.GetAttribute("maxlength"));
                element2.SetAttribute("name", element3.GetAttribute("name"));
                element2.SetAttribute("title", element3.GetAttribute("title"));

                element1.AppendChild(element2);
            }            
        }

        /// <summary>
        /// Disposes the designer container when called from Dispose, then lets the base form
        /// release the browser control and the window.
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
        /// The browser fills the whole form. Right-to-left is on by default and the 502×656 client
        /// size applies until Load restores a saved size. The Load and ResizeEnd handlers are
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmHashExport_AccClient));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(502, 656);
            this.webBrowser1.TabIndex = 0;
            // 
            // frmHashExport_AccClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 656);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmHashExport_AccClient";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "frmHashExport_AccClient";
            this.Load += new System.EventHandler(this.frmHashExport_AccClient_Load);
            this.ResizeEnd += new System.EventHandler(this.frmHashExport_AccClient_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
