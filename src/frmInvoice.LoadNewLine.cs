/*
 * Builds invoice line rows inside the HTML document hosted by `webBrowser1` and routes that
 * document's DOM events back into the form. `LoadNewLine` asks page script to add a row. It then
 * fills each cell with a control whose id is a prefix plus `";"` plus the row number, copying
 * attributes from the matching control in template row 0. It also attaches handlers and rebuilds
 * the row's item and currency drop-downs. The handlers split a control's id on `";"` into prefix
 * and row, then pass control to `OnBlur`, `ddl_Change`, `ddl_DblClick`, `bt_Click` or
 * `On_Activate`. Item options are filled lazily: a select marked `NeedFill` gets its full list
 * from `_aItemsList` on its first click.
 */
using EZBrain.Invoice;
using System;
using System.Windows.Forms;

namespace GarveZo
{
	public partial class frmInvoice : Form, InvoiceUser
	{
		/// <summary>
		/// Adds row i, using row 0 as the template. For example, with i=3 and j=2, cell
		/// "InvoiceLineCell2;3" gets a new text input "tbcPrice;3", which copies its class, style,
		/// size, maxlength and name from "tbcPrice;0".
		/// </summary>
		private void LoadNewLine(int i)
		{
			HtmlElement item = null;
			HtmlElement htmlElement;
			HtmlElement elementById;
			HtmlElement htmlElement1;
			// The script call must run first: it creates the row markup, and the lookups below for
			// "InvoiceLine;i" and its cells rely on that markup.
			this.webBrowser1.Document.InvokeScript("Invoice_AddRow", new string[] { i.ToString() });
			// Row 0 (or a negative index) already has controls in its markup and only needs click
			// handlers. Afterwards item holds "ddliItemInternalKey;0", or null if that element is
			// absent.
			if (i <= 0)
			{
				item = this.webBrowser1.Document.GetElementById("chkNoVat;0");
				item.Click += new HtmlElementEventHandler(this.e_Click);
				item = this.webBrowser1.Document.GetElementById("ddliItemInternalKey;0");
				if (item != null)
				{
					item.Click += new HtmlElementEventHandler(this.e_Click);
				}
			}
			else
			{
				htmlElement = this.webBrowser1.Document.GetElementById("InvoiceLine;0");
				HtmlElement htmlElement2 = this.webBrowser1.Document.GetElementById(string.Concat("InvoiceLine;", i.ToString()));
				htmlElement2.SetAttribute("bordercolor", htmlElement.GetAttribute("bordercolor"));
				// Ten cells, where j picks the control kind in the switch below. Columns 2, 7, 8
				// and 9 (price, discount, unit price, result discount) are set left-to-right.
				for (int j = 0; j < 10; j++)
				{
					htmlElement1 = this.webBrowser1.Document.GetElementById(string.Concat("InvoiceLineCell", j.ToString(), ";", i.ToString()));
					elementById = this.webBrowser1.Document.GetElementById(string.Concat("InvoiceLineCell", j.ToString(), ";", 0.ToString()));
					htmlElement1.Style = elementById.Style;
					htmlElement1.SetAttribute("bordercolor", "#A69E52");
					htmlElement1.SetAttribute("align", "center");
					if (j == 2 || j == 7 || j == 8 || j == 9)
					{
						htmlElement1.SetAttribute("dir", "ltr");
					}
					// The trailing ';' in each prefix makes the new id read prefix;row, the form
					// the event handlers split apart.
					string sIdPrefix = "";
					switch (j)
					{
						case 0:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "chkYesno;";
							item.SetAttribute("type", "checkbox");
							break;
						}
						case 1:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbsDesc;";
							item.SetAttribute("type", "text");
							break;
						}
						case 2:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbcPrice;";
							item.SetAttribute("type", "text");
							break;
						}
						case 3:
						{
							item = this.webBrowser1.Document.CreateElement("SELECT");
							sIdPrefix = "ddliLinesCurrency;";
							break;
						}
						case 4:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "chkNoVat;";
							item.SetAttribute("type", "checkbox");
							break;
						}
						case 5:
						{
							item = this.webBrowser1.Document.CreateElement("SELECT");
							sIdPrefix = "ddliItemInternalKey;";
							break;
						}
						case 6:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbiQty;";
							item.SetAttribute("type", "text");
							break;
						}
						case 7:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbcDiscount;";
							item.SetAttribute("type", "text");
							break;
						}
						case 8:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbcUnitPrice;";
							item.SetAttribute("type", "text");
							break;
						}
						case 9:
						{
							item = this.webBrowser1.Document.CreateElement("INPUT");
							sIdPrefix = "tbcResDiscount;";
							item.SetAttribute("type", "text");
							item.SetAttribute("disabled", "disabled");
							break;
						}
					}
					item.SetAttribute("id", string.Concat(sIdPrefix, i.ToString()));
					// This is the row-0 control with the same prefix. If it is missing, the new
					// control is not styled, wired or appended to its cell.
					elementById = this.webBrowser1.Document.GetElementById(string.Concat(sIdPrefix, "0"));
					if (elementById != null)
					{
						item.SetAttribute("classname", elementById.GetAttribute("classname"));
						item.Style = elementById.Style;
						// Width overrides by kind: description 98%, item select 116px, price and
						// discount 90%, with right alignment when the language direction is RTL.
						// Other kinds keep the template style.
						if (sIdPrefix == "tbsDesc;")
						{
							item.Style = "width:98%;";
						}
						else if (sIdPrefix != "tbcPrice;" && sIdPrefix != "tbcDiscount;")
						{
							if (sIdPrefix == "ddliItemInternalKey;")
							{
								item.Style = "width:116px;";
							}
						}
						else if (this._Token.eLangDir != EZCommon.eDir_t.RTL)
						{
							item.Style = "width:90%";
						}
						else
						{
							item.Style = "width:90%;text-align:right";
						}
						item.SetAttribute("style", elementById.GetAttribute("style"));
						item.SetAttribute("size", elementById.GetAttribute("size"));
						item.SetAttribute("maxlength", elementById.GetAttribute("maxlength"));
						if (sIdPrefix != "tbsDesc;")
						{
							item.SetAttribute("name", elementById.GetAttribute("name"));
						}
						else
						{
							// Description fields drop the "IsFromReservation" markers from the
							// copied name. For example, "x;IsFromReservation" becomes "x".
							item.SetAttribute("name", elementById.GetAttribute("name").Replace(";IsFromReservation", "").Replace("IsFromReservation", ""));
						}
						// Text fields get key filtering and focus/blur handlers. Checkboxes and
						// selects get click and double-click handlers.
						switch (sIdPrefix)
						{
							case "tbsDesc;":
							case "tbcPrice;":
							case "tbiQty;":
							case "tbcDiscount;":
							case "tbcUnitPrice;":
							{
								item.KeyPress += new HtmlElementEventHandler(this.e_KeyPress);
								item.LostFocus += new HtmlElementEventHandler(this.e_LostFocus);
								item.GotFocus += new HtmlElementEventHandler(this.e_GotFocus);
								break;
							}
							case "chkNoVat;":
							case "chkYesno;":
							case "ddliLinesCurrency;":
							case "ddliItemInternalKey;":
							{
								item.Click += new HtmlElementEventHandler(this.e_Click);
								item.DoubleClick += new HtmlElementEventHandler(this.eNew_DoubleClick);
								break;
							}
						}
						htmlElement1 = this.webBrowser1.Document.GetElementById(string.Concat("InvoiceLineCell", j.ToString(), ";", i.ToString()));
						htmlElement1.AppendChild(item);
						// The row's no-VAT checkbox follows the header box "chkbNoVat". If the
						// header's checked attribute is not "True", the row box is disabled.
						// Otherwise it is checked and enabled.
						if (sIdPrefix == "chkNoVat;")
						{
							if (this.webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked") != true.ToString())
							{
								item.SetAttribute("disabled", "disabled");
							}
							else
							{
								item.SetAttribute("checked", "checked");
								item.SetAttribute("disabled", "");
							}
						}
					}
				}
			}
			// With forced barcode, the row's item select gets only a "select item" option with
			// value 0 and NeedFill="True". The full list is added on its first click in e_Click.
			if (this._bForceBarcode)
			{
				item = this.webBrowser1.Document.GetElementById(string.Concat("ddliItemInternalKey;", i.ToString()));
				// The item list is loaded only once. The item id comes from the reservation when
				// iOrderId is positive, and from the global item otherwise. Head office uses 0
				// after a notice, and the form closes if bNoItemsMix is set.
				if (this._aItemsList == null)
				{
					short iItemId = 0;
					if (this._GGlobals.iOrderId <= 0)
					{
						if (!this._Token.bHeadOffice)
						{
							iItemId = this._GGlobals.Item.iItemId;
						}
						else
						{
							iItemId = 0;
							string sMsg = string.Concat(this._Token.Dictionary.Translate("Note", this._Token.eLang), "! ", this._Token.Dictionary.Translate("HeadOffice", this._Token.eLang));
							EZMiscForms.CMsg.Show(this._Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							if (this._Params.bNoItemsMix)
							{
								sMsg = this._mdb.Msg(155, this._Token.eLang);
								EZMiscForms.CMsg.Show(this._Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								base.Close();
							}
						}
					}
					else
					{
						iItemId = this._GGlobals.iResItemId;
					}
					this.LoadBarcodeList(iItemId);
				}
				this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), string.Concat(this._Token.Dictionary.Translate("select", this._Token.eLang), " ", this._Token.Dictionary.Translate("item", this._Token.eLang)), "0" });
				item.SetAttribute("NeedFill", true.ToString());
				item.SetAttribute("value", "0");
			}
			// The currency select is cleared and rebuilt. The option with value 0 appears only
			// when iCountryCurrency is 0. Values 1–3 follow, then one option per dsCurrency row
			// (sShortDesc text, iCurrencyId value). The selection ends on the country currency.
			item = this.webBrowser1.Document.GetElementById(string.Concat("ddliLinesCurrency;", i.ToString()));
			this.webBrowser1.Document.InvokeScript("ClearDdl", new string[] { item.Id.ToString() });
			if (this._Token.iCountryCurrency == 0)
			{
				this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), this._Token.Dictionary.Translate("NIS", this._Token.eLang), "0" });
			}
			this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), this._Token.Dictionary.Translate("USD", this._Token.eLang), "1" });
			this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), this._Token.Dictionary.Translate("EURO", this._Token.eLang), "2" });
			this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), this._Token.Dictionary.Translate("LIST", this._Token.eLang), "3" });
			for (int k = 0; k < this._Token.dsCurrency.Tables[0].Rows.Count; k++)
			{
				this.webBrowser1.Document.InvokeScript("AddOption", new string[] { item.Id.ToString(), this._Token.dsCurrency.Tables[0].Rows[k]["sShortDesc"].ToString(), this._Token.dsCurrency.Tables[0].Rows[k]["iCurrencyId"].ToString() });
			}
			item.SetAttribute("value", this._Token.iCountryCurrency.ToString());
			_ = this.FrmGui.Lines[i];
		}

		private void e_Click(object sender, HtmlElementEventArgs e)
		{
			HtmlElement htmlElement;
			// Ids have the form prefix;row, so asId[0] picks the control kind and asId[1] the row.
			string id = ((HtmlElement)sender).Id;
			string[] asId = id.Split(Convert.ToChar(";"));
			int iRow;
			string sValue;
			if (asId[0] == "ddliItemInternalKey")
			{
				htmlElement = (HtmlElement)sender;
				// Lazy fill, done once per select: add the placeholder and one option per item,
				// with the barcode as the value. Then restore the prior value ("" or "undefined"
				// becomes "0") and clear the flag.
				if (htmlElement.GetAttribute("NeedFill") == true.ToString())
				{
					sValue = htmlElement.GetAttribute("value");
					if (sValue == "" || sValue == "undefined")
					{
						sValue = "0";
					}
					this.webBrowser1.Document.InvokeScript("AddOption", new string[] { htmlElement.Id.ToString(), string.Concat(this._Token.Dictionary.Translate("select", this._Token.eLang), " ", this._Token.Dictionary.Translate("item", this._Token.eLang)), "0" });
					for (int i = 0; i < this._aItemsList.Count; i++)
					{
						this.webBrowser1.Document.InvokeScript("AddOption", new string[] { htmlElement.Id.ToString(), ((EZdb.CSimpleItem)this._aItemsList[i]).sDesc, ((EZdb.CSimpleItem)this._aItemsList[i]).sBarcode });
					}
					htmlElement.SetAttribute("value", sValue);
					htmlElement.SetAttribute("NeedFill", false.ToString());
				}
				// The row's chkYesno becomes checked exactly when an item is chosen (value not ""
				// and not "0"). Unchecking it also reports the checkbox through OnBlur.
				iRow = Convert.ToInt32(asId[1]);
				sValue = htmlElement.GetAttribute("value");
				htmlElement = this.webBrowser1.Document.GetElementById(string.Concat("chkYesno;", iRow.ToString()));
				if (sValue == "" || sValue == "0")
				{
					htmlElement.SetAttribute("checked", "");
					this.OnBlur(htmlElement.Id, "");
				}
				else
				{
					htmlElement.SetAttribute("checked", "checked");
				}
			}
			// The two checkbox kinds stop here; item and currency selects go on to the change
			// check below. A no-VAT click on any row is reported as "chkYesno;0".
			if (asId[0] == "chkYesno")
			{
				this.OnBlur(id, "");
				return;
			}
			if (asId[0] == "chkNoVat")
			{
				this.OnBlur("chkYesno;0", "");
				return;
			}
			sValue = this.webBrowser1.Document.GetElementById(((HtmlElement)sender).Id).GetAttribute("value");
			string sName = this.webBrowser1.Document.GetElementById(((HtmlElement)sender).Id).GetAttribute("name");
			// The "name" sValue holds the last value handled, so ddl_Change runs only when the
			// selection really changed.
			if (sValue != sName)
			{
				this.ddl_Change(((HtmlElement)sender).Id);
				this.webBrowser1.Document.GetElementById(((HtmlElement)sender).Id).SetAttribute("name", sValue);
			}
		}

		private void e_GotFocus(object sender, HtmlElementEventArgs e)
		{
			// The element's name is passed as sName, which On_Activate uses to pick the input
			// language.
			this.On_Activate(((HtmlElement)sender).Id, ((HtmlElement)sender).Name);
		}

		private void e_LostFocus(object sender, HtmlElementEventArgs e)
		{
			this.OnBlur(((HtmlElement)sender).Id, "");
		}

		private void e_KeyPress(object sender, HtmlElementEventArgs e)
		{
			string[] asId = ((HtmlElement)sender).Id.Split(Convert.ToChar(";"));
			string name = ((HtmlElement)sender).Name;
			// Filters keys only in numeric fields, or in a field named "cCCPayment".
			if (asId[0] == "tbcPrice" || asId[0] == "tbcUnitPrice" || asId[0] == "tbcDiscount" || asId[0] == "TendercPrice" || name == "cCCPayment" || asId[0] == "tbiQty")
			{
				string sValue = ((HtmlElement)sender).GetAttribute("value");
				// Allowed keys are digits 48–57, Enter (13), and one each of '.', ',' and '-'
				// while the value lacks that character. Any other key is cancelled. For example,
				// with value "1.5", a second '.' is blocked.
				if (e.KeyPressedCode < 48 || e.KeyPressedCode > 57)
				{
					if (e.KeyPressedCode != 46 || sValue.IndexOf(".") != -1)
					{
						if (e.KeyPressedCode != 44 || sValue.IndexOf(",") != -1)
						{
							if (e.KeyPressedCode != 13)
							{
								if (e.KeyPressedCode != 45 || sValue.IndexOf("-") != -1)
								{
									e.ReturnValue = false;
								}
							}
						}
					}
				}
				// Enter also commits the field through OnBlur, as leaving it would.
				if (e.KeyPressedCode == 13)
				{
					this.OnBlur(((HtmlElement)sender).Id, "");
				}
			}
		}

		private void eNew_Click(object sender, HtmlElementEventArgs e)
		{
			// Controls other than "chkAdvance" are treated as buttons. "chkAdvance" is reported as
			// a field change instead.
			if (((HtmlElement)sender).Id.Split(Convert.ToChar(";"))[0] != "chkAdvance")
			{
				this.bt_Click(((HtmlElement)sender).Id);
				return;
			}
			this.OnBlur(((HtmlElement)sender).Id, "");
		}

		private void eNew_DoubleClick(object sender, HtmlElementEventArgs e)
		{
			// Double-clicks on row checkboxes and selects pass the element id to ddl_DblClick.
			this.ddl_DblClick(((HtmlElement)sender).Id);
		}

		public void On_Activate(string sId, string sName)
		{
			// Hides the "divLstUserNames" list through page script whenever a field gains focus.
			HtmlElement elementById = this.webBrowser1.Document.GetElementById("divLstUserNames");
			this.webBrowser1.Document.InvokeScript("Hide", new string[] { elementById.Id });
			// A failure to switch the input language is logged under "frmInvoice.On_Activate" and
			// not rethrown, so focus handling goes on.
			try
			{
				EZMisc.CMisc.InputLang(sName);
			}
			catch (Exception exception1)
			{
				EZCommon.CLogger.LogErr("frmInvoice.On_Activate", exception1);
			}
		}
	}
}
