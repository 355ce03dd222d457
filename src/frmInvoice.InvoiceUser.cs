/*
 * Implements the invoice engine's InvoiceUser interface on this form. The engine reads page fields
 * from the invoice page in webBrowser1, reads lines from FrmGui.Lines, and reads session values
 * from _Token, _Params and _GGlobals. Several members run SQL through _mdb. Others open the
 * card-clearing dialog and save its slip, print, show message boxes, and take back results through
 * the RetVal setters. Many getters return 0, 1 or an empty string when a field is missing or its
 * text won't convert. Members that read the page use webBrowser1.Document without a null check, so
 * the page must be loaded before they are called.
 */
namespace GarveZo;

public partial class frmInvoice : System.Windows.Forms.Form, EZBrain.Invoice.InvoiceUser
{
	public string ZipCode
	{
		get
		{
			return ValueOf("tbsZipCode");
		}
	}

	public short ClientLang
	{
		get
		{
			// GetElementById returns null for a missing element. GetAttribute is inside the try,
			// so a missing element and a non-numeric value (say "abc") both end in the catch and
			// give 0.
			System.Windows.Forms.HtmlElement item = webBrowser1.Document.GetElementById("ddliLang");
			try
			{
				return System.Convert.ToInt16(item.GetAttribute("value"));
			}
			catch
			{
				return 0;
			}
		}
	}

	public string NoVat
	{
		get
		{
			// Returns the raw checked attribute text, not a bool. Reciepts compares this kind of
			// text with true.ToString(). There is no null check, so a missing checkbox throws
			// here.
			return webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked");
		}
	}

	public string ClientUniqueId
	{
		get
		{
			return ValueOf("tbsID");
		}
	}

	/// <summary>
	/// Copies every field of the passed client onto a database-bound CClient created over _mdb.
	/// </summary>
	public int InsUpdClient(EZCommon.BCClient Client)
	{
		var cClient = new EZdb.CClient(_mdb);
		cClient.iItemId = Client.iItemId;
		cClient.iClientId = Client.iClientId;
		cClient.sFullName = Client.sFullName;
		cClient.sEmailAdd = Client.sEmailAdd;
		cClient.sTel1 = Client.sTel1;
		cClient.sTel2 = Client.sTel2;
		cClient.sFax = Client.sFax;
		cClient.sAddress = Client.sAddress;
		cClient.sAddress2 = Client.sAddress2;
		cClient.sZipCode = Client.sZipCode;
		cClient.iLang = Client.iLang;
		cClient.bNoVat = Client.bNoVat;
		cClient.sID = Client.sID;
		// The save always runs first. The && only decides what follows: the client id is returned
		// only when the save succeeds and the app runs in Client mode. In that case Clients
		// replication starts on another thread from two minutes back, so a call at 10:00 passes
		// 09:58. A successful save in any other mode still returns 0.
		if (cClient.InsUpdClient(_Token, this._mdb, _Service) && this._Token.eAppMode == EZCommon.AppMode.Client)
		{
			EZdb.CDoRepl.ReplOneTbl_OnDiferentThread(this._Token, "Clients", System.DateTime.Now.AddMinutes(-2.0));
			return cClient.iClientId;
		}

		return 0;
	}

	public short HPIndex
	{
		get
		{
			return _Params.iHPIndex;
		}
	}

	public EZCommon.eAttribution_t Attribution
	{
		get
		{
			return _Params.eAttribution;
		}
	}

	public short ResItemId
	{
		get
		{
			return _GGlobals.iResItemId;
		}
	}

	public short GlobalsiResItemIdiInvoiceItemId
	{
		get
		{
			// Looks the item up through _Token.GetItem by _GGlobals.iResItemId.
			// GGlobalsItemInvoiceItemId below reads _GGlobals.Item directly instead.
			return _Token.GetItem(_GGlobals.iResItemId).iInvoiceItemId;
		}
	}

