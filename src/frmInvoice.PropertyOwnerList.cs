/*
 * Fills the invoice form from a prepared list of monthly property-owner charges. Each charge
 * becomes one locked row in the browser-hosted grid and a matching CInvoiceLine in
 * _Invoice.lstInvoiceLines, so row N on screen lines up with list entry N. It also rebuilds a
 * credit's tender lines from a base invoice's stored tenders. Several LoadByOrder overloads pass
 * default flags on to the fullest overload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using EZResMgr;

namespace GarveZo
{
	public partial class frmInvoice : Form, InvoiceUser
	{
		/// <summary>
		/// UIIndex starts at -1 so the first ++UIIndex gives grid row 0. The invoice line list is
		/// cleared first, so the lines added below are the only ones left when the method ends.
		/// </summary>
		private void LoadInvoice_ByMonthlyPropertyOwnerList()
		{
			int UIIndex = -1;
			short lCurrency = 0;
			decimal cExchangeRate = 1M;
			decimal cVat = 0M;
			LoadNewLine(0);
			_Invoice.lstInvoiceLines.Clear();
			for (int i = 0; i < _lstMonthlyPropertyOwner_LinesForInvoice.Count; i++)
			{
				LoadNewLine(++UIIndex);
				CPropertyOwner_ForInvoice_Line li = (CPropertyOwner_ForInvoice_Line)_lstMonthlyPropertyOwner_LinesForInvoice[i];
				if (_bForceBarcode)
				{
					// Extra-charge ref types are folded into code 1 and recurring charges into
					// code 2. Other types keep their enum value.
					int iTypeRef = (int)li.eRefType;
					switch (li.eRefType)
					{
					case eRefType_t.PropertyExtraCharge:
					case eRefType_t.PropertyExtraChargeByDate:
					case eRefType_t.PropertyExtraChargeByLastDate:
					case eRefType_t.PropertyExtraChargeByDays:
						iTypeRef = 1;
						break;
					case eRefType_t.RecurringExtraCharge:
						iTypeRef = 2;
						break;
					}
					// Example: item 5, a PropertyExtraChargeByDays charge with internal key 12 and
					// room 3 gives "5~1~12~3". A recurring charge never gets the room part.
					string sBarcode = li.iItemId.ToString() + "~" + iTypeRef.ToString() + "~" + li.iItemInternalKey.ToString();
					if (li.eRefType != eRefType_t.RecurringExtraCharge && li.iRoomId > 0)
					{
						sBarcode = sBarcode + "~" + li.iRoomId.ToString();
					}
					HtmlElement ddCombo = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + UIIndex.ToString());
					if (ddCombo != null)
					{
						// When the dropdown is marked NeedFill, only items whose barcode equals
						// the built barcode are added as options. This lets the value set below
						// match an option.
						if (ddCombo.GetAttribute("NeedFill") == bool.TrueString)
						{
							for (int j = 0; j < _aItemsList.Count; j++)
							{
								if (((CSimpleItem)_aItemsList[j]).sBarcode == sBarcode)
								{
									webBrowser1.Document.InvokeScript("AddOption", new string[]
									{
										ddCombo.Id.ToString(),
										((CSimpleItem)_aItemsList[j]).sDesc,
										((CSimpleItem)_aItemsList[j]).sBarcode
									});
								}
							}
						}
						ddCombo.SetAttribute("value", sBarcode);
						ddCombo.SetAttribute("disabled", "disabled");
					}
				}
				// Each line takes the country currency, an exchange rate of one and the VAT rate
				// from the parameters.
				lCurrency = _Token.iCountryCurrency;
				cExchangeRate = decimal.One;
				cVat = _Params.cVat;
				if (lCurrency != _Token.iCountryCurrency)
				{
					HtmlElement ddCombo = webBrowser1.Document.GetElementById("ddliLinesCurrency;" + UIIndex.ToString());
					ddCombo.SetAttribute("value", lCurrency.ToString());
					ddCombo.SetAttribute("disabled", "disabled");
					ddCombo = webBrowser1.Document.GetElementById("tbcExchangeRate;" + lCurrency.ToString());
					ddCombo.SetAttribute("value", cExchangeRate.ToString());
					ddCombo.SetAttribute("disabled", "disabled");
				}
				string sDesc = li.sDesc;
				// The value goes through its string form to become a decimal.
				decimal cValue = System.Convert.ToDecimal(li.cValue.ToString());
				webBrowser1.Document.GetElementById("chkYesno;" + UIIndex.ToString()).SetAttribute("checked", "checked");
				webBrowser1.Document.GetElementById("chkYesno;" + UIIndex.ToString()).SetAttribute("disabled", "");
				HtmlElement lControl = webBrowser1.Document.GetElementById("tbsDesc;" + UIIndex.ToString());
				lControl.SetAttribute("value", sDesc);
				webBrowser1.Document.GetElementById("ddliLinesCurrency;" + UIIndex.ToString()).SetAttribute("disabled", "disabled");
				lControl = webBrowser1.Document.GetElementById("chkNoVat;" + UIIndex.ToString());
				// No-VAT is ticked unless VAT is above zero and the client is not marked no-VAT.
				// For example, a VAT of 0 always ticks it.
				lControl.SetAttribute("checked", (_Params.cVat > decimal.Zero && !_Client.bNoVat) ? "" : "checked");
				webBrowser1.Document.GetElementById("chkNoVat;" + UIIndex.ToString()).SetAttribute("disabled", "disabled");
				webBrowser1.Document.GetElementById("tbiQty;" + UIIndex.ToString()).SetAttribute("value", "1");
				webBrowser1.Document.GetElementById("tbcUnitPrice;" + UIIndex.ToString()).SetAttribute("value", cValue.ToString("N2"));
				webBrowser1.Document.GetElementById("tbcPrice;" + UIIndex.ToString()).SetAttribute("value", cValue.ToString("N2"));
				webBrowser1.Document.GetElementById("tbsDesc;" + UIIndex.ToString()).SetAttribute("ReadOnly", "ReadOnly");
				webBrowser1.Document.GetElementById("tbcPrice;" + UIIndex.ToString()).SetAttribute("ReadOnly", "ReadOnly");
				// The grey background is appended to the existing style rather than replacing it.
				webBrowser1.Document.GetElementById("tbsDesc;" + UIIndex.ToString()).Style = webBrowser1.Document.GetElementById("tbsDesc;" + UIIndex.ToString()).Style + ";background-color:#EFEDEA";
				// The invoice line mirrors the row just filled. Its base document is the order id
				// of the source charge, and it keeps the charge's ref ids, room and item key.
				CInvoiceLine CInvoiceLine = new CInvoiceLine();
				CInvoiceLine.iResItemId = li.iItemId;
				CInvoiceLine.sDesc = sDesc;
				CInvoiceLine.cPrice = cValue;
				CInvoiceLine.bIsReservationLine = false;
				CInvoiceLine.iLineId = -1;
				CInvoiceLine.bInclude = true;
				CInvoiceLine.eTaxBaseDocType = eTaxBaseDocType_t.BaseOn_oInvoice;
				CInvoiceLine.iBaseDocId = li.iOrderId;
				CInvoiceLine.eTaxDealType = eTaxDealType_t.GoodsTransfer;
				CInvoiceLine.eRefType = li.eRefType;
				CInvoiceLine.iRefId = li.iRefId;
				CInvoiceLine.iRefId2 = li.iRefId2;
				CInvoiceLine.iRefRoomId = li.iRoomId;
				CInvoiceLine.iItemInternalKey = li.iItemInternalKey;
				CInvoiceLine.iCurrency = lCurrency;
				CInvoiceLine.cExchangeRate = cExchangeRate;
				CInvoiceLine.cVat = cVat;
				_Invoice.lstInvoiceLines.Add(CInvoiceLine);
			}
			// One more row is added after the charges and its checkbox ticked. The empty catch
			// ignores a missing element.
			LoadNewLine(++UIIndex);
			try
			{
				webBrowser1.Document.GetElementById("chkYesno;" + UIIndex.ToString()).SetAttribute("checked", "checked");
			}
			catch
			{
			}
			// The first row's price blur handler is run once, after all rows are in place.
			OnBlur("tbcPrice;0", "");
		}

		/// <summary>
		/// Replaces Invoice.lstTenderLines with the base invoice's tenders for the current item id,
		/// each amount negated. Returns true when the sum of the stored positive amounts is within
		/// less than one of Invoice.cAmount. Example: tenders 60 and 40.50 against 100 differ by
		/// 0.50, so true; against 99 the difference is 1.50, so false.
		/// </summary>
		private bool FillRecieptCredit(int iBaseInvoiceInternalKey, ref BCInvoice Invoice)
		{
			string sql = "select IT.iTenderId, IT.cAmount, IT.sDetails, IT.iCurrency, IT.cExchangeRate from InvoiceTender as IT where IT.iItemId = " + _GGlobals.iResItemId.ToString() + " and iInvoiceInternalKey = " + iBaseInvoiceInternalKey.ToString();
			DataSet ds = _mdb.ds(sql);
			Invoice.lstTenderLines = new List<CInvoiceTenderLine>();
			decimal iSubTotal = 0m;
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				CInvoiceTenderLine li = new CInvoiceTenderLine();
				DataRow r = ds.Tables[0].Rows[i];
				li.iTenderId = System.Convert.ToInt16(r["iTenderId"]);
				li.cAmount = decimal.MinusOne * System.Convert.ToDecimal(r["cAmount"].ToString());
				li.sDetails = System.Convert.ToString(r["sDetails"]);
				li.iCurrency = System.Convert.ToInt16(r["iCurrency"]);
				li.cExchangeRate = System.Convert.ToDecimal(r["cExchangeRate"].ToString());
				Invoice.lstTenderLines.Add(li);
				// The total uses the stored, un-negated amount, so it compares against a positive
				// invoice amount.
				iSubTotal += System.Convert.ToDecimal(r["cAmount"].ToString());
			}
			return Math.Abs(iSubTotal - Invoice.cAmount) < decimal.One;
		}

		/// <summary>
		/// The key uses the current item id. The call treats the order as both first and last, with
		/// no client grouping.
		/// </summary>
		private void LoadByOrder(eFrmInvoice_OpenParamType_t eOpenParamType, int iOrderId)
		{
			COrderKey OrderKey = new COrderKey();
			OrderKey.iItemId = _GGlobals.iResItemId;
			OrderKey.iOrderId = iOrderId;
			LoadByOrder(eOpenParamType, OrderKey, false, true, true);
		}

		private void LoadByOrder(eFrmInvoice_OpenParamType_t eOpenParamType, COrderKey OrderKey)
		{
			LoadByOrder(eOpenParamType, OrderKey, false, true, true);
		}

		/// <summary>
		/// Same defaults as a single order, with the extra flag set to true for a down-payment-only
		/// load.
		/// </summary>
		private void LoadByOrder_DownPaymentOnly(eFrmInvoice_OpenParamType_t eOpenParamType, COrderKey OrderKey)
		{
			LoadByOrder(eOpenParamType, OrderKey, false, true, true, true, eInvoiceType_t.OrderInvoice);
		}

		/// <summary>
		/// Defaults the extra flag to false and the invoice type to OrderInvoice.
		/// </summary>
		private void LoadByOrder(eFrmInvoice_OpenParamType_t eOpenParamType, COrderKey OrderKey, bool bClientGroupByInvoice, bool bFirstOrder, bool bLastOrder)
		{
			LoadByOrder(eOpenParamType, OrderKey, bClientGroupByInvoice, bFirstOrder, bLastOrder, false, eInvoiceType_t.OrderInvoice);
		}
	}
}
