/*
 * Shows a deposit-creation screen inside a WebBrowser. Load fills the browser from an HTML
 * template and restores the saved window bounds. When that page finishes loading, a stored SQL
 * query is filled in, run, turned into XML and rendered through Deposit.xsl into the page's
 * Content element. Page script reaches the form through window.external, so buttons and checkboxes
 * land in bt_Click, which dispatches on the first ";"-separated field of the element id. Rows are
 * addressed by ids of the form prefix;field;field;record, and the walks over them step the record
 * index from 0 until an element is missing. Printing writes one or two deposit headers, links each
 * checked row to them, starts replication in WithDB mode and raises btShowDeposit for each new
 * deposit.
 */
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarveZo.Forms
{
    /// <summary>
    /// Exposed to COM so the WebBrowser can hand this form to page script as window.external;
    /// script calls arrive in bt_Click, which therefore has to stay public.
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Deposit_Create : Form
    {
        /// <summary>
        /// Session token supplying language, image and stylesheet directories, item ids, user id
        /// and currency settings used throughout the form.
        /// </summary>
        private CInfoToken _Token;
        /// <summary>
        /// Database helper used for stored SQL text, queries, stored parameters and title
        /// translation.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// Read from the per-invoice-item parameter iHPIndex while the page renders and passed to
        /// every InsDeposit call in btPrint, so printing depends on rendering having run first; it
        /// stays 0 when the parameter is missing or not a short.
        /// </summary>
        private short _iHPIndex = 0;
        private IContainer components;
        private WebBrowser webBrowser1;

        public Deposit_Create(CInfoToken a_Token, CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
        }

        private void Deposit_Create_ResizeEnd(object sender, EventArgs e)
        {
            // Runs after the user finishes resizing or moving, and stores the bounds as
            // "Width,Height,Left,Top" under the form name plus "Size", e.g. "800,600,100,50"; Load
            // reads the same order back.
            _mdb.SetParam(this.Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
        }

        private void Deposit_Create_Load(object sender, EventArgs e)
        {
            // Needed before any page script runs, so that window.external.bt_Click calls reach
            // this form.
            webBrowser1.ObjectForScripting = this;
            try
            {
                string sResult;
                // The Replace calls below point relative image and stylesheet paths at the token's
                // directories and route inline bt_Click( handlers through window.external.
                sResult = CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);
                sResult = sResult.Replace("Images", _Token.sImagesDir);
                sResult = sResult.Replace("bt_Click(", "window.external.bt_Click(");
                sResult = sResult.Replace("Css\\", _Token.sCssDir);
                // English uses Hotel.css; any other language uses Hotel_ plus the numeric language
                // value, e.g. Hotel_2.css when iLang is 2.
                sResult = sResult.Replace("Default.css", _Token.eLang == eLang_t.english ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                webBrowser1.DocumentText = sResult;
                // The real rendering happens in this handler once the template page has loaded,
                // because it writes into the Content element that the template provides.
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            }
            catch (Exception err)
            {
                // A template failure is only logged; the bounds restore and title translation
                // below still run.
                CLogger.LogErr("StatRpts.Load", err);
            }
            try
            {
                // Fields are read by position: 0 width, 1 height, 2 left, 3 top. A missing
                // parameter, fewer than four fields or a non-number throws and is swallowed, so
                // the designer size is kept.
                string[] sSize = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                Height = Convert.ToInt32(sSize[1]);
                Width = Convert.ToInt32(sSize[0]);
                Left = Convert.ToInt32(sSize[2]);
                Top = Convert.ToInt32(sSize[3]);
            }
            catch
            {
            }
            // The title is translated here, and the translated title is later passed to the XML
            // builder during rendering.
            Text = _mdb.Translate(Text, _Token.eLang);
        }

        /// <summary>
        /// Fills placeholders in a stored query, runs it, converts the rows to XML, adds direction
        /// and currency nodes, transforms with Deposit.xsl and puts the result into Content. It
        /// then restores the separate-deposits checkbox and unchecks future-dated rows.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string sTransformedXml = "";
            this.Cursor = Cursors.WaitCursor;
            HtmlElement ctrl;
            string sXslPath;
            DataSet ds;
            string sResult;

            StringWriter fs = new StringWriter(new StringBuilder());
            // Create the XmlDataDocument.	
            XmlDataDocument doc = new XmlDataDocument();
            string sQry = "";

            sQry = _mdb.SQLQuery("Deposit");
            // Only the text after the first "~" is used, so the stored SQL must contain at least
            // one "~"; without one the index throws and nothing renders.
            sQry = sQry.Split(Convert.ToChar("~"))[1];
            // Placeholders are filled by plain text substitution with 0/1 flags, numbers and a
            // date, not passed as parameters.
            sQry = sQry.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            // bLocationHeadOffice is 0 for a non-head-office token whose iItemId equals
            // iInvoiceItemId; in every other case it follows bHeadOfficeStation.
            if (!_Token.bHeadOffice && _Token.iItemId == _Token.iInvoiceItemId)
            {
                sQry = sQry.Replace("@bLocationHeadOffice", "0");
            }
            else
            {
                sQry = sQry.Replace("@bLocationHeadOffice", _Token.bHeadOfficeStation ? "1" : "0");
            }
            // bSelfBookkeeping is 1 only when iItemId equals iInvoiceItemId and the head office
            // type is Portfolio or the token is a head office station; every other combination
            // gives 0.
            if (_Token.eHeadOfficeType == eHeadOffice_t.Portfolio && _Token.iInvoiceItemId == _Token.iItemId)
            {
                sQry = sQry.Replace("@bSelfBookkeeping", "1");
            }
            else if (_Token.bHeadOfficeStation && _Token.iInvoiceItemId == _Token.iItemId)
            {
                sQry = sQry.Replace("@bSelfBookkeeping", "1");
            }
            else
            {
                sQry = sQry.Replace("@bSelfBookkeeping", "0");
            }
            sQry = sQry.Replace("@iItemId", _Token.iItemId.ToString());
            sQry = sQry.Replace("@iInvoiceItemId", _Token.iInvoiceItemId.ToString());
            _iHPIndex = 0;
            try
            {
                // An absent, non-numeric or out-of-range value (above 32767) throws and leaves
                // _iHPIndex at 0.
                _iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
            }
            catch
            {
            }
            sQry = sQry.Replace("@iHPIndex", _iHPIndex.ToString());
            // Today's date replaces @dtToday in yyyy-MM-dd form, with the four-digit year first.
            sQry = sQry.Replace("@dtToday", DateTime.Today.ToString("yyyy-MM-dd"));
            ds = _mdb.ds(sQry);
            sTransformedXml = CXmls.xmlDepositLines(_Token.iInvoiceItemId, _mdb, ds, false, this.Text);
            if (_Token.eLangDir != eDir_t.LeftRight)
            {
                // Languages that are not left-to-right get a dir element at the start of the root,
                // so the stylesheet can switch direction.
                sTransformedXml = sTransformedXml.Replace("<NewDataSet>", "<NewDataSet><dir>1</dir>");
            }
            // Only when the country currency number is above 10 is its short description looked up
            // and added as sCurrencyShortDesc at the start of the root.
            if (_Token.iCountryCurrency > 10)
            {
                string sCurrencyShortDesc = "";
                sQry = "select sShortDesc from Currencies where iItemId = " + _Token.iItemId.ToString() + " and iCurrencyId = " + _Token.iCountryCurrency.ToString();
                sCurrencyShortDesc = _mdb.ExecuteScaler(sQry);
                sTransformedXml = sTransformedXml.Replace("<NewDataSet>", "<NewDataSet><sCurrencyShortDesc>" + sCurrencyShortDesc + "</sCurrencyShortDesc>");
            }
            // The stylesheet path is resolved for the token's language.
            sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Deposit.xsl");
            doc.LoadXml(sTransformedXml);
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            myXslTrans.Load(sXslPath);
            myXslTrans.Transform(doc, null, fs);
            sResult = fs.ToString();

            ctrl = webBrowser1.Document.GetElementById("Content");
            // The generated markup gets the same image and handler rewrites as the template,
            // because the XSL output carries its own bt_Click( handlers.
            sResult = sResult.Replace("Images", _Token.sImagesDir);
            sResult = sResult.Replace("bt_Click(", "window.external.bt_Click(");
            ctrl.InnerHtml = sResult;

            // Restores the checkbox from the parameter that btPrint saves; the stored value has to
            // equal "True".
            if (_mdb.GetParam("bSeparateDeposits") == true.ToString())
            {
                ctrl = webBrowser1.Document.GetElementById("bSeparateDeposits");
                if (ctrl != null)
                {
                    ctrl.SetAttribute("checked", "checked");
                }
            }

            // Unchecks rows whose dtValue date lies in the future. Ids with first field 2 and
            // second field 0 to 3 are walked, and each unchecked row goes through bt_Click so its
            // amount and group sum are refreshed.
            for (short iJustUnSecured = 0; iJustUnSecured < 4; iJustUnSecured++)
            {
                for (int iCurrency = 2; iCurrency < 3; iCurrency++)
                {
                    ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iJustUnSecured.ToString() + ";0");
                    int iRecNo = 0;
                    // Entered when record 0's checkbox exists, then ends at the first record index
                    // with no dtValue element; with dtValue cells only for records 0 to 2, three
                    // records are inspected.
                    while (ctrl != null)
                    {
                        ctrl = webBrowser1.Document.GetElementById("dtValue;" + iCurrency.ToString() + ";" + iJustUnSecured.ToString() + ";" + iRecNo.ToString());
                        if (ctrl != null)
                        {
                            DateTime dtModify;

                            try
                            {
                                dtModify = Convert.ToDateTime(ctrl.InnerHtml);
                            }
                            catch
                            {
                                // An unreadable date falls back to now, which is not later than
                                // the following dt.Now() call, so such a row keeps its rendered
                                // state.
                                dtModify = dt.Now();
                            }

                            if (dtModify > dt.Now())
                            {
                                ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iJustUnSecured.ToString() + ";" + iRecNo.ToString());
                                // An empty checked value clears the box before bt_Click
                                // recalculates the sum.
                                ctrl.SetAttribute("checked", "");
                                bt_Click(ctrl.Id);
                            }
                        }
                        iRecNo++;
                    }
                }
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Entry point for page events, called from script through window.external and from within
        /// this class. The id is split on ";" and its first field picks the action. chk and
        /// btCheckOut need four fields and chkAll needs three; an unknown prefix does nothing.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] sParams = sId.Split(Convert.ToChar(";"));

            switch (sParams[0])
            {
                case "chk":
                    #region chk
                    short iTenderId = Convert.ToInt16(sParams[1]);
                    short iChkCurrency = Convert.ToInt16(sParams[2]);
                    decimal cAmount;
                    int iRecNo = Convert.ToInt32(sParams[3]);
                    HtmlElement ctrl;
                    ctrl = webBrowser1.Document.GetElementById("cAmount;" + iTenderId.ToString() + ";" + iChkCurrency.ToString() + ";" + iRecNo.ToString());
                    // The raw amount is kept in the cell's name attribute, and the cell text is
                    // rewritten from it in N2 form, e.g. 1234.5 becomes 1,234.50 under an English
                    // culture, before the group is summed.
                    cAmount = Convert.ToDecimal(ctrl.GetAttribute("name"));
                    ctrl.InnerText = cAmount.ToString("N2");
                    // The sum counts only checked rows, so this call is what makes a checkbox
                    // change show in the total.
                    CalcSetSum(iTenderId, iChkCurrency);
                    #endregion
                    break;
                case "chkAll":
                    #region chkAll
                    short iAllTenderId = Convert.ToInt16(sParams[1]);
                    short iAllCurrency = Convert.ToInt16(sParams[2]);
                    iRecNo = 0;
                    // The state is read as a string and compared with true.ToString(), which is
                    // "True"; any other value counts as unchecked.
                    string sRerc = webBrowser1.Document.GetElementById(sId).GetAttribute("checked");
                    var bAll = sRerc == true.ToString();
                    // Every row checkbox of the same first and second field, from record 0 upward,
                    // takes the header state and goes through bt_Click, so the total is
                    // recalculated once per row.
                    ctrl = webBrowser1.Document.GetElementById("chk;" + iAllTenderId.ToString() + ";" + iAllCurrency.ToString() + ";" + iRecNo.ToString());
                    while (ctrl != null)
                    {
                        ctrl.SetAttribute("checked", bAll ? "checked" : "");
                        bt_Click(ctrl.Id);
                        ctrl = webBrowser1.Document.GetElementById("chk;" + iAllTenderId.ToString() + ";" + iAllCurrency.ToString() + ";" + (++iRecNo).ToString());
                    }
                    #endregion
                    break;
                case "btClose":
                    #region btClose
                    // Setting DialogResult closes the form when it is shown as a dialog, and no
                    // deposit is created.
                    DialogResult = DialogResult.Cancel;
                    #endregion
                    break;
                case "btPrint":
                    #region btPrint
                    int iCurrencyCnt = 0;
                    bool bExistJustUnSecured = false;
                    bool bExistResSCMCurrencySide = false;
                    bool bExistTransferDeposits = false;
                    bool bCurrenciesSeparatedDeposits = true;
                    bool bSeparateDeposits;
                    int iDepositId = 0;
                    int iSCMDepositId = 0;
                    // Candidate values for the second id field: 0 to 3 plus every currency id from
                    // Currencies. The union drops duplicates, so an id of 2 appears only once.
                    DataSet dsCurrencyCnt = _mdb.ds("select 0 as iCurrency union select 1 as iCurrency union select 2 as iCurrency union select 3 as iCurrency union select iCurrencyId as iCurrency from Currencies");
                    // The choice is saved at once so the next render restores it, even if no
                    // deposit gets written.
                    var sRerc1 = webBrowser1.Document.GetElementById("bSeparateDeposits").GetAttribute("checked");
                    bool bAll1 = sRerc1 == true.ToString();
                    bSeparateDeposits = bAll1;
                    _mdb.SetParam("bSeparateDeposits", bSeparateDeposits.ToString());

                    this.Cursor = Cursors.WaitCursor;

                    // The first pass only finds whether any row with first field 1 or 2 is
                    // checked, and it stops at the first one. When none is checked, nothing is
                    // written and only the cursor is reset.
                    for (int iCurrRow = 0; !bExistJustUnSecured && iCurrRow < dsCurrencyCnt.Tables[0].Rows.Count; iCurrRow++)
                    {
                        iCurrencyCnt = Convert.ToInt32(dsCurrencyCnt.Tables[0].Rows[iCurrRow]["iCurrency"]);
                        for (int iCurrency = 1; !bExistJustUnSecured && iCurrency < 3; iCurrency++)
                        {
                            ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";0");
                            iRecNo = 0;
                            // iRecNo restarts at 0, so record 0 is fetched twice; the walk ends at
                            // the first missing record or once a checked box is found.
                            while (!bExistJustUnSecured && ctrl != null)
                            {
                                ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";" + iRecNo.ToString());
                                if (ctrl != null)
                                {
                                    var bJustChk = ctrl.GetAttribute("checked");
                                    bool b = true;
                                    bExistJustUnSecured = (bJustChk == b.ToString());
                                }
                                iRecNo++;
                            }
                        }
                    }

                    if (bExistJustUnSecured)
                    {
                        // When separation is requested, two more scans look separately for checked
                        // rows under first field 1 and under first field 2.
                        if (bSeparateDeposits)
                        {
                            for (int iCurrRow = 0; !bExistResSCMCurrencySide && iCurrRow < dsCurrencyCnt.Tables[0].Rows.Count; iCurrRow++)
                            {
                                iCurrencyCnt = Convert.ToInt32(dsCurrencyCnt.Tables[0].Rows[iCurrRow]["iCurrency"]);
                                for (int iCurrency = 1; !bExistResSCMCurrencySide && iCurrency < 2; iCurrency++)
                                {
                                    ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";0");
                                    iRecNo = 0;
                                    while (!bExistResSCMCurrencySide && ctrl != null)
                                    {
                                        ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";" + iRecNo.ToString());
                                        if (ctrl != null)
                                        {
                                            var bJustChk = ctrl.GetAttribute("checked");
                                            bool b = true;
                                            bExistResSCMCurrencySide = (bJustChk == b.ToString());
                                        }
                                        iRecNo++;
                                    }
                                }
                            }

                            for (int iCurrRow = 0; !bExistTransferDeposits && iCurrRow < dsCurrencyCnt.Tables[0].Rows.Count; iCurrRow++)
                            {
                                iCurrencyCnt = Convert.ToInt32(dsCurrencyCnt.Tables[0].Rows[iCurrRow]["iCurrency"]);
                                for (int iCurrency = 2; !bExistTransferDeposits && iCurrency < 3; iCurrency++)
                                {
                                    ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";0");
                                    iRecNo = 0;
                                    while (!bExistTransferDeposits && ctrl != null)
                                    {
                                        ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";" + iRecNo.ToString());
                                        if (ctrl != null)
                                        {
                                            var bJustChk = ctrl.GetAttribute("checked");
                                            bool b = true;
                                            bExistTransferDeposits = (bJustChk == b.ToString());
                                        }
                                        iRecNo++;
                                    }
                                }
                            }
                        }

                        if (bSeparateDeposits)
                        {
                            // Separation happens only when both groups have a checked row; for
                            // example, checked rows only under first field 2 give a single
                            // deposit.
                            bSeparateDeposits = bExistResSCMCurrencySide && bExistTransferDeposits;
                        }

                        if (bSeparateDeposits == false)
                        {
                            // The header is stamped with now and the current user as both creator
                            // and updater. InsDeposit returns the new id, and 0 or less means no
                            // lines are written.
                            CDepositHeaderLine depositLine = new CDepositHeaderLine(_Token, _mdb);
                            depositLine.dtDate = depositLine.dtUpdate = dt.Now();
                            depositLine.iCreatedBy = depositLine.iUpdateBy = _Token.iCurrUserId;
                            iDepositId = depositLine.InsDeposit(_Token.iInvoiceItemId, _Token.iItemId, _iHPIndex);
                            if (iDepositId > 0)
                            {
                                CDepositLinesLine depositLineLine = new CDepositLinesLine(_Token, _mdb);
                                // One line object is reused; each checked row overwrites its
                                // tender line id and item id before Upd, so rows are written one
                                // at a time under the same deposit id.
                                depositLineLine.iDepositId = iDepositId;
                                for (int iCurrRow = 0; iCurrRow < dsCurrencyCnt.Tables[0].Rows.Count; iCurrRow++)
                                {
                                    iCurrencyCnt = Convert.ToInt32(dsCurrencyCnt.Tables[0].Rows[iCurrRow]["iCurrency"]);
                                    for (int iCurrency = 1; iCurrency < 3; iCurrency++)
                                    {
                                        ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";0");
                                        iRecNo = 0;
                                        while (ctrl != null)
                                        {
                                            ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iCurrencyCnt.ToString() + ";" + iRecNo.ToString());
                                            if (ctrl != null)
                                            {
                                                var bJustChk = ctrl.GetAttribute("checked");
                                                bool b = true;
                                                if (bJustChk == b.ToString())
                                                {
                                                    // The checkbox's name attribute carries the tender
                                                    // line id as an integer, and a non-numeric name
                                                    // throws.
                                                    depositLineLine.iInvoiceTenderLineId = Convert.ToInt32(ctrl.GetAttribute("name"));
                                                    depositLineLine.iItemId = _Token.iInvoiceItemId;
                                                    // This becomes false when any Upd call fails, so
                                                    // after the loops it is true only when every Upd
                                                    // call succeeded. The slip opens only when that
                                                    // result is true.
                                                    bCurrenciesSeparatedDeposits = depositLineLine.Upd() && bCurrenciesSeparatedDeposits;
                                                }
                                            }
                                            iRecNo++;
                                        }
                                    }
                                }
                                // Replication starts whether or not every Upd succeeded, and
                                // before the slip is opened.
                                if (_Token.eAppMode == AppMode.WithDB)
                                {
                                    CDoRepl.ReplOnDiferentThread(_Token);
                                }
                                // When any Upd failed, the header and any written lines remain, no
                                // slip is raised and the form stays open.
                                if (bCurrenciesSeparatedDeposits)
                                {
                                    // open deposit print
                                    _Token.GeneralEvent.RaiseEvent("btShowDeposit", iDepositId.ToString());
                                    DialogResult = DialogResult.OK;
                                }
                            }
                        }
                        else
                        {
                            // Two deposits are made: the first takes checked rows under first
                            // field 1 and the second those under first field 2, each with its own
                            // header and line object.
                            CDepositHeaderLine depositLine = new CDepositHeaderLine(_Token, _mdb);
                            depositLine.dtDate = depositLine.dtUpdate = dt.Now();
                            depositLine.iCreatedBy = depositLine.iUpdateBy = _Token.iCurrUserId;
                            iSCMDepositId = depositLine.InsDeposit(_Token.iInvoiceItemId, _Token.iItemId, _iHPIndex);
                            if (iSCMDepositId <= 0)
                            {
                                this.Cursor = Cursors.Default;
                                // This break leaves the switch rather than a loop, so the cursor
                                // reset at the end of the case is skipped and done here instead;
                                // nothing has been written at this point.
                                break;
                            }
                            CDepositLinesLine depositLineLine = new CDepositLinesLine(_Token, _mdb);
                            depositLineLine.iDepositId = iSCMDepositId;
                            // Like the single-deposit path, this walk covers the currency
                            // fields from dsCurrencyCnt.
                            foreach (DataRow drCurrency in dsCurrencyCnt.Tables[0].Rows)
                            {
                                int iHPIndexTenderId = Convert.ToInt32(drCurrency["iCurrency"]);
                                for (int iCurrency = 1; iCurrency < 2; iCurrency++)
                                {
                                    ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iHPIndexTenderId.ToString() + ";0");
                                    iRecNo = 0;
                                    while (ctrl != null)
                                    {
                                        ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iHPIndexTenderId.ToString() + ";" + iRecNo.ToString());
                                        if (ctrl != null)
                                        {
                                            var bJustChk = ctrl.GetAttribute("checked");
                                            bool b = true;
                                            if (bJustChk == b.ToString())
                                            {
                                                // Both iLineId and iInvoiceTenderLineId take the
                                                // checkbox name here, while the single-deposit path
                                                // sets only iInvoiceTenderLineId.
                                                depositLineLine.iLineId = Convert.ToInt32(ctrl.GetAttribute("name"));
                                                depositLineLine.iInvoiceTenderLineId = Convert.ToInt32(ctrl.GetAttribute("name"));
                                                depositLineLine.iItemId = _Token.iInvoiceItemId;
                                                bCurrenciesSeparatedDeposits = depositLineLine.Upd() && bCurrenciesSeparatedDeposits;
                                            }
                                        }
                                        iRecNo++;
                                    }
                                }
                            }
                            depositLine = new CDepositHeaderLine(_Token, _mdb);
                            depositLine.dtDate = depositLine.dtUpdate = dt.Now();
                            depositLine.iCreatedBy = depositLine.iUpdateBy = _Token.iCurrUserId;
                            iDepositId = depositLine.InsDeposit(_Token.iInvoiceItemId, _Token.iItemId, _iHPIndex);
                            // A failed second insert ends the case here. The first deposit and its
                            // lines are already written, and neither replication nor any slip
                            // follows.
                            if (iDepositId <= 0)
                            {
                                this.Cursor = Cursors.Default;
                                break;
                            }
                            depositLineLine = new CDepositLinesLine(_Token, _mdb);
                            depositLineLine.iDepositId = iDepositId;
                            foreach (DataRow drCurrency in dsCurrencyCnt.Tables[0].Rows)
                            {
                                int iHPIndexTenderId = Convert.ToInt32(drCurrency["iCurrency"]);
                                for (int iCurrency = 2; iCurrency < 3; iCurrency++)
                                {
                                    ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iHPIndexTenderId.ToString() + ";0");
                                    iRecNo = 0;
                                    while (ctrl != null)
                                    {
                                        ctrl = webBrowser1.Document.GetElementById("chk;" + iCurrency.ToString() + ";" + iHPIndexTenderId.ToString() + ";" + iRecNo.ToString());
                                        if (ctrl != null)
                                        {
                                            var bJustChk = ctrl.GetAttribute("checked");
                                            bool b = true;
                                            if (bJustChk == b.ToString())
                                            {
                                                depositLineLine.iLineId = Convert.ToInt32(ctrl.GetAttribute("name"));
                                                depositLineLine.iInvoiceTenderLineId = Convert.ToInt32(ctrl.GetAttribute("name"));
                                                depositLineLine.iItemId = _Token.iInvoiceItemId;
                                                bCurrenciesSeparatedDeposits = depositLineLine.Upd() && bCurrenciesSeparatedDeposits;
                                            }
                                        }
                                        iRecNo++;
                                    }
                                }
                            }
                            if (_Token.eAppMode == AppMode.WithDB)
                            {
                                CDoRepl.ReplOnDiferentThread(_Token);
                            }
                            // Both slips are raised, the first-field-1 deposit first, and OK is
                            // set only when every Upd in both passes succeeded.
                            if (bCurrenciesSeparatedDeposits)
                            {
                                // open deposit print
                                _Token.GeneralEvent.RaiseEvent("btShowDeposit", iSCMDepositId.ToString());
                                _Token.GeneralEvent.RaiseEvent("btShowDeposit", iDepositId.ToString());
                                DialogResult = DialogResult.OK;
                            }
                        }
                    }

                    this.Cursor = Cursors.Default;
                    #endregion
                    break;
                case "btCheckOut":
                    #region btCheckOut
                    // Fields 2 and 3 supply the room and reservation, and the other values are
                    // fixed zeros; e.g. id "btCheckOut;x;12;345" raises "12;345;0;0;0;0".
                    short iRoomId = Convert.ToInt16(sParams[2]);
                    int iReservationInRoomId = Convert.ToInt32(sParams[3]);
                    short iRoomStatus = 0;
                    int iLineId = 0;
                    bool bFromResSCMSummary = false;
                    bool bToCheckOut = false;
                    _Token.GeneralEvent.RaiseEvent("btCheckOut", iRoomId.ToString() + ";" + iReservationInRoomId.ToString() + ";" + iRoomStatus.ToString() + ";" + iLineId.ToString() + ";" + (bFromResSCMSummary ? "1" : "0") + ";" + (bToCheckOut ? "1" : "0"));
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Sums the amount cells of one first/second field group, counting only rows whose checkbox
        /// reads "True", and writes the total into SumcAmount with the two fields appended.
        /// </summary>
        private void CalcSetSum(short iTenderId, short iCurrency)
        {
            HtmlElement ctrl, ctrlchk;
            decimal cAmount, cAmountSum;
            cAmountSum = 0;
            ctrl = webBrowser1.Document.GetElementById("cAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";0");
            int iRecNo = 0;
            while (ctrl != null)
            {
                ctrl = webBrowser1.Document.GetElementById("cAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";" + iRecNo.ToString());
                if (ctrl != null)
                {
                    ctrlchk = webBrowser1.Document.GetElementById("chk;" + iTenderId.ToString() + ";" + iCurrency.ToString() + ";" + iRecNo.ToString());

                    // Unparseable text or a missing checkbox element throws and is caught, so that
                    // row adds 0; checked rows of 100.00 and 20.50 with an unchecked 75.00 give
                    // 120.50.
                    try
                    {
                        if (ctrlchk.GetAttribute("checked") == true.ToString())
                        {
                            cAmount = Convert.ToDecimal(ctrl.InnerText);
                        }
                        else
                        {
                            cAmount = 0;
                        }
                    }
                    catch
                    {
                        cAmount = 0;
                    }
                    cAmountSum += cAmount;
                }
                iRecNo++;
            }
            ctrl = webBrowser1.Document.GetElementById("SumcAmount;" + iTenderId.ToString() + ";" + iCurrency.ToString());
            // Values below 4 take their symbol from the token's currency list. From 4 up, only the
            // country currency gets the token's symbol, and any other shows the bare number.
            if (iCurrency < 4)
            {
                ctrl.InnerText = _Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol + cAmountSum.ToString("N2");
            }
            else
            {
                if (iCurrency == _Token.iCountryCurrency)
                {
                    ctrl.InnerText = _Token.sCurrencySymbol + cAmountSum.ToString("N2");
                }
                else
                {
                    ctrl.InnerText = cAmountSum.ToString("N2");
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the token and database helper are left
            // as they are.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser fills a 292 by 266 client area, and the form is right-to-left with no
        /// minimize or maximize box. Load and ResizeEnd are wired here, which is how the template
        /// load and the bounds saving run.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Deposit_Create));
            webBrowser1 = new WebBrowser();
            SuspendLayout();
            // 
            // webBrowser1
            // 
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.Location = new Point(0, 0);
            webBrowser1.MinimumSize = new Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Size = new Size(292, 266);
            webBrowser1.TabIndex = 0;
            // 
            // Deposit_Create
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(292, 266);
            Controls.Add(webBrowser1);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Deposit_Create";
            RightToLeft = RightToLeft.Yes;
            Text = "Deposit_Create";
            Load += new EventHandler(Deposit_Create_Load);
            ResizeEnd += new EventHandler(Deposit_Create_ResizeEnd);
            ResumeLayout(false);
        }
    }
}
