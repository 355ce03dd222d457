/*
 * A WebBrowser form that shows a report of tender lines, lets the user tick lines, and saves the
 * ticked ones as a new header record. On load it builds a shell page from a stored template and
 * restores the saved window geometry. When the page finishes loading, it runs a stored query and
 * turns the rows into XML. An XSL stylesheet renders that XML into the page's "Content" element.
 * Script in the page calls back into the public bt_Click, because the form is its scripting
 * object. Rows are found by element ids of the form "prefix;tender;currency;index", scanned from
 * index 0 until an id is missing.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Xsl;
using EZMiscForms;
using System.Text;

namespace GarveZo.Forms
{
    [ComVisible(true)][PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class KupaRpt_Create : Form
    {
        CInfoToken _Token;
        CMdb _mdb;



        /// <summary>
        /// Keeps the token and database handle; every later step reads settings, queries and
        /// translations through them.
        /// </summary>
        public KupaRpt_Create(CInfoToken  a_Token,CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
        }



        private void KupaRpt_Create_Load(object sender, EventArgs e)
        {

                // Exposing the form as the scripting object, together with ComVisible on the
                // class, lets page script reach bt_Click through window.external.
                webBrowser1.ObjectForScripting = this;
                try
                {
                    string sk = CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);
                    sk = sk.Replace("Images", _Token.sImagesDir);
                    // Rewrites the template's plain bt_Click( calls so they reach this form's
                    // bt_Click.
                    sk = sk.Replace("bt_Click(", "window.external.bt_Click(");
                    sk = sk.Replace("Css\\", _Token.sCssDir);
                    // English uses Hotel.css; any other language gets a numbered sheet, for
                    // example iLang 2 gives Hotel_2.css.
                    sk = sk.Replace("Default.css", _Token.eLang == eLang_t.ENGLISH ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                    webBrowser1.DocumentText = sk;

                    // The report is built only once the shell document exists, because the Content
                    // element is looked up in it.
                    webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("KupaRpt.Load", ex);
                }
                try
                {
                    // The parameter is stored as "width,height,left,top" by ResizeEnd. If any part
                    // is missing or not a number, the rest is skipped silently and the designer
                    // size stays for those parts.
                    string[] sSize = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                    Height = Convert.ToInt32(sSize[1]);
                    Width = Convert.ToInt32(sSize[0]);
                    Left = Convert.ToInt32(sSize[2]);
                    Top = Convert.ToInt32(sSize[3]);
                }
                catch
                {
                }
                this.Text = _mdb.Translate("KupaRpt", _Token.eLang);


        }
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string sc = "";
            this.Cursor = Cursors.WaitCursor;  

            string sXslPath="", sResult;
            DataSet ds;
            System.IO.StringWriter sw = new StringWriter(new System.Text.StringBuilder());
            XmlDataDocument xmlinv = new XmlDataDocument();

            string s = "";
            s = _mdb.SQLQuery("KupaRpt");
            // Only the text before the first "~" of the stored query is run.
            s = s.Split(Convert.ToChar("~"))[0];
            s = s.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            s=s.Replace("@bLocationHeadOffice", _Token.bHeadOfficeStation? "1" : "0");

            s = s.Replace("@iItemId", _Token.iItemId.ToString());
            s = s.Replace("@iInvoiceItemId", _Token.iInvoiceItemId.ToString());
            s = s.Replace("@iClerkId", _Token.iCurrUserId.ToString());
            try
            {
                // Sets the lower date bound to three months before today, in yyyy-MM-dd form.
                s = s.Replace("@dtMin", DateTime.Today.AddMonths(-3).ToString("yyyy-MM-dd"));
            }
            catch
            {
            }
            short iHPIndex = 0;
            try
            {
                // If the per-item parameter is missing or not a number, iHPIndex stays 0.
                iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
            }
            catch
            {
            }
            s = s.Replace("@iHPIndex", iHPIndex.ToString());
            ds = _mdb.ds(s);
            sc = CData.sXmlKupaRpt(_Token, _mdb, ds,false,this.Text);

            if (_Token.eLangDir != eDir_t.LTR)
            {
                // For right-to-left languages, a dir element is put first under the NewDataSet
                // root for the stylesheet to read. If the literal "<NewDataSet>" tag is absent,
                // nothing is added.
                sc = sc.Replace("<NewDataSet>", "<NewDataSet><dir>1</dir>");
            }

            // For currency codes above 10, the currency's short description is looked up and
            // inserted under the root the same way.
            if (_Token.iCountryCurrency > 10)
            {
                string sShortDesc = "";
                s = "select sShortDesc from Currencies where iItemId = " + _Token.iItemId.ToString() + " and iCurrencyId = " + _Token.iCountryCurrency.ToString();
                sShortDesc = _mdb.ExecuteScaler(s);
                sc = sc.Replace("<NewDataSet>", "<NewDataSet><sCurrencyShortDesc>" + sShortDesc + "</sCurrencyShortDesc>");
            }

            sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "KupaRpt.xsl");

            xmlinv.LoadXml(sc);
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(sXslPath);
            xslt.Transform(xmlinv, null, sw);
            sResult = sw.ToString();

            HtmlElement divContent = webBrowser1.Document.GetElementById("Content");
            // The rendered HTML gets the same image and callback rewrites as the shell page, since
            // it is injected after that page was built.
            sResult = sResult.Replace("Images", _Token.sImagesDir);
            sResult = sResult.Replace("bt_Click(", "window.external.bt_Click(");
            divContent.InnerHtml = sResult;

            this.Cursor = Cursors.Default;

        }
        private void KupaRpt_Create_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }
        /// <summary>
        /// sId is split on ";", and the first part picks the action. The remaining parts carry the
        /// tender, currency and row index.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] lst;
            lst = sId.Split(Convert.ToChar(";"));
            int i;
            HtmlElement ele;
            switch (lst[0])
            {
                case "btPrint2":
                    CHtmlPrinter.Print(webBrowser1, _Token);
                    Close();
                    break;
                case "chk":
                    Int16 iChkcAmountTenderId = Convert.ToInt16(lst[1]);
                    Int16 iChkcAmountCurrency = Convert.ToInt16(lst[2]);
                    i = Convert.ToInt32(lst[3]);
                    // For "chk;1;0;2" this finds "cAmount;1;0;2". That cell's text is reset from
                    // its name attribute, which holds the amount, and formatted as N2.
                    ele = webBrowser1.Document.GetElementById("cAmount;" + iChkcAmountTenderId.ToString() + ";" + iChkcAmountCurrency.ToString() + ";" + i.ToString());
                    string s = ele.InnerText;
                    ele.InnerText = Convert.ToDecimal(ele.GetAttribute("name")).ToString("N2");

                    CalcSetSum(iChkcAmountTenderId, iChkcAmountCurrency);
                    break;
                case "chkAll":
                    Int16 iChkAllTenderId = Convert.ToInt16(lst[1]);
                    Int16 iChkAllCurrency = Convert.ToInt16(lst[2]);
                    i = 0;
                    // A checked state reads as "True", which is the string of the boolean true.
                    bool b = webBrowser1.Document.GetElementById(sId).GetAttribute("checked") == true.ToString();
                    ele = webBrowser1.Document.GetElementById("chk;" + iChkAllTenderId.ToString() + ";" + iChkAllCurrency.ToString() + ";" + i.ToString());
                    while (ele != null)
                    {
                        ele.SetAttribute("checked", b ? "checked" : "");
                        // Each row is routed back through the "chk" case, so the group sum is
                        // recalculated row by row.
                        bt_Click(ele.Id);
                        ele = webBrowser1.Document.GetElementById("chk;" + iChkAllTenderId.ToString() + ";" + iChkAllCurrency.ToString() + ";" + ++i);
                    }

                    break;
                case "btClose":
                    // Setting DialogResult closes the form when it is shown as a dialog.
                    DialogResult = DialogResult.Cancel;
                    break;

                case "btPrint":
                    bool bChecked = false;

                    // The candidate currencies are 0 to 3 plus every id in Currencies; the union
                    // drops duplicates.
                    DataSet dsCurrency = _mdb.ds("select 0 as iCurrency "
                                                            + "union select 1 as iCurrency "
                                                            + "union select 2 as iCurrency "
                                                            + "union select 3 as iCurrency "
                                                            + "union select iCurrencyId as iCurrency from Currencies");
                    if (CMsg.Show(_Token, _mdb.Msg(235, _Token.eLang), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // The first pass only checks whether any box is ticked, over tenders 1 to
                        // 3 and each currency. It stops at the first ticked box.
                        for (int j = 0; (!bChecked) && (j < dsCurrency.Tables[0].Rows.Count);j++ )
                        {
                            i = Convert.ToInt32(dsCurrency.Tables[0].Rows[j]["iCurrency"]);
                            for (int k = 1; (!bChecked) && (k < 4); k++)
                            {
                                ele = webBrowser1.Document.GetElementById("chk;" + k.ToString() + ";" + i.ToString() + ";0");
                                int l = 0;

                                // The element at index 0 only decides whether the loop starts; the
                                // loop then reads indexes from 0 upward until one is missing.
                                while ((!bChecked) && (ele != null))
                                {
                                    ele = webBrowser1.Document.GetElementById("chk;" + k.ToString() + ";" + i.ToString() + ";" + l.ToString());
                                    if (ele != null)
                                    {
                                        bChecked = (ele.GetAttribute("checked") == true.ToString());
                                    }

                                    l++;
                                }
                            }
                        }

                        // If no box is ticked, nothing is saved and the form stays open.
                        if (bChecked)
                        {
                            CKupaRptHeader kh = new CKupaRptHeader();
                            kh.lstLines = new ArrayList();
                            kh._mdb = this._mdb;
                            // The web service is attached only in SERVER mode.
                            if (_Token.eAppMode == AppMode.SERVER)
                            {
                                kh._Service = new CWebService(_Token);
                            }
                            kh.iClerkId = _Token.iCurrUserId;


                            kh.iItemId = _Token.Item.iInvoiceItemId;
                            kh.dtCreated = DateTime.Now;

                            for (int j = 0; j < dsCurrency.Tables[0].Rows.Count; j++)
                            {
                                i = Convert.ToInt32(dsCurrency.Tables[0].Rows[j]["iCurrency"]);
                                for (int k = 1; k < 4; k++)
                                {
                                    ele = webBrowser1.Document.GetElementById("chk;" + k.ToString() + ";" + i.ToString() + ";0");
                                    int l = 0;

                                    // The second pass repeats the same scan without stopping
                                    // early, adding one line for each ticked box.
                                    while (ele != null)
                                    {
                                        ele = webBrowser1.Document.GetElementById("chk;" + k.ToString() + ";" + i.ToString() + ";" + l.ToString());
                                        if (ele != null)
                                        {
                                            if (ele.GetAttribute("checked") == true.ToString())
                                            {
                                                CKupaRptLine kl = new CKupaRptLine();
                                                // A checkbox's name attribute holds the tender line
                                                // id, while the amount cell's name holds the amount.
                                                kl.iInvoiceTenderLineId = Convert.ToInt32(ele.GetAttribute("name"));
                                                kl.iItemId = _Token.iInvoiceItemId;

                                                kh.lstLines.Add(kl);
                                            }
                                        }

                                        l++;
                                    }
                                }
                            }
                            // On success the form returns OK, and replication is started on
                            // another thread in SERVER mode. The header is then reloaded and
                            // "btShowKupaRpt" is raised with "itemId;kupaId".
                            if (kh.InsUpd())
                            {
                                DialogResult = DialogResult.OK;
                                if (_Token.eAppMode == AppMode.SERVER)
                                {
                                    CDoRepl.ReplOnDiferentThread(_Token);
                                }

                                kh.LoadFromDB(kh.iItemId, kh.iKupaId);
                                _Token.GeneralEvent.RaiseEvent("btShowKupaRpt", kh.iItemId.ToString() + ";" + kh.iKupaId.ToString());
                            }
                            else
                            {
                                // If saving fails, message 45 is shown and the form stays open.
                                CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        this.Cursor = Cursors.Default;
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds up the amounts of ticked rows in one tender and currency group and writes the total
        /// into that group's sum cell. For example, rows of 10, 20 and 5 with rows 0 and 2 ticked
        /// give 15.00.
        /// </summary>
        private void CalcSetSum(Int16 iTenderId, Int16 iCurrency)
        {
            decimal dAmount = 0;
            HtmlElement eleCAmount = webBrowser1.Document.GetElementById("cAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";" + 0.ToString());
            int k = 0;

            while (eleCAmount != null)
            {
                decimal d;
                eleCAmount = webBrowser1.Document.GetElementById("cAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";" + k.ToString());
                if (eleCAmount != null)
                {
                    HtmlElement eleChk = webBrowser1.Document.GetElementById("chk;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";" + k.ToString());
                    // An unparsable amount or a missing checkbox counts as 0 instead of stopping
                    // the sum.
                    try
                    {
                        if (eleChk.GetAttribute("checked") == true.ToString())
                        {
                            d = Convert.ToDecimal(eleCAmount.InnerText);
                        }
                        else
                        {
                            d = 0;
                        }
                    }
                    catch
                    {
                        d = 0;
                    }
                    dAmount += d;
                }


                k++;
            }


            HtmlElement eleSum = webBrowser1.Document.GetElementById("SumcAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString());
            // Currencies 0 to 3 take their symbol from the token's currency list, the country
            // currency uses the token's symbol, and any other currency shows no symbol.
            if (iCurrency < 4)
            {
                eleSum.InnerText = _Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol + dAmount.ToString("N2");
            }
            else if (iCurrency == _Token.iCountryCurrency)
            {
                eleSum.InnerText = _Token.sCurrencySymbol + dAmount.ToString("N2");
            }
            else
            {
                eleSum.InnerText = dAmount.ToString("N2");
            }
        }

        /// <summary>
        /// Disposes the designer's components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KupaRpt_Create));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(484, 501);
            this.webBrowser1.TabIndex = 0;
            // 
            // KupaRpt_Create
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 501);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KupaRpt_Create";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "KupaRpt_Create";
            this.Load += new System.EventHandler(this.KupaRpt_Create_Load);
            this.ResizeEnd += new System.EventHandler(this.KupaRpt_Create_ResizeEnd);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Designer container for components; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The only control, docked to fill the form; it hosts the shell page, the report and the
        /// script callbacks.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser1;
    }
}
