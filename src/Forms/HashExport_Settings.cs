/*
 * Shows the export settings for one item as an HTML page inside a WebBrowser control and saves
 * them either to the local parameter store or, in web-service mode, through a web service. On load
 * the form restores its saved size, builds the page from a template and rewrites its inline
 * handlers to go through window.external, so page clicks call bt_Click and On_Activate on this
 * form. When the document finishes loading, webBrowser1_DocumentCompleted may first ask which
 * level to edit. It then reads each parameter for _iItemId into a page element and also stores the
 * loaded text in a PrevValue attribute. On update, bt_Click reads the elements back and writes
 * them for the same _iItemId; some fields are written only when they differ from PrevValue.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;


namespace GarveZo.Forms
{
	/// <summary>
	/// Settings dialog for the accounting export.
	/// </summary>

	[PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public class HashExport_Settings : System.Windows.Forms.Form
	{
		#region Data Members
		/// <summary>
		/// Session context used throughout: language, directories, the two item ids and the
		/// application mode that decides between web-service and local writes.
		/// </summary>
		private EZMisc.CInfoToken _Token = null;
		/// <summary>
		/// Parameter store and translator. GetParam and SetParam on it read and write every setting
		/// on the page, and its bKeepConnOpen flag is raised while the settings are loaded.
		/// </summary>
		private EZdb.CMdb _mdb = null;
		/// <summary>
		/// Item whose parameters are loaded and saved. It starts as the token's invoice item id and
		/// may be switched to the token's item id by the level choice in
		/// webBrowser1_DocumentCompleted; bt_Click saves under whatever value it then holds.
		/// </summary>
		private short _iItemId = 0;		
		#endregion

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Hosts the whole user interface. Every control the code reads or writes is an element of
		/// its document, looked up by id.
		/// </summary>
		private System.Windows.Forms.WebBrowser webBrowser1;

	
		
		/// <summary>
		/// Both arguments are kept for the form's lifetime. a_Token must not be null, because its
		/// invoice item id is read here.
		/// </summary>
		public HashExport_Settings(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this._Token = a_Token;
			this._mdb = a_mdb;
			
			// Default level. webBrowser1_DocumentCompleted can replace it before any parameter is
			// read.
			this._iItemId = _Token.iInvoiceItemId;
		}

		private void HashExport_Settings_Load(object sender, System.EventArgs e)
		{
			// Exposes this form's public methods to page script as window.external. Together with
			// the class's ComVisible attribute, this lets the rewritten handlers reach bt_Click
			// and On_Activate.
			webBrowser1.ObjectForScripting = this;

			#region Load Size
			// The saved text is "width,height,left,top", as written by
			// HashExport_Settings_ResizeEnd; for example "800,600,10,20" gives Width 800, Height
			// 600, Left 10 and Top 20. A missing parameter, fewer than four parts or a non-numeric
			// part throws and is swallowed, so the designer size stays. Parts assigned before the
			// failing one remain applied.
			try
			{
				string [] sA = _mdb.GetParam(this.Name+"Size").Split(Convert.ToChar(","));
				this.Height = Convert.ToInt32(sA[1]);
				this.Width = Convert.ToInt32(sA[0]);
				this.Left = Convert.ToInt32(sA[2]);
				this.Top = Convert.ToInt32(sA[3]);
			}
			catch { }
			#endregion

			// Builds the title from two translated keys joined by " - ", replacing the designer's
			// fixed caption.
			this.Text = _mdb.Translate("Hashavshevet",_Token.eLang)+" - "+_mdb.Translate("ExportSettings",_Token.eLang);
			// Template HTML for the current language. The Replace calls that follow adapt it
			// before it is shown.
			string sHtm = CWasMisc.InnerHTML("Hash_CreditCardNames.htm",_mdb,_Token,_Token.eLang) ;
			// Prefixing window.external routes the page's inline handlers to this form's public
			// methods instead of to script functions of the same name. Without it, clicks would
			// not reach bt_Click.
			sHtm = sHtm.Replace("bt_Click(this.id)","window.external.bt_Click(this.id)");
			sHtm = sHtm.Replace("On_Activate","window.external.On_Activate");
			// Relative image and stylesheet references are pointed at the directories held by the
			// token.
			sHtm = sHtm.Replace("Images/",_Token.sImagesDir);
			sHtm = sHtm.Replace("Css\\",_Token.sCssDir);
			// Hebrew uses Hotel.css; any other language uses Hotel_ followed by the numeric
			// language id, so iLang 2 gives Hotel_2.css.
			sHtm = sHtm.Replace("Default.css",_Token.eLang==eLang_t.HEBREW ? "Hotel.css" : "Hotel_"+_Token.iLang.ToString()+".css");

			// Loading is asynchronous, so the handler attached on the next line still runs once
			// parsing completes. Only from there on can page elements be looked up.
			webBrowser1.DocumentText = sHtm;			
			this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
		}

		/// <summary>
		/// Fills the page from stored parameters once it has loaded. Each control gets its stored
		/// value plus a PrevValue attribute, which bt_Click compares against for some fields. An
		/// element id absent from the template makes the following SetAttribute throw, which stops
		/// the remaining loading; the finally block still clears the connection flag.
		/// </summary>
		private void webBrowser1_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			// Set when the level prompt returns anything other than its two options. The form is
			// closed only after all loading and the finally block have run.
			bool bClose = false;
			HtmlElement el;
			try
			{
				// A level choice is offered only when the two token ids differ. Otherwise _iItemId
				// keeps the invoice item id from the constructor.
				if(_Token.iInvoiceItemId != _Token.iItemId)
				{
					// Two options, each labelled as a translated level word plus a translated
					// target; the returned number selects the case below.
					int iRet=CMsg.ShowOptions(this,_Token,_mdb.Translate("level",_Token.eLang)+": "+_mdb.Translate("Item",_Token.eLang),
						_mdb.Translate("level",_Token.eLang)+": "+_mdb.Translate("HeadOffice",_Token.eLang));
					switch(iRet)
					{
						// Item level: settings are read and written under the token's item id, and
						// parts of the page are hidden through the page's Hide script.
						case 1:
							_iItemId = _Token.iItemId;
							el = webBrowser1.Document.GetElementById("divParams");
							webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
							el = webBrowser1.Document.GetElementById("divAccBank");
							if(el != null)
								webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
							el = webBrowser1.Document.GetElementById("trMaam");
							if(el != null)
								webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
							// Seeds el so the loop runs at all; if ChainOnly;0 is absent, nothing
							// is hidden.
							el = webBrowser1.Document.GetElementById("ChainOnly;0");
							#region HideVisible
							// Hides ChainOnly;0, ChainOnly;1 and so on up to the first missing
							// index. With ids 0 to 2 present, i runs 0, 1, 2 and hides each; the
							// lookup for 3 returns null and the loop ends. A gap in the numbering
							// stops it early.
							int i=0;
							while(el != null)
							{
								el = webBrowser1.Document.GetElementById("ChainOnly;"+i);
								if(el != null)
									webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
								i++;
							}
							#endregion
							break;
						// Head-office level: keeps the invoice item id and hides nothing.
						case 2:
							_iItemId = _Token.iInvoiceItemId;
							break;
						// Any other return still loads the page, but the form closes afterwards.
						default:
							bClose = true;
							break;
					}
				}

				// Raised across the many GetParam calls below and cleared in finally, even when a
				// lookup throws.
				_mdb.bKeepConnOpen = true;

				// Booleans are stored as the text of bool.ToString, "True" or "False"; anything
				// else, including a missing parameter, reads as false. The Windows and DOS radios
				// form a pair, so the Windows radio gets the negation.
				bool bChecked = _mdb.GetParam(_iItemId,"bHashDos") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdHashWin");
				// PrevValue records what was loaded, so bt_Click can tell whether a field was
				// edited.
				el.SetAttribute("PrevValue", (!bChecked).ToString());
				el.SetAttribute("checked", !bChecked ? "checked" : "");

				el = webBrowser1.Document.GetElementById("rdHashDos");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				// Each single-flag block below follows the same pattern: a stored "True" checks
				// the element, and PrevValue holds the loaded state as "True" or "False".
				bChecked = _mdb.GetParam(_iItemId,"bDosYomanZar") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdDosYomanZar");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bBosaNova") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdBosaNova");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bOne") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdOne");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");
			
				bChecked = _mdb.GetParam(_iItemId,"bNextERP") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdNextERP");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bArdani") == true.ToString();
				el = webBrowser1.Document.GetElementById("bArdani");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				// The parameter is bHashOneInvLine. rdAllInvLines shows its negation and
				// rdOneInvLine its value, and only rdOneInvLine is read back on save.
				bChecked = _mdb.GetParam(_iItemId,"bHashOneInvLine") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdAllInvLines");
				el.SetAttribute("PrevValue", (!bChecked).ToString());
				el.SetAttribute("checked", !bChecked ? "checked" : "");

				el = webBrowser1.Document.GetElementById("rdOneInvLine");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bHashReductionByAccs") == true.ToString();
				el = webBrowser1.Document.GetElementById("rdbHashReductionByAccs");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				// A missing or empty export directory falls back to the data directory plus
				// "Hash"; a data directory of "D:\Data\" shows "D:\Data\Hash". That fallback is
				// saved by btUpdate like any typed value.
				string sValue = _mdb.GetParam(_iItemId,"sHashExportDir");
				if(sValue==null)
					sValue="";
				if(sValue.Length==0)
					sValue=_Token.sDataDir+"Hash";
				el = webBrowser1.Document.GetElementById("tbsHashExportDir");
				el.SetAttribute("value", sValue);
				el.SetAttribute("PrevValue", sValue);

				bChecked = _mdb.GetParam(_iItemId,"bMustUseProfitCenter") == true.ToString();
				el = webBrowser1.Document.GetElementById("bMustUseProfitCenter");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bIgnoreReciepts") == true.ToString();
				el = webBrowser1.Document.GetElementById("bIgnoreReciepts");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				// Text parameters default to an empty string, so neither value nor PrevValue is
				// set from null.
				sValue = _mdb.GetParam(_iItemId,"sHashSortCode_0");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("tbsSortCode_0");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				sValue = _mdb.GetParam(_iItemId,"sHashSortCode_1");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("tbsSortCode_1");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				bChecked = _mdb.GetParam(_iItemId,"bRef2_iOrderId") == true.ToString();
				el = webBrowser1.Document.GetElementById("bRef2_iOrderId");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bRef2_sCheckNo") == true.ToString();
				el = webBrowser1.Document.GetElementById("bRef2_sCheckNo");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bRef2_DepositNo") == true.ToString();
				el = webBrowser1.Document.GetElementById("bRef2_DepositNo");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bRef3_iRoomId") == true.ToString();
				el = webBrowser1.Document.GetElementById("bRef3_iRoomId");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bHash_AllVatInOneLine") == true.ToString();
				el = webBrowser1.Document.GetElementById("bHash_AllVatInOneLine");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bHash_TreatdtValueAsdtDoc") == true.ToString();
				el = webBrowser1.Document.GetElementById("bHash_TreatdtValueAsdtDoc");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bdtValueByCreditCompany") == true.ToString();
				el = webBrowser1.Document.GetElementById("bdtValueByCreditCompany");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bHash_Eshkol") == true.ToString();
				el = webBrowser1.Document.GetElementById("bHash_Eshkol");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"bHash_KupaAccAsClientAcc") == true.ToString();
				el = webBrowser1.Document.GetElementById("bHash_KupaAccAsClientAcc");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				sValue = _mdb.GetParam(_iItemId,"sHash_sCompanyCode");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("sHash_sCompanyCode");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				sValue = _mdb.GetParam(_iItemId,"sHash_sUsrName");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("sHash_sUsrName");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				sValue = _mdb.GetParam(_iItemId,"sHash_sFactory");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("sHash_sFactory");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				sValue = _mdb.GetParam(_iItemId,"sHash_sVatCode1");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("sHash_sVatCode1");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				sValue = _mdb.GetParam(_iItemId,"sHash_sVatCode0");
				if(sValue==null)
					sValue="";
				el = webBrowser1.Document.GetElementById("sHash_sVatCode0");
				el.SetAttribute("PrevValue", sValue);
				el.SetAttribute("value", sValue);

				bChecked = _mdb.GetParam(_iItemId,"bHash_Export_MoveinX_csv") == true.ToString();
				el = webBrowser1.Document.GetElementById("bHash_Export_MoveinX_csv");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");

				// Only the exact text "ISO-8859-8-I" selects the Windows radio; any other stored
				// value, including none, selects the DOS radio.
				bChecked = _mdb.GetParam(_iItemId,"MOVEIN_Encoding") == "ISO-8859-8-I";
				el = webBrowser1.Document.GetElementById("rdMOVEIN_Encoding_Windows");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");
			
				el = webBrowser1.Document.GetElementById("rdMOVEIN_Encoding_Dos");
				el.SetAttribute("PrevValue", (!bChecked).ToString());
				el.SetAttribute("checked", !bChecked ? "checked" : "");

				bChecked = _mdb.GetParam(_iItemId,"HESHIN_Encoding") == "ISO-8859-8-I";
				el = webBrowser1.Document.GetElementById("rdHESHIN_Encoding_Windows");
				el.SetAttribute("PrevValue", bChecked.ToString());
				el.SetAttribute("checked", bChecked ? "checked" : "");
			
				el = webBrowser1.Document.GetElementById("rdHESHIN_Encoding_Dos");
				el.SetAttribute("PrevValue", (!bChecked).ToString());
				el.SetAttribute("checked", !bChecked ? "checked" : "");

				// A missing or empty format defaults to "0", the value of the first option added
				// below.
				sValue = _mdb.GetParam(_iItemId,"sCreditCompany_PaymentFormat");
				if(string.IsNullOrEmpty(sValue))
					sValue = "0";
				el = webBrowser1.Document.GetElementById("ddlCreditCompanyPayFormat");
				// Options are added through the page's AddOption script as id, label and value,
				// giving three entries. Setting value afterwards selects the entry whose value
				// matches the stored text.
				webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(),"---", "0" });
				webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(),"פעם בחודש, ב 8 לחודש", "1-31:8" });
				webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id.ToString(),"פעמיים בחודש, 2 ו 7", "1-14:2~15-31:8" });
				if(el != null)
				{
					el.SetAttribute("PrevValue", sValue);
					el.SetAttribute("value", sValue);
				}
				// Checked only when stored as "True"; no PrevValue is kept for this box.
				if(_mdb.GetParam(_iItemId,"bAccMain_NoVat") == true.ToString())
				{
					el = webBrowser1.Document.GetElementById("bAccMain_1");
					el.SetAttribute("checked", "checked");
				}

				// Unlike the other flags, a missing bReverseHeb defaults to checked.
				// Convert.ToBoolean throws on text other than true or false in any letter case,
				// and that ends the rest of the loading.
				sValue = _mdb.GetParam(_iItemId,"bReverseHeb");
				if(sValue==null || sValue=="")
					sValue = true.ToString();
				el = webBrowser1.Document.GetElementById("bReverseHeb");
				if(System.Convert.ToBoolean(sValue))
					el.SetAttribute("checked", "checked");
				el.SetAttribute("PrevValue", sValue);

				// A missing value defaults to unchecked, as does bSapareateValueDate_OnCCPayments
				// below.
				sValue = _mdb.GetParam(_iItemId,"bExportBankDeposits");
				if(sValue==null || sValue=="")
					sValue = false.ToString();
				el = webBrowser1.Document.GetElementById("bExportBankDeposits");
				if(System.Convert.ToBoolean(sValue))
					el.SetAttribute("checked", "checked");
				el.SetAttribute("PrevValue", sValue);

				sValue = _mdb.GetParam(_iItemId,"bSapareateValueDate_OnCCPayments");
				if(sValue==null || sValue=="")
					sValue = false.ToString();
				el = webBrowser1.Document.GetElementById("bSapareateValueDate_OnCCPayments");
				if(System.Convert.ToBoolean(sValue))
					el.SetAttribute("checked", "checked");
				el.SetAttribute("PrevValue", sValue);
			
				// Per-client account mode: the radio is checked and the first two account boxes
				// are disabled, matching what bt_Click does for a click on rdAccForEveryClient.
				if(_mdb.GetParam(_iItemId,"bExportClientsList") == true.ToString())
				{
					el = webBrowser1.Document.GetElementById("rdAccForEveryClient");
					el.SetAttribute("checked", "checked");

					el = webBrowser1.Document.GetElementById("tbsAcc;0");
					el.SetAttribute("disabled", "disabled");
					el = webBrowser1.Document.GetElementById("tbsAcc;1");
					el.SetAttribute("disabled", "disabled");
				}

				// A missing or non-numeric value leaves 0, and only a positive id is shown;
				// otherwise the box keeps the template's content.
				int iClientsId_Add=0;
				try { iClientsId_Add = System.Convert.ToInt32( _mdb.GetParam(_iItemId,"HashExp_iClientId_Add")); }
				catch { }
				if(iClientsId_Add > 0)
				{
					el = webBrowser1.Document.GetElementById("tbsHashExport_iClientId_Additional");
					el.SetAttribute("value", iClientsId_Add.ToString());
					el.SetAttribute("PrevValue", iClientsId_Add.ToString());
				}
				// Conversion failures, including text that is not a boolean, are swallowed and
				// leave the box unchecked.
				bool bOpenAccForCompanies=false;
				try { bOpenAccForCompanies = System.Convert.ToBoolean( _mdb.GetParam(_iItemId,"bOpenAccForCompanies")); }
				catch { }
				if(bOpenAccForCompanies )
				{
					el = webBrowser1.Document.GetElementById("bOpenAccForCompanies");
					el.SetAttribute("checked", "checked");
					el.SetAttribute("PrevValue", true.ToString());
				}
				// A null or failed read leaves an empty string, so nothing is written to the page
				// for this field.
				string sClientsStart="";
				try { 
					sClientsStart = _mdb.GetParam(_iItemId,"HashExp_sHashClientIdStart");
					if(sClientsStart == null)
						sClientsStart = "";
				}
				catch { }
				if(sClientsStart.Length > 0)
				{
					el = webBrowser1.Document.GetElementById("tbsHashExport_sHashClientIdStart");
					el.SetAttribute("value", sClientsStart);
					el.SetAttribute("PrevValue", sClientsStart);
				}
				// Up to four account boxes, mapped to HashAcc_0 through HashAcc_3; a box missing
				// from the template is skipped.
				for(int i=0; i<4; i++)
				{
					el = webBrowser1.Document.GetElementById("tbsAcc;"+i);
					if(el != null)
					{
						sValue = _mdb.GetParam(_iItemId,"HashAcc_"+i);
						if(sValue==null)
							sValue="";
						el.SetAttribute("value", sValue);
						el.SetAttribute("PrevValue", sValue);
					}
				}
				// Both income account boxes also get the value copied into their name attribute.
				el = webBrowser1.Document.GetElementById("tbsAccIncome_MustVat");
				sValue = _mdb.GetParam(_iItemId,"sAccIncome_MustVat");
				if(sValue==null)
					sValue="";
				el.SetAttribute("value", sValue);
				el.SetAttribute("name", sValue);
				el.SetAttribute("PrevValue", sValue);
				el = webBrowser1.Document.GetElementById("tbsAccIncome_NoNeedVat");
				sValue = _mdb.GetParam(_iItemId,"sAccIncome_NoNeedVat");
				if(sValue==null)
					sValue="";
				el.SetAttribute("value", sValue);
				el.SetAttribute("name", sValue);
				el.SetAttribute("PrevValue", sValue);
				// Up to 40 boxes whose parameter key is their name attribute with every "en;"
				// removed; a name "en;Acc7" reads parameter "Acc7". Missing indices are skipped,
				// so the template can define any subset.
				for(int i=0; i<40; i++)
				{
					el = webBrowser1.Document.GetElementById("tbsKupaAcc;"+i);
					if(el != null)
					{
						sValue = el.GetAttribute("name");
						sValue = sValue.Replace("en;","");
						sValue = _mdb.GetParam(_iItemId,sValue);
						if(sValue==null)
							sValue="";
						el.SetAttribute("value", sValue);
						el.SetAttribute("PrevValue", sValue);
					}
				}

				// Only index 0 is examined for bank account boxes.
				for(int i=0; i<1; i++)
				{
					el = webBrowser1.Document.GetElementById("tbsBankAcc;"+i);
					if(el != null)
					{
						sValue = el.GetAttribute("name");
						sValue = sValue.Replace("en;","");
						sValue = _mdb.GetParam(_iItemId,sValue);
						if(sValue==null)
							sValue="";
						el.SetAttribute("value", sValue);
						el.SetAttribute("PrevValue", sValue);
					}
				}

				// Move-type boxes use the same name-derived keys but strip "he;" instead of "en;".
				for(int i=0; i<4; i++)
				{
					el = webBrowser1.Document.GetElementById("tbHashMoveType;"+i);
					if(el != null)
					{
						sValue = el.GetAttribute("name");
						sValue = sValue.Replace("he;","");
						sValue = _mdb.GetParam(_iItemId,sValue);
						if(sValue==null)
							sValue="";
						el.SetAttribute("value", sValue);
						el.SetAttribute("PrevValue", sValue);
					}
				}
				if(_mdb.GetParam(_iItemId,"bEachBulkInFile") == true.ToString())
				{
					el = webBrowser1.Document.GetElementById("bEachBulkInFile");
					el.SetAttribute("checked", "checked");
				}

				// Only the value is set; no PrevValue is stored for the bulk size.
				el = webBrowser1.Document.GetElementById("tbiBulkSize");
				if(el != null)
				{
					sValue = _mdb.GetParam(_iItemId,"iBulkSize");
					if(sValue==null)
						sValue="";
					el.SetAttribute("value", sValue);
				}	
			}	
			finally
			{
				// Runs whether or not loading threw, so the flag is cleared even after an
				// exception.
				_mdb.bKeepConnOpen = false;
			}

			// Closing after the finally block means a dismissed level prompt still leaves the flag
			// reset.
			if(bClose)
				Close();
		}

		/// <summary>
		/// Stores width, height, left and top in the order HashExport_Settings_Load reads them,
		/// under a key formed from the form's Name.
		/// </summary>
		private void HashExport_Settings_ResizeEnd(object sender, System.EventArgs e)
		{
			_mdb.SetParam(this.Name+"Size", this.Width.ToString()+","+this.Height.ToString()+","+this.Left.ToString()+","+this.Top.ToString());
		}

		/// <summary>
		/// Entry point for every clickable page element, called from script through window.external
		/// with the element id. Only the part before the first ';' selects the action, and ids with
		/// no matching case do nothing.
		/// </summary>
		public void bt_Click(string sId)
		{
			HtmlElement el;
			// Created only during an update in web-service mode. Every save in that case goes
			// through it when the token's mode is WEBSERVICE, and otherwise through _mdb.
			EZdb.CWebService oWebService = null;
			string [] sA = sId.Split(Convert.ToChar(";"));
			string sEl="",sVal="",sPrevVal="";
			bool bChecked;

			switch(sA[0])
			{
				case "btCancel":
					// Setting DialogResult on a modal form closes it; no parameters are written.
					DialogResult = DialogResult.Cancel; 
					break;
				case "btUpdate":
					// In web-service mode nothing is saved unless the service is online or a
					// reconnect succeeds. Otherwise the method returns early and the dialog stays
					// open with its edits.
					if(_Token.eAppMode == AppMode.WEBSERVICE)
					{
						if(oWebService == null)
							oWebService = new EZdb.CWebService(_Token);
						if((!oWebService.IsOnLine) && !oWebService.LoopConnect())
							return;
					}
					#region Save Data Members

					// Each block reads one element, converts it to the stored text form and writes
					// it for _iItemId. Checkbox and radio states compare the checked attribute
					// with "True", so these blocks save "True" or "False".
					sEl = "bHashDos";
					el = webBrowser1.Document.GetElementById("rdHashDos");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bDosYomanZar";
					el = webBrowser1.Document.GetElementById("rdDosYomanZar");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bBosaNova";
					el = webBrowser1.Document.GetElementById("rdBosaNova");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bOne";
					el = webBrowser1.Document.GetElementById("rdOne");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bNextERP";
					el = webBrowser1.Document.GetElementById("rdNextERP");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bArdani";
					el = webBrowser1.Document.GetElementById("bArdani");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Only rdOneInvLine is read; rdAllInvLines is its complement and has no
					// parameter of its own.
					sEl = "bHashOneInvLine";
					el = webBrowser1.Document.GetElementById("rdOneInvLine");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHashReductionByAccs";
					el = webBrowser1.Document.GetElementById("rdbHashReductionByAccs");
					bChecked = el.GetAttribute("checked") == true.ToString();
					sVal = bChecked.ToString();
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Text values are saved as typed, including an empty string, without comparing
					// to PrevValue.
					sEl = "sHashExportDir";
					el = webBrowser1.Document.GetElementById("tbsHashExportDir");
					sVal = el.GetAttribute("value");
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Same conversion written as an if/else: checked gives "True", anything else
					// gives "False".
					sEl = "bReverseHeb";
					el = webBrowser1.Document.GetElementById("bReverseHeb");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bExportBankDeposits";
					el = webBrowser1.Document.GetElementById("bExportBankDeposits");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bSapareateValueDate_OnCCPayments";
					el = webBrowser1.Document.GetElementById("bSapareateValueDate_OnCCPayments");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bMustUseProfitCenter";
					el = webBrowser1.Document.GetElementById("bMustUseProfitCenter");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bIgnoreReciepts";
					el = webBrowser1.Document.GetElementById("bIgnoreReciepts");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHashSortCode_0";
					el = webBrowser1.Document.GetElementById("tbsSortCode_0");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHashSortCode_1";
					el = webBrowser1.Document.GetElementById("tbsSortCode_1");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bRef2_iOrderId";
					el = webBrowser1.Document.GetElementById("bRef2_iOrderId");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHash_AllVatInOneLine";
					el = webBrowser1.Document.GetElementById("bHash_AllVatInOneLine");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHash_TreatdtValueAsdtDoc";
					el = webBrowser1.Document.GetElementById("bHash_TreatdtValueAsdtDoc");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bdtValueByCreditCompany";
					el = webBrowser1.Document.GetElementById("bdtValueByCreditCompany");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHash_Eshkol";
					el = webBrowser1.Document.GetElementById("bHash_Eshkol");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHash_KupaAccAsClientAcc";
					el = webBrowser1.Document.GetElementById("bHash_KupaAccAsClientAcc");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHash_sCompanyCode";
					el = webBrowser1.Document.GetElementById("sHash_sCompanyCode");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHash_sUsrName";
					el = webBrowser1.Document.GetElementById("sHash_sUsrName");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);
	
					sEl = "sHash_sFactory";
					el = webBrowser1.Document.GetElementById("sHash_sFactory");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHash_sVatCode1";
					el = webBrowser1.Document.GetElementById("sHash_sVatCode1");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "sHash_sVatCode0";
					el = webBrowser1.Document.GetElementById("sHash_sVatCode0");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bHash_Export_MoveinX_csv";
					el = webBrowser1.Document.GetElementById("bHash_Export_MoveinX_csv");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bRef2_sCheckNo";
					el = webBrowser1.Document.GetElementById("bRef2_sCheckNo");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bRef2_DepositNo";
					el = webBrowser1.Document.GetElementById("bRef2_DepositNo");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "bRef3_iRoomId";
					el = webBrowser1.Document.GetElementById("bRef3_iRoomId");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// A checked Windows radio stores "ISO-8859-8-I", otherwise "DOS-862". On load,
					// only the first text maps back to the Windows radio.
					sEl = "MOVEIN_Encoding";
					el = webBrowser1.Document.GetElementById("rdMOVEIN_Encoding_Windows");
					if(el.GetAttribute("checked") == true.ToString())
						sVal = "ISO-8859-8-I";
					else
						sVal = "DOS-862";
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					sEl = "HESHIN_Encoding";
					el = webBrowser1.Document.GetElementById("rdHESHIN_Encoding_Windows");
					if(el.GetAttribute("checked") == true.ToString())
						sVal = "ISO-8859-8-I";
					else
						sVal = "DOS-862";
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Saves the selected option's value, one of the three added during loading.
					sEl = "sCreditCompany_PaymentFormat";
					el = webBrowser1.Document.GetElementById("ddlCreditCompanyPayFormat");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// The parameter name differs from the element id: box bAccMain_1 is stored as
					// bAccMain_NoVat.
					el = webBrowser1.Document.GetElementById("bAccMain_1");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					sEl="bAccMain_NoVat";
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Stored as bExportClientsList. On load it checks this radio and disables the
					// first two account boxes.
					el = webBrowser1.Document.GetElementById("rdAccForEveryClient");
					if(el.GetAttribute("checked") == true.ToString())
						sVal=true.ToString();
					else
						sVal=false.ToString();
					sEl="bExportClientsList";
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					
					// Saved even when empty; on load it is shown again only if it parses as a
					// positive integer.
					el = webBrowser1.Document.GetElementById("tbsHashExport_iClientId_Additional");
					sEl = "HashExp_iClientId_Add";
					sVal = el.GetAttribute("value");
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// The raw checked attribute text is stored rather than a converted boolean. On
					// load it is parsed with Convert.ToBoolean, and anything unparsable counts as
					// unchecked.
					el = webBrowser1.Document.GetElementById("bOpenAccForCompanies");
					sEl = "bOpenAccForCompanies";
					sVal = el.GetAttribute("checked");
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					el = webBrowser1.Document.GetElementById("tbsHashExport_sHashClientIdStart");
					sEl = "HashExp_sHashClientIdStart";
					sVal = el.GetAttribute("value");
					sPrevVal =el.GetAttribute("PrevValue");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// From here on some fields are written only when their value differs from the
					// PrevValue captured at load, so untouched fields cause no write.
					for(int i=0; i<4; i++)
					{
						el = webBrowser1.Document.GetElementById("tbsAcc;"+i);
						if(el != null)
						{
							sEl = "HashAcc_"+i;
							sVal = el.GetAttribute("value");
							sPrevVal =el.GetAttribute("PrevValue");
							if(sVal != sPrevVal)
							{
								if(_Token.eAppMode == AppMode.WEBSERVICE)
									oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
								else
									_mdb.SetParam(_iItemId,sEl,sVal);
							}
						}
					}
					// The income account subject to VAT is saved only when changed, while the one
					// without VAT just below is saved every time.
					el = webBrowser1.Document.GetElementById("tbsAccIncome_MustVat");
					sEl = "sAccIncome_MustVat";
					sVal = el.GetAttribute("value");
					sPrevVal =el.GetAttribute("PrevValue");
					if(sVal != sPrevVal)
					{
						if(_Token.eAppMode == AppMode.WEBSERVICE)
							oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
						else
							_mdb.SetParam(_iItemId,sEl,sVal);
					}
					el = webBrowser1.Document.GetElementById("tbsAccIncome_NoNeedVat");
					sEl = "sAccIncome_NoNeedVat";
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// Keys are recomputed from each element's name exactly as during loading, so a
					// changed box writes back to the parameter it was read from.
					for(int i=0; i<40; i++)
					{
						el = webBrowser1.Document.GetElementById("tbsKupaAcc;"+i);
						if(el != null)
						{
							sVal = el.GetAttribute("value");
							sPrevVal = el.GetAttribute("PrevValue");
							sEl = el.GetAttribute("name");
							sEl = sEl.Replace("en;","");
							if(sVal != sPrevVal)
							{
								if(_Token.eAppMode == AppMode.WEBSERVICE)
									oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
								else
									_mdb.SetParam(_iItemId,sEl,sVal);
							}
						}
					}
					for(int i=0; i<1; i++)
					{
						el = webBrowser1.Document.GetElementById("tbsBankAcc;"+i);
						if(el != null)
						{
							sVal = el.GetAttribute("value");
							sPrevVal = el.GetAttribute("PrevValue");
							sEl = el.GetAttribute("name");
							sEl = sEl.Replace("en;","");
							if(sVal != sPrevVal)
							{
								if(_Token.eAppMode == AppMode.WEBSERVICE)
									oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
								else
									_mdb.SetParam(_iItemId,sEl,sVal);
							}
						}
					}
					for(int i=0; i<4; i++)
					{
						el = webBrowser1.Document.GetElementById("tbHashMoveType;"+i);
						if(el != null)
						{
							sVal = el.GetAttribute("value");
							sPrevVal = el.GetAttribute("PrevValue");
							sEl = el.GetAttribute("name");
							sEl = sEl.Replace("he;","");
							if(sVal != sPrevVal)
							{
								if(_Token.eAppMode == AppMode.WEBSERVICE)
									oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
								else
									_mdb.SetParam(_iItemId,sEl,sVal);
							}
						}
					}
					// Stores "True" or "False" directly from the comparison.
					sEl = "bEachBulkInFile";
					el = webBrowser1.Document.GetElementById("bEachBulkInFile");
					sVal = (el.GetAttribute("checked") == true.ToString()).ToString();
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);

					// The bulk size text is stored as typed, with no numeric check.
					sEl = "iBulkSize";
					el = webBrowser1.Document.GetElementById("tbiBulkSize");
					sVal = el.GetAttribute("value");
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						oWebService.InsUpdItemParam(_iItemId,sEl,sVal);
					else
						_mdb.SetParam(_iItemId,sEl,sVal);
						
					#endregion
					// In web-service mode, CDoRepl.ReplOnDiferentThread is called with the token
					// once all writes have been issued.
					if(_Token.eAppMode == AppMode.WEBSERVICE)
						CDoRepl.ReplOnDiferentThread(_Token);
			
					// Reached only after all writes; an exception in any write skips it and leaves
					// the dialog open.
					DialogResult = DialogResult.OK;
					break;
				// Lets the user pick the export folder, starting from the path currently typed.
				// The choice only goes into the text box and is saved later by btUpdate; any
				// exception is swallowed.
				case "btSearchExportDir":
#region btSearchExportDir
					try
					{
						el = webBrowser1.Document.GetElementById("tbsHashExportDir");
						FolderBrowserDialog fbd = new FolderBrowserDialog();
						fbd.SelectedPath = el.GetAttribute("value");
						if(fbd.ShowDialog() == DialogResult.OK)
							el.SetAttribute("value",fbd.SelectedPath);
					}
					catch
					{}
#endregion
					break;
				// Checking the per-bulk option fills an empty bulk size with "50"; an existing
				// value is kept.
				case "bEachBulkInFile":
					el = webBrowser1.Document.GetElementById("tbiBulkSize");
					if(el.GetAttribute("value")=="")
					{
						el.SetAttribute("value","50");
					}
					break;
				// Per-client mode disables the two shared account boxes and bOpenAccForCompanies,
				// also unchecking the latter, and enables the additional client id box.
				case "rdAccForEveryClient":
					el = webBrowser1.Document.GetElementById("tbsAcc;0");
					el.SetAttribute("disabled", "disabled");
					el = webBrowser1.Document.GetElementById("tbsAcc;1");
					el.SetAttribute("disabled", "disabled");

					el = webBrowser1.Document.GetElementById("bOpenAccForCompanies");
					el.SetAttribute("checked", "");
					el.SetAttribute("disabled", "disabled");

					el = webBrowser1.Document.GetElementById("tbsHashExport_iClientId_Additional");
					el.SetAttribute("disabled", "");
					break;
				// Single-account mode reverses rdAccForEveryClient, but bOpenAccForCompanies is
				// only re-enabled, not re-checked.
				case "rdOneAcc":
					el = webBrowser1.Document.GetElementById("tbsAcc;0");
					el.SetAttribute("disabled", "");
					el = webBrowser1.Document.GetElementById("tbsAcc;1");
					el.SetAttribute("disabled", "");

					el = webBrowser1.Document.GetElementById("tbsHashExport_iClientId_Additional");
					el.SetAttribute("disabled", "disabled");

					el = webBrowser1.Document.GetElementById("bOpenAccForCompanies");
					el.SetAttribute("disabled", "");
					break;
			}
		}

		/// <summary>
		/// Called by page script when a field is activated, with its id and name. The text before
		/// the first ';' of the name is passed to CMisc.InputLang, so a name "he;X" passes "he". A
		/// null name does nothing, and any exception is ignored.
		/// </summary>
		public void On_Activate(string sId, string sName)
		{
			if(sName != null)
				try { CMisc.InputLang(sName.Split(Convert.ToChar(";"))[0]); } catch {} 
		}


		/// <summary>
		/// Releases designer components before the base form disposes itself and its controls.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HashExport_Settings));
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
			// HashExport_Settings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HashExport_Settings";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "הגדרות ייצוא לחשבשבת";
			this.Load += new System.EventHandler(this.HashExport_Settings_Load);
			this.ResizeEnd += new System.EventHandler(this.HashExport_Settings_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
