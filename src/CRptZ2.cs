/*
 * Builds and prints a till receipt that totals payments per tender, card type and currency over a
 * date range. Fill asks CData.dsRptXLines for payment rows, filters them by location, and adds
 * each row to a CRptZ2Line, which gives one line per row or, in summary mode, one line per tender,
 * card and currency. While it does this it also keeps a running cash total in the country
 * currency. Print then claims the POS printer and writes a header, the business details, a table
 * of the gathered lines, a grand total and, if a cashier declaration was set, the declared cash,
 * the calculated cash and the difference between them. Fill must run before Print and cSum,
 * because both read the list and the total that Fill builds.
 */
using System;
using System.Data;
using System.Collections.Generic;
using EZCommon;
using EZdb;

namespace GarveZo
{
  /// <summary>
  /// Holds the filter settings and the gathered report lines between Fill and Print; an instance is
  /// tied to one token and one database object.
  /// </summary>
  public class CRptZ2
  {
    /// <summary>
    /// Gives the language, the country currency, the print settings and the dictionary that every
    /// translated label and formatting choice relies on.
    /// </summary>
    private EZMisc.CInfoToken _Token;
    /// <summary>
    /// Used for string translation, business parameters and the data query; it is also wrapped in a
    /// CDBInterface for the history lookup.
    /// </summary>
    private CMdb _mdb;

    private bool _bHeadOffice;
    private short _iInvoiceItemId;
    private short _iResItemId;
    private short _iHPIndex;
    private string _sRptName;
    private DateTime _dtStart;
    private DateTime _dtEnd;
    private EZMiscForms.eLocation_t _eLocation;
    /// <summary>
    /// Together with _iMaxInvoiceInternalKey this is passed to the query; Print treats a max of 0
    /// as the Z case when it picks the header.
    /// </summary>
    private int _iMinInvoiceInternalKey;
    private int _iMaxInvoiceInternalKey;
    /// <summary>
    /// The value 999 is printed as a 'without No.' register name instead of a looked-up one.
    /// </summary>
    private short _iCashRegNo;

    /// <summary>
    /// When this is Unknown, Print reads no history record and the header text stays empty.
    /// </summary>
    private EZBrain.eCashRegHistory_ActionType_t _eCashRegHistory_ActionType;
    private int _iCashRegHistoryLineId;

    private bool _bSummaryOnly;

    private bool _bDemoInvoice;

    /// <summary>
    /// Gets lines appended by Fill and is never cleared, so a second Fill adds to the lines of the
    /// first.
    /// </summary>
    List<CRptZ2Line> _lstLines = new List<CRptZ2Line>();
    /// <summary>
    /// A value of -1 means no declaration was set; Print shows the declaration, calculated and
    /// difference block only when this is zero or more.
    /// </summary>
    decimal _cCashierDeclaration = -1;
    /// <summary>
    /// Sums only rows whose tender id is 1 and whose currency is the token's country currency;
    /// foreign-currency cash is left out of it.
    /// </summary>
    decimal _cTotalCountry_Cash = 0;

    public CRptZ2(EZMisc.CInfoToken a_Token, CMdb a_mdb)
    {
      _Token = a_Token;
      _mdb = a_mdb;
    }
    /// <summary>
    /// Write-only; set this before Print so the declaration block is printed.
    /// </summary>
    public decimal cCashierDeclaration { set { _cCashierDeclaration = value; } }
    /// <summary>
    /// Returns the country-currency cash that Fill gathered, and 0 before Fill runs.
    /// </summary>
    public decimal cTotalCash { get { return _cTotalCountry_Cash; } }

