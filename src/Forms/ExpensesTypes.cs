/*
 * Shows and edits a list of expense types in an HTML table hosted in a WebBrowser, and saves
 * edited rows through a local database or a web service. Load restores the saved window size and
 * loads an HTML template whose inline handlers are rewritten to call this form through
 * window.external. After the page loads, the records are read from the database and one table row
 * is built per record, plus one blank row. Later rows are built by copying row 0's elements.
 * Editing sets a bNeedUpdate flag on the row's id input, and the update button saves only the
 * flagged rows. All lookups use element ids of the form "name;index", so rows must be numbered
 * without gaps from 0.
 */
namespace GarveZo.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using EZCommon;
    using EZdb;
    using EZMisc;
    using EZMiscForms;

    /// <summary>
    /// Form for editing the expense types.
    /// </summary>
    [System.Security.Permissions.PermissionSetAttribute(
       System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ExpensesTypes : System.Windows.Forms.Form
    {
        /// <summary>
        /// The form's only control, docked to fill; it hosts both the page and the scripting bridge
        /// back into this form.
        /// </summary>
        private WebBrowser webBrowser1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        //Local variables
        CMdb _mdb;
        /// <summary>
        /// Supplies the language, css and image directories, item ids, app mode and translation
        /// dictionary used throughout the form.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Filled from the database each time the page finishes loading; its record count decides
        /// how many filled rows LoadGui builds.
        /// </summary>
        CExpenseTypeList _lstExpensesTypes;
        /// <summary>
        /// Created lazily on the first save in non-local mode, then reused for every later row and
        /// later save.
        /// </summary>
        CWebService _Service;

        /// <summary>
        /// Only stores the token and database and prepares an empty list keyed by the token's
        /// invoice item id; no page or data work happens until Load.
        /// </summary>
        public ExpensesTypes(CInfoToken a_Token, CMdb a_mdb)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            //
            _Token = a_Token;
            _mdb = a_mdb;
            _lstExpensesTypes = new CExpenseTypeList(_Token.iInvoiceItemId);
            //
            this.Text = _mdb.Translate(this.Text, _Token.eLang);

        }

        /// <summary>
        /// Restores the window geometry, builds the page text and hooks DocumentCompleted, so the
        /// grid is filled only once the page and its scripts exist.
        /// </summary>
        private void ExpensesTypes_Load(object sender, System.EventArgs e)
        {
            // Exposes this form to page script; together with ComVisible on the class, this lets
            // window.external reach the public methods bt_Click, On_Blur, On_Activate and
            // ddl_Change.
            webBrowser1.ObjectForScripting = this;
            String[] sVars;
            try
            {
                // The saved value has the form "width,height,left,top", as written by ResizeEnd;
                // for example "600,400,100,50" gives Width 600, Height 400, Left 100, Top 50. A
                // missing or malformed value throws and the empty catch keeps the designer size.
                sVars = _mdb.GetParam(this.Name + "Size").Split(',');
                this.Height = Convert.ToInt32(sVars[1]);
                this.Width = Convert.ToInt32(sVars[0]);
                this.Left = Convert.ToInt32(sVars[2]);
                this.Top = Convert.ToInt32(sVars[3]);
            }
            catch { }

            String sHTML;
            // The template is rewritten with plain string replacements before it is shown, so
            // every match in the text is changed, not just the ones in attributes.
            sHTML = CWasMisc.InnerHTML("ExpensesTypes.htm", _mdb, _Token, _Token.eLang);
            // Points the stylesheet and image paths at the token's directories; both backslash and
            // slash image prefixes are replaced.
            sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
            sHTML = sHTML.Replace("Default.css", "Hotel.css");
            sHTML = sHTML.Replace("Images\\", _Token.sImagesDir);
            sHTML = sHTML.Replace("Images/", _Token.sImagesDir);
            // Prefixes the handler names so that inline calls in the page go to this form's public
            // methods instead of page functions. bt_Click is matched together with its "(" while
            // the other names are matched alone.
            sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
            sHTML = sHTML.Replace("On_Activate", "window.external.On_Activate");
            sHTML = sHTML.Replace("On_Blur", "window.external.On_Blur");
            sHTML = sHTML.Replace("ddl_Change", "window.external.ddl_Change");
            webBrowser1.DocumentText = sHTML;

            // Subscribed after DocumentText is assigned; the handler reloads data and rebuilds
            // rows each time it fires.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        /// <summary>
        /// Reads the expense types, then builds the rows; LoadGui relies on the page's InsertRow
        /// and AddOption scripts, which exist only after the document has completed.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            //Load expense types from db
            _lstExpensesTypes.LoadFromDB(_mdb, false);
            //Fill gui with data
            LoadGui();
        }

        /// <summary>
        /// The id is split on ';' and only its first part is used. btCancel closes the dialog with
        /// Cancel, btUpdate saves, and any other id returns without doing anything.
        /// </summary>
        public void bt_Click(String sId)
        {
            String[] arrButton = sId.Split(';');
            switch (arrButton[0])
            {
                case "btCancel":
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                case "btUpdate":
                    {
             
                        break;
                    }
                default:
                    return;
            }
            // From here, only the update path runs: every row is visited in index order and each
            // flagged row is saved.
            this.Cursor = Cursors.WaitCursor;

            HtmlElement theEl;
            CExpenseType eExpenseType;

            // The loop starts at row 0 and ends at the first index with no tbiExpenseId element,
            // so a gap in numbering would hide every later row from saving.
            theEl = webBrowser1.Document.GetElementById("tbiExpenseId;0");
            int index = 0;
            while (theEl != null)
            {
                // The flag is compared with bool's string form "True". LoadGui resets loaded rows
                // to "False", and new rows get the flag only from On_Blur or ddl_Change.
                if (theEl.GetAttribute("bNeedUpdate") == true.ToString())
                {
                    // Local mode writes through the database object. Every other mode goes through
                    // the shared web service object.
                    if (_Token.eAppMode == AppMode.Local)
                        eExpenseType = new CExpenseType(_mdb);
                    else
                    {
                        if (_Service == null)
                            //Create CWebService
                            _Service = new CWebService(_Token);
                        //Send service as parameter
                        eExpenseType = new CExpenseType(_Service);
                    }
                    // Each saved type is tied to the token's invoice item id, the same id the list
                    // was loaded with.
                    eExpenseType.iItemId = _Token.iInvoiceItemId;

                    // An empty id field yields 0, as for a newly added row. A value that is not
                    // numeric or does not fit in a short makes Convert.ToInt16 throw.
                    theEl = webBrowser1.Document.GetElementById("tbiExpenseId;" + index.ToString());
                    eExpenseType.iExpenseId = theEl.GetAttribute("value").Length > 0 ? Convert.ToInt16(theEl.GetAttribute("value")) : Convert.ToInt16(0);

                    theEl = webBrowser1.Document.GetElementById("tbsDesc;" + index.ToString());
                    eExpenseType.sDesc = theEl.GetAttribute("value");
                    // A row with an empty description is neither saved nor removed, even when
                    // flagged; this is why the trailing blank row is harmless.
                    if (eExpenseType.sDesc.Length > 0)
                    {
                        theEl = webBrowser1.Document.GetElementById("ddl;" + index.ToString());
                        // The select holds the values 0, 1 and 2 added by InsertNewRow; the number
                        // is cast straight to eExpenseType_t.
                        eExpenseType.eExpenseType = (eExpenseType_t)Convert.ToInt16(theEl.GetAttribute("value"));
                        if (eExpenseType.eExpenseType == eExpenseType_t.Full)
                        {
                            // A Full type always stores 100, whatever the disabled partiality
                            // field shows.
                            eExpenseType.cPartiality = 100;
                        }
                        else
                        {
                            theEl = webBrowser1.Document.GetElementById("tbcPartiality;" + index.ToString());
                            try
                            {
                                // A value outside (0,100] becomes 100: 150 gives 100, and 0 or -5
                                // also give 100. Text that does not parse gives 0, for example the
                                // dash placeholder shown when the field is disabled.
                                eExpenseType.cPartiality = Convert.ToDecimal(theEl.GetAttribute("value"));
                                if (eExpenseType.cPartiality > 100 || eExpenseType.cPartiality <= 0)
                                    eExpenseType.cPartiality = 100;
                            }
                            catch { eExpenseType.cPartiality = 0; }
                        }
                        //Depreciation
                        theEl = webBrowser1.Document.GetElementById("tbcDepreciation;" + index.ToString());
                        // The depreciation cell may be missing from the template; then
                        // cDepreciation keeps whatever the new object holds.
                        if (theEl != null)
                            try
                            {
                                // Clamped like partiality, so 0 or 250 become 100, while the dash
                                // placeholder of a Full or Partial row fails to parse and gives 0.
                                eExpenseType.cDepreciation = Convert.ToDecimal(theEl.GetAttribute("value"));
                                if (eExpenseType.cDepreciation > 100 || eExpenseType.cDepreciation <= 0)
                                    eExpenseType.cDepreciation = 100;

                            }
                            catch { eExpenseType.cDepreciation = 0; }
                        //If depreciation type and cDepreciation is 0 set to 100%
                        if (eExpenseType.eExpenseType == eExpenseType_t.Depreciation
                            && eExpenseType.cDepreciation == 0)
                            eExpenseType.cDepreciation = 100;

                        //VatPartiality
                        theEl = webBrowser1.Document.GetElementById("tbcVatPartiality;" + index.ToString());
                        if (theEl != null)
                            try
                            {
                                // VAT partiality is clamped to [0,100]: 120 gives 100, -3 gives 0,
                                // and unparseable text gives 0.
                                eExpenseType.cVatPartiality = Convert.ToDecimal(theEl.GetAttribute("value"));
                                if (eExpenseType.cVatPartiality > 100)
                                    eExpenseType.cVatPartiality = 100;
                                if (eExpenseType.cVatPartiality < 0)
                                    eExpenseType.cVatPartiality = 0;
                            }
                            catch { eExpenseType.cVatPartiality = 0; }

                        //Property owner partiality
                        theEl = webBrowser1.Document.GetElementById("tbcPropOwner;" + index.ToString());
                        if (theEl != null)
                            try
                            {
                                // Over 100 gives 100. Unlike VAT, a negative value and unparseable
                                // text also give 100. The field is read even when it was hidden
                                // because property management is off.
                                eExpenseType.cPropOwner = Convert.ToDecimal(theEl.GetAttribute("value"));
                                if (eExpenseType.cPropOwner > 100)
                                    eExpenseType.cPropOwner = 100;
                                if (eExpenseType.cPropOwner < 0)
                                    eExpenseType.cPropOwner = 100;
                            }
                            catch { eExpenseType.cPropOwner = 100; }

                        // InsUpd is called once for each flagged row with a description, through
                        // either the database or the web service chosen above.
                        eExpenseType.InsUpd();
                    } //Desc.Length>0
                }//needupdate
                // Moves to the next row's id element; a null result ends the loop.
                theEl = webBrowser1.Document.GetElementById("tbiExpenseId;" + (index + 1).ToString());
                index++;
            }//while

            //Replicate
            if (_Token.eAppMode == AppMode.WebApp)
                // Replication On Different Thread
                CDoRepl.ReplOnDiferentThread(_Token);

            // Only WebApp mode starts replication above; other non-local modes save through the
            // service without it. Setting DialogResult to OK closes the modal form.
            this.Cursor = Cursors.Default;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The id is "prefix;index". Leaving any wired field marks its row for saving, even when
        /// nothing changed.
        /// </summary>
        public void On_Blur(String sId)
        {
            // Leaving a non-empty description in the last row adds a new blank row, so the table
            // always ends with an empty line. For example, leaving "tbsDesc;3" with text while no
            // "tbsDesc;4" exists calls InsertNewRow(4).
            String[] arrButtonId = sId.Split(';');
            HtmlElement htmlel;
            //Set need-update param to true
            htmlel = webBrowser1.Document.GetElementById("tbiExpenseId;" + arrButtonId[1]);
            htmlel.SetAttribute("bNeedUpdate", true.ToString());

            int x;
            if (arrButtonId[0] == "tbsDesc")
            {
                x = Convert.ToInt32(arrButtonId[1]);
                if (webBrowser1.Document.GetElementById("tbsDesc;" + x.ToString()).GetAttribute("value").Length > 0)
                    if (webBrowser1.Document.GetElementById("tbsDesc;" + (x + 1).ToString()) == null)
                        InsertNewRow(x + 1);
            }


        }

        /// <summary>
        /// Only the element name is used: its part before ';' is passed to CMisc.InputLang to
        /// switch the keyboard input language, and any failure is ignored.
        /// </summary>
        public void On_Activate(String sId, String sName)
        {
            String[] arrIds = sName.Split(';');
            try
            {
                //Set input lang. from parameter
                CMisc.InputLang(arrIds[0]);
            } //end try.
            catch { }
        }

        /// <summary>
        /// Writes the geometry in the "width,height,left,top" order that Load reads back.
        /// </summary>
        private void ExpensesTypes_ResizeEnd(object sender, System.EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Builds a row for each loaded record, fills it and applies its type rules. It then adds
        /// one blank row and hides the property owner column when property management is off.
        /// </summary>
        private void LoadGui()
        {
            CExpenseType cTmp;
            HtmlElement htmlEl;
            // Looked up with the token's iItemId, which is a different id from the iInvoiceItemId
            // the list was loaded with.
            bool propertyManagement = (_mdb.GetParam(this._Token.iItemId, "bPropertyManagement") == true.ToString());

            //Fill lines with db records
            for (int i = 0; i < _lstExpensesTypes.lstExpenses.Count; i++)
            {
                cTmp = (CExpenseType)_lstExpensesTypes.lstExpenses[i];
                //Insert new line for each record
                InsertNewRow(i);

                htmlEl = webBrowser1.Document.GetElementById("tbiExpenseId;" + i.ToString());
                htmlEl.SetAttribute("value", cTmp.iExpenseId.ToString());
                htmlEl = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
                htmlEl.SetAttribute("value", cTmp.sDesc);
                htmlEl = webBrowser1.Document.GetElementById("ddl;" + i.ToString());
                htmlEl.SetAttribute("value", Convert.ToInt16(cTmp.eExpenseType).ToString());
                htmlEl = webBrowser1.Document.GetElementById("tbcPartiality;" + i.ToString());
                // A partiality of 0 or less shows as the dash placeholder that ddl_Change also
                // uses. Other values use N2 in the current culture, so 12.5 shows as "12.50".
                htmlEl.SetAttribute("value", cTmp.cPartiality > 0 ? cTmp.cPartiality.ToString("N2") : "--------------------");
                htmlEl = webBrowser1.Document.GetElementById("tbcDepreciation;" + i.ToString());
                htmlEl.SetAttribute("value",
                                    cTmp.cDepreciation > 0 ? cTmp.cDepreciation.ToString("N2") : "--------------------");
                htmlEl = webBrowser1.Document.GetElementById("tbcVatPartiality;" + i.ToString());
                htmlEl.SetAttribute("value", cTmp.cVatPartiality.ToString("N2"));
                htmlEl = webBrowser1.Document.GetElementById("tbcPropOwner;" + i.ToString());
                htmlEl.SetAttribute("value", cTmp.cPropOwner.ToString("N2"));
                // Hides only this row's property owner input; the header cell is cleared after the
                // loop.
                if (!propertyManagement)
                    htmlEl.Style = "display:none";

                // Applies the enable and placeholder rules for the row's type, but also sets
                // bNeedUpdate to "True". The reset on the next lines must come after it, or every
                // loaded row would be saved again.
                ddl_Change("ddl;" + i.ToString());

                htmlEl = webBrowser1.Document.GetElementById("tbiExpenseId;" + i.ToString());
                htmlEl.SetAttribute("bNeedUpdate", false.ToString());
            }//for
            //Insert 1 empty rows
            InsertNewRow(_lstExpensesTypes.lstExpenses.Count);
            // The blank row gets the Full rules and is left flagged, but it is skipped on save
            // while its description is empty.
            ddl_Change("ddl;" + _lstExpensesTypes.lstExpenses.Count.ToString());

            if (!propertyManagement)
            {
                // Clears the header text of the property owner column so that it matches the
                // hidden inputs.
                htmlEl = webBrowser1.Document.GetElementById("thcPropOwner");
                htmlEl.InnerHtml = "";
            }
        }

        /// <summary>
        /// The page's InsertRow script creates row i with its empty cells. For i &gt; 0, each cell
        /// is filled with a new element copied from row 0's element, so row 0 from the template
        /// must already exist. Row 0's inputs come from the template, and only its select gets
        /// options here.
        /// </summary>
        public void InsertNewRow(int i)
        {

            webBrowser1.Document.InvokeScript("InsertRow", new string[] { i.ToString() });
            //Copy row property if not first row
            if (i > 0)
            {
                // New rows copy row 0's border color and style.
                HtmlElement htmlelTr = webBrowser1.Document.GetElementById("trLine;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("trLine;0");
                htmlelTr.SetAttribute("bordercolor", htmlelToCopy.GetAttribute("bordercolor"));
                htmlelTr.Style = htmlelToCopy.Style;
                htmlelTr.SetAttribute("style", htmlelToCopy.GetAttribute("style"));

            }

            HtmlElement htmlel;
            HtmlElement htmlelTd = webBrowser1.Document.GetElementById("tdtbiExpenseId;" + i.ToString());
            if (i > 0)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                // The "name;index" id lets the other handlers find the sibling fields of the same
                // row by index.
                htmlel.SetAttribute("id", "tbiExpenseId;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbiExpenseId;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                htmlel.SetAttribute("disabled", htmlelToCopy.GetAttribute("disabled"));
                // Overwrites the style copied above, swapping "white" for a gray background; the
                // id field also copies row 0's disabled state.
                htmlel.Style = htmlelToCopy.Style.Replace("white", "#EFEDEA");
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            } //i>0

            htmlelTd = webBrowser1.Document.GetElementById("tdtbsDesc;" + i.ToString());
            if (i > 0)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                htmlel.SetAttribute("id", "tbsDesc;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbsDesc;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            } //i>0

            htmlelTd = webBrowser1.Document.GetElementById("tdddl;" + i.ToString());
            if (i > 0)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("SELECT");
                //Set properties
                htmlel.SetAttribute("id", "ddl;" + i.ToString());
                // The select copies only class and style; its options are added below for every
                // row, row 0 included.
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("ddl;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));

                htmlelTd.AppendChild(htmlel);
            }//i>0
            else
            {
                htmlel = webBrowser1.Document.GetElementById("ddl;0");
            }
            // Adds the three translated choices with values 0, 1 and 2, which bt_Click and
            // ddl_Change cast to eExpenseType_t. Value 0 makes each new row start on the first
            // choice.
            webBrowser1.Document.InvokeScript("AddOption", new string[] { htmlel.Id.ToString(), _Token.Dictionary.Translate("full"), "0" });
            webBrowser1.Document.InvokeScript("AddOption", new string[] { htmlel.Id.ToString(), _Token.Dictionary.Translate("partial"), "1" });
            webBrowser1.Document.InvokeScript("AddOption", new string[] { htmlel.Id.ToString(), _Token.Dictionary.Translate("depreciation"), "2" });
            htmlel.SetAttribute("value", "0");
            // Click is wired for every row, row 0 included, so each click on a select reapplies
            // the type rules and marks the row.
            htmlel.Click += new HtmlElementEventHandler(eNew_ddlClick);

            htmlelTd = webBrowser1.Document.GetElementById("tdtbcPartiality;" + i.ToString());
            if (i > 0)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                htmlel.SetAttribute("id", "tbcPartiality;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbcPartiality;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            } //i>0

            //Depreciation
            htmlelTd = webBrowser1.Document.GetElementById("tdtbcDepreciation;" + i.ToString());
            // The depreciation, property owner and VAT cells are built only if the template has
            // them, matching the null checks in bt_Click.
            if (i > 0 && htmlelTd != null)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                htmlel.SetAttribute("id", "tbcDepreciation;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbcDepreciation;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            } //i>0
            //Property owner partiality
            htmlelTd = webBrowser1.Document.GetElementById("tdtbcPropOwner;" + i.ToString());
            if (i > 0 && htmlelTd != null)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                htmlel.SetAttribute("id", "tbcPropOwner;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbcPropOwner;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            }
            //VAT Partiality
            htmlelTd = webBrowser1.Document.GetElementById("tdtbcVatPartiality;" + i.ToString());
            if (i > 0 && htmlelTd != null)
            {
                //Create htmlel
                htmlel = webBrowser1.Document.CreateElement("INPUT");
                //Set properties
                htmlel.SetAttribute("type", "text");
                htmlel.SetAttribute("id", "tbcVatPartiality;" + i.ToString());
                HtmlElement htmlelToCopy = webBrowser1.Document.GetElementById("tbcVatPartiality;0");
                htmlel.SetAttribute("classname", htmlelToCopy.GetAttribute("classname"));
                htmlel.Style = htmlelToCopy.Style;
                htmlel.SetAttribute("style", htmlelToCopy.GetAttribute("style"));
                htmlel.SetAttribute("size", htmlelToCopy.GetAttribute("size"));
                htmlel.SetAttribute("maxlength", htmlelToCopy.GetAttribute("maxlength"));
                htmlel.SetAttribute("name", htmlelToCopy.GetAttribute("name"));
                htmlel.SetAttribute("title", htmlelToCopy.GetAttribute("title"));
                //Add events
                htmlel.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
                htmlel.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                htmlel.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                //Append htmlel to htmlelTd
                htmlelTd.AppendChild(htmlel);
            } //i>0

        }

        /// <summary>
        /// Forwards a select click to ddl_Change with the select's "ddl;index" id.
        /// </summary>
        private void eNew_ddlClick(object sender, HtmlElementEventArgs e)
        {
            ddl_Change(((HtmlElement)sender).Id);
        }

        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            bt_Click(((HtmlElement)sender).Id);
        }

        /// <summary>
        /// Forwards focus to On_Activate with the element's id and name; On_Activate uses only the
        /// name.
        /// </summary>
        private void eNew_GotFocus(object sender, HtmlElementEventArgs e)
        {
            On_Activate(((HtmlElement)sender).Id, ((HtmlElement)sender).Name);
        }

        /// <summary>
        /// Forwards loss of focus to On_Blur, which marks the row and may append a new row.
        /// </summary>
        private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
        {
            On_Blur(((HtmlElement)sender).Id);
        }

        /// <summary>
        /// Limits number fields, whose id prefix contains "tbc", to digits (codes 48 to 57), a
        /// single '.', and Enter (13). For example, "12.5" can be typed, but a second '.' or a '-'
        /// (45) is rejected by setting ReturnValue to false.
        /// </summary>
        private void eNew_KeyPress(object sender, HtmlElementEventArgs e)
        {
            String[] arrIds = ((HtmlElement)sender).Id.Split(';');
            if (arrIds[0].IndexOf("tbc") >= 0)
            {
                string temp = ((HtmlElement)sender).GetAttribute("value");

                // allow non-digit special chars
                if (e.KeyPressedCode < 48 || e.KeyPressedCode > 57)
                {
                    // allow '.'
                    if (e.KeyPressedCode != 46 || temp.IndexOf(".") != -1)
                    {
                        if (e.KeyPressedCode != 13) // enter key
                        {
                            e.ReturnValue = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the row and reads the chosen type. Full disables both partiality and depreciation
        /// and fills them with dashes. Partial enables partiality and clears its dashes while
        /// disabling depreciation. Depreciation does the reverse. The dashes later fail to parse
        /// and save as 0, and bt_Click then raises that to 100 for Full partiality and for
        /// Depreciation.
        /// </summary>
        public void ddl_Change(String sId)
        {
            String[] arrId = sId.Split(';');
            int x = Convert.ToInt32(arrId[1]);

            HtmlElement htmlel = webBrowser1.Document.GetElementById("tbiExpenseId;" + x.ToString());
            htmlel.SetAttribute("bNeedUpdate", true.ToString());

            htmlel = webBrowser1.Document.GetElementById(sId);
            eExpenseType_t eExpenseType = (eExpenseType_t)Convert.ToInt32(htmlel.GetAttribute("value"));
            switch (eExpenseType)
            {
                case eExpenseType_t.Full:
                    htmlel = webBrowser1.Document.GetElementById("tbcPartiality;" + x.ToString());
                    htmlel.SetAttribute("disabled", "disabled");
                    htmlel.SetAttribute("value", "--------------------");
                    htmlel = webBrowser1.Document.GetElementById("tbcDepreciation;" + x.ToString());
                    htmlel.SetAttribute("disabled", "disabled");
                    htmlel.SetAttribute("value", "--------------------");
                    break;
                case eExpenseType_t.Partial:
                    htmlel = webBrowser1.Document.GetElementById("tbcPartiality;" + x.ToString());
                    htmlel.SetAttribute("disabled", "");
                    if (htmlel.GetAttribute("value") == "--------------------")
                        htmlel.SetAttribute("value", "");
                    htmlel = webBrowser1.Document.GetElementById("tbcDepreciation;" + x.ToString());
                    htmlel.SetAttribute("disabled", "disabled");
                    htmlel.SetAttribute("value", "--------------------");
                    break;
                case eExpenseType_t.Depreciation:
                    htmlel = webBrowser1.Document.GetElementById("tbcPartiality;" + x.ToString());
                    htmlel.SetAttribute("disabled", "disabled");
                    htmlel.SetAttribute("value", "--------------------");
                    htmlel = webBrowser1.Document.GetElementById("tbcDepreciation;" + x.ToString());
                    htmlel.SetAttribute("disabled", "");
                    if (htmlel.GetAttribute("value") == "--------------------")
                        htmlel.SetAttribute("value", "");
                    break;
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit dispose; the base form is
            // always disposed.
            if (disposing)
            {
                if (components != null)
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpensesTypes));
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
            // ExpensesTypes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpensesTypes";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "ExpensesTypes";
            this.Load += new System.EventHandler(this.ExpensesTypes_Load);
            this.ResizeEnd += new System.EventHandler(this.ExpensesTypes_ResizeEnd);
            this.ResumeLayout(false);

        }
        #endregion


    }
}