	public short GGlobalsItemItemId
	{
		get
		{
			return _GGlobals.Item.iItemId;
		}
	}

	public short GGlobalsItemInvoiceItemId
	{
		get
		{
			return _GGlobals.Item.iInvoiceItemId;
		}
	}

	public int ReservationsLineId
	{
		get
		{
			return _iReservationsLineId;
		}
	}

	public System.Collections.Generic.List<decimal> ExchangeRates
	{
		get
		{
			// Always returns exactly five rates, in the order of fields tbcExchangeRate;0 to
			// tbcExchangeRate;4.
			var list = new System.Collections.Generic.List<decimal>();
			for (int i = 0; i < 5; i++)
			{
				var htmlElementCollection = webBrowser1.Document.GetElementById("tbcExchangeRate;" + i);
				try
				{
					// A missing or empty field gives 1, and text that won't convert gives 1
					// through the catch. For example, fields "3.5", "", (missing), "x", "4" give
					// [3.5, 1, 1, 1, 4].
					var value = ((htmlElementCollection != null && htmlElementCollection.GetAttribute("value") != "") ? System.Convert.ToDecimal(htmlElementCollection.GetAttribute("value")) : 1m);
					list.Add(value);
				}
				catch
				{
					list.Add(1m);
				}
			}

			return list;
		}
	}

	public short CountryAdditionalCurrency
	{
		get
		{
			return _Params.iCountryAdditionalCurrency;
		}
	}

	public void SetExchangeRate(int Index, short Currency, decimal ExchangeRate)
	{
		// Currency picks the entry in _Params.lstExchangeRates, and Index picks the page field.
		// The two are set independently.
		_Params.lstExchangeRates.SetExchangeRate(Currency, ExchangeRate);
		var htmlElement = webBrowser1.Document.GetElementById("tbcExchangeRate;" + Index);
		if (htmlElement != null)
		{
			// A rate of exactly 1 is written as an empty field, and ExchangeRates reads an empty
			// field back as 1, so the value survives the round trip.
			htmlElement.SetAttribute("value", (ExchangeRate != 1m) ? ExchangeRate.ToString() : "");
		}
	}

	public bool LocationHeadOffice
	{
		get
		{
			// True for the head office itself; otherwise the head office station flag decides.
			if (!_Token.bHeadOffice)
			{
				return _Token.bHeadOfficeStation;
			}

			return true;
		}
	}

	public bool ReceiptWithDetails
	{
		get
		{
			return _bReceiptWithDetails;
		}
	}

	public string VatIncluded
	{
		get
		{
			return ValueOf("ddlVatIncluded");
		}
	}

	public string PriceAfterVat
	{
		get
		{
			return ValueOf("tbcPriceAfterVat");
		}
	}

	public decimal TotalVat
	{
		get
		{
			return _cTotal_Vat;
		}
	}

	public string Reciept
	{
		get
		{
			return ValueOf("tbcAdvance;0");
		}
	}

	public string Reference
	{
		get
		{
			return ValueOf("tbsRemark");
		}
	}

	public string PaymentDate
	{
		get
		{
			return ValueOf("tbsdtPayment");
		}
	}

	public string InvoiceTypeName
	{
		get
		{
			// The text of the type list's chosen option.
			var htmlElement = webBrowser1.Document.GetElementById("ddlInvoiceType");
			foreach (System.Windows.Forms.HtmlElement Option in htmlElement.Children)
			{
				// Finds the child option whose value equals the list's current value. The first
				// match wins, and the getter returns "" when none match.
				if (Option.GetAttribute("value") == htmlElement.GetAttribute("value"))
				{
					return Option.InnerText;
				}
			}

			return "";
		}
	}

	public string Date
	{
		get
		{
			return ValueOf("tbsdtValue");
		}
	}

	/// <summary>
	/// Counts the entries in FrmGui.Lines.lst. The InvoiceLine accessors below take a position from
	/// 0 up to this count minus one.
	/// </summary>
	public int InvoiceLines => FrmGui.Lines.lst.Count;