    /// <summary>
    /// Stores every argument in its field for Print to use, then walks the query rows once and
    /// merges or appends them into _lstLines.
    /// </summary>
    public void Fill(bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex, string sRptName, DateTime dtStart, DateTime dtEnd, 
                     bool bDemoInvoice,
                     EZMiscForms.eLocation_t eLocation, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, short iCashRegNo, 
                     EZBrain.eCashRegHistory_ActionType_t eCashRegHistory_ActionType, int iCashRegHistoryLineId, bool bSummaryOnly)
    {
      _bHeadOffice = bHeadOffice;
      _iInvoiceItemId = iInvoiceItemId;
      _iResItemId = iResItemId;
      _iHPIndex = iHPIndex;
      _sRptName = sRptName;
      _dtStart = dtStart;
      _dtEnd = dtEnd;
      _bDemoInvoice = bDemoInvoice;
      _eLocation = eLocation;
      _iMinInvoiceInternalKey = iMinInvoiceInternalKey;
      _iMaxInvoiceInternalKey = iMaxInvoiceInternalKey;
      _iCashRegNo = iCashRegNo;
      _eCashRegHistory_ActionType = eCashRegHistory_ActionType;
      _iCashRegHistoryLineId = iCashRegHistoryLineId;
      _bSummaryOnly = bSummaryOnly;

      // The rows must have the columns bLocationHeadOffice, iTenderId, iCurrency, iCardId (read
      // only for tender 3), dtCreated, iInvoiceId, iInvoiceType, sDetails, cAmount and
      // cExchangeRate.
      DataSet ds = CData.dsRptXLines(_Token, _mdb, bHeadOffice, iInvoiceItemId, 
          iResItemId, iHPIndex, dtStart, dtEnd, bDemoInvoice,
          eLocation, eCashRegHistory_ActionType, iCashRegHistoryLineId,
          bSummaryOnly, iCashRegNo, 
          iMinInvoiceInternalKey, iMaxInvoiceInternalKey);

      int iTenderId;
      EZCommon.eTenderType_t eTenderType;
      short iCardId;
      short iCurrency;

      foreach (DataRow dr in ds.Tables[0].Rows)
      {
        bool bLocationHeadOffice = Convert.ToBoolean(dr["bLocationHeadOffice"]);
        // With All every row is kept; HeadOffice keeps rows flagged as head office, OtherItem
        // keeps the other rows, and any other location value skips every row.
        if (eLocation != EZMiscForms.eLocation_t.All)
        {
          if (!(bLocationHeadOffice && eLocation == EZMiscForms.eLocation_t.HeadOffice || !bLocationHeadOffice && eLocation == EZMiscForms.eLocation_t.OtherItem))
            continue;
        }

        // The tender id is cast straight to eTenderType_t, so the enum values must line up with
        // the tender ids in the data.
        iTenderId = (int)dr["iTenderId"];
        eTenderType = (EZCommon.eTenderType_t)iTenderId;

        iCurrency = Convert.ToInt16(dr["iCurrency"]);
        // Card id stays 0 for every tender except 3, so non-card rows of one tender and one
        // currency share a single summary line.
        iCardId = 0;
        if (iTenderId == 3)
          iCardId = Convert.ToInt16(dr["iCardId"]);

        // In summary mode a line is reused when its tender, card and currency all match. Otherwise
        // each row gets its own line, so the same tender paid twice prints twice.
        CRptZ2Line line;
        if (bSummaryOnly)
          line = GetLine(eTenderType, iCardId, iCurrency);
        else
          line = null;

        // Only a new line gets its labels and invoice details, so a merged summary line keeps the
        // date, invoice id and type of the first row that made it.
        if (line == null)
        {
          line = new CRptZ2Line();
          _lstLines.Add(line);
          line.eTenderType = eTenderType;
          line.iCardId = iCardId;
          // The tender id picks the translation key for the label, and any id not listed falls
          // back to the "Other" key.
          switch (iTenderId)
          {
            case 1: // מזומן
              line.sTender = _mdb.Translate("Cash", _Token.eLang);
              break;

            case 2: // צ'ק
              line.sTender = _mdb.Translate("check_payMath", _Token.eLang);
              break;

            case 3: // כרטיס-אשראי
              line.sTender = _mdb.Translate("c. card", _Token.eLang);
              break;

            case 4: // הע"ב
              line.sTender = _mdb.Translate("bank transfer", _Token.eLang);
              break;

            case 5: // שובר-תשלום
              line.sTender = _mdb.Translate("Vouchers", _Token.eLang);
              break;

            case 10: // קופון
              line.sTender = _mdb.Translate("Coupons", _Token.eLang);
              break;

            case 11: // שובר-מימוש
              line.sTender = _mdb.Translate("MimushRes", _Token.eLang);
              break;

            default: // אחר
              line.sTender = _mdb.Translate("Other", _Token.eLang);
              break;
          }
          // A sub-label is set only for tender 3 with a card id above 0; card ids 1 to 4 have
          // their own keys and any other positive id uses "OtherCC".
          if (iTenderId == 3 && iCardId > 0)
          {
            switch (iCardId)
            {
              case 1:
                line.sSubTender = _mdb.Translate("Master Card", _Token.eLang);
                break;
              case 2:
                line.sSubTender = _mdb.Translate("Visa", _Token.eLang);
                break;
              case 3:
                line.sSubTender = _mdb.Translate("Diners", _Token.eLang);
                break;
              case 4:
                line.sSubTender = _mdb.Translate("amex", _Token.eLang);
                break;
              default: // אחר (no card id)
                line.sSubTender = _mdb.Translate("OtherCC", _Token.eLang);
                break;
            }
          }
          line.iCurrency = iCurrency;
          line.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
          line.iInvoiceId = Convert.ToInt32(dr["iInvoiceId"]);
          line.eInvoiceType = (EZCommon.eInvoiceType_t)Convert.ToInt32(dr["iInvoiceType"]);
          string sDetails = dr["sDetails"].ToString();
        }
        // The amount and the rate are added for every row, whether its line is new or reused.
        decimal cAmount = Convert.ToDecimal(dr["cAmount"]);
        decimal cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
        // The last row added sets the line's rate, so a merged line keeps only the latest rate it
        // saw.
        line.cExchangerate = cExchangeRate;

        line.cAmount += cAmount;
        // A country-currency amount is added unchanged to cAmountCurrency, and only cash (tender
        // 1) also feeds the cash total.
        if (iCurrency == _Token.iCountryCurrency)
        {
          line.cAmountCurrency += cAmount;
          if (iTenderId == 1)
            _cTotalCountry_Cash += cAmount;
        }
        else
        {
          // A foreign amount is divided by its rate, e.g. an amount of 100 at a rate of 4 adds 25
          // to cAmountCurrency while cAmount grows by 100. A rate of 0 here throws
          // DivideByZeroException.
          line.cAmountCurrency += cAmount / cExchangeRate;
        }
        // Counts rows, so a summary line built from three matching rows prints a quantity of 3.
        line.iQty++;
      }
    }

