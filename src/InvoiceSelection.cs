/*
 * Shows a modal invoice picker inside a WebBrowser. On load it fills a blank page with session
 * folders and styling, and once that page completes, LoadData runs a two-part SQL query and merges
 * the status column from the second result into the first. It then turns the rows into XML and
 * renders them through an XSL sheet into the Content element. Page buttons and checkboxes call
 * back into bt_Click through window.external, which can total the checked rows, reload the list,
 * or on OK collect the checked invoices into lstInoices before closing. The window's size and
 * position are stored in a parameter on each resize end and read back on load.
 */
namespace GarveZo
{
    using EZCommon;
    using EZdb;
    using EZMisc;
    using EZMiscForms;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;
    using EZResMgr;

    /// <summary>
    /// ComVisible lets the WebBrowser expose this form to page script as window.external, which is
    /// how the rewritten bt_Click calls reach the public bt_Click below.
    /// </summary>
    [ComVisibleAttribute(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class InvoiceSelection : System.Windows.Forms.Form
    {
        #region Declarations
        private CInfoToken _Token;
        private CMdb _mdb;
        private CItem _Item;
        private Int32 _iClientId;
        private Int16 _iHPIndex;
        /// <summary>
        /// Filled only by the OK button, with one invoice object per checked row; the other buttons
        /// never touch it, so callers should check DialogResult before reading it.
        /// </summary>
        public ArrayList lstInoices;
        /// <summary>
        /// Chooses the title, the invoice type passed to the XML builder, and whether the
        /// all-open-invoices area is hidden.
        /// </summary>
        eDlgInvoiceSelection_t _frmMode;
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser1;
        #endregion Declarations

        #region Initialization
        /// <summary>
        /// Only stores its arguments; nothing is read from the database until Load.
        /// </summary>
        public InvoiceSelection(CInfoToken a_Token, CMdb a_mdb, CItem a_Item, Int16 a_iHPIndex, Int32 a_iClientId, eDlgInvoiceSelection_t a_frmMode)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _Item = a_Item;
            _iClientId = a_iClientId;
            _iHPIndex = a_iHPIndex;
            _frmMode = a_frmMode;
        }

        private void InvoiceSelection_Load(object sender, System.EventArgs e)
        {
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                // Placeholder text in the page is swapped for this session's folders, and every
                // bt_Click( call gets the window.external. prefix so script clicks reach this
                // form.
                String sHTML = CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);
                sHTML = sHTML.Replace("Images", _Token.sImagesDir);
                sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
                sHTML = sHTML.Replace("Css\\", _Token.sCssDir);

                // Hebrew uses Hotel.css and any other language uses a numbered sheet, e.g. iLang 2
                // gives Hotel_2.css.
                sHTML = sHTML.Replace("Default.css", _Token.eLang == eLang_t.Hebrew ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                this.webBrowser1.DocumentText = sHTML;
                // LoadData needs the page's Content element, so it runs from DocumentCompleted
                // rather than here.
                this.webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
            }
            catch (Exception Exc)
            {
                CLogger.LogErr("StatRpts.Load", Exc);
            }

            try
            {
                // The parameter holds Width,Height,Left,Top as written by ResizeEnd, e.g.
                // "600,400,10,20" gives Width 600, Height 400, Left 10, Top 20. A missing or short
                // value throws, is ignored, and leaves the designer size.
                String[] sSize = _mdb.GetParam((this.Name) + "Size").Split((Convert.ToChar(",")));
                this.Height = Convert.ToInt32(sSize[1]);
                this.Width = Convert.ToInt32(sSize[0]);
                this.Left = Convert.ToInt32(sSize[2]);
                this.Top = Convert.ToInt32(sSize[3]);
            }
            catch
            {
            }
            // LoadData passes this.Text to the XML builder as the title, so the text chosen here
            // is what the rendered list shows.
            if (_frmMode == eDlgInvoiceSelection_t.Invoice)
                this.Text = _mdb.Translate(this.Text, _Token.eLang);
            else
                this.Text = _Token.Dictionary.Translate("Delivery");
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LoadData();
        }
        private void LoadData()
        {
            bool bAllInvoices = false;
            try
            {
                // The checkbox decides the query scope; if it cannot be read, the scope stays at
                // this client only.
                HtmlElement h = webBrowser1.Document.GetElementById("bAllOpenInvoices");
                if (h != null)
                {
                    bAllInvoices = h.GetAttribute("checked") == true.ToString();
                }
            }
            catch
            {
            }
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            StringWriter swr = new System.IO.StringWriter(new StringBuilder());
            XmlDataDocument xdd = new XmlDataDocument();
            String sQuery = "";
            sQuery = _mdb.SQLQuery("Invoices");
            sQuery = sQuery.Replace("@bHeadOffice", _Token.bHeadOffice ? ("1") : ("0"));
            sQuery = sQuery.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
            sQuery = sQuery.Replace("@iInvoiceItemId", _Item.iInvoiceItemId.ToString());
            sQuery = sQuery.Replace("@iResItemId", _Item.iItemId.ToString());
            // With the box checked, the client placeholder becomes 0 and the start date one year
            // before today. Otherwise the query uses this client's id and the fixed 2001 start.
            sQuery = sQuery.Replace("@iClientId", bAllInvoices ? ("0") : (Convert.ToString(_iClientId)));
            if (bAllInvoices)
                sQuery = sQuery.Replace("@dtStart", System.DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));
            else
                sQuery = sQuery.Replace("@dtStart", "01/01/2001");
            sQuery = sQuery.Replace("@dtEnd", "01/01/2100");
            sQuery = sQuery.Replace("@iInvoiceId", "0");
            sQuery = sQuery.Replace("@iInvoiceType", "-1");
            sQuery = sQuery.Replace("@iHPIndex", _iHPIndex.ToString());
            sQuery = sQuery.Replace("@iOrderId", "0");

            // All placeholders are replaced before the split, so both statements see the same
            // values. The text must contain a ~ that separates the list query from a second query
            // whose rows line up with it by position.
            String[] sQueries = sQuery.Split(Convert.ToChar("~"));
            sQuery = sQueries[0];
            DataSet ds = _mdb.ds(sQuery);
            DataSet ds1 = _mdb.ds(sQueries[1]);
            // Row i of the second result supplies the status of row i of the first. Values other
            // than 0 and -1 are copied; 0, -1, a missing row or an unreadable value all leave the
            // status at 0.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                Int32 iE = 0;
                try
                {
                    iE = Convert.ToInt32(ds1.Tables[0].Rows[i]["iStatus"]);
                }
                catch
                {
                }
                if (iE != 0 && iE != -1)
                    ds.Tables[0].Rows[i]["iStatus"] = ds1.Tables[0].Rows[i]["iStatus"];
                else
                    ds.Tables[0].Rows[i]["iStatus"] = 0;
            }
            // sQuery now holds the XML string; Invoice mode builds it as Proforma and the other
            // mode as OpenDelivery.
            sQuery = CMisc.xmlInvoiceSelection(ds, this.Text, _frmMode == eDlgInvoiceSelection_t.Invoice ? eInvoiceType_t.Proforma : eInvoiceType_t.OpenDelivery);
            String sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "InvoiceSelection.xsl");
            xdd.LoadXml(sQuery);
            XslCompiledTransform x = new XslCompiledTransform();
            x.Load(sXslPath);
            x.Transform(xdd, null, swr);

            String sHTML = swr.ToString();
            HtmlElement he = webBrowser1.Document.GetElementById("Content");
            sHTML = sHTML.Replace("Images", _Token.sImagesDir);
            sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
            he.InnerHtml = sHTML;
            // The stored parameter must read "True" for the deposits box to start checked.
            if (_mdb.GetParam("bSeparateDeposits") == true.ToString())
            {
                he = webBrowser1.Document.GetElementById("bSeparateDeposits");
                if (he != null)
                {
                    he.SetAttribute("checked", "checked");
                }
            }
            // Delivery mode hides the all-invoices area by calling the page's Hide script with
            // that element's id.
            if (_frmMode == eDlgInvoiceSelection_t.OpenDelivery)
            {
                he = webBrowser1.Document.GetElementById("Area_AllOpenInvoices");
                this.webBrowser1.Document.InvokeScript("Hide", new String[] { he.Id });
            }
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        private void InvoiceSelection_ResizeEnd(object sender, System.EventArgs e)
        {
            _mdb.SetParam((this.Name) + "Size", (this.Width.ToString() + ("," + (this.Height.ToString() + ("," + (this.Left.ToString() + ("," + this.Top.ToString())))))));
        }
        #endregion Initialization

        #region Screen events
        /// <summary>
        /// Ids are split on '_', so "chk_3" gives case chk with index 3, while plain button ids
        /// such as "btOk" match whole.
        /// </summary>
        public void bt_Click(String sId)
        {
            String[] sRoot = sId.Split(Convert.ToChar("_"));
            switch (sRoot[0])
            {
                case "btOk":
                case "btOK":
                    if (lstInoices == null)
                        lstInoices = new ArrayList();
                    lstInoices.Clear();
                    Int32 iN = 0;
                    // Rows are scanned from chk_0 upward and the scan stops at the first missing
                    // index, so checkbox ids must run without gaps; if chk_0 is absent, the list
                    // ends up empty.
                    HtmlElement h = webBrowser1.Document.GetElementById("chk_0");
                    while (h != null)
                    {
                        h = webBrowser1.Document.GetElementById("chk_" + iN.ToString());
                        if (h != null)
                        {
                            if(h.GetAttribute("checked") == true.ToString())
                            {
                                // Each checked row becomes an offline invoice under the invoice
                                // item id, carrying the row's iInvoiceInternalKey and cAmount
                                // attributes.
                                CInvoice i = new CInvoiceOffLine(_Token, _mdb);
                                i.iItemId = _Item.iInvoiceItemId;
                                i.iInvoiceInternalKey = Convert.ToInt32(h.GetAttribute("iInvoiceInternalKey"));
                                i.cAmount = Convert.ToDecimal(h.GetAttribute("cAmount"));
                                lstInoices.Add(i);
                            }
                        }
                        iN++;
                    }
                    // Setting DialogResult closes the modal form and returns OK to the caller,
                    // which then reads lstInoices.
                    DialogResult = DialogResult.OK;
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
                case "chk":
                    // Toggles the matching cAmount_ cell between a blank and the amount in its
                    // name attribute, e.g. "1234.5" shows as 1,234.50 under an English culture,
                    // and then recomputes the total.
                    Int32 iScreenInvoiceID = Convert.ToInt32(sRoot[1]);
                    h = webBrowser1.Document.GetElementById("cAmount_" + iScreenInvoiceID.ToString());
                    if (h.InnerText == " ")
                    {
                        h.InnerText = Convert.ToDecimal(h.GetAttribute("name")).ToString("N2");
                    }
                    else
                    {
                        h.InnerText = " ";
                    }
                    CalcSetSum(0, 0);
                    break;
                case "bAllOpenInvoices":
                    Boolean bAllOpenInvoices = false;
                    try
                    {
                        h = webBrowser1.Document.GetElementById("bAllOpenInvoices");
                        if (h != null)
                        {
                            bAllOpenInvoices = h.GetAttribute("checked") == true.ToString();
                        }
                    }
                    catch
                    {
                    }
                    // LoadData rebuilds the list, and the checkbox is checked again afterwards so
                    // the box still shows the scope that was just loaded.
                    LoadData();
                    if (bAllOpenInvoices)
                    {
                        try
                        {
                            h = webBrowser1.Document.GetElementById("bAllOpenInvoices");
                            h.SetAttribute("checked", "checked");
                        }
                        catch { }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sums the cAmount attribute of every checked row with the same gapless chk_ scan as OK,
        /// counts an unreadable amount as 0, and writes the total to lblTotal with two decimals.
        /// </summary>
        void CalcSetSum(Int16 iTenderId, Int16 iCurrency)
        {
            decimal cSum = 0;
            HtmlElement he, h = webBrowser1.Document.GetElementById("chk_0");
            decimal c;
            Int32 iN = 0;
            while (h != null)
            {
                h = webBrowser1.Document.GetElementById("chk_" + iN.ToString());
                if (h != null)
                {
                    if (h.GetAttribute("checked") == true.ToString())
                    {
                        try
                        {
                            c = Convert.ToDecimal(h.GetAttribute("cAmount"));
                        }
                        catch
                        {
                            c = 0;
                        }
                        cSum += c;
                    }
                }
                iN++;
            }
            he = webBrowser1.Document.GetElementById("lblTotal");
            he.InnerText = cSum.ToString("N2");
        }
        #endregion Screen events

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
        /// Designer layout: the browser fills a right-to-left form that has no maximize or minimize
        /// box, and Load and ResizeEnd are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvoiceSelection));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(538, 266);
            this.webBrowser1.TabIndex = 0;
            // 
            // InvoiceSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(538, 266);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InvoiceSelection";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "InvoiceSelection";
            this.Load += new System.EventHandler(this.InvoiceSelection_Load);
            this.ResizeEnd += new System.EventHandler(this.InvoiceSelection_ResizeEnd);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