	public bool InvoiceLineActive(int Line)
	{
		// Every InvoiceLine accessor copies lst.Values into a new list and indexes it. Line is
		// therefore a position in that enumeration order, not a key. A position outside the range
		// throws ArgumentOutOfRangeException, and each call copies the whole collection.
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].bActive;
	}

	public string InvoiceLineDesc(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].sDesc;
	}

	public short InvoiceLineQty(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iQty;
	}

	public decimal InvoiceLinePrice(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].cPrice;
	}

	public short InvoiceLineCurrency(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iCurrency;
	}

	public decimal InvoiceLineUnitPrice(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].cUnitPrice;
	}

	public bool InvoiceLineExtra(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].bExtra;
	}

	public bool InvoiceLineNoVat(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].bNoVat;
	}

	public short InvoiceLineResItemId(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iResItemId;
	}

	public EZCommon.eRefType_t InvoiceLineRefType(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].eRefType;
	}

	public short InvoiceLineRefRoomId(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iRefRoomId;
	}

	public int InvoiceLineRefId(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iRefId;
	}

	public int InvoiceLineRefId2(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iRefId2;
	}

	public int InvoiceLineItemInternalKey(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iItemInternalKey;
	}

	public string InvoiceLineItem(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].sItemInternalKey;
	}

	public EZCommon.eTaxBaseDocType_t InvoiceLineTaxBaseDocType(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].eTaxBaseDocType;
	}

	public EZCommon.eTaxDealType_t InvoiceLineTaxDealType(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].eTaxDealType;
	}

	public int InvoiceLineBaseDocId(int Line)
	{
		return System.Linq.Enumerable.ToList<GarveZo.MyClasses.CGui_InvLine>(FrmGui.Lines.lst.Values)[Line].iBaseDocId;
	}

	public decimal Vat => _cVat;

	public decimal VatRooms => _cVatRooms;

	public System.Tuple<int, short> GetRoom(short ItemId, int LineId)
	{
		System.Data.DataSet dataSet = null;
		// Reads the sub-item and room of one reservation line, chosen by item id and line id.
		string query = string.Format("select iSubItemId, iRoomId from Reservations where iItemId = {0} and iLineId = {1}", ItemId, LineId);
		dataSet = _mdb.ds(query);
		// Returns null when there is no matching row. When several rows match, only the first is
		// used.
		if (dataSet.Tables[0].Rows.Count > 0)
		{
			return new System.Tuple<int, short>(System.Convert.ToInt32(dataSet.Tables[0].Rows[0]["iSubItemId"]), System.Convert.ToInt16(dataSet.Tables[0].Rows[0]["iRoomId"]));
		}

		return null;
	}

	/// <summary>
	/// Returns the stored decimal. NikuyMasBaMakor below returns the page field's text instead.
	/// </summary>
	public decimal _NikuyMasBaMakor
	{
		get
		{
			return _cNikuyMasBaMakor;
		}
	}

	public string NikuyMasBaMakor
	{
		get
		{
			return ValueOf("cNikuyMasBaMakor");
		}
	}

	public decimal Discount
	{
		get
		{
			decimal result;
			var htmlElement = webBrowser1.Document.GetElementById("tbcDiscount");
			if (htmlElement != null)
			{
				// A missing element or an empty value gives 0. Non-numeric text is not caught, so
				// Convert.ToDecimal throws FormatException.
				result = ((!(htmlElement.GetAttribute("value") == "")) ? (System.Convert.ToDecimal(htmlElement.GetAttribute("value"))) : 0m);
			}
			else
			{
				result = 0m;
			}

			return result;
		}
	}

	public bool IsManualInvoice => _bIsManualInvoice;

	public bool HasPrevReciepts => _bHasPrevReciepts;

	public System.Collections.Generic.List<EzModel.Data.Entity.Reciept> Reciepts
	{
		get
		{
			var list = new System.Collections.Generic.List<EzModel.Data.Entity.Reciept>();
			var htmlElement = webBrowser1.Document.GetElementById("chkAdvance;0");
			// Walks the numbered pairs chkAdvance;i and tbcAdvance;i and stops when checkbox i+1
			// is absent. If chkAdvance;0 and chkAdvance;1 exist, two receipts are returned.
			for (int i = 0; htmlElement != null; i++)
			{
				// Must run before the next line, which reuses htmlElement for the amount field.
				bool active = htmlElement.GetAttribute("checked") == true.ToString();
				htmlElement = webBrowser1.Document.GetElementById("tbcAdvance;" + i);
				decimal amount;
				try
				{
					// A missing amount field or bad text throws inside the try, so the receipt is
					// still added, with amount 0.
					amount = System.Convert.ToDecimal(htmlElement.GetAttribute("value"));
				}
				catch
				{
					amount = 0m;
				}

				list.Add(new EzModel.Data.Entity.Reciept
				{
					Active = active,
					Amount = amount
				});
				htmlElement = webBrowser1.Document.GetElementById("chkAdvance;" + (i + 1));
			}

			return list;
		}
	}

	public int InvoiceCreditBasedOn => _iInvoiceCreditBasedOn;

	public int ExistInvoiceOrderId(short ItemId, int InvoiceInternalKey)
	{
		// Looks up one invoice header by its item id and internal key and returns iOrderId as a
		// scalar.
		string query = "select iOrderId from InvoiceHeader where iItemId = " + ItemId + " and iInvoiceInternalKey = " + InvoiceInternalKey;
		return System.Convert.ToInt32(_mdb.ExecuteScaler(query));
	}

	public EZCommon.eInvoiceType_t ExistInvoiceType
	{
		get
		{
			// Reads the type of the invoice whose key is _iInvoiceCreditBasedOn, under the current
			// item's invoice item id.
			string query = "select iInvoiceType from InvoiceHeader where iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _iInvoiceCreditBasedOn;
			return (EZCommon.eInvoiceType_t)System.Convert.ToInt32(_mdb.ExecuteScaler(query));
		}
	}

	public System.Data.DataSet ExistInvoiceTenders(int iBaseInvoiceInternalKey)
	{
		// Filters on _GGlobals.iResItemId. ExistInvoiceType above uses
		// _GGlobals.Item.iInvoiceItemId instead.
		string query = "select IT.iTenderId, IT.cAmount, IT.sDetails, IT.iCurrency, IT.cExchangeRate from InvoiceTender as IT where IT.iItemId = " + _GGlobals.iResItemId + " and iInvoiceInternalKey = " + iBaseInvoiceInternalKey;
		return _mdb.ds(query);
	}

	public bool RecieptClosingInvoices => _bRecieptClosingInvoices;

	public decimal RecieptClosingInvoicesAmount => _cRecieptClosingInvoices;

	public bool TakeInAccountPrevOpenReciepts => _bTakeInAccountPrevOpenReciepts;

	public System.Data.DataSet InvoiceAmounts
	{
		get
		{
			string text = "";
			// Sums the line amounts per currency over the invoices listed in
			// _lstRecieptClosingInvoices.
			text = "select iCurrency, sum(cAmount) as cAmount from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey in (";
			for (int i = 0; i < _lstRecieptClosingInvoices.Count; i++)
			{
				if (i > 0)
				{
					text += ",";
				}

				// Each entry is cast to CInvoice and then viewed as BCInvoiceBase to read its
				// internal key. Keys 12 and 15 build "in (12,15)".
				text += ((EZBrain.Invoice.BCInvoiceBase)(EZResMgr.CInvoice)_lstRecieptClosingInvoices[i]).iInvoiceInternalKey;
			}

			text += ")";
			// Puts _Token.iInvoiceItemId into the text by string replacement, not as a query
			// parameter. Item 3 gives "iItemId = 3".
			text = text.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
			text += " group by iCurrency";
			return _mdb.ds(text);
		}
	}

	public bool Confirm(int Msg, byte Buttons, byte Icon)
	{
		// Looks the message id up in the current language. The bytes are cast to the WinForms
		// button and icon enums. Only DialogResult.OK counts as true, so Yes on a YesNo box
		// returns false.
		return EZMiscForms.CMsg.Show(this._Token, _mdb.Msg(Msg, _Token.eLang), (System.Windows.Forms.MessageBoxButtons)Buttons, (System.Windows.Forms.MessageBoxIcon)Icon) == System.Windows.Forms.DialogResult.OK;
	}

	public bool Confirm(string Msg, byte Buttons, byte Icon)
	{
		return EZMiscForms.CMsg.Show(this._Token, Msg, (System.Windows.Forms.MessageBoxButtons)Buttons, (System.Windows.Forms.MessageBoxIcon)Icon) == System.Windows.Forms.DialogResult.OK;
	}

	public int ServiceInvoiceBasedOn => _iServiceInvoiceBasedOn;

	public System.Tuple<bool, EzModel.Data.Entity.CreditTrans, string, bool> ClearCard(EZBrain.Invoice.TenderCard DebitCard, bool bGoOn, EZBrain.Invoice.CInvoiceTenderLine TenderLine)
	{
		EZResMgr.Forms.EZCredit eZCredit = null;
		// A foreign item clears through its call-center item; otherwise the invoice's reservation
		// item is used.
		eZCredit = ((!_GGlobals.Item.bForeignItem) ? new EZResMgr.Forms.EZCredit(_Token, _mdb, _Invoice.iResItemId) : new EZResMgr.Forms.EZCredit(_Token, _mdb, _GGlobals.Item.iCallCntrItemId));
		string sCCNumber = ((DebitCard != null) ? DebitCard.sCardNo : string.Empty);
		string sAthorizedNumber = ((DebitCard != null) ? DebitCard.sAouthorizationNo : string.Empty);
		int iCardType = ((DebitCard != null) ? DebitCard.iCardType : 0);
		string text = ((DebitCard != null) ? DebitCard.sExp : string.Empty);
		int expMonth = 0;
		int expYear = 0;
		try
		{
			// Takes the first two characters as the month and the last two as the year: "0526"
			// gives month 5, year 26. Empty text gives month 1 and the current four-digit year. If
			// either conversion throws, the values already set are kept and the rest stay 0.
			expMonth = (string.IsNullOrEmpty(text) ? 1 : System.Convert.ToInt32(text.Substring(0, 2)));
			expYear = (string.IsNullOrEmpty(text) ? System.DateTime.Now.Year : System.Convert.ToInt32(text.Substring(text.Length - 2)));
		}
		catch
		{
		}

		string sOwnerId = ((DebitCard != null) ? DebitCard.sID : string.Empty);
		string sCVV = ((DebitCard != null) ? DebitCard.sCVV : string.Empty);
		string sValidationNumber = ((DebitCard != null) ? DebitCard.sAouthorizationNo : string.Empty);
		bool flag = DebitCard != null && DebitCard.bEzToken;
		// Without bGoOn, or without the Gold bit in the item's license, the action is
		// CancelLastTransaction. Otherwise a non-empty authorization number selects Goodwill and
		// an empty one selects Regular. The same number is also passed as sValidationNumber.
		EZCommon.eCC_ActionType_t eActionType = ((!bGoOn || ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & System.Convert.ToInt32(EZCommon.eLicenseType_t.Gold)) == 0)) ? EZCommon.eCC_ActionType_t.CancelLastTransaction : ((!(sAthorizedNumber.Length > 0)) ? EZCommon.eCC_ActionType_t.Regular : EZCommon.eCC_ActionType_t.Goodwill));
		// Sends the amount in the tender's own currency, rounded to two places: 350 at rate 3.5 is
		// 100.00. A zero rate throws DivideByZeroException.
		eZCredit.OpenArgs("FrmInvoice", System.Math.Round(TenderLine.cAmount / TenderLine.cExchangeRate, 2), TenderLine.iCurrency, eActionType, sValidationNumber, sCCNumber, string.Empty, expMonth, expYear, sOwnerId, sCVV, EZCommon.eCC_PaymentType_t.Regular, 1, string.Empty, iCardType, false);
		eZCredit.sPciToken = ((DebitCard != null) ? DebitCard.sToken : string.Empty);
		eZCredit.bEnableCurrencyInput = false;
		eZCredit.bAllowChangePayments = true;
		eZCredit.bDisabledUserInput = true;
		EZCommon.CCard cCard = System.Linq.Enumerable.FirstOrDefault<EZCommon.CCard>(System.Linq.Enumerable.Where<EZCommon.CCard>(_ResCards, (EZCommon.CCard c) => c.sCardNo == sCCNumber && c.sAouthorizationNo == sAthorizedNumber));
		// Locks the card number field when this card is already in _ResCards, checked and
		// authorized.
		if (cCard != null && cCard.bChecked && !string.IsNullOrEmpty(cCard.sAouthorizationNo))
		{
			eZCredit.bDisabledCardNoInput = true;
		}

		// Without the Gold bit, the terminal credentials come from EzCreditService and EzToken is
		// forced on.
		if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & System.Convert.ToInt32(EZCommon.eLicenseType_t.Gold)) == 0)
		{
			eZCredit.sTermId = EZBrain.CreditCard.EzCreditService.EzTerminalNumber;
			eZCredit.sTermPwd = EZBrain.CreditCard.EzCreditService.EzTerminalPass;
			flag = true;
		}

		eZCredit.EzToken = flag;
		eZCredit.ShowDialog(this);
		EzModel.Data.Entity.CreditTrans item = null;
		string item2 = null;
		// A result of OK and a card that tested OK both count as success. The transaction record
		// and slip XML are built only then; otherwise they stay null in the returned tuple.
		if (eZCredit.DialogResult == System.Windows.Forms.DialogResult.OK || eZCredit.bCardTestedOK)
		{
			item = new EzModel.Data.Entity.CreditTrans
			{
				CardName = eZCredit.sCreditCardName,
				CardCompany = (byte)eZCredit.iCardCredCompany,
				PaymentType = (byte)eZCredit.eCC_PaymentType,
				Payments = (short)eZCredit.iPayments,
				FirstPayment = eZCredit.cFirstPayment,
				OtherPayment = eZCredit.cOtherPayment,
				Token = eZCredit.sPciToken,
				CardNumber = eZCredit.sCardNumber,
				TokenCardNumber = eZCredit.TokenCardNumber,
				Expiry = eZCredit.sExp,
				Owner = eZCredit.sOwnerId,
				EzToken = eZCredit.EzToken,
				Cvv = eZCredit.sCVV,
				Validation = eZCredit.sValidationNumber,
				Terminal = eZCredit.sTermId,
				ClearByEmv = eZCredit.ClearByEmv,
				Action = (byte)eZCredit.eActionType
			};
			item2 = eZCredit.sSlipXml;
		}

		return new System.Tuple<bool, EzModel.Data.Entity.CreditTrans, string, bool>((eZCredit.DialogResult == System.Windows.Forms.DialogResult.OK) || eZCredit.bCardTestedOK, item, item2, eZCredit.bUnknownError);
	}

	/// <summary>
	/// Casts the whole license value. ClearCard tests only its Gold bit.
	/// </summary>
	public EZCommon.eLicenseType_t LicenseType => (EZCommon.eLicenseType_t)_Token.GetItem(_GGlobals.iResItemId).iLicenseType;

	public void HandleSlip(string Slip)
	{
		// A null Slip throws here on Length; an empty one returns without writing.
		if (!(Slip.Length > 0))
		{
			return;
		}

		if (_Invoice.iItemId == 1404)
		{
			EZCommon.CLogger.LogErr("fEZCredit.sSlipXml.Length > 0");
		}

		try
		{
			string sDir = this._Token.sDataDir + "CCSlips\\";
			if (!System.IO.Directory.Exists(sDir))
			{
				System.IO.Directory.CreateDirectory(sDir);
			}

			// Slashes and colons from the culture's date and time text become dots, because
			// neither is allowed in Windows file names.
			string sFileBase = sDir + "EZreditSlip_" + System.DateTime.Now.ToShortDateString().Replace("/", ".") + "_" + System.DateTime.Now.ToLongTimeString().Replace(":", ".");
			string sFile = sFileBase + ".dat";
			int iSuffix = 1;
			// Appends _1, _2 and so on until the name is unused, so slips saved in the same second
			// don't overwrite each other.
			while (System.IO.File.Exists(sFile))
			{
				sFile = sFileBase + "_" + iSuffix + ".dat";
				iSuffix++;
			}

			try
			{
				using System.IO.StreamWriter streamWriter = System.IO.File.CreateText(sFile);
				streamWriter.Write(Slip);
				streamWriter.Flush();
				streamWriter.Close();
			}
			catch (System.Exception)
			{
			}

			// Also overwrites a fixed-name copy of the latest slip in the data directory. Every IO
			// failure in this method is caught and dropped, so callers never learn whether either
			// write happened.
			sFile = _Token.sDataDir + "EZreditSlip.dat";
			try
			{
				using System.IO.StreamWriter streamWriter2 = System.IO.File.CreateText(sFile);
				streamWriter2.Write(Slip);
				streamWriter2.Flush();
				streamWriter2.Close();
			}
			catch (System.Exception)
			{
			}
		}
		catch (System.Exception)
		{
		}
	}

	public void SetItemAttribute(string Name, int Tender, string Attr, string Value)
	{
		// Name and Tender select the element; Attr is set to Value.
		webBrowser1.Document.GetElementById(Name + ";" + Tender).SetAttribute(Attr, Value);
	}

	public string GetItemAttribute(string Name, int Tender, string Attr)
	{
		// Uses the same "Name;Tender" id form as SetItemAttribute. A missing element throws
		// NullReferenceException.
		return webBrowser1.Document.GetElementById(Name + ";" + Tender).GetAttribute(Attr);
	}

	public short TokenItemId => _Token.iItemId;

	public EZCommon.eOrderLineType_t ReservationLineType => _Params.m_Reservation.eLineType;

	public int ReservationOrderId => _Params.m_Reservation.iOrderId;

	public void Clearsucceeded()
	{
		var htmlElement = webBrowser1.Document.GetElementById("btCCCleared_CreateReciept");
		if (htmlElement != null)
		{
			// Calls the page's Show script function with the button's id, and only when that
			// button exists.
			webBrowser1.Document.InvokeScript("Show", new[] { htmlElement.Id });
		}
	}


	public bool InvoiceCreatedSuccess
	{
		get
		{
			return _bInvoiceCreatedSuccess;
		}
		set
		{
			_bInvoiceCreatedSuccess = value;
		}
	}

	public EZCommon.CItem GetItem(short ItemId)
	{
		return _Token.GetItem(ItemId);
	}

	public int Clerk => _Token.iCurrUserId;

	/// <summary>
	/// The engine writes results back through these RetVal setters. Type and amount can only be set
	/// here, not read.
	/// </summary>
	public int RetVal_InvoiceInternalKey
	{
		get
		{
			return _iRetVal_InvoiceInternalKey;
		}
		set
		{
			_iRetVal_InvoiceInternalKey = value;
		}
	}

	public EZCommon.eInvoiceType_t RetVal_InvoiceType
	{
		set
		{
			_eRetVal_InvoiceType = value;
		}
	}

	public decimal RetVal_InvoiceAmount
	{
		set
		{
			_cRetVal_InvoiceAmount = value;
		}
	}

	public bool InsUpdLocalTbl(string TblName, System.Data.DataTable Tbl)
	{
		return EZdb.CDoRepl.InsUpdLocalTbl(_Token, TblName, Tbl);
	}

	public bool RecieptsOnly => _Params.bRecieptsOnly;

	public void OpenDrawer()
	{
		_Token.GeneralEvent.RaiseEvent("OpenDrawer", "");
	}

	public EZCommon.Cache.BCCache Cache
	{
		get
		{
			return _Token.Cache;
		}
		set
		{
			// Assigning the cache through this interface always throws; it can only be read.
			throw new System.Exception();
		}
	}

	public bool PosPrinter => _Token.PrintSettings.bPosPrinter;

	public string SetDefaultPrinter(string AltPrn_EZCreditSlip)
	{
		var printDocument = new System.Drawing.Printing.PrintDocument();
		// Captures the current default printer before switching to the slip printer, and returns
		// that earlier name.
		string printerName = printDocument.PrinterSettings.PrinterName;
		EZMiscForms.CMisc2.SetDefaultPrinter(AltPrn_EZCreditSlip);
		return printerName;
	}

	public void PosPrint_CCSlip(string sXML)
	{
		EZResMgr.MyClasses.CPrintingProcs.PosPrint_CCSlip(_Token, _mdb, sXML);
	}

	public void ShowSlip(string sXML, string AltPrn_EZCreditSlip)
	{
		var frmSimpleHtml = new EZResMgr.frmSimpleHtml(_Token);
		frmSimpleHtml.sTitle = _Token.Dictionary.Translate("EZCredit", _Token.eLang);
		frmSimpleHtml.sXslPath = EZMiscForms.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "EZCredit_Slip.xsl");
		if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
		{
			EZCommon.CLogger.LogErr($"6699 {15}");
		}

		frmSimpleHtml.sXML = sXML;
		// The slip XML is passed with the EZCCSlip; prefix for POS printing.
		frmSimpleHtml.sPosPrintParams = "EZCCSlip;" + sXML;
		frmSimpleHtml.LoadHtml(500, 360, _mdb);
		frmSimpleHtml.sAltPrn = AltPrn_EZCreditSlip;
		if (AltPrn_EZCreditSlip.Length > 1)
		{
			frmSimpleHtml.ShowDialog(this);
		}
		else
		{
			frmSimpleHtml.ShowDialog(this);
		}
	}

	public void SetDefalutPrinter(string DefaultPrinter)
	{
		// Raises the general event instead of setting the printer directly.
		_Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", DefaultPrinter);
	}

	public bool PosPrint(EZCommon.ePrnSlipType_t PrnSlipType)
	{
		return _Token.PrintSettings.bPosPrint(PrnSlipType);
	}


	public void InvoicePrint(EZBrain.Invoice.BCInvoiceBase Invoice, bool bPrint, bool bFirstPrint, int Milliseconds)
	{
		if (Milliseconds > 0)
		{
			// Sleeps on the calling thread, which blocks the form if that thread is the UI thread.
			System.Threading.Thread.Sleep(Milliseconds);
		}

		// Any invoice other than EZResMgr.BCInvoice makes this cast throw InvalidCastException.
		EZResMgr.BCInvoice bCInvoice = (EZResMgr.BCInvoice)Invoice;
		bool bPrint2 = bPrint;
		bool bFirstPrint2 = bFirstPrint;
		bCInvoice.Print(this, _GGlobals.Item, Invoice.iInvoiceInternalKey, bPrint2, null, bFirstPrint2);
	}

	public bool IsDialog => _bIsDialog;

	public void Ok()
	{
		// For a form shown with ShowDialog, setting DialogResult also closes the form.
		base.DialogResult = System.Windows.Forms.DialogResult.OK;
	}

	public void CloseDlg()
	{
		Close();
	}

	public void OnReplBroughtData()
	{
		// Raises the general event so that listeners can react to data brought in by replication.
		_Token.GeneralEvent.RaiseEvent("OnReplBroughtData", "");
	}
}
