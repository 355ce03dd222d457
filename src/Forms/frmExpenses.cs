/*
 * Hosts an HTML page in a WebBrowser and uses it as an expense-entry grid for one chosen month,
 * two-month period or year, which the form keeps in sync with a CExpenseLinesList. Load turns the
 * page's script handler names into window.external calls, so page events reach the public
 * bt_Click, ddl_Change, On_Blur and On_Activate methods; rows added from C# route their events
 * through the eNew_* handlers to the same methods. DocumentCompleted loads expense types, VAT,
 * period and rooms before the first LoadGui, so every later handler relies on that state. Edits
 * change the in-memory lines; btUpdate, btDel and btExpensesTypes write them with UpdDB.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace GarveZo.Forms
{
	/// <summary>
	/// Summary description for frmExpenses.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class frmExpenses: Form
	{
		/// <summary>
		/// Database and parameter access used for queries, translation and saved settings across
		/// the whole form.
		/// </summary>
		private EZdb.CMdb _mdb;
		/// <summary>
		/// Session context: language, app mode, head-office flag, item ids and folders used when
		/// rewriting the page.
		/// </summary>
		private EZMisc.CInfoToken _Token;
		/// <summary>
		/// In-memory expense lines for the current period; row i of the grid shows
		/// lstExpenseLines[i] after LoadGui.
		/// </summary>
		private CExpenseLinesList _lstExpenseLines;
		/// <summary>
		/// Expense types used to fill the expense dropdowns; reloaded after the types editor closes
		/// with OK.
		/// </summary>
		private EZdb.CExpenseTypeList _lstExpenseTypeList;
		/// <summary>
		/// VAT rate passed to each new CExpenseLine; stays 0 when the cVat parameter cannot be
		/// read.
		/// </summary>
		private decimal _cCurrVat;
        /// <summary>
        /// Start of the period shown; lines are loaded for _dtStart to _dtEnd, and new rows default
        /// their date inside it.
        /// </summary>
        private System.DateTime _dtStart;
        private System.DateTime _dtEnd;
		/// <summary>
		/// True when the month dropdown offers two-month periods (options 0–6) instead of single
		/// months (options 0–12).
		/// </summary>
		private bool _bEveryTwoMonth;
		/// <summary>
		/// CSimpleItem entries for sub-items and named rooms; each barcode is
		/// "iItemId~iSubItemId~iRoomId", with room 0 for a sub-item without a named room.
		/// </summary>
		private ArrayList _aSIRoomsList;

		/// <summary>
		/// Created only in web-service mode and handed to every expense line and to LoadFromDB;
		/// null otherwise.
		/// </summary>
		private EZdb.CWebService _Service;
		private System.Windows.Forms.WebBrowser webBrowser1;
		/// <summary>
		/// Read from the iHPIndex parameter and used to filter tblExpenses and to stamp lines;
		/// stays 0 if that read throws.
		/// </summary>
		short _iHPIndex;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Takes the session token and database, translates the caption and reads iHPIndex; page
		/// content is not touched here because the document is not loaded yet.
		/// </summary>
		public frmExpenses(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_Token = a_Token;
			_mdb = a_mdb;
			_lstExpenseLines = new CExpenseLinesList();
			Text = _mdb.Translate(Text, _Token.eLang);

			if (_Token.eAppMode == EZCommon.AppMode.WebService)
			{
				_Service = new EZdb.CWebService(_Token);
			}
			// A missing or non-numeric parameter is ignored so the form still opens;
			// DocumentCompleted tries this read again.
			try
			{
				_iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
			}
			catch
			{
			}
		}
		/// <summary>
		/// Restores the saved window geometry, then builds the page text and loads it; data setup
		/// waits for DocumentCompleted.
		/// </summary>
		private void frmExpenses_Load(object sender, EventArgs e)
		{
			// Lets page script call this form's public methods through window.external; the class
			// is COM-visible so this works.
			webBrowser1.ObjectForScripting = this;
			string sExtraPage;

			// The stored value is "Width,Height,Left,Top" as written by frmExpenses_ResizeEnd,
			// e.g. "800,600,10,20"; a missing or short value throws and the designer size is kept.
			try
			{
				string []s = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
				Height = Convert.ToInt32(s[1]);
				Width = Convert.ToInt32(s[0]);
				Left = Convert.ToInt32(s[2]);
				Top = Convert.ToInt32(s[3]);
			}
			catch
			{
			}

			sExtraPage = EZMiscForms.CWasMisc.InnerHTML("frmExpenses.htm", _mdb, _Token, _Token.eLang);
			sExtraPage = sExtraPage.Replace("Css\\", _Token.sCssDir);
			// Hebrew uses Hotel.css; any other language uses Hotel_<iLang>.css.
			sExtraPage = sExtraPage.Replace("Default.css", _Token.eLang == EZCommon.eLang_t.Hebrew ? "Hotel.css" : ("Hotel_" + _Token.iLang.ToString() + ".css"));
			sExtraPage = sExtraPage.Replace("Images\\", _Token.sImagesDir);
			sExtraPage = sExtraPage.Replace("Images/", _Token.sImagesDir);
			// These replacements send the page's handler calls to the form, so the page's
			// bt_Click(...) runs frmExpenses.bt_Click through window.external.
			sExtraPage = sExtraPage.Replace("bt_Click(", "window.external.bt_Click(");
			sExtraPage = sExtraPage.Replace("On_Activate", "window.external.On_Activate");
			sExtraPage = sExtraPage.Replace("On_Blur", "window.external.On_Blur");
			sExtraPage = sExtraPage.Replace("ddl_Change", "window.external.ddl_Change");

			webBrowser1.DocumentText = sExtraPage;
			// The handler is attached after DocumentText is set; it is what fills the grid once
			// the page is ready.
			webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
		}
		/// <summary>
		/// Runs once the page is loaded and does all data setup in a fixed order: types, VAT, year
		/// list, month list and current period, room list, then lines and grid.
		/// </summary>
		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// Placeholder range, replaced below by the period chosen from the dropdowns.
			_dtStart = Convert.ToDateTime("01/01/2005");
			_dtEnd = Convert.ToDateTime("01/01/2010");
			DataSet ds;
			string sql, sValue;
			int i, iCurrentMonth, iMonthNo;
			EZdb.CSimpleItem oSI;
			DateTime dtFromDB, dtMaxDB;

			try
			{
				_iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
			}
			catch
			{
			}
			// In web-service mode, an invoice item with no expense types starts a background
			// replication of that table so types can arrive later.
			if (_Token.eAppMode == EZCommon.AppMode.WebService)
			{
				sql = string.Format("select count(*) from ExpensesTypes where iItemId = {0}", _Token.iInvoiceItemId);
				if (_mdb.ExecuteIntScalar(sql) == 0)
				{
					EZdb.CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "ExpensesTypes", Convert.ToDateTime("2000-01-01"));
				}
			}
			_lstExpenseTypeList = new EZdb.CExpenseTypeList(_Token.iInvoiceItemId);
			_lstExpenseTypeList.LoadFromDB(_mdb, true);
			try
			{
				_cCurrVat = Convert.ToDecimal(_mdb.GetParam(_Token.iInvoiceItemId, "cVat"));
			}
			catch
			{
				_cCurrVat = 0;
			}

			// The earliest expense date sets the first year offered; a query failure, a null
			// result or a date before 2001 falls back to today.
			sql = "select min(dtValue) from tblExpenses where iHPIndex = " + _iHPIndex.ToString();
			try
			{
				dtFromDB = Convert.ToDateTime(_mdb.ExecuteScaler(sql));
			}
			catch
			{
				dtFromDB = DateTime.Now;
			}
			if (dtFromDB < Convert.ToDateTime("2001-01-01"))
			{
				dtFromDB = DateTime.Now;
			}

			sql = "select max(dtValue) from tblExpenses where iHPIndex = " + _iHPIndex.ToString();
			try
			{
				dtMaxDB = Convert.ToDateTime(_mdb.ExecuteScaler(sql));
			}
			catch
			{
				dtMaxDB = DateTime.Now;
			}
			// The last year offered is never earlier than the current year, even if every expense
			// is older.
			if (dtMaxDB < DateTime.Now)
			{
				dtMaxDB = DateTime.Now;
			}

			webBrowser1.Document.InvokeScript("AddOption", new string[] { "ddlYear", _Token.Dictionary.Translate("select") + " " + _Token.Dictionary.Translate("year"), "0" });
			// Years start one year before the earliest expense: with the earliest in year Y and
			// none after today, options run from Y−1 to the current year, after a "select year"
			// option with value 0.
			for (i = dtFromDB.Year - 1; i <= dtMaxDB.Year; i++)
			{
				webBrowser1.Document.InvokeScript("AddOption", new string[] { "ddlYear", i.ToString(), i.ToString() });
			}

			// A missing or empty EveryTwoMonth parameter means single months; any other text must
			// parse as a boolean.
			sValue = _mdb.GetParam(_Token.iInvoiceItemId, "EveryTwoMonth");
			if (sValue == null || sValue == "")
			{
				sValue = "false";
			}
			_bEveryTwoMonth = Convert.ToBoolean(sValue);
			LoadddlMonth(_bEveryTwoMonth);

			// The year dropdown is set to the current year, which must be one of the options added
			// above.
			webBrowser1.Document.GetElementById("ddlYear").SetAttribute("value", DateTime.Now.Year.ToString());

			// Picks the two-month option holding today: month 5 has remainder 1, becomes 6, and
			// 6/2−1 gives option 2 (months 5–6); month 4 has remainder 0 and 4/2−1 gives option 1
			// (months 3–4).
			if (_bEveryTwoMonth)
			{
				Math.DivRem(DateTime.Now.Month, 2, out iCurrentMonth);
				iMonthNo = DateTime.Now.Month;
				if (iCurrentMonth == 1)
				{
					++iMonthNo;
				}
				iMonthNo = (iMonthNo / 2) - 1;
				webBrowser1.Document.GetElementById("ddlMonth").SetAttribute("value", iMonthNo.ToString());
			}
			else
			{
				// Monthly options are zero-based, so today's month 7 selects option 6.
				webBrowser1.Document.GetElementById("ddlMonth").SetAttribute("value", (DateTime.Now.Month - 1).ToString());
			}

			// Turns the selected option back into a start date: option k of two-month periods
			// starts at month 2k+1 and runs two months, e.g. option 2 starts in month 5.
			if (_bEveryTwoMonth)
			{
				iMonthNo = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value"));
				iMonthNo = (iMonthNo * 2) + 1;
				string s = iMonthNo.ToString();
				if (s.Length == 1)
				{
					s = "0" + s;
				}
				// The text is built as "01/MM/yyyy" and parsed by Convert.ToDateTime with the
				// current culture's date rules.
				_dtStart = Convert.ToDateTime("01/" + s + "/" + webBrowser1.Document.GetElementById("ddlYear").GetAttribute("value"));
				_dtEnd = _dtStart.AddMonths(2);
			}
			else
			{
				// Monthly option k starts at month k+1, padded to two digits, and the period runs
				// one month.
				iMonthNo = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value"));
				++iMonthNo;
				string s = iMonthNo.ToString();
				if (s.Length == 1)
				{
					s = "0" + s;
				}

				_dtStart = Convert.ToDateTime("01/" + s + "/" + webBrowser1.Document.GetElementById("ddlYear").GetAttribute("value"));
				_dtEnd = _dtStart.AddMonths(1);
			}

			// Room list part one: each visible sub-item with iQty > 0, all items for head office
			// or only the token's item otherwise, with room id 0 in the barcode.
			_aSIRoomsList = new ArrayList();
			sql = "SELECT iItemId, iSubItemId, sName FROM SubItems";
			if (_Token.bHeadOffice)
			{
				sql += " WHERE iQty > 0 ";
			}
			else
			{
				sql += " WHERE iQty > 0 and iItemId = " + _Token.iItemId.ToString();
			}
			// A null bHide counts as 0, so only rows with bHide null or 0 are kept.
			sql += " AND case when bHide is null then 0 else bHide end = 0";
			ds = _mdb.ds(sql);
			// The loop checks for a null DataSet and an empty first table, so a failed or empty
			// query adds nothing.
			for (i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
			{
				oSI = new EZdb.CSimpleItem(ds.Tables[0].Rows[i]["iItemId"].ToString() + "~" + ds.Tables[0].Rows[i]["iSubItemId"].ToString() + "~0", ds.Tables[0].Rows[i]["sName"].ToString());
				_aSIRoomsList.Add(oSI);
			}
			// Room list part two: each named room of visible sub-items, described as "sub-item
			// name - room name"; this query has no iQty filter.
			sql = "SELECT SI.iItemId, SI.iSubItemId, SI.sName, RN.sRoomName, RN.iRoomId FROM SubItems as SI inner join tblSIRoomsNames RN on SI.iSubItemId = RN.iSubItemId";
			if (!_Token.bHeadOffice)
			{
				sql += " WHERE SI.iItemId = " + _Token.iItemId.ToString();
			}
			else
			{
				sql += " WHERE 1=1";
			}
			sql += " AND case when SI.bHide is null then 0 else SI.bHide end = 0";
			ds = _mdb.ds(sql);
			for (i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
			{
				oSI = new EZdb.CSimpleItem(ds.Tables[0].Rows[i]["iItemId"].ToString() + "~" + ds.Tables[0].Rows[i]["iSubItemId"].ToString() + "~" + ds.Tables[0].Rows[i]["iRoomId"].ToString(), ds.Tables[0].Rows[i]["sName"].ToString() + " - " + ds.Tables[0].Rows[i]["sRoomName"].ToString());
				_aSIRoomsList.Add(oSI);
			}
			// Loads lines for the chosen period only after the room list exists, because LoadGui
			// fills room dropdowns from _aSIRoomsList.
			_lstExpenseLines.LoadFromDB(_Token.bHeadOffice, _Token.iItemId, _iHPIndex, _mdb, _dtStart, _dtEnd, _Service);
			LoadGui();
		}
		/// <summary>
		/// Single entry point for button clicks from the page and from copied row buttons; sId is
		/// "buttonName;rowIndex" and the part before ';' picks the action.
		/// </summary>
		public void bt_Click(string sId)
		{
			const string sConst = ";";
			string[] sIdAr = sId.Split(Convert.ToChar(sConst));

			HtmlElement el;
			CExpenseLine oExpenseLine, oNewOne;
			int x, iLine, i, j, iTimes;
			short iItemId;
			string sValue;
			EZResMgr.Forms.Remark oRemark;
			DateTime dt_1st, dt_2nd;
			string sXml, sPeriod, sTitle, sRptXml;
			int iMonth;
			switch (sIdAr[0])
			{
				// Asks how many times to repeat this row and stores the count on the button's
				// iTimes attribute; the copies themselves are made in btUpdate.
				case "btCopy":
					{
						string sTitleClosing = _mdb.Translate("Duplicate", _Token.eLang) + " X " + _mdb.Translate("times", _Token.eLang);
						// The prompt opens a little above and left of the mouse pointer's screen
						// position.
						Cursor = new Cursor(Cursor.Current.Handle);
						Point oPoint = Cursor.Position;
						EZMiscForms.SimpleInput oControl = new EZMiscForms.SimpleInput(_Token, _mdb, sTitleClosing + ":", oPoint.X - 5, oPoint.Y - 5);
						oControl.Name = oControl.Text = _mdb.Translate(sTitleClosing, _Token.eLang);
						if (_Token.eLang == EZCommon.eLang_t.Hebrew)
						{
							oControl.Dir = EZCommon.eDir_t.eRight;
						}
						el = webBrowser1.Document.GetElementById(sId);
						sValue = el.GetAttribute("iTimes");
						// Shows the count entered earlier for this row, if any, so it can be
						// changed.
						if (sValue != null && sValue.Length > 0)
						{
							oControl.sInput_0 = sValue;
						}
						oControl.ShowDialog(this);
						if (oControl.DialogResult != DialogResult.OK)
						{
							break;
						}
						sValue = oControl.sInput_0;
						iTimes = 0;
						// Text that is not a whole number stores 0, which btUpdate treats as no
						// copies.
						try
						{
							iTimes = Convert.ToInt32(sValue);
						}
						catch
						{
						}
						el = webBrowser1.Document.GetElementById(sId);
						el.SetAttribute("iTimes", iTimes.ToString());
						return;
					}
				// Edits the remark kept in the icon's title attribute, pushes it to the line model
				// and swaps the icon to show whether a remark exists.
				case "btRemark":
					iLine = Convert.ToInt32(sIdAr[1]);
					el = webBrowser1.Document.GetElementById(sId);
					sTitle = el.GetAttribute("Title");
					if (sTitle == null)
					{
						sTitle = "";
					}
					iItemId = _Token.iInvoiceItemId;
					oRemark = new EZResMgr.Forms.Remark(_Token, _mdb, _Token.iInvoiceItemId, EZCommon.etblTextRefType_t.Expense, sTitle);
					oRemark.Name = _mdb.Translate("Expense", _Token.eLang) + " - " + _mdb.Translate("Remark", _Token.eLang);
					oRemark.ShowDialog(this);

					if (oRemark.DialogResult != DialogResult.OK)
					{
						break;
					}
					el.SetAttribute("title", oRemark.sRemark);

					// ddl_Change on the room dropdown rereads the row, including the new title,
					// into sRemark and bRemarkChanged; an expense value of 0 or one of the values
					// checked there makes it return without doing so.
					this.ddl_Change("ddliRoomId" + ";" + sIdAr[1]);

					sValue = el.GetAttribute("src");
					if (oRemark.sRemark.Length > 0)
					{
						el.SetAttribute("src", sValue.Replace("btMore.png", "btMoreOrange.png"));
					}
					else
					{
						el.SetAttribute("src", sValue.Replace("btMoreOrange.png", "btMore.png"));
					}
					break;
				case "btCancel":
					Close();
					break;
				// Makes the pending copies, saves all lines, then shows the expense report for the
				// current period and closes the form.
				case "btUpdate":
					Cursor = Cursors.WaitCursor;
					el = webBrowser1.Document.GetElementById("btCopy" + ";" + "0");

					// Walks btCopy;0, btCopy;1, … until an id is missing; the row index matches
					// the list index because LoadGui builds rows in list order.
					i = 0;
					while (el != null)
					{
						el = webBrowser1.Document.GetElementById("btCopy" + ";" + i.ToString());

						if (el != null)
						{
							j = 0;
							try
							{
								j = Convert.ToInt32(el.GetAttribute("iTimes"));
							}
							catch
							{
							}
							// A row with iTimes = 3 and a line dated on the 15th of a month gets
							// three new lines dated the 15th of each of the next three months,
							// with iLineId 0 and all other values copied.
							if (j > 0 && i < _lstExpenseLines.lstExpenseLines.Count)
							{
								oExpenseLine = (CExpenseLine)_lstExpenseLines.lstExpenseLines[i];
								// Lines that already have child lines are not copied.
								for (x = 0; !oExpenseLine.bHasChild && x < j; x++)
								{
									oNewOne = new CExpenseLine(_mdb, _cCurrVat);
									oNewOne.Service = _Service;
									oNewOne.iLineId = 0;
									oNewOne.iHPIndex = _iHPIndex;
									oNewOne.cInputAmount = oExpenseLine.cInputAmount;
									oNewOne.cAmount = oExpenseLine.cAmount;
									oNewOne.cAmountNoVat = oExpenseLine.cAmountNoVat;
									oNewOne.cVat = oExpenseLine.cVat;
									oNewOne.dtCreated = oExpenseLine.dtCreated;
									oNewOne.dtValue = oExpenseLine.dtValue.AddMonths(x + 1);
									oNewOne.iExpenseId = oExpenseLine.iExpenseId;
									oNewOne.iItemId = oExpenseLine.iItemId;
									oNewOne.iRoomId = oExpenseLine.iRoomId;
									oNewOne.iSubItemId = oExpenseLine.iSubItemId;
									oNewOne.sRemark = oExpenseLine.sRemark;
									_lstExpenseLines.lstExpenseLines.Add(oNewOne);
								}
							}
						}
						i++;
					}
					// Replication to the web service starts only when UpdDB returns true in
					// web-service mode.
					if (_lstExpenseLines.UpdDB(_Token.iItemId) && _Token.eAppMode == EZCommon.AppMode.WebService)
					{
						EZdb.CDoRepl.ReplOnDiferentThread(_Token);
					}
					Cursor = Cursors.Default;

					dt_1st = _dtStart;
					dt_2nd = _dtEnd;
					sPeriod = "";

					sXml = "RptExpenses";
					sTitle = "דוח הוצאות";
					el = webBrowser1.Document.GetElementById("ddlMonth");	//get month 0 , 1 ....
					iMonth = Convert.ToInt32(el.GetAttribute("value"));
					// Option 6 of two-month periods and option 12 of months mean the whole year;
					// otherwise the period text names the month or month pair, e.g. two-month
					// option 2 gives Month_5 - Month_6.
					if (_bEveryTwoMonth)
					{
						if (iMonth == 6)
						{
							sPeriod = _mdb.Translate("Year", _Token.eLang);
						}
						else
						{
							sPeriod = _mdb.Translate("Month_" + (2 * iMonth + 1).ToString(), _Token.eLang) + " - " + _mdb.Translate("Month_" + (2 * iMonth + 2).ToString(), _Token.eLang);
						}
					}
					else
					{
						if (iMonth == 12)
						{
							sPeriod = _mdb.Translate("Year", _Token.eLang);
						}
						else
						{
							sPeriod = _mdb.Translate("Month_" + (iMonth + 1).ToString(), _Token.eLang);
						}
					}
					sTitle += " - " + sPeriod + " " + _dtStart.Year.ToString();

					// The report covers the same _dtStart–_dtEnd range that was loaded into the
					// grid.
					sRptXml = EZResMgr.CData.xmlInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, _Token.iItemId, _iHPIndex, sXml, sTitle, 0, dt_1st, dt_2nd, false);
					EZResMgr.frmSimpleHtml oFrm = new EZResMgr.frmSimpleHtml(_Token);
					oFrm.sTitle = _mdb.Translate(sXml, _Token.eLang);
					oFrm.sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sXml + ".xsl");
					oFrm.sXML = sRptXml;
					oFrm.LoadHtml(0, 0, _mdb);
					oFrm.ShowDialog(this);
					Close();
					break;
				// Deletes a saved line after confirmation, saves, replicates in web-service mode
				// and reloads the grid.
				case "btDel":
					iLine = Convert.ToInt32(sIdAr[1]);
					// The line id and item id live as attributes on the row's expense dropdown;
					// unreadable values give 0 and the token's item id.
					el = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + iLine.ToString());
					try
					{
						x = Convert.ToInt32(el.GetAttribute("iLineId"));
					}
					catch
					{
						x = 0;
					}
					try
					{
						iItemId = Convert.ToInt16(el.GetAttribute("iItemId"));
					}
					catch
					{
						iItemId = _Token.iItemId;
					}
					// Rows not yet saved carry a negative iLineId from InsertNewRow, so only lines
					// with a positive id reach the delete path.
					if (x > 0 && iItemId > 0)
					{
						oExpenseLine = _lstExpenseLines.GetExpenseLineBy_iLineId(_Token, iItemId, x);
						bool bDeleteChild = false;
						// A line with a parent line asks a first question with message 406 before
						// the usual delete confirmation with message 98.
						if (oExpenseLine.iParentLineId > 0)
						{
							if (EZMiscForms.CMsg.Show(_Token, _mdb.Msg(406, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
							{
								bDeleteChild = true;
							}
						}
						if ((oExpenseLine.iParentLineId == 0 || bDeleteChild) && EZMiscForms.CMsg.Show(_Token, _mdb.Msg(98, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
						{
							oExpenseLine.Delete();
							// Child lines are cleared from the line's own list before the line is
							// removed from the form's list.
							if (oExpenseLine._lstChilds != null)
							{
								oExpenseLine._lstChilds.lstExpenseLines.Clear();
							}
							_lstExpenseLines.lstExpenseLines.Remove(oExpenseLine);
							_lstExpenseLines.UpdDB(_Token.iItemId);
							if (_Token.eAppMode == EZCommon.AppMode.WebService)
							{
								EZdb.CDoRepl.ReplOnDiferentThread(_Token);
							}
							_lstExpenseLines.LoadFromDB(_Token.bHeadOffice, _Token.iItemId, _iHPIndex, _mdb, _dtStart, _dtEnd, _Service);
							LoadGui();
						}
					}
					break;
				// Saves pending edits first, then opens the expense-types editor; on OK both types
				// and lines are reloaded so dropdowns show the new types.
				case "btExpensesTypes":

					Cursor = Cursors.WaitCursor;
					_lstExpenseLines.UpdDB(_Token.iItemId);
					Cursor = Cursors.Default;

					GarveZo.Forms.ExpensesTypes oExpensesTypes = new GarveZo.Forms.ExpensesTypes(_Token, _mdb);
					oExpensesTypes.ShowDialog(this);
					if (oExpensesTypes.DialogResult != DialogResult.OK)
					{
						break;
					}
					_lstExpenseTypeList = new EZdb.CExpenseTypeList(_Token.iInvoiceItemId);
					_lstExpenseTypeList.LoadFromDB(_mdb, true);
					_lstExpenseLines.LoadFromDB(_Token.bHeadOffice, _Token.iItemId, _iHPIndex, _mdb, _dtStart, _dtEnd, _Service);
					LoadGui();
					break;
				// Looks a room up with a search list and puts the chosen barcode into this row's
				// room dropdown.
				case "btFindiRoomId":
					iLine = Convert.ToInt32(sIdAr[1]);
					EZMiscForms.frmList frmList = new EZMiscForms.frmList(_Token, _mdb);
					frmList.Title = _mdb.Translate("Find", _Token.eLang) + " " + _mdb.Translate("Room", _Token.eLang);
					frmList.sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
					string sSQL = _mdb.SQLQuery("ClientList_Like");
					sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
					// The named SQL text holds several queries separated by '~'; the ninth one is
					// the list query used here.
					string s = sSQL.Split(Convert.ToChar("~"))[8];
					s = s.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
					string sFirstWord = "";
					string sFindWord = "";
					frmList.sSQL = s;
					frmList.iMinFindStringLengthAllow = 1;
					frmList.sFindWord = sFirstWord.Replace("'", "''");
					frmList.ShowDialog(this);
					if (frmList.DialogResult == DialogResult.OK)
					{
						try
						{
							// The list returns '^'-separated ids, changed to '~' to match the room
							// barcode format.
							sFindWord = frmList.sRetVal.Replace("^", "~");
						}
						catch
						{
							sFindWord = "0";
						}
						if (sFindWord.Length > 0)
						{
							el = webBrowser1.Document.GetElementById("ddliRoomId" + ";" + iLine.ToString());
							// A room dropdown that has not been filled yet gets the full room list
							// first, so the chosen barcode has an option to select.
							if (el.GetAttribute("NeedFill") == "NeedFill")
							{
								Cursor = new Cursor(Cursor.Current.Handle);
								Point oPoint = Cursor.Position;
								EZMiscForms.Loading oLoading = new EZMiscForms.Loading(_Token, _mdb, oPoint.X - 5, oPoint.Y - 5);
								oLoading.Show();
								System.Threading.Thread.Sleep(500);
								try
								{
									sValue = el.GetAttribute("value");
									Load_ddliRoomId(el, "0");
									el.SetAttribute("value", sValue);
								}
								catch
								{
								}
								finally
								{
									oLoading.Close();
									oLoading.Dispose();
								}
							}
							el.SetAttribute("value", sFindWord);
							// Runs the normal change path so the line model takes the new room.
							this.ddl_Change(el.Id);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Called when an amount or date box loses focus or gets Enter; sId is "boxName;rowIndex"
		/// and the row's line is found by the iLineId and iItemId stored on that row's expense
		/// dropdown.
		/// </summary>
		public void On_Blur(string sId)
		{
			const string sConst = ";";
			CExpenseLine oExpenseLine;
			string[] sIdAr = sId.Split(Convert.ToChar(sConst));
			int iLine = Convert.ToInt32(sIdAr[1]);
			HtmlElement el = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + iLine.ToString());
			int iLineId;
			try
			{
				iLineId = Convert.ToInt32(el.GetAttribute("iLineId"));
			}
			catch
			{
				iLineId = 0;
			}
			decimal c;
			short iItemId;
			try
			{
				iItemId = Convert.ToInt16(el.GetAttribute("iItemId"));
			}
			catch
			{
				iItemId = _Token.iItemId;
			}
			DateTime dt;
			switch (sIdAr[0])
			{
				// Reads the amount into the line, refreshes the derived amount columns, takes the
				// room, then runs the date branch for the same row.
				case "tbcInputAmount":

					oExpenseLine = _lstExpenseLines.GetExpenseLineBy_iLineId(_Token, iItemId, iLineId);
					if (oExpenseLine == null)	//if new
					{
						oExpenseLine = new CExpenseLine(_mdb, _cCurrVat);
						oExpenseLine.Service = _Service;
						oExpenseLine.iLineId = iLineId;
						oExpenseLine.iHPIndex = _iHPIndex;

						el = webBrowser1.Document.GetElementById("ddliExpenseId" + sConst + iLine.ToString());
						// The expense dropdown value is stored as its absolute value.
						oExpenseLine.iExpenseId = Convert.ToInt16(Math.Abs(Convert.ToInt32(el.GetAttribute("value"))));
						_lstExpenseLines.lstExpenseLines.Add(oExpenseLine);
					}
					else
					{
						oExpenseLine.iHPIndex = _iHPIndex; //fix bug wrong iHPIndex
					}

					// Only top-level lines take edits; for a line with a parent the box is reset
					// to the stored amount.
					if (oExpenseLine.iParentLineId == 0)
					{
						el = webBrowser1.Document.GetElementById("tbcInputAmount" + sConst + iLine.ToString());
						// Text that is not a number gives 0.
						try
						{
							c = Convert.ToDecimal(el.GetAttribute("value"));
						}
						catch
						{
							c = 0;
						}
						oExpenseLine.cInputAmount = c;

						// Derived columns are refreshed only once an expense type is chosen; an
						// amount of 0 shows them empty.
						if (Math.Abs(oExpenseLine.iExpenseId) > 0)
						{
							el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cInputAmount.ToString("N2") : "");
							el = webBrowser1.Document.GetElementById("tbcAmountNoVat" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cAmountNoVat.ToString("N2") : "");
							el = webBrowser1.Document.GetElementById("tbcVat" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cVat.ToString("N2") : "");

							el = webBrowser1.Document.GetElementById("tbcAmount" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cAmount.ToString("N2") : "");
						}
						string sValue = "";
						el = webBrowser1.Document.GetElementById("ddliRoomId" + sConst + iLine.ToString());
						try
						{
							sValue = el.GetAttribute("value");
						}
						catch
						{
							sValue = "0";
						}
						// Room value "0" means no room: the item falls back to the invoice item id
						// when unset, and sub-item and room become 0.
						if (sValue == "0")
						{
							if (oExpenseLine.iItemId == 0)
							{
								oExpenseLine.iItemId = _Token.iInvoiceItemId;

							}
							oExpenseLine.iSubItemId = 0;
							oExpenseLine.iRoomId = 0;
						}
						else
						{
							// A barcode "item~subItem~room" is split into the three ids; a
							// malformed one keeps the item id already parsed and zeroes sub-item
							// and room.
							string[] ar = sValue.Split(Convert.ToChar("~"));
							try
							{
								oExpenseLine.iItemId = Convert.ToInt16(ar[0]);
								oExpenseLine.iSubItemId = Convert.ToInt32(ar[1]);
								oExpenseLine.iRoomId = Convert.ToInt16(ar[2]);
							}
							catch
							{
								oExpenseLine.iSubItemId = oExpenseLine.iRoomId = 0;
							}
						}
						el = webBrowser1.Document.GetElementById("tbdtValue" + sConst + iLine.ToString());
						// Running the date branch here also stores the row's date and updates the
						// totals.
						On_Blur(el.Id);
					}
					else
					{
						el = webBrowser1.Document.GetElementById("tbcInputAmount" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.cInputAmount.ToString("N2"));
					}
					break;
				// Stores the row's date, unreadable text giving today, creating the line if the
				// row has none yet.
				case "tbdtValue":
					oExpenseLine = _lstExpenseLines.GetExpenseLineBy_iLineId(_Token, iItemId, iLineId);
					if (oExpenseLine == null)
					{
						oExpenseLine = new CExpenseLine(_mdb, _cCurrVat);
						oExpenseLine.Service = _Service;
						oExpenseLine.iLineId = iLineId;
						_lstExpenseLines.lstExpenseLines.Add(oExpenseLine);
					}
					el = webBrowser1.Document.GetElementById("tbdtValue" + sConst + iLine.ToString());
					try
					{
						dt = Convert.ToDateTime(el.GetAttribute("value"));

					}
					catch
					{
						dt = DateTime.Now;
					}
					oExpenseLine.dtValue = dt;

					// For a saved line without children that is top-level or its own parent,
					// dtCreated follows dtValue when their months differ: created in March and
					// moved to April sets dtCreated to the new April date. Only the month number
					// is compared.
					if (oExpenseLine.iLineId > 0 && !oExpenseLine.bHasChild)
					{
						if (oExpenseLine.iParentLineId == 0 || oExpenseLine.iParentLineId == oExpenseLine.iLineId)
						{
							if (oExpenseLine.dtCreated.Month != oExpenseLine.dtValue.Month)
							{
								oExpenseLine.dtCreated = oExpenseLine.dtValue;
							}
						}
					}
					// Amount columns are refreshed only when the line has an expense type and a
					// non-zero amount.
					if (Math.Abs(oExpenseLine.iExpenseId) > 0 && oExpenseLine.cInputAmount != 0)
					{
						el = webBrowser1.Document.GetElementById("tbcInputAmount" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cInputAmount.ToString("N2") : "");
						el = webBrowser1.Document.GetElementById("tbcAmountNoVat" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cAmountNoVat.ToString("N2") : "");
						el = webBrowser1.Document.GetElementById("tbcVat" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cVat.ToString("N2") : "");
						el = webBrowser1.Document.GetElementById("tbcAmount" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.cInputAmount != 0 ? oExpenseLine.cAmount.ToString("N2") : "");
					}
					SetGuiTotals();
					break;
			}
		}
		/// <summary>
		/// Called when a box gets focus; the part of the element's name before ';' is passed to
		/// InputLang, and any failure there is ignored.
		/// </summary>
		public void On_Activate(string sId, string sName)
		{
			string[] sNameAr = sName.Split(Convert.ToChar(";"));
			try
			{
				EZMisc.CMisc.InputLang(sNameAr[0]);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Saves geometry as "Width,Height,Left,Top", the format frmExpenses_Load reads back.
		/// </summary>
		private void frmExpenses_ResizeEnd(object sender, EventArgs e)
		{
			_mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
		}
		/// <summary>
		/// Draws one grid row per line in list order, then one empty row for a new entry, and
		/// refreshes the totals.
		/// </summary>
		private void LoadGui()
		{
			Cursor = Cursors.WaitCursor;
			int i;
			HtmlElement el;
			CExpenseLine oLine;
			for (i = 0; i < _lstExpenseLines.lstExpenseLines.Count; i++)
			{
				oLine = (CExpenseLine)_lstExpenseLines.lstExpenseLines[i];
				InsertNewRow(i);
				el = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + i.ToString());
				// Adds only the line's own expense type, so the dropdown keeps NeedFill and gets
				// the full list on its first click.
				Load_ddlExtraId(el, oLine.iExpenseId);
				el.SetAttribute("value", oLine.iExpenseId.ToString());
				// iLineId and iItemId on this dropdown identify the row's line for every later
				// handler; name keeps the last value so a click can tell whether it changed.
				el.SetAttribute("iLineId", oLine.iLineId.ToString());
				el.SetAttribute("iItemId", oLine.iItemId.ToString());
				el.SetAttribute("name", oLine.iExpenseId.ToString());
				// Lines with children cannot change their expense type.
				if (oLine.bHasChild)
				{
					el.SetAttribute("disabled", "disabled");
				}

				el = webBrowser1.Document.GetElementById("ddliRoomId" + ";" + i.ToString());
				el.SetAttribute("iItemId", oLine.iItemId.ToString());
				string sBarCode = "0";
				if (oLine.iSubItemId == 0)
				{
					sBarCode = "0";
				}
				else
				{
					sBarCode = oLine.iItemId.ToString() + "~" + oLine.iSubItemId.ToString() + "~" + oLine.iRoomId.ToString();
				}
				// A room dropdown gets the line's barcode option only when the line has a sub-item
				// or room; otherwise it keeps the "general" option added by InsertNewRow.
				if (oLine.iRoomId > 0 || oLine.iSubItemId > 0)
				{
					Load_ddliRoomId(el, sBarCode);
				}
				if (oLine.iSubItemId == 0)
				{
					el.SetAttribute("value", "0");
				}
				else
				{
					el.SetAttribute("value", oLine.iItemId.ToString() + "~" + oLine.iSubItemId.ToString() + "~" + oLine.iRoomId.ToString());
				}

				el = webBrowser1.Document.GetElementById("tbdtValue" + ";" + i.ToString());
				el.SetAttribute("value", oLine.dtValue.ToShortDateString());

				el = webBrowser1.Document.GetElementById("tbcInputAmount" + ";" + i.ToString());
				el.SetAttribute("value", oLine.cInputAmount.ToString("N2"));
				el = webBrowser1.Document.GetElementById("tbcAmountNoVat" + ";" + i.ToString());
				el.SetAttribute("value", oLine.cAmountNoVat.ToString("N2"));
				el = webBrowser1.Document.GetElementById("tbcVat" + ";" + i.ToString());
				el.SetAttribute("value", oLine.cVat.ToString("N2"));
				el = webBrowser1.Document.GetElementById("tbcAmount" + ";" + i.ToString());
				el.SetAttribute("value", oLine.cAmount.ToString("N2"));
				el = webBrowser1.Document.GetElementById("btRemark" + ";" + i.ToString());
				el.SetAttribute("Title", oLine.sRemark == null ? "" : oLine.sRemark);
				// PrevValue keeps the loaded remark so ddl_Change can set bRemarkChanged by
				// comparing it with the current title.
				el.SetAttribute("PrevValue", el.GetAttribute("title"));
				if (oLine.sRemark != null && oLine.sRemark.Length > 0)
				{
					string s = el.GetAttribute("src");
					el.SetAttribute("src", s.Replace("btMore.png", "btMoreOrange.png"));
				}
			}
			// The trailing row's index equals the line count and gets full dropdowns with value 0,
			// so typing there adds a new line.
			InsertNewRow(_lstExpenseLines.lstExpenseLines.Count);
			el = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + _lstExpenseLines.lstExpenseLines.Count.ToString());
			Load_ddlExtraId(el, 0);
			el = webBrowser1.Document.GetElementById("ddliRoomId" + ";" + _lstExpenseLines.lstExpenseLines.Count.ToString());
			this.Load_ddliRoomId(el, "0");
			SetGuiTotals();
			Cursor = Cursors.Default;
		}
		/// <summary>
		/// Makes grid row i by calling the page's InsertRow script, then for i &gt; 0 creates each
		/// cell's control by copying class, style and other attributes from row 0 and attaching the
		/// C# handlers; row 0 reuses its existing controls and clears their values.
		/// </summary>
		public void InsertNewRow(int i)
		{
			HtmlElement eNew, eMasterParent, eTemp;
			webBrowser1.Document.InvokeScript("InsertRow", new string[] { i.ToString() });

			if (i > 0)
			{
				HtmlElement MyRow = webBrowser1.Document.GetElementById("trLine;" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("trLine;0");
				MyRow.SetAttribute("bordercolor", eTemp.GetAttribute("bordercolor"));
				MyRow.Style = eTemp.Style;
				MyRow.SetAttribute("style", eTemp.GetAttribute("style"));
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdddliExpenseId" + ";" + i.ToString());
			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("SELECT");
				eNew.SetAttribute("id", "ddliExpenseId" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				eNew = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + "0");
			}
			// Each row starts with a unique negative placeholder id, −(i+1), e.g. row 0 gets −1
			// and row 3 gets −4; a line created for that row takes this id, and LoadGui replaces
			// it with the stored id for saved lines.
			eNew.SetAttribute("iLineId", (-1 * i - 1).ToString());

				webBrowser1.Document.InvokeScript("AddOption", new string[] { eNew.Id.ToString(), "בחר הוצאה", "0" });
			
				eNew.SetAttribute("value", "0");
				eNew.SetAttribute("name", "0");
				// NeedFill marks a dropdown whose full option list has not been added yet;
				// eNew_ddlClick fills it on first click.
				eNew.SetAttribute("NeedFill", "NeedFill");
				// Dropdowns have no change event attached; change detection happens on click.
				eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);
			eMasterParent = webBrowser1.Document.GetElementById("tdbtRemark" + ";" + i.ToString());

			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("IMG");
				eNew.SetAttribute("id", "btRemark" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("btRemark" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				string s = eTemp.GetAttribute("src");
				// New remark icons always start plain, even if row 0 shows the orange icon.
				eNew.SetAttribute("src", s.Replace("btMoreOrange.png", "btMore.png"));
				eNew.Click += new HtmlElementEventHandler(eNew_Click);
				eMasterParent.AppendChild(eNew);
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdddliRoomId" + ";" + i.ToString());
			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("SELECT");
				eNew.SetAttribute("id", "ddliRoomId" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("ddliRoomId" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				eNew = webBrowser1.Document.GetElementById("ddliRoomId" + ";" + "0");
			}
			webBrowser1.Document.InvokeScript("AddOption", new string[] { eNew.Id.ToString(), _Token.Dictionary.Translate("general"), "0" });
			eNew.SetAttribute("NeedFill", "NeedFill");
			eNew.SetAttribute("value", "0");
			eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);

			eMasterParent = webBrowser1.Document.GetElementById("tdbtFindiRoomId" + ";" + i.ToString());
			if (i > 0 && eMasterParent != null)
			{
				eTemp = webBrowser1.Document.GetElementById("tdbtFindiRoomId" + ";" + "0");
				eMasterParent.SetAttribute("align", eTemp.GetAttribute("align"));
				eNew = webBrowser1.Document.CreateElement("IMG");
				eNew.SetAttribute("id", "btFindiRoomId" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("btFindiRoomId" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("src", eTemp.GetAttribute("src"));
				eNew.SetAttribute("width", eTemp.GetAttribute("width"));
				eNew.SetAttribute("height", eTemp.GetAttribute("height"));
				eNew.SetAttribute("border", eTemp.GetAttribute("border"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.Click += new HtmlElementEventHandler(eNew_Click);
				eMasterParent.AppendChild(eNew);
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdtbdtValue" + ";" + i.ToString());
			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("INPUT");
				eNew.SetAttribute("type", "text");
				eNew.SetAttribute("id", "tbdtValue" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("tbdtValue" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("size", eTemp.GetAttribute("size"));
				eNew.SetAttribute("maxlength", eTemp.GetAttribute("maxlength"));
				eNew.SetAttribute("name", eTemp.GetAttribute("name"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				// New date boxes use row 0's style with white swapped for a grey background.
				eNew.Style = eTemp.Style.Replace("white", "#EFEDEA");
				eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
				eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
				eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				webBrowser1.Document.GetElementById("tbdtValue" + ";0").SetAttribute("value", "");
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdtbcInputAmount" + ";" + i.ToString());
			// Amount cells are set to left-to-right so numbers read normally on the right-to-left
			// form.
			eMasterParent.SetAttribute("dir", "ltr");
			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("INPUT");
				eNew.SetAttribute("type", "text");
				eNew.SetAttribute("id", "tbcInputAmount" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("tbcInputAmount" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("size", eTemp.GetAttribute("size"));
				eNew.SetAttribute("maxlength", eTemp.GetAttribute("maxlength"));
				eNew.SetAttribute("name", eTemp.GetAttribute("name"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.SetAttribute("dir", eTemp.GetAttribute("dir"));
				eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
				eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
				eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				webBrowser1.Document.GetElementById("tbcInputAmount" + ";0").SetAttribute("value", "");
			}


			eMasterParent = webBrowser1.Document.GetElementById("tdtbcAmountNoVat" + ";" + i.ToString());
			eMasterParent.SetAttribute("dir", "ltr");
			if (i > 0)
			{
				eNew = webBrowser1.Document.CreateElement("INPUT");
				eNew.SetAttribute("type", "text");
				eNew.SetAttribute("id", "tbcAmountNoVat" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("tbcAmountNoVat" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("size", eTemp.GetAttribute("size"));
				eNew.SetAttribute("maxlength", eTemp.GetAttribute("maxlength"));
				eNew.SetAttribute("name", eTemp.GetAttribute("name"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.SetAttribute("disabled", eTemp.GetAttribute("disabled"));
				eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
				eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
				eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				webBrowser1.Document.GetElementById("tbcAmountNoVat" + ";0").SetAttribute("value", "");
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdtbcAmount" + ";" + i.ToString());
			eMasterParent.SetAttribute("dir", "ltr");
			if (i > 0 && eMasterParent != null)
			{
				eNew = webBrowser1.Document.CreateElement("INPUT");
				eNew.SetAttribute("type", "text");
				eNew.SetAttribute("id", "tbcAmount" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("tbcAmount" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("size", eTemp.GetAttribute("size"));
				eNew.SetAttribute("maxlength", eTemp.GetAttribute("maxlength"));
				eNew.SetAttribute("name", eTemp.GetAttribute("name"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.SetAttribute("disabled", eTemp.GetAttribute("disabled"));
				eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
				eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
				eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				webBrowser1.Document.GetElementById("tbcAmount" + ";0").SetAttribute("value", "");
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdtbcVat" + ";" + i.ToString());
			eMasterParent.SetAttribute("dir", "ltr");
			if (i > 0 && eMasterParent != null)
			{
				eNew = webBrowser1.Document.CreateElement("INPUT");
				eNew.SetAttribute("type", "text");
				eNew.SetAttribute("id", "tbcVat" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("tbcVat" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("size", eTemp.GetAttribute("size"));
				eNew.SetAttribute("maxlength", eTemp.GetAttribute("maxlength"));
				eNew.SetAttribute("name", eTemp.GetAttribute("name"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.SetAttribute("disabled", eTemp.GetAttribute("disabled"));
				eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);
				eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
				eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);
				eMasterParent.AppendChild(eNew);
			}
			else
			{
				webBrowser1.Document.GetElementById("tbcVat" + ";0").SetAttribute("value", "");
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdbtUpd" + ";" + i.ToString());
			if (i > 0 && eMasterParent != null)
			{
				eTemp = webBrowser1.Document.GetElementById("tdbtUpd" + ";" + "0");
				eMasterParent.SetAttribute("align", eTemp.GetAttribute("align"));
				eNew = webBrowser1.Document.CreateElement("IMG");
				eNew.SetAttribute("id", "btUpd" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("btUpd" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				eNew.Style = eTemp.Style;
				eNew.SetAttribute("style", eTemp.GetAttribute("style"));
				eNew.SetAttribute("src", eTemp.GetAttribute("src"));
				eNew.SetAttribute("width", eTemp.GetAttribute("width"));
				eNew.SetAttribute("height", eTemp.GetAttribute("height"));
				eNew.SetAttribute("border", eTemp.GetAttribute("border"));
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.Click += new HtmlElementEventHandler(eNew_Click);
				eMasterParent.AppendChild(eNew);
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdbtDel" + ";" + i.ToString());
			if (i > 0 && eMasterParent != null)
			{
				eTemp = webBrowser1.Document.GetElementById("tdbtDel" + ";" + "0");
				eMasterParent.SetAttribute("align", eTemp.GetAttribute("align"));
				eNew = webBrowser1.Document.CreateElement("IMG");
				eNew.SetAttribute("id", "btDel" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("btDel" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));

				// The delete icon gets a fixed inline style instead of copying row 0's style.
				eNew.Style = "cursor: hand;" + "width:21px;height:18px;" + "margin:1px";
				string s = eTemp.GetAttribute("src");
				eNew.SetAttribute("src", s);
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.Click += new HtmlElementEventHandler(eNew_Click);
				eMasterParent.AppendChild(eNew);
			}

			eMasterParent = webBrowser1.Document.GetElementById("tdbtCopy" + ";" + i.ToString());
			if (i > 0 && eMasterParent != null)
			{
				eTemp = webBrowser1.Document.GetElementById("tdbtCopy" + ";" + "0");
				eMasterParent.SetAttribute("align", eTemp.GetAttribute("align"));
				eNew = webBrowser1.Document.CreateElement("IMG");
				eNew.SetAttribute("id", "btCopy" + ";" + i.ToString());
				eTemp = webBrowser1.Document.GetElementById("btCopy" + ";" + "0");
				eNew.SetAttribute("className", eTemp.GetAttribute("className"));
				string s = eTemp.GetAttribute("src");
				eNew.SetAttribute("src", s);
				eNew.SetAttribute("title", eTemp.GetAttribute("title"));
				eNew.Click += new HtmlElementEventHandler(eNew_Click);
				eMasterParent.AppendChild(eNew);
			}
		}
		/// <summary>
		/// With 0, adds a placeholder and every type whose description is longer than one
		/// character, then clears NeedFill; with a type id, adds only that type and leaves NeedFill
		/// as it was.
		/// </summary>
		private void Load_ddlExtraId(HtmlElement el, int a_iValue)
		{
			if (a_iValue == 0)
			{
				webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(), _Token.Dictionary.Translate("select") + " " + _Token.Dictionary.Translate("expense"), "0" });
			}
			for (int i = 0; i < _lstExpenseTypeList.lstExpenses.Count; i++)
			{
				string sDesc = ((EZdb.CExpenseType)_lstExpenseTypeList.lstExpenses[i]).sDesc;
				if (sDesc.Length > 1)
				{
					short iExpenseId = ((EZdb.CExpenseType)_lstExpenseTypeList.lstExpenses[i]).iExpenseId;
					// Types with a one-character or empty description are never offered.
					if ((a_iValue > 0 && a_iValue == iExpenseId) || a_iValue == 0)
					{
						webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(), sDesc, iExpenseId.ToString() });
					}
				}
			}
			el.SetAttribute("value", a_iValue.ToString());
			if (a_iValue == 0)
			{
				el.SetAttribute("NeedFill", "");
			}
		}
		/// <summary>
		/// With "0", adds "general" and every room, then clears NeedFill; with a barcode, adds only
		/// the room with that exact barcode.
		/// </summary>
		private void Load_ddliRoomId(HtmlElement el, string sBarcode)
		{
			short iSelectedItemId = 0;
			try
			{
				iSelectedItemId = Convert.ToInt16(el.GetAttribute("iItemId"));
			}
			catch
			{
			}
			if (sBarcode == "0")
			{
				webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(), _Token.Dictionary.Translate("general"), "0" });
			}
			for (int i = 0; i < _aSIRoomsList.Count; i++)
			{
				if (sBarcode != "0" && sBarcode == ((EZdb.CSimpleItem)_aSIRoomsList[i]).sBarcode || sBarcode == "0")
				{
					// Non-head-office users only see rooms whose barcode contains the dropdown's
					// iItemId text, unless that id is 0.
					if (iSelectedItemId == 0 || _Token.bHeadOffice || ((EZdb.CSimpleItem)_aSIRoomsList[i]).sBarcode.IndexOf(iSelectedItemId.ToString()) > -1)
					{
						webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(), ((EZdb.CSimpleItem)_aSIRoomsList[i]).sDesc, ((EZdb.CSimpleItem)_aSIRoomsList[i]).sBarcode });
					}
				}
			}
			el.SetAttribute("value", sBarcode);
			if (sBarcode == "0")
			{
				el.SetAttribute("NeedFill", "");
			}
		}
		/// <summary>
		/// First click on an unfilled dropdown adds its full list while keeping the chosen value;
		/// later clicks pass changes to ddl_Change.
		/// </summary>
		private void eNew_ddlClick(object sender, HtmlElementEventArgs e)
		{
			if (((HtmlElement)sender).Id.IndexOf("ddliExpenseId") > -1)
			{
				HtmlElement hDDL = (HtmlElement)sender;
				if (hDDL.GetAttribute("NeedFill") == "NeedFill")
				{
					Cursor = new Cursor(Cursor.Current.Handle);
					Point oPoint = Cursor.Position;
					EZMiscForms.Loading oLoading = new EZMiscForms.Loading(_Token, _mdb, oPoint.X - 5, oPoint.Y - 5);
					oLoading.Show();
					// Shows a loading window next to the pointer for at least half a second while
					// the list is added.
					System.Threading.Thread.Sleep(500);
					try
					{
						int iValue = Convert.ToInt32(hDDL.GetAttribute("value"));
						Load_ddlExtraId(hDDL, 0);
						hDDL.SetAttribute("value", iValue.ToString());
					}
					catch
					{
					}
					finally
					{
						oLoading.Close();
						oLoading.Dispose();
					}
				}
				else
				{
					// An expense dropdown runs ddl_Change only when its value differs from the
					// name attribute, which is then updated to the new value.
					if (hDDL.GetAttribute("value") != hDDL.GetAttribute("name"))
					{
						this.ddl_Change(hDDL.Id);
						hDDL.SetAttribute("name", hDDL.GetAttribute("value"));
					}
				}
			}
			else if (((HtmlElement)sender).Id.IndexOf("ddliRoomId") > -1)
			{
				HtmlElement hDDL = (HtmlElement)sender;
				if (hDDL.GetAttribute("NeedFill") == "NeedFill")
				{
					Cursor = new Cursor(Cursor.Current.Handle);
					Point oPoint = Cursor.Position;
					EZMiscForms.Loading oLoading = new EZMiscForms.Loading(_Token, _mdb, oPoint.X - 5, oPoint.Y - 5);
					oLoading.Show();
					System.Threading.Thread.Sleep(500);
					try
					{
						string sValue = hDDL.GetAttribute("value");
						Load_ddliRoomId(hDDL, "0");
						hDDL.SetAttribute("value", sValue);
					}
					catch
					{
					}
					finally
					{
						oLoading.Close();
						oLoading.Dispose();
					}
				}
				else
				{
					// Every later click on a room dropdown runs ddl_Change, whether or not the
					// value changed.
					this.ddl_Change(hDDL.Id);
				}
			}
			else
			{
				this.ddl_Change(((HtmlElement)sender).Id);
			}
		}
		private void eNew_Click(object sender, HtmlElementEventArgs e)
		{
			bt_Click(((HtmlElement)sender).Id);
		}
		private void eNew_GotFocus(object sender, HtmlElementEventArgs e)
		{
			On_Activate(((HtmlElement)sender).Id, ((HtmlElement)sender).Name);
		}
		private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
		{
			On_Blur(((HtmlElement)sender).Id);
		}
		/// <summary>
		/// Amount boxes accept digits, a single '.', '-' and Enter; any other key is cancelled.
		/// Enter in an amount or date box runs On_Blur right away.
		/// </summary>
		private void eNew_KeyPress(object sender, HtmlElementEventArgs e)
		{
			const string sConst = ";";
			string[] sIdAr = ((HtmlElement)sender).Id.Split(Convert.ToChar(sConst));
			if (sIdAr[0].IndexOf("tbc") >= 0)
			{
				string sValue = ((HtmlElement)sender).GetAttribute("value");
				if ((e.KeyPressedCode >= 48 && e.KeyPressedCode <= 57) || (e.KeyPressedCode == 46 && sValue.IndexOf(".") == -1) || e.KeyPressedCode == 13 || e.KeyPressedCode == 45)
				{
				}
				else
				{
					e.ReturnValue = false;
				}
				if (e.KeyPressedCode == 13)
				{
					this.On_Blur(((HtmlElement)sender).Id);
				}
			}
			else if (sIdAr[0].IndexOf("tbdt") >= 0)
			{
				if (e.KeyPressedCode == 13)
				{
					this.On_Blur(((HtmlElement)sender).Id);
				}
			}
		}

		/// <summary>
		/// Handles dropdown changes: the period dropdowns reload the grid for the new range, and
		/// row dropdowns copy the row's controls into its line.
		/// </summary>
		public void ddl_Change(string sId)
		{
			const string sConst = ";";
			string[] sIdAr = sId.Split(Convert.ToChar(sConst));
			int iLine = 0;
			HtmlElement el;
			int iLineId;
			switch (sIdAr[0])
			{
				case "ddlMonth":
				case "ddlYear":
					// The last option means the whole year of the chosen year dropdown: two-month
					// option 6 or month option 12.
					if (_bEveryTwoMonth && webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value") == "6" || !_bEveryTwoMonth && webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value") == "12")
					{
						_dtStart = Convert.ToDateTime("01/01/" + webBrowser1.Document.GetElementById("ddlYear").GetAttribute("value"));
						_dtEnd = _dtStart.AddYears(1);
					}
					else if (_bEveryTwoMonth)
					{
						int iMonthNo = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value"));
						iMonthNo = (iMonthNo * 2) + 1;
						string s = iMonthNo.ToString();
						if (s.Length == 1)
						{
							s = "0" + s;
						}
						_dtStart = Convert.ToDateTime("01/" + s + "/" + webBrowser1.Document.GetElementById("ddlYear").GetAttribute("value"));
						_dtEnd = _dtStart.AddMonths(2);
					}
					else
					{
						// Monthly option k starts at month k+1, e.g. option 0 gives "01/1/yyyy",
						// and the period runs one month.
						int iMonthNo = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlMonth").GetAttribute("value")) + 1;

						_dtStart = Convert.ToDateTime("01/" + iMonthNo.ToString() + "/" + webBrowser1.Document.GetElementById("ddlYear").GetAttribute("value"));
						_dtEnd = _dtStart.AddMonths(1);
					}
					_lstExpenseLines.LoadFromDB(_Token.bHeadOffice, _Token.iItemId, _iHPIndex, _mdb, _dtStart, _dtEnd, _Service);
					LoadGui();
					break;
				case "ddliRoomId":
				case "ddliExpenseId":
					iLine = Convert.ToInt32(sIdAr[1]);
					el = webBrowser1.Document.GetElementById("ddliExpenseId" + ";" + iLine.ToString());
					// Row updates stop here while the row's expense dropdown holds 0, 31000 or
					// 32000.
					if (el.GetAttribute("value") == "0" || el.GetAttribute("value") == "31000" || el.GetAttribute("value") == "32000")
					{
						return;
					}
					try
					{
						// Both the room and expense branches read the line's ids from the expense
						// dropdown, since only that control carries them.
						iLineId = Convert.ToInt32(el.GetAttribute("iLineId"));
					}
					catch
					{
						iLineId = 0;
					}
					short iItemId;
					try
					{
						iItemId = Convert.ToInt16(el.GetAttribute("iItemId"));
					}
					catch
					{
						iItemId = _Token.iItemId;
					}


					CExpenseLine oExpenseLine = _lstExpenseLines.GetExpenseLineBy_iLineId(_Token, iItemId, iLineId);
					if (oExpenseLine == null)
					{
						oExpenseLine = new CExpenseLine(_mdb, _cCurrVat);
						oExpenseLine.Service = _Service;
						oExpenseLine.iLineId = iLineId;
						_lstExpenseLines.lstExpenseLines.Add(oExpenseLine);
					}
					
					// Only top-level lines take the row's values; for a line with a parent, the
					// dropdown is reset to the stored type.
					if (oExpenseLine.iParentLineId == 0)
					{
						oExpenseLine.iExpenseId = Convert.ToInt16(el.GetAttribute("value"));
						if (oExpenseLine.cInputAmount != 0)
						{
							el = webBrowser1.Document.GetElementById("tbcAmountNoVat" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cAmountNoVat.ToString("N2"));
							el = webBrowser1.Document.GetElementById("tbcVat" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cVat.ToString("N2"));
							el = webBrowser1.Document.GetElementById("tbcAmount" + sConst + iLine.ToString());
							el.SetAttribute("value", oExpenseLine.cAmount.ToString("N2"));
						}
						el = webBrowser1.Document.GetElementById("tbdtValue" + sConst + iLine.ToString());
						// An empty date becomes today when today lies in the shown period,
						// otherwise the period's first day; dtCreated gets the same value.
						if (el.GetAttribute("value").Length == 0)
						{
							if (DateTime.Now >= _dtStart && DateTime.Now < _dtEnd)
							{
								el.SetAttribute("value", DateTime.Now.ToShortDateString());
								oExpenseLine.dtValue = DateTime.Now;
								oExpenseLine.dtCreated = DateTime.Now;
							}
							else
							{
								el.SetAttribute("value", _dtStart.ToShortDateString());
								oExpenseLine.dtValue = oExpenseLine.dtCreated = _dtStart;
							}
						}
						string sValue = "";
						el = webBrowser1.Document.GetElementById("ddliRoomId" + sConst + iLine.ToString());
						try
						{
							sValue = el.GetAttribute("value");
						}
						catch
						{
							sValue = "0";
						}
						// Unlike On_Blur, a room value of "0" here defaults an unset item id to
						// the token's iItemId.
						if (sValue == "0")
						{
							if (oExpenseLine.iItemId == 0)
							{
								oExpenseLine.iItemId = _Token.iItemId;

							}
							oExpenseLine.iSubItemId = 0;
							oExpenseLine.iRoomId = 0;
						}
						else
				        {
							string[] ar = sValue.Split(Convert.ToChar("~"));
							try
							{
								oExpenseLine.iItemId = Convert.ToInt16(ar[0]);
								oExpenseLine.iSubItemId = Convert.ToInt32(ar[1]);
								oExpenseLine.iRoomId = Convert.ToInt16(ar[2]);
							}
							catch
							{
								oExpenseLine.iSubItemId = oExpenseLine.iRoomId = 0;
							}
						}

						sValue = "";
						el = webBrowser1.Document.GetElementById("btRemark" + sConst + iLine.ToString());
						try
						{
							sValue = el.GetAttribute("title");
						}
						catch
						{
							sValue = "";
						}
						string sPrevValue = "";
						try
						{
							sPrevValue = el.GetAttribute("PrevValue");
						}
						catch
						{
							sPrevValue = "";
						}
						oExpenseLine.sRemark = sValue;
                        // The remark counts as changed when the icon's title differs from the
                        // PrevValue set by LoadGui.
                        oExpenseLine.bRemarkChanged = sValue != sPrevValue;

						el = webBrowser1.Document.GetElementById("ddliExpenseId" + sConst + iLine.ToString());
				        // Keeps one empty row after the last one used: picking a value in row n
				        // adds row n+1 with full lists when it does not exist yet.
				        if (el.GetAttribute("value").Length > 0)
				        {
							el = webBrowser1.Document.GetElementById("ddliExpenseId" + sConst + (iLine + 1).ToString());
							if (el == null)
							{
								InsertNewRow(iLine + 1);
								el = webBrowser1.Document.GetElementById("ddliExpenseId" + sConst + (iLine + 1).ToString());
								Load_ddlExtraId(el, 0);
								el = webBrowser1.Document.GetElementById("ddliRoomId" + sConst + (iLine + 1).ToString());
								Load_ddliRoomId(el, "0");
							}
				        }
						SetGuiTotals();
					}
					else
					{
						el = webBrowser1.Document.GetElementById("ddliExpenseId" + sConst + iLine.ToString());
						el.SetAttribute("value", oExpenseLine.iExpenseId.ToString());
					}
					break;
			}
		}
		/// <summary>
		/// Shows the list's total input amount, VAT and total amount with no decimal places.
		/// </summary>
		private void SetGuiTotals()
		{
			webBrowser1.Document.GetElementById("tbcSumInputAmount").SetAttribute("value", _lstExpenseLines.cSumInputAmount.ToString("N0"));
			webBrowser1.Document.GetElementById("tbcSumVat").SetAttribute("value", _lstExpenseLines.cSumVat.ToString("N0"));
			webBrowser1.Document.GetElementById("tbcSumAmount").SetAttribute("value", _lstExpenseLines.cSumAmount.ToString("N0"));
		}
		/// <summary>
		/// Fills the month dropdown: two-month mode has options 0–5 for month pairs (option k is
		/// months 2k+1 and 2k+2, e.g. 2 is 5–6) and 6 for the year; monthly mode has 0–11 for
		/// months 1–12 and 12 for the year.
		/// </summary>
		private void LoadddlMonth(bool a_bEveryTwoMonth)
		{
			string s;
			int i;
			if (a_bEveryTwoMonth)
			{
				for (i = 0; i <= 6; i++)
				{
					switch (i)
					{
						case 0:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 1:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 2:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 3:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 4:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 5:
							s = _Token.Dictionary.Translate("Month_" + (2 * i + 1).ToString()) + " - " + _Token.Dictionary.Translate("Month_" + (2 * i + 2).ToString());
							break;
						case 6:
							s = _Token.Dictionary.Translate("Year");
							break;
						default:
							s = _Token.Dictionary.Translate("Year");
							break;
					}
					webBrowser1.Document.InvokeScript("AddOption", new string[] { "ddlMonth", s, i.ToString() });
				}
			}
			else
			{
				for (i = 0; i <= 12; i++)
				{
					if (i < 12)
					{
						s = _Token.Dictionary.Translate("Month_" + (i + 1).ToString());
					}
					else
					{
						s = _Token.Dictionary.Translate("Year");
					}
					webBrowser1.Document.InvokeScript("AddOption", new string[] { "ddlMonth", s, i.ToString() });
				}
			}
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components container only on an explicit Dispose call, then
			// the base form.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExpenses));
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
			// frmExpenses
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmExpenses";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "frmExpenses";
			this.Load += new System.EventHandler(this.frmExpenses_Load);
			this.ResizeEnd += new System.EventHandler(this.frmExpenses_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