    /// <summary>
    /// Does a linear search for the first line with the same tender type, card id and currency, and
    /// returns null if none matches, which tells Fill to create a new line.
    /// </summary>
    CRptZ2Line GetLine(EZCommon.eTenderType_t eTenderType, short iCardId, short iCurrency)
    {
      CRptZ2Line line = null;

      foreach (CRptZ2Line l in _lstLines)
      {
        if (l.eTenderType == eTenderType && l.iCardId == iCardId && l.iCurrency == iCurrency)
          return l;
      }

      return line;
    }

    /// <summary>
    /// Adds up cAmount over all lines as stored, with no currency conversion, which is the same
    /// figure Print shows as the grand total.
    /// </summary>
    public decimal cSum()
    {
      decimal sum = 0;
      foreach (CRptZ2Line l in _lstLines)
      {
        sum += l.cAmount;
      }
      return sum;
    }

    /// <summary>
    /// Prints the report on the POS printer set in the token; if the claim fails nothing is
    /// printed, and the printer is released whether or not an error occurs.
    /// </summary>
    public void Print()
    {
      bool bEditing = false;
      bool bHeb = true;
      string sPrinterName;
      int iCharSet = 0; // all ascii

      // For OpenPrinter the charset comes from the OPOS setting and bHeb starts as false, so
      // translated text goes through CStr.ReverseHeb. Otherwise the EPOS page-width value is
      // passed as the charset argument.
      if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
      {
        sPrinterName = _Token.PrintSettings.sPosPrinterName;

        iCharSet = _Token.PrintSettings.iCharSet_OposOnly;
        bHeb = false;
      }
      else
      {
        sPrinterName = _Token.PrintSettings.sPosPrinterName;

        iCharSet = _Token.PrintSettings.iPageWidth_EposOnly;
      }

      // bEditing and bHeb are passed by ref, so GetPosPrinter can change them, and its bHeb value
      // is the one used for every later reversal.
      EZMisc.BCMyPosPrinter pp = EZResMgr.CPosPrnProcs.GetPosPrinter(_Token, _mdb, ref bEditing, ref bHeb);

      try
      {
        string sHeader = "";
        bool bStat;
        // The claim result decides whether anything prints; the finally block still releases the
        // printer when the claim returns false.
        bStat = pp.Claim(sPrinterName, iCharSet, 0);

        // Falls back to 32 characters per line when the printer cannot report its receipt width.
        int iLineChars = 32;
        try
        {
          iLineChars = pp.iRecLineChars();
        }
        catch
        {
        }

        if (bStat)
        {
          // True when no max invoice key was given; it picks the header only for PaidOut actions.
          bool bIsZ = _iMaxInvoiceInternalKey == 0;
          DateTime dtDateNow = DateTime.Now;

          string sCashRegisterName;

          if (_iCashRegNo == 999)  // 999 holds for 'special', i.e. no data per cash register is registered.
            sCashRegisterName = _mdb.Translate("without", _Token.eLang) + " " + _mdb.Translate("No.", _Token.eLang);
          else
            sCashRegisterName = EZResMgr.CMisc.sCashRegistrName(_Token.Item, _mdb, _iCashRegNo); ;

          // Loads the history record by register and line id so the header date can show when that
          // action was recorded instead of the current time.
          if (_eCashRegHistory_ActionType != EZBrain.eCashRegHistory_ActionType_t.Unknown)
          {
            EZBrain.CCashRegHistory m = new EZBrain.CCashRegHistory_sValue2Ints_1Decimal();
            m.FillByLineId((EZCommon.BCDBInterface)new CDBInterface(_mdb), _Token.iInvoiceItemId, _iCashRegNo, _iCashRegHistoryLineId);

            // For RptZ the header is the "RptZ" text plus the line id when that id is positive.
            // For PaidOut the Z case gets "RptX" with the current time and the other case gets
            // "PaidOut" with the record time. Any other action keeps the empty header.
            switch (_eCashRegHistory_ActionType)
            {
              case EZBrain.eCashRegHistory_ActionType_t.ActionRptZ:
                {
                  sHeader = _mdb.Translate("RptZ", _Token.eLang);
                  if (_iCashRegHistoryLineId > 0)
                  {
                    sHeader += " " + _iCashRegHistoryLineId.ToString();
                  }
                  dtDateNow = m._dtCreated;
                }
                break;

              case EZBrain.eCashRegHistory_ActionType_t.ActionPaidOut:
                {
                  if (bIsZ)
                  {
                    sHeader = _mdb.Translate("RptX", _Token.eLang);
                    dtDateNow = DateTime.Now;
                  }
                  else
                  {
                    sHeader = _mdb.Translate("PaidOut", _Token.eLang);
                    dtDateNow = m._dtCreated;
                  }
                }
                break;
            }
          }

          {
            string s1;
            EZResMgr.CPosPrintLine ln1;
            string[] asDesc;

            s1 = sHeader;
            s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eLineType = EZCommon.eLineType_t.Text;
            // The line id is added again after the header, so RptZ with line id 7 prints "RptZ 7 -
            // 7", and an empty header prints " - 7".
            ln1.sDesc = s1 + " - " + _iCashRegHistoryLineId.ToString();
            ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font10x14;
            ln1.bBold = true;
            pp.PrintLine(ln1);
            pp.FeedLines(1);


            // The parameter key gets the HP index appended when it is above 0, e.g. index 2 reads
            // "InvoiceBusinessName2".
            s1 = _mdb.GetParam(_Token.iInvoiceItemId, "InvoiceBusinessName" + (_iHPIndex > 0 ? _iHPIndex.ToString() : ""));
            // A name longer than 23 characters is split at spaces into two printed lines; a
            // shorter name skips this block and prints whole at the line after it.
            if (s1.Length > 23)
            {
              asDesc = s1.Split(Convert.ToChar(" "));
              // When the word count is odd the first line takes the extra word: 5 words give 2 and
              // 3 at first, and the swap makes that 3 and 2, while 4 words stay 2 and 2.
              int iLine1Words = asDesc.Length / 2;
              int iLine2Words = asDesc.Length - iLine1Words;
              if (iLine2Words > iLine1Words)
              {
                iLine1Words++;
                iLine2Words--;
              }
              s1 = "";
              for (int w = 0; w < iLine1Words; w++)
              {
                if (w > 0)
                  s1 += " ";
                s1 += asDesc[w];
              }
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1 = new EZResMgr.CPosPrintLine(iLineChars);
              ln1.eLineType = EZCommon.eLineType_t.Text;
              ln1.sDesc = s1;
              ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font10x14;
              pp.PrintLine(ln1);

              s1 = "";
              // Gathers the remaining words into s1; they are printed by the shared print step
              // after the block, the same step that prints a short name whole.
              for (int w = iLine1Words; w < iLine1Words + iLine2Words; w++)
              {
                if (w > iLine1Words)
                  s1 += " ";
                s1 += asDesc[w];
              }
            }

            // Prints either the whole short value or the second half of a split one, reversed when
            // bHeb is false.
            s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eLineType = EZCommon.eLineType_t.Text;
            ln1.sDesc = s1;
            ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font10x14;
            pp.PrintLine(ln1);

            // The address follows the same two-line split as the business name, but with a
            // 30-character limit and without setting a font size.
            s1 = _mdb.GetParam(_Token.iInvoiceItemId, "InvoiceSelfAddress" + (_iHPIndex > 0 ? _iHPIndex.ToString() : ""));
            if (s1.Length > 30)
            {
              asDesc = s1.Split(Convert.ToChar(" "));
              int iLine1Words = asDesc.Length / 2;
              int iLine2Words = asDesc.Length - iLine1Words;
              if (iLine2Words > iLine1Words)
              {
                iLine1Words++;
                iLine2Words--;
              }
              s1 = "";
              for (int w = 0; w < iLine1Words; w++)
              {
                if (w > 0)
                  s1 += " ";
                s1 += asDesc[w];
              }
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1 = new EZResMgr.CPosPrintLine(iLineChars);
              ln1.eLineType = EZCommon.eLineType_t.Text;
              ln1.sDesc = s1;
              pp.PrintLine(ln1);

              s1 = "";
              for (int w = iLine1Words; w < iLine1Words + iLine2Words; w++)
              {
                if (w > iLine1Words)
                  s1 += " ";
                s1 += asDesc[w];
              }
            }

            s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eLineType = EZCommon.eLineType_t.Text;
            ln1.sDesc = s1;
            pp.PrintLine(ln1);

            // The HP number is read with a fixed key, with no HP index added.
            string s1_id = _mdb.GetParam(_Token.iInvoiceItemId, "sHPNumber");

            s1 = s1_id;
            s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eLineType = EZCommon.eLineType_t.Text;
            ln1.sDesc = s1;
            pp.PrintLine(ln1);

            s1 = s1_id;

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            // Uses left alignment only for English text when bHeb is false; every other case is
            // right-aligned.
            ln1.eAlign = (_Token.eLang == eLang_t.ENG && !bHeb) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
            // Epson EPOS gets one "label: value" text line, while other printers get a Float line
            // with the label and the value in separate fields, the label reversed when bHeb is
            // false.
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.EpsonEpos)
            {
              ln1.eLineType = EZCommon.eLineType_t.Text;
              ln1.sDesc = _Token.Dictionary.Translate("CashRegister", _Token.eLang) + ": " + _iCashRegNo.ToString();
            }
            else
            {
              ln1.eLineType = EZCommon.eLineType_t.Float;
              ln1.sDesc = bHeb ? _Token.Dictionary.Translate("CashRegister", _Token.eLang) : CStr.ReverseHeb(_Token.Dictionary.Translate("CashRegister", _Token.eLang));
              ln1.sDesc2 = _iCashRegNo.ToString();
            }
            pp.PrintLine(ln1);

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eAlign = (_Token.eLang == eLang_t.ENG && !bHeb) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.EpsonEpos)
            {
              ln1.eLineType = EZCommon.eLineType_t.Text;
              ln1.sDesc = _Token.Dictionary.Translate("date", _Token.eLang) + ": " + dtDateNow.ToShortDateString() + " " + dtDateNow.ToString("HH:mm");
            }
            else
            {
              ln1.eLineType = EZCommon.eLineType_t.Float;
              ln1.sDesc = bHeb ? _Token.Dictionary.Translate("date", _Token.eLang) : CStr.ReverseHeb(_Token.Dictionary.Translate("date", _Token.eLang));
              ln1.sDesc2 = dtDateNow.ToShortDateString() + " " + dtDateNow.ToString("HH:mm");
            }
            pp.PrintLine(ln1);

            pp.FeedLines(2);

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eLineType = EZCommon.eLineType_t.Text;
            s1 = _Token.Dictionary.Translate("RptTakbulim");
            s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
            ln1.sDesc = s1;
            ln1.bBold = true;
            pp.PrintLine(ln1);

            pp.FeedLines(1);

            // These add up the printed lines for the total row; they are separate from the cash
            // total that Fill kept.
            int iTotalQty = 0;
            decimal cTotalAmount = 0;

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.sText = "--------------------------";
            pp.PrintLine(ln1);

            // The column header uses the same 10, 3, 4 and 10 character widths as the data rows
            // below it, so the columns stay aligned.
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eAlign = (_Token.eLang == eLang_t.ENG) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
            ln1.bBold = true;
            ln1.sText = "";
            // OpenPrinter builds the columns in the order amount, qty, currency, desc and passes a
            // direction flag to CStr.Format. Other printers build them in the order desc,
            // currency, qty, amount with no flag.
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
            {
              s1 = _Token.Dictionary.Translate("amount");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);
              s1 = _Token.Dictionary.Translate("Qty");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 4, " ", _Token.eLangDir == eDir_t.DIR_LTR);

              s1 = _Token.Dictionary.Translate("currency");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 3, " ", _Token.eLangDir == eDir_t.DIR_LTR);
              s1 = _Token.Dictionary.Translate("desc");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);

            }
            else
            {
              s1 = _Token.Dictionary.Translate("desc");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText = CStr.Format(s1, 10, " ");
              s1 = _Token.Dictionary.Translate("currency");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 3, " ");
              s1 = _Token.Dictionary.Translate("Qty");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 4, " ");
              s1 = " " + _Token.Dictionary.Translate("amount");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1, 10, " ");

            }
            ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

            pp.PrintLine(ln1);

            // Each gathered line becomes one printed row, and its quantity and raw amount are
            // added to the totals as it goes.
            foreach (CRptZ2Line a_line in _lstLines)
            {
              ln1 = new EZResMgr.CPosPrintLine(iLineChars);
              ln1.eAlign = (_Token.eLang == eLang_t.ENG) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
              ln1.bBold = false;
              ln1.sText = "";
              ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
              {
                // A foreign-currency line shows its converted cAmountCurrency, while a
                // country-currency line shows cAmount; both use the N2 format.
                ln1.sText += CStr.Format(a_line.iCurrency != _Token.iCountryCurrency ? a_line.cAmountCurrency.ToString("N2") : a_line.cAmount.ToString("N2"), 10, " ");
                ln1.sText += CStr.Format(a_line.iQty.ToString(), 4, " ", _Token.eLangDir == eDir_t.DIR_LTR);

                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter) // OPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(a_line.iCurrency), 3, " ", _Token.eLangDir == eDir_t.DIR_LTR);
                else // EPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(a_line.iCurrency), 3, " ");

                // The card sub-label, when one is set, replaces the tender label in the
                // description column.
                if (a_line.sSubTender.Length > 0)
                  s1 = a_line.sSubTender;
                else
                  s1 = a_line.sTender;

                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);

                ln1.sText += CStr.Format(s1, 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);
              }
              else
              {
                if (a_line.sSubTender.Length > 0)
                  s1 = a_line.sSubTender;
                else
                  s1 = a_line.sTender;

                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);

                ln1.sText += CStr.Format(s1, 10, " ");

                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(a_line.iCurrency), 3, " ");
                else // EPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(a_line.iCurrency), 3, " ");

                ln1.sText += CStr.Format(a_line.iQty, 4, " ");
                ln1.sText += CStr.Format(a_line.iCurrency != _Token.iCountryCurrency ? a_line.cAmountCurrency.ToString("N2") : a_line.cAmount.ToString("N2"), 10, " ");

              }

              iTotalQty += a_line.iQty;
              // Adds the raw cAmount even for foreign lines, so the total can differ from the sum
              // of the converted figures printed on those rows.
              cTotalAmount += a_line.cAmount;

              pp.PrintLine(ln1);
            }

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.sText = "--------------------------";
            pp.PrintLine(ln1);

            // The total row is labelled with the country currency and takes the same column order
            // as the data rows for each printer type.
            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            ln1.eAlign = (_Token.eLang == eLang_t.ENG) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
            ln1.bBold = true;

            // Message for total 
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
            {
              ln1.sText = CStr.Format(cTotalAmount.ToString("N2"), 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);      // total amount           
              ln1.sText += CStr.Format(iTotalQty.ToString(), 4, " ", _Token.eLangDir == eDir_t.DIR_LTR);            // total quantity

              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter) // OPOS
                ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 3, " ", _Token.eLangDir == eDir_t.DIR_LTR);
              else
                ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 3, " ");

              s1 = _Token.Dictionary.Translate("Total");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText += CStr.Format(s1 + ":", 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);

            }
            else
            {
              s1 = _Token.Dictionary.Translate("Total");
              s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
              ln1.sText = CStr.Format(s1 + ":", 10, " ");

              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
                ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 3, " ");
              else
                ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 3, " ");

              ln1.sText += CStr.Format(iTotalQty, 4, " ");
              ln1.sText += CStr.Format(cTotalAmount.ToString("N2"), 10, " ");


            }

            ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

            pp.PrintLine(ln1);

            pp.FeedLines(1);

            string sMsg;

            // Prints three rows, the declared amount, the calculated country cash and their
            // difference, e.g. a declaration of 500 with 480 calculated prints 500.00, 480.00 and
            // 20.00.
            if (_cCashierDeclaration >= 0)
            {
              ln1 = new EZResMgr.CPosPrintLine(iLineChars);
              ln1.eAlign = (_Token.eLang == eLang_t.ENG) ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
              ln1.bBold = true;

              // cashier declaration
              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
              {
                ln1.sText = CStr.Format(_cCashierDeclaration.ToString("N2"), 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter) // OPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ", _Token.eLangDir == eDir_t.DIR_LTR);
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                s1 = _Token.Dictionary.Translate("Cashier declaration");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText += CStr.Format(s1 + ":", 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);

              }
              else
              {
                s1 = _Token.Dictionary.Translate("Cashier declaration");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText = CStr.Format(s1 + ":", 10, " ");

                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ");
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                ln1.sText += CStr.Format(_cCashierDeclaration.ToString("N2"), 10, " ");

              }

              ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

              pp.PrintLine(ln1);


              // what we know of Total Cash
              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
              {
                ln1.sText = CStr.Format(_cTotalCountry_Cash.ToString("N2"), 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);      // total amount          
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter) // OPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ", _Token.eLangDir == eDir_t.DIR_LTR);
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                s1 = _Token.Dictionary.Translate("Total") + " " + _Token.Dictionary.Translate("Calculated");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText += CStr.Format(s1 + ":", 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);

              }
              else
              {
                s1 = _Token.Dictionary.Translate("Total") + " " + _Token.Dictionary.Translate("Calculated");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText = CStr.Format(s1 + ":", 10, " ");

                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ");
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                ln1.sText += CStr.Format(_cTotalCountry_Cash.ToString("N2"), 10, " ");

              }

              ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

              pp.PrintLine(ln1);


              // Diffrence
              if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
              {
                // A negative result means the declaration is below the calculated cash, e.g. 450
                // declared against 480 gives -30.00.
                ln1.sText = CStr.Format((_cCashierDeclaration - _cTotalCountry_Cash).ToString("N2"), 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);      // difference         
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter) // OPOS
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ", _Token.eLangDir == eDir_t.DIR_LTR);
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                s1 = _Token.Dictionary.Translate("Diff");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText += CStr.Format(s1 + ":", 10, " ", _Token.eLangDir == eDir_t.DIR_LTR);

              }
              else
              {
                s1 = _Token.Dictionary.Translate("Diff");
                s1 = bHeb ? s1 : CStr.ReverseHeb(s1);
                ln1.sText = CStr.Format(s1 + ":", 10, " ");

                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OpenPrinter)
                  ln1.sText += CStr.Format(_Token.GetCurrencyShortDesc(_Token.iCountryCurrency), 5, " ");
                else
                  ln1.sText += CStr.Format(_Token.GetCurrencySymbol(_Token.iCountryCurrency), 5, " ");

                ln1.sText += CStr.Format((_cCashierDeclaration - _cTotalCountry_Cash).ToString("N2"), 10, " ");

              }

              ln1.eFontSize = EZMisc.ePosPrinterFontSize_t.Font7x9;

              pp.PrintLine(ln1);

              // add feed lines
              pp.FeedLines(1);
            }


            // end of report

            ln1 = new EZResMgr.CPosPrintLine(iLineChars);
            // The whole marker, stars included, is reversed when bHeb is false.
            sMsg = "*** " + _Token.Dictionary.Translate("end") + " ***";
            sMsg = bHeb ? sMsg : CStr.ReverseHeb(sMsg);
            ln1.sText = sMsg;
            pp.PrintLine(ln1);

            // A failure while feeding or cutting is ignored, so the report still counts as printed
            // and the printer is released as usual.
            try
            {
              pp.FeedLines(5);
            }
            catch { };
            try
            {
              pp.CutPaper(EZMisc.eCutPaper_t.Feed);
            }
            catch { };
          }
        }
      }
      catch (Exception ex1)
      {
        // An exception from any step after GetPosPrinter is caught here and only its message is
        // read, so Print never throws to its caller.
        string sMes1 = ex1.Message;
      }
      finally
      {
        // Releases the claimed printer on every path, including a failed claim and a caught
        // exception.
        if (pp != null)
          pp.Release();
      }

    }

  }

}


namespace GarveZo
{
  /// <summary>
  /// A WinForms form with only designer setup: a component container, font-based auto scaling and
  /// the title "Form1".
  /// </summary>
  public class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public Form1()
    {
      InitializeComponent();
    }

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Disposes the component container only on an explicit dispose with a container present,
      // then lets the base form release its own resources.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Text = "Form1";
    }

    #endregion
  }
}
