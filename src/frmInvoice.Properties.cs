/*
 * Maps the invoice form's hosted HTML page to typed values. Many properties read or write input
 * elements of webBrowser1's document by id, parsing text into decimals, shorts and enums, and fall
 * back to zero or a default when parsing fails. The total setters also fill the matching _Forign
 * boxes by dividing by an exchange rate read from the page, in the first non-local currency chosen
 * on the invoice lines. Credit cards are loaded per order into _ResCards, merged with a card
 * parsed from the client's second remark, and offered in a selection dialog. A few flags are
 * computed on first read and cached in nullable fields.
 */
using EZBrain;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using GarveZo.MyClasses;
using EZMiscForms;
using EZResMgr;
using EZResMgr.Forms;
using EzModel.Data.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace GarveZo
{
  public partial class frmInvoice : Form, InvoiceUser
  {
    /// <summary>
    /// Unless closing is forced or an invoice was already created, closing the window runs the same
    /// bt_Click path as the cancel button.
    /// </summary>
    private void frmInvoice_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (_bCloseAnyway || _bInvoiceCreatedSuccess)
        return;
      this.bt_Click("btCancel");
    }

    /// <summary>
    /// Shows or hides the page block with id sId through the page's Show/Hide scripts. It records
    /// the state in a "Shown" attribute and swaps the "_Down"/"_Up" part of the matching
    /// "btSpoiler;" + sId button image. If the block is missing it returns without doing anything,
    /// but the button is assumed to exist once the block does.
    /// </summary>
    private void Spoiler_ShowHide(string sId, bool bShow)
    {
      HtmlElement elementById = this.webBrowser1.Document.GetElementById(sId);
      if (elementById == null)
        return;
      if (bShow)
      {
        this.webBrowser1.Document.InvokeScript("Show", new string[1]{ sId });
        elementById.SetAttribute("Shown", true.ToString());
        elementById = this.webBrowser1.Document.GetElementById("btSpoiler;" + sId);
        elementById.SetAttribute("src", elementById.GetAttribute("src").Replace("_Down", "_Up"));
      }
      else
      {
        this.webBrowser1.Document.InvokeScript("Hide", new string[1]{ sId });
        elementById.SetAttribute("Shown", false.ToString());
        elementById = this.webBrowser1.Document.GetElementById("btSpoiler;" + sId);
        elementById.SetAttribute("src", elementById.GetAttribute("src").Replace("_Up", "_Down"));
      }
    }

    private void QueryCreditCards()
    {
      int iOrderId = 0;
      eOrderLineType_t eOrderLineType = eOrderLineType_t.Rooms;
      short iItemId = 0;
      // A reservation with a positive order id takes precedence. Otherwise the order from the
      // globals is used, always as a rooms line.
      if (this._Params.m_Reservation != null && this._Params.m_Reservation.iOrderId > 0)
      {
        iOrderId = this._Params.m_Reservation.iOrderId;
        eOrderLineType = this._Params.m_Reservation.eLineType;
        iItemId = this._Params.m_Reservation.iItemId;
      }
      else
      {
        iOrderId = this._GGlobals.iOrderId;
        eOrderLineType = eOrderLineType_t.Rooms;
        iItemId = this._GGlobals.iResItemId;
      }
      // Cards are queried only while _ResCards is empty, so repeated calls reuse the loaded list.
      // If a query returns no cards, the next call queries again.
      if (iOrderId <= 0 || this._ResCards.Count != 0)
        return;
      this._ResCards = frmOrder.QueryCreditCards(this._mdb, this._Token.GetItem(this._GGlobals.iResItemId).iLicenseType, (int) iItemId, iOrderId, (int) CtblJoinLine.LineToJoin(eOrderLineType), false);
    }

    private CCard SelectCreditCard()
    {
      // The flag passed to CreditCards is bit 8 of the license type of the globals' reservation
      // item.
      EZBrain.CreditCard.CreditCards selection = new EZBrain.CreditCard.CreditCards((this._Token.GetItem(this._GGlobals.iResItemId).iLicenseType & 8) > 0);
      foreach (CCard card in this._ResCards)
      {
        if (card.bActive)
        {
          CLogger.LogErr(string.Format("card type {0} active", (object) card.iCardType));
          // Each active card is rebuilt from its string form, and bSolid is then set separately.
          CCard ccard = new CCard();
          ccard.FromString(card.ToString());
          ccard.bSolid = card.bSolid;
          // A card that matches an entry in _Cards (see IsCardSelected) is offered with its
          // authorization number, date and amount reset.
          if (this.IsCardSelected(card))
          {
            ccard.sAouthorizationNo = string.Empty;
            ccard.dtAouthorization = new DateTime(2001, 1, 1);
            ccard.cAouthorization = Decimal.Zero;
          }
          selection.Add(ccard);
        }
      }
      try
      {
        // sRemark2 is split on '^' into type, encoded card number, expiry, ID, CVV and,
        // optionally, token and token flag. A remark with fewer than five fields throws on
        // indexing, and the outer catch then skips the card.
        string[] strArray = this._Client.sRemark2.Split(Convert.ToChar("^"));
        if (strArray.Length > 1)
        {
          CCard ccard = new CCard();
          ccard.bSolid = true;
          ccard.iCardType = Convert.ToInt16(strArray[0]);
          ccard.sCardNo = CStr.DeCode_CreditCardNo(strArray[1]);
          ccard.sExp = strArray[2];
          ccard.sID = strArray[3];
          ccard.sCVV = strArray[4];
          // A number shorter than 4 characters drops the card. The expiry checks below then throw
          // on the null reference and keep it null.
          if (ccard.sCardNo.Length < 4)
            ccard = (CCard) null;
          // Reading iExpMonth and iExpYear only tests that the expiry string parses. Any exception
          // discards the card.
          try
          {
            int index = (int) ccard.iExpMonth;
          }
          catch
          {
            ccard = (CCard) null;
          }
          try
          {
            int index = (int) ccard.iExpYear;
          }
          catch
          {
            ccard = (CCard) null;
          }
          // Token fields are optional: a remark without fields 5 and 6 throws here, and the catch
          // keeps the card without a token.
          try
          {
            ccard.sToken = strArray[5];
            ccard.bEzToken = Convert.ToBoolean(strArray[6]);
          }
          catch
          {
          }
          if (ccard != null)
            selection.Add(ccard);
        }
      }
      catch
      {
      }
      // With no candidate cards no dialog is shown. A dialog closed without a choice (Selected ==
      // -1) also yields null.
      if (selection.Count == 0)
        return (CCard) null;
      SelectionForm selectionForm = new SelectionForm(this._Token, this._mdb, (EZBrain.CreditCard.ISelection) selection);
      selectionForm.Text = string.Format("{0} {1}", (object) this._Token.Dictionary.Translate("select", this._Token.eLang), (object) this._Token.Dictionary.Translate("credit card", this._Token.eLang));
      SelectionForm frm = selectionForm;
      frm.ShowDialog();
      if (frm.Selected == -1)
        return (CCard) null;
      return selection[frm.Selected];
    }

    /// <summary>
    /// A card counts as selected when both its number and its authorization number equal those of a
    /// card in _Cards.
    /// </summary>
    private bool IsCardSelected(CCard Selected)
    {
      foreach (CCard card in this._Cards)
      {
        if (Selected.sCardNo == card.sCardNo && Selected.sAouthorizationNo == card.sAouthorizationNo)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Renders the card list to HTML with the CreditCard.xsl stylesheet for the current language.
    /// On any exception it logs the error and returns null.
    /// </summary>
    private string ToCreditCards(EZBrain.CreditCard.CreditCards Cards)
    {
      try
      {
        XmlDocument contents = Cards.ToXml();
        XslCompiledTransform compiledTransform = new XslCompiledTransform();
        string file = XslFactory.XmlXslPath(this._Token, this._mdb, this._Token.eLang, "CreditCard.xsl");
        compiledTransform.Load(file);
        StringWriter t2 = new StringWriter(new StringBuilder());
        compiledTransform.Transform(contents, null, t2);
        // Prefixing bt_Click with window.external routes the page's click handlers to the
        // WebBrowser host's scripting object instead of page script.
        string source = t2.ToString().Replace("bt_Click(", "window.external.bt_Click(");
        string newValue = source.Replace("Images/", this._Token.sImagesDir);
        // For non-English pages, left and right alignments are swapped through a placeholder.
        // Without it, the second replace would turn the just-converted "left" values back into
        // "right".
        if (this._Token.eLang != eLang_t.Eng)
        {
          newValue = newValue.Replace("align=\"left\"", "align=\"XXXleftXXX\"");
          newValue = newValue.Replace("align=\"right\"", "align=\"left\"");
          newValue = newValue.Replace("align=\"XXXleftXXX\"", "align=\"right\"");
        }
        return newValue;
      }
      catch (Exception ex)
      {
        CLogger.LogErr("frmOrders.ToCreditCards", ex);
      }
      return null;
    }

    /// <summary>
    /// When the bVat100 box is checked, the getter returns 100 whatever _Params holds. The setter
    /// still writes only _Params.cVat.
    /// </summary>
    public Decimal _cVat
    {
      get
      {
        return this._bVat100 ? new Decimal(100) : this._Params.cVat;
      }
      set
      {
        this._Params.cVat = value;
      }
    }

    public bool _bVat100
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("bVat100");
        // The checked attribute is compared with bool.ToString(), i.e. "True". A missing element
        // reads as false.
        return elementById != null && elementById.GetAttribute("checked") == true.ToString();
      }
    }

    public Decimal _cVatRooms
    {
      get
      {
        return this._bVat100 ? new Decimal(100) : this._Params.cVatRooms;
      }
      set
      {
        this._Params.cVatRooms = value;
      }
    }

    public eInvoiceType_t _eInvoiceType
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("ddlInvoiceType");
        try
        {
          // A dropdown value of 91 maps to the same type as the fallback. Any other number is cast
          // directly to eInvoiceType_t.
          return Convert.ToInt32(elementById.GetAttribute("value")) == 91 ? eInvoiceType_t.פרטי : (eInvoiceType_t) Convert.ToInt32(elementById.GetAttribute("value"));
        }
        catch
        {
          // Unparsable text resets the dropdown to "0" and returns eInvoiceType_t.פרטי.
          elementById.SetAttribute("value", "0");
          return eInvoiceType_t.פרטי;
        }
      }
      set
      {
        this.webBrowser1.Document.GetElementById("ddlInvoiceType").SetAttribute("value", Convert.ToInt32((object) value).ToString());
      }
    }

    private void Set_lblsAdvancePayment()
    {
      HtmlElement elementById = this.webBrowser1.Document.GetElementById("lblsAdvancePayment");
      string sText;
      // With equal rates the label reads like "VAT 17%". With cVat 17 and cVatRooms 0 it reads
      // "VAT 17%(rooms 0%)", using the translated words.
      if (this._cVat == this._cVatRooms)
      {
        sText = this._Token.Dictionary.Translate("VAT", this._Token.eLang) + " " + this._cVat.ToString() + "%";
      }
      else
      {
        sText = this._Token.Dictionary.Translate("VAT", this._Token.eLang) + " " + this._cVat.ToString() + "%(" + this._Token.Dictionary.Translate("rooms", this._Token.eLang) + " " + this._cVatRooms.ToString() + "%)";
      }
      elementById.InnerText = sText;
    }

    private short iCashRegistrNo
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("ddliCashRegistrNo");
        // A missing element or unparsable value reads as 0.
        short iNo = 0;
        try
        {
          iNo = Convert.ToInt16(elementById.GetAttribute("value"));
        }
        catch
        {
        }
        return iNo;
      }
      set
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("ddliCashRegistrNo");
        elementById.SetAttribute("value", value.ToString());
        // An empty value after setting means the dropdown has no such option. The options are then
        // built from the item's CashRegName status rows, shown as "id - desc". If there are no
        // rows, options 0 to 4 are used instead. A "-1" heading option is added as well, and the
        // value is set again.
        if (elementById.GetAttribute("value") == "")
        {
          DataView dataView = this._mdb.dvtblStatus(this._GGlobals.Item.iInvoiceItemId, "CashRegName");
          int index1 = 0;
          while (index1 < dataView.Count)
          {
            this.webBrowser1.Document.InvokeScript("AddOption", new string[3]{ elementById.Id.ToString(), dataView[index1]["iStatusId"].ToString() + " - " + dataView[index1]["sDesc"].ToString(), dataView[index1]["iStatusId"].ToString() });
            ++index1;
          }
          if (dataView.Count == 0)
          {
            int index2 = 0;
            while (index2 < 5)
            {
              this.webBrowser1.Document.InvokeScript("AddOption", new string[3]{ elementById.Id.ToString(), index2.ToString() + " - " + this._Token.Dictionary.Translate("POS number", this._Token.eLang), index2.ToString() });
              ++index2;
            }
          }
          this.webBrowser1.Document.InvokeScript("AddOption", new string[3]{ elementById.Id.ToString(), "--- " + this._Token.Dictionary.Translate("POS number") + " ---", "-1" });
          elementById.SetAttribute("value", value.ToString());
        }
        // If the value still is not among the options, an option for that exact number is added
        // and selected.
        if (elementById.GetAttribute("value") != "")
          return;
        this.webBrowser1.Document.InvokeScript("AddOption", new string[3]{ elementById.Id.ToString(), value.ToString() + " - " + this._Token.Dictionary.Translate("POS number", this._Token.eLang), value.ToString() });
        elementById.SetAttribute("value", value.ToString());
      }
    }

    public Decimal _cPriceBeforeDiscount
    {
      set
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceBeforeDiscount");
        if (elementById == null)
          return;
        // Zero is shown as an empty box. Other values use N2 in the current culture, e.g. 1234.5
        // becomes "1,234.50" where ',' groups thousands.
        string sValue = value == Decimal.Zero ? "" : value.ToString("N2");
        elementById.SetAttribute("value", sValue);
      }
    }

    public Decimal _cPriceAfterDiscount
    {
      set
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceAfterDiscount");
        if (elementById == null)
          return;
        string sValue = value == Decimal.Zero ? "" : value.ToString("N2");
        elementById.SetAttribute("value", sValue);
      }
    }

    public Decimal _cDocDiscount
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcDiscount");
        // An absent box or unparsable text yields 0.
        Decimal cValue = 0M;
        if (elementById != null)
        {
          try
          {
            cValue = Convert.ToDecimal(elementById.GetAttribute("value"));
          }
          catch
          {
          }
        }
        return cValue;
      }
      set
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcDiscount");
        if (elementById != null)
        {
          // Unlike the price setters, zero is written as "0.00" rather than blank.
          string sValue = value.ToString("N2");
          elementById.SetAttribute("value", sValue);
        }
        HtmlElement genericElement = this.webBrowser1.Document.GetElementById("DiscountArea");
        // DiscountArea is shown only for a positive discount, and this setter assumes that element
        // exists.
        this.webBrowser1.Document.InvokeScript(value > 0M ? "Show" : "Hide", new string[1]{ genericElement.Id });
      }
    }

    private Decimal _cTotal_PriceBeforeVat
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceBeforeVat");
        Decimal cValue = 0M;
        try
        {
          cValue = Convert.ToDecimal(elementById.GetAttribute("value"));
        }
        catch
        {
        }
        return cValue;
      }
      set
      {
        HtmlElement elementById1 = this.webBrowser1.Document.GetElementById("tbcPriceBeforeVat");
        if (elementById1 != null)
        {
          string sValue = value == Decimal.Zero ? "" : value.ToString("N2");
          elementById1.SetAttribute("value", sValue);
        }
        HtmlElement elementById2 = this.webBrowser1.Document.GetElementById("tbcPriceBeforeVat_Forign");
        if (elementById2 == null)
          return;
        Decimal cExchangeRate = Decimal.One;
        // The foreign box uses the first non-local invoice-line currency and that currency's
        // "tbcExchangeRate;" box. If the rate is missing or unparsable, it stays 1.
        short iinvLinesForignCurrency = this._iInvLinesForignCurrency;
        short iCountryCurrency = this._Token.iCountryCurrency;
        if (iinvLinesForignCurrency != iCountryCurrency)
        {
          try
          {
            cExchangeRate = Convert.ToDecimal(this.webBrowser1.Document.GetElementById("tbcExchangeRate;" + iinvLinesForignCurrency.ToString()).GetAttribute("value"));
          }
          catch
          {
          }
        }
        // The box is blanked when the value is 0 or the rate is 1. Example: 1000 at rate 4 gives
        // "250.00" plus the currency symbol.
        string sForeign = value == Decimal.Zero || cExchangeRate == Decimal.One ? "" : (value / cExchangeRate).ToString("N2") + this._Token.GetCurrencySymbol(iinvLinesForignCurrency);
        elementById2.SetAttribute("value", sForeign);
      }
    }

    private Decimal _cTotal_PriceBeforeVat_Forign
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceBeforeVat_Forign");
        Decimal cValue = 0M;
        try
        {
          // The foreign box holds a currency symbol after the number, so both the local and the
          // reservation currency symbols are stripped before parsing. With no reservation, the
          // invoice lines' foreign currency symbol is stripped instead.
          if (elementById != null)
            cValue = Convert.ToDecimal(elementById.GetAttribute("value").Replace(this._Token.sCurrencySymbol, "").Replace(this._Token.GetCurrencySymbol(this._Params.m_Reservation != null ? this._Params.m_Reservation.iCurrency : this._iInvLinesForignCurrency), ""));
        }
        catch
        {
        }
        return cValue;
      }
    }

    private Decimal _cTotal_Vat
    {
      get
      {
        // Unlike the price box, an empty VAT box parses to 0 through the catch.
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcVat");
        Decimal cValue = 0M;
        if (elementById != null)
        {
          try
          {
            cValue = Convert.ToDecimal(elementById.GetAttribute("value"));
          }
          catch
          {
          }
        }
        return cValue;
      }
      set
      {
        HtmlElement elementById1 = this.webBrowser1.Document.GetElementById("tbcVat");
        if (elementById1 != null)
        {
          // VAT is always written as N2, so zero shows "0.00".
          string sValue = value.ToString("N2");
          elementById1.SetAttribute("value", sValue);
        }
        HtmlElement elementById2 = this.webBrowser1.Document.GetElementById("tbcVat_Forign");
        if (elementById2 == null)
          return;
        Decimal cExchangeRate = Decimal.One;
        short iinvLinesForignCurrency = this._iInvLinesForignCurrency;
        short iCountryCurrency = this._Token.iCountryCurrency;
        if (iinvLinesForignCurrency != iCountryCurrency)
        {
          try
          {
            cExchangeRate = Convert.ToDecimal(this.webBrowser1.Document.GetElementById("tbcExchangeRate;" + iinvLinesForignCurrency.ToString()).GetAttribute("value"));
          }
          catch
          {
          }
        }
        // Same conversion as the price boxes: 170 at rate 4 gives "42.50" plus the symbol of the
        // line currency.
        string sForeign = value == Decimal.Zero || cExchangeRate == Decimal.One ? "" : (value / cExchangeRate).ToString("N2") + this._Token.GetCurrencySymbol(iinvLinesForignCurrency);
        elementById2.SetAttribute("value", sForeign);
      }
    }

    private Decimal _cTotal_PriceAfterVat
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceAfterVat");
        Decimal cValue = 0M;
        try
        {
          // The main after-VAT box is parsed with the same symbol stripping as the foreign boxes.
          cValue = Convert.ToDecimal(elementById.GetAttribute("value").Replace(this._Token.sCurrencySymbol, "").Replace(this._Token.GetCurrencySymbol(this._Params.m_Reservation != null ? this._Params.m_Reservation.iCurrency : this._iInvLinesForignCurrency), ""));
        }
        catch
        {
        }
        return cValue;
      }
      set
      {
        HtmlElement elementById1 = this.webBrowser1.Document.GetElementById("tbcPriceAfterVat");
        if (elementById1 != null)
        {
          // Zero is shown as blank, which the getter above reads back as 0.
          string sValue = value == Decimal.Zero ? "" : value.ToString("N2");
          elementById1.SetAttribute("value", sValue);
        }
        HtmlElement elementById2 = this.webBrowser1.Document.GetElementById("tbcPriceAfterVat_Forign");
        if (elementById2 == null)
          return;
        Decimal cExchangeRate = Decimal.One;
        short iinvLinesForignCurrency = this._iInvLinesForignCurrency;
        short iCountryCurrency = this._Token.iCountryCurrency;
        if (iinvLinesForignCurrency != iCountryCurrency)
        {
          try
          {
            cExchangeRate = Convert.ToDecimal(this.webBrowser1.Document.GetElementById("tbcExchangeRate;" + iinvLinesForignCurrency.ToString()).GetAttribute("value"));
          }
          catch
          {
          }
        }
        string sForeign = value == Decimal.Zero || cExchangeRate == Decimal.One ? "" : (value / cExchangeRate).ToString("N2") + this._Token.GetCurrencySymbol(iinvLinesForignCurrency);
        elementById2.SetAttribute("value", sForeign);
      }
    }

    private Decimal _cTotal_PriceAfterVat_Forign
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPriceAfterVat_Forign");
        Decimal cValue = 0M;
        try
        {
          if (elementById != null)
          {
            // Stripping both symbols lets the value parse whichever of the two currencies the box
            // was written in.
            cValue = Convert.ToDecimal(elementById.GetAttribute("value").Replace(this._Token.sCurrencySymbol, "").Replace(this._Token.GetCurrencySymbol(this._Params.m_Reservation != null ? this._Params.m_Reservation.iCurrency : this._iInvLinesForignCurrency), ""));
          }
        }
        catch
        {
        }
        return cValue;
      }
    }

    private short _iInvLinesForignCurrency
    {
      get
      {
        // The element for index 0 only starts the loop; the body re-reads from index 0 and stops
        // at the first missing index.
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("ddliLinesCurrency;0");
        short iCountryCurrency = this._Token.iCountryCurrency;
        int index = 0;
        while (elementById != null)
        {
          elementById = this.webBrowser1.Document.GetElementById("ddliLinesCurrency;" + index.ToString());
          if (elementById != null)
          {
            short iCurrency = this._Token.iCountryCurrency;
            try
            {
              iCurrency = Convert.ToInt16(elementById.GetAttribute("value"));
            }
            catch
            {
            }
            // The first line whose currency differs from the country currency decides the result.
            // Lines with unparsable values count as the country currency, and with no such line
            // the country currency is returned.
            if (iCurrency != this._Token.iCountryCurrency)
              return iCurrency;
          }
          ++index;
        }
        return iCountryCurrency;
      }
    }

    /// <summary>
    /// Shows the discount column header and the ninth cell of every invoice line. It also shows the
    /// cell at index Lines.Count, one past the last line, when that element exists.
    /// </summary>
    public void ShowResDiscountColumn()
    {
      HtmlElement elementById = this.webBrowser1.Document.GetElementById("tdResDiscountCol");
      if (elementById != null)
        this.webBrowser1.Document.InvokeScript("Show", new string[1]{ elementById.Id });
      int index = 0;
      while (index < this.FrmGui.Lines.Count)
      {
        elementById = this.webBrowser1.Document.GetElementById("InvoiceLineCell9;" + index.ToString());
        if (elementById != null)
          this.webBrowser1.Document.InvokeScript("Show", new string[1]{ elementById.Id });
        ++index;
      }
      elementById = this.webBrowser1.Document.GetElementById("InvoiceLineCell9;" + this.FrmGui.Lines.Count.ToString());
      if (elementById == null)
        return;
      this.webBrowser1.Document.InvokeScript("Show", new string[1]{ elementById.Id });
    }

    public bool _bPayingNoVatAgent_NeedAddVat
    {
      get
      {
        // The cached result is recomputed on first read and whenever the reservation's order id
        // differs from the last one stored.
        bool bRefresh = !this.__bPayingNoVatAgent_NeedAddVat.HasValue;
        if (this._Params.m_Reservation != null && this._Params.m_Reservation.iOrderId != this.__iPayingNoVatAgent_LastOrderId)
          bRefresh = true;
        if (bRefresh)
        {
          bool bNeedAddVat = false;
          int clientId = 0;
          int payClientId = 0;
          bool bPriceWithNoVat = false;
          short itemId = 0;
          short agentId = 0;
          if (this._Params.m_Reservation == null)
          {
            string SQLCmd = "select O.iPayClientId, O.iClientId, O.bPriceWithNoVat, O.iAgentId from Orders as O " + " where O.iItemId = " + this._GGlobals.iResItemId.ToString() + " and O.iOrderId = " + this._GGlobals.iOrderId.ToString() + " and O.iLineType = 0";
            // Without a reservation the order's rooms line (iLineType 0) is read from Orders, and
            // the query expects that row to exist.
            DataRow row = this._mdb.ds(SQLCmd).Tables[0].Rows[0];
            bPriceWithNoVat = Convert.ToBoolean(row["bPriceWithNoVat"]);
            clientId = Convert.ToInt32(row["iClientId"]);
            payClientId = Convert.ToInt32(row["iPayClientId"]);
            itemId = this._GGlobals.iResItemId;
            agentId = Convert.ToInt16(row["iAgentId"]);
          }
          else
          {
            clientId = this._Params.m_Reservation.iClientId;
            payClientId = this._Params.m_Reservation.iPayClientId;
            bPriceWithNoVat = this._Params.m_Reservation.bPriceWithNoVat;
            itemId = this._Params.m_Reservation.iItemId;
            agentId = this._Params.m_Reservation.iAgentId;
          }
          this.__iPayingNoVatAgent_LastOrderId = this._GGlobals.iOrderId;
          // When no paying client is set, a casino-type agent's client becomes the payer.
          if (payClientId == 0 && agentId > (short) 0)
          {
            CAgentLignt caAgentLignt = new CAgentLignt((BCDBInterface) this._DBInterface, itemId);
            caAgentLignt.iAgentId = agentId;
            if (caAgentLignt.iAgentId > (short) 0 && caAgentLignt.eAgentType == eAgentType_t.Casino)
              payClientId = caAgentLignt.iAgentClientId;
          }
          // VAT must be added only when the order is priced without VAT, a different client pays,
          // the payer is a no-VAT client and the guest client is not. Both clients are looked up
          // under the item's parent item.
          if (bPriceWithNoVat && payClientId > 0 && clientId != payClientId)
          {
            short clientsItemId = this._Token.GetItem(itemId).iParentItemId;
            CClientLight ccClientLight1 = new CClientLight(clientsItemId, (BCDBInterface) new CDBInterface(this._mdb));
            ccClientLight1.iClientId = payClientId;
            if (ccClientLight1.bClientNoVat)
            {
              CClientLight ccClientLight2 = new CClientLight(clientsItemId, (BCDBInterface) new CDBInterface(this._mdb));
              ccClientLight2.iClientId = clientId;
              if (!ccClientLight2.bClientNoVat)
                bNeedAddVat = true;
            }
          }
          this.__bPayingNoVatAgent_NeedAddVat = new bool?(bNeedAddVat);
        }
        bool? partypeNeedAddVat = this.__bPayingNoVatAgent_NeedAddVat;
        return partypeNeedAddVat.HasValue && partypeNeedAddVat.GetValueOrDefault();
      }
    }

    public bool _bAssociation
    {
      get
      {
        // The parameter is read once and cached; it is true only when the stored text equals
        // "True".
        if (!this.__bAssociation.HasValue)
          this.__bAssociation = new bool?(this._mdb.GetParam(this._GGlobals.iInvoiceItemId, "bAssociation") == true.ToString());
        bool? bassociation = this.__bAssociation;
        return bassociation.HasValue && bassociation.GetValueOrDefault();
      }
    }

    public bool _bPropertyManagement
    {
      get
      {
        // Same read-once caching as _bAssociation, for the bPropertyManagement parameter.
        if (!this.__bPropertyManagement.HasValue)
          this.__bPropertyManagement = new bool?(this._mdb.GetParam(this._GGlobals.iInvoiceItemId, "bPropertyManagement") == true.ToString());
        bool? propertyManagement = this.__bPropertyManagement;
        return propertyManagement.HasValue && propertyManagement.GetValueOrDefault();
      }
    }

    /// <summary>
    /// Returns an element's value attribute and assumes the element with that id exists.
    /// </summary>
    private string ValueOf(string Id)
    {
      return this.webBrowser1.Document.GetElementById(Id).GetAttribute("value");
    }

    public bool IsServcieOnLine
    {
      get
      {
        return this._Service.IsOnLine;
      }
    }

    public bool InvoiceCreadit_ShowTenderArea
    {
      get
      {
        // Compared with "True"; this getter expects the element to be present.
        return this.webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == true.ToString();
      }
    }

    public string Remark2
    {
      set
      {
        // The text is inserted as HTML, not plain text.
        this.webBrowser1.Document.GetElementById("lblRemark2").InnerHtml = value;
      }
    }

    public bool GuestNameValid
    {
      get
      {
        return this.tbValidate("sUserFullName");
      }
    }

    public List<Payment> PaymentTypes
    {
      get
      {
        // Walks TenderId;0, TenderId;1, … until an id is missing. An unparsable type or amount
        // becomes 0.
        List<Payment> paymentList = new List<Payment>();
        HtmlElement elementById1 = this.webBrowser1.Document.GetElementById("TenderId;0");
        int index = 0;
        while (elementById1 != null)
        {
          int paymentType = 0;
          try
          {
            paymentType = Convert.ToInt32(elementById1.GetAttribute("value"));
          }
          catch
          {
            paymentType = 0;
          }
          Decimal cAmount = 0M;
          elementById1 = this.webBrowser1.Document.GetElementById("TendercPrice;" + index.ToString());
          try
          {
            cAmount = Convert.ToDecimal(elementById1.GetAttribute("value"));
          }
          catch
          {
            cAmount = 0M;
          }
          paymentList.Add(new Payment()
          {
            Type = paymentType,
            Amount = cAmount
          });
          elementById1 = this.webBrowser1.Document.GetElementById("TenderId;" + (index + 1).ToString());
          index = index + 1;
        }
        return paymentList;
      }
    }

    public short CountryCurrency
    {
      get
      {
        return this._Token.iCountryCurrency;
      }
    }

    public Decimal GetExchangeRate(int Currency)
    {
      return this._Params.lstExchangeRates.GetExchangeRate(Currency);
    }

    public List<Payment> Payments
    {
      get
      {
        List<Payment> Tenders = new List<Payment>();
        HtmlElement elementById1 = this.webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
        int index = 0;
        while (elementById1 != null)
        {
          // Tender rows are found through their currency dropdowns, and the amount, credit marker
          // and type are read from the same index.
          elementById1 = this.webBrowser1.Document.GetElementById("ddliTenderCurrency;" + index.ToString());
          if (elementById1 != null)
          {
            int Currency = Convert.ToInt32(elementById1.GetAttribute("value"));
            Decimal cAmount = 0M;
            elementById1 = this.webBrowser1.Document.GetElementById("TendercPrice;" + index.ToString());
            try
            {
              cAmount = Convert.ToDecimal(elementById1.GetAttribute("value"));
            }
            catch
            {
            }
            // CreditDetails is read from the amount box. A non-empty value attaches a new, empty
            // CreditTrans, and a missing or empty value leaves Credit null.
            string sCreditDetails = elementById1.GetAttribute("CreditDetails");
            elementById1 = this.webBrowser1.Document.GetElementById("TenderId;" + index.ToString());
            int PaymentType = 0;
            try
            {
              PaymentType = Convert.ToInt32(elementById1.GetAttribute("value"));
            }
            catch
            {
              PaymentType = 0;
            }
            Tenders.Add(new Payment()
            {
              Type = PaymentType,
              Currency = (short) Currency,
              Amount = cAmount,
              Credit = string.IsNullOrEmpty(sCreditDetails) ? null : new CreditTrans()
            });
          }
          ++index;
        }
        return Tenders;
      }
    }

    public int GGlobalsOrderId
    {
      get
      {
        return this._GGlobals.iOrderId;
      }
    }

    public short OrderCurrency
    {
      get
      {
        // -1 signals that there is no reservation.
        if (this._Params.m_Reservation == null)
          return -1;
        return this._Params.m_Reservation.iCurrency;
      }
    }

    public string OrderExchangeRate
    {
      get
      {
        // Reads the page's rate box for the reservation's currency.
        return this.ValueOf("tbcExchangeRate;" + this._Params.m_Reservation.iCurrency.ToString());
      }
    }

    public Decimal TotalPayments
    {
      get
      {
        return Convert.ToDecimal(this.ValueOf("cTenderPriceTotal"));
      }
    }

    public Decimal Total
    {
      get
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbcPrice");
        // The tbcPrice box is preferred. If it is absent, the after-VAT total is read instead.
        if (elementById == null)
          elementById = this.webBrowser1.Document.GetElementById("tbcPriceAfterVat");
        return Convert.ToDecimal(elementById.GetAttribute("value"));
      }
    }

    public string PaymentLineField(int Line, int Field)
    {
      return this.ValueOf("tbs;" + Field.ToString() + ";" + Line.ToString());
    }

    public void PaymentLineField(int Line, int Field, string Value)
    {
      this.webBrowser1.Document.GetElementById("tbs;" + Field.ToString() + ";" + Line.ToString()).SetAttribute("value", Value);
    }

    public void PaymentLineFieldFocus(int Line, int Field)
    {
      this.webBrowser1.Document.GetElementById("tbs;" + Field.ToString() + ";" + Line.ToString()).InvokeMember("focus");
    }

    public bool InvMustHaveID
    {
      get
      {
        return this._Params.bInvMustHaveID;
      }
    }

    public Decimal InvMustHaveIDAmoint
    {
      get
      {
        return this._Params.cInvMustHaveID;
      }
    }

    public string ID
    {
      get
      {
        return this.ValueOf("tbsID");
      }
    }

    /// <summary>
    /// Marks the line's description box with an orange border and focuses it. Any failure, such as
    /// a missing box, is ignored.
    /// </summary>
    public void InvoiceLineAlertDesc(int Line)
    {
      try
      {
        HtmlElement elementById = this.webBrowser1.Document.GetElementById("tbsDesc;" + Line.ToString());
        elementById.Style = "width:98%;border:1px solid orange";
        elementById.InvokeMember("focus");
      }
      catch
      {
      }
    }

    /// <summary>
    /// Same value as iCashRegistrNo: the dropdown number, or 0 when it is unset.
    /// </summary>
    public short CashRegistrNo
    {
      get
      {
        return this.iCashRegistrNo;
      }
    }

    public short InvoiceItemId
    {
      get
      {
        return this._GGlobals.Item.iInvoiceItemId;
      }
    }

    public short Lang
    {
      get
      {
        return (short) this._Token.eLang;
      }
    }

    public bool IsOnLine
    {
      get
      {
        return this._Token.eAppMode == AppMode.Online;
      }
    }

    public short HPItemId_when_NoMixItems
    {
      get
      {
        return this._iHPItemId_when_NoMixItems;
      }
    }

    public string HPNumber
    {
      get
      {
        return this._sHPNumber;
      }
    }

    public void WaitCursor()
    {
      this.Cursor = Cursors.WaitCursor;
    }

    public void DefaultCursor()
    {
      this.Cursor = Cursors.Default;
    }

    public int ClientId
    {
      get
      {
        return this._GGlobals.iClientId;
      }
      set
      {
        // Writes straight into the shared globals, so other users of _GGlobals see the new client.
        this._GGlobals.iClientId = value;
      }
    }

    public BCClient FillClient
    {
      get
      {
        // Each read builds a new client and fills it from the database using the globals' client
        // id under the parent item.
        CClient ccClient = new CClient(this._mdb);
        ccClient.Fill((BCDBInterface) this._DBInterface, this._GGlobals.Item.iParentItemId, this._GGlobals.iClientId);
        return (BCClient) ccClient;
      }
    }

    public short ClientsItemId
    {
      get
      {
        return this._GGlobals.Item.iParentItemId;
      }
    }

    public string UserFullName
    {
      get
      {
        return this.ValueOf("tbsUserFullName");
      }
    }

    public string Email
    {
      get
      {
        return this.ValueOf("tbsEmail");
      }
    }

    public string Tel
    {
      get
      {
        return this.ValueOf("tbsTel");
      }
    }

    public string Tel2
    {
      get
      {
        return this.ValueOf("tbsTel2");
      }
    }

    public string Fax
    {
      get
      {
        return this.ValueOf("tbsFax");
      }
    }

    public string Address
    {
      get
      {
        return this.ValueOf("tbsAddress");
      }
    }

    public string Address2
    {
      get
      {
        return this.ValueOf("tbsAddress2");
      }
    }
  }
}
