/*
 * Builds invoice lines on the invoice form from one reservation sub-item. The method first checks
 * that the sub-item is not part of a package, is a coupon line or has a paid amount, and matches
 * the selected reservation line or lines. It then works out the outstanding amount n. For invoice
 * and receipt bills it adds one line per open monthly payment, one line per active night, or a
 * single summary line. Every added line goes into _Invoice.lstInvoiceLines, advances the shared
 * iLineCounter, and is drawn through LoadNewLine and LoadLineGui. The month-choice flags it sets
 * stay on the form, so later calls reuse the first answer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EZResMgr;
using EZCommon;

using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.RoomsBoard;
using EZMisc;
using EZMiscForms;
using EzModel.Data.Types;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
	{
        #region loaders

        /// <summary>
        /// Returns true on success, and false only after an exception has been logged. Lines added
        /// before a failure stay in the invoice and on screen.
        /// </summary>
        private bool LoadInvoiceLine_SI(CSubItem SI, COrderKey OrderKey, bool bILsDesc_Detailed, 
            bool bClientGroupByInvoice, bool a_bDownPaymentOnly)
        {
            bool b = true;
            string s;
            bool bILsDesc_RoomName = false;
            // The parameter is stored as text and compared with bool.ToString(), so only "True"
            // turns room names on. A failed lookup leaves the flag false.
            try { bILsDesc_RoomName = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bILsDesc_RoomName") == true.ToString(); }
            catch { }
            try
            {
                #region if some line in regard creation
                // The sub-item must have iPackageId <= 0 and be either a coupon line or a line
                // with cPaid > 0. It must also pass one selection test: no reservation line is
                // selected and the list is empty; or its iLineId equals _iReservationsLineId; or
                // it is in _lstReservationLines.
                if ((SI.eCouponType != eCouponType_t.none && SI.iPackageId <= 0 && _iReservationsLineId == 0 && _lstReservationLines.Count == 0) ||
                (SI.eCouponType == eCouponType_t.none && SI.cPaid > decimal.Zero && SI.iPackageId <= 0 && _iReservationsLineId == 0 && _lstReservationLines.Count == 0) ||
                (SI.eCouponType != eCouponType_t.none && SI.iPackageId <= 0 && SI.iLineId == _iReservationsLineId) ||
                (SI.eCouponType == eCouponType_t.none && SI.cPaid > decimal.Zero && SI.iPackageId <= 0 && SI.iLineId == _iReservationsLineId) ||
                (SI.eCouponType != eCouponType_t.none && SI.iPackageId <= 0 && _lstReservationLines.IsInList(SI.iLineId)) ||
                (SI.eCouponType == eCouponType_t.none && SI.cPaid > decimal.Zero && SI.iPackageId <= 0 && _lstReservationLines.IsInList(SI.iLineId)))
                {
                    decimal n;
                    // nUnitPrice stays 0 unless the coupon branch matches a line discount. Later
                    // code uses 0 to mean "use n as the unit price".
                    decimal nUnitPrice = 0;
                    decimal cResLineDiscount = 0;

                    if (SI.eCouponType != eCouponType_t.none)
                    {
                        #region if GvyaLine
                        try
                        {
                            // Runs only for a foreign-currency reservation whose stored rate is
                            // exactly one. Any exception here is swallowed so that line loading
                            // goes on.
                            if (_Params.m_Reservation.iCurrency != _Token.iCountryCurrency)
                            {
                                try { if (_Params.m_Reservation.cExchangeRate == decimal.One) _Params.lstExchangeRates.GetExchangeRate(_Params.m_Reservation.iCurrency); } catch { }
                            }
                        }
                        catch
                        {
                        }

                        // When a reservation-wide discount applies, n is grossed back up so that
                        // applying the discount again leaves the net remainder. Example: price
                        // 1000, discount 10, commission 50, paid 100 gives n = (1000 - 100 - 50 -
                        // 100) / 0.9 = 833.33.
                        if (_Params.m_Reservation.cDiscount > 0 && (SI.cPaid > decimal.Zero || SI.cMidaliaCommission != decimal.Zero))
                        {
                            n = SI.cPrice - (SI.cPrice * (_Params.m_Reservation.cDiscount / 100)) - SI.cMidaliaCommission - SI.cPaid;
                            n /= decimal.One - (_Params.m_Reservation.cDiscount / 100);
                        }
                        else
                        {
                            // Without a reservation discount, n is the price less commission and
                            // paid amount. Example: 500 - 0 - 0 = 500.
                            n = SI.cPrice - SI.cMidaliaCommission - SI.cPaid;

                            if (SI.cDiscount > decimal.Zero)
                            {
                                // If unit price less line discount lands within 1 of n, both are
                                // kept so the line can show them. Example: unit 550, discount 50,
                                // n 500 gives |550 - 50 - 500| = 0.
                                if (Math.Abs(SI.cUnitPrice - SI.cDiscount - n) < decimal.One)
                                {
                                    nUnitPrice = SI.cUnitPrice;
                                    cResLineDiscount = SI.cDiscount;
                                }
                                else if (_Params.m_Reservation.eTariffType == eTariffType_t.per_night &&
                                    Math.Abs(SI.iNights * (SI.cUnitPrice - SI.cDiscount) - n) < decimal.One)
                                {
                                    nUnitPrice = SI.iNights * SI.cUnitPrice;
                                    cResLineDiscount = SI.iNights * SI.cDiscount;
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region if some line in regard creation
                        // Finds invoice lines that already point at this reservation line
                        // (iRefType 1, iRefId) under headers with iAttribution 3. Those headers
                        // are either tied to this order directly, or have order 0 and lines whose
                        // base document is this order.
                        s = "SELECT distinct IL.iLineId FROM InvoiceHeader as IH" +
                        "\tinner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey";

                        s += " WHERE ((IH.iResItemId = @iResItemId AND IH.iOrderId = @iOrderId" +
                        ")" +
                        "\tOR" +
                        "(" +
                        "\t\tIL.iResItemId = @iResItemId and IH.iOrderId = 0 AND IL.iBaseDocType = " + ((int)(eTaxBaseDocType_t.order)).ToString() +
                        " AND IL.iBaseDocId = @iOrderId)" +
                        " ) AND IH.iAttribution = 3 AND IL.iRefType = 1 and iRefId = @iRLineId";

                        // The placeholders are filled by plain text replacement, so their values
                        // are inlined into the query text.
                        s = s.Replace("@iResItemId", OrderKey.iItemId.ToString());
                        s = s.Replace("@iOrderId", OrderKey.iOrderId.ToString());
                        s = s.Replace("@iRLineId", SI.iLineId.ToString());

                        DataSet dsPaid = _mdb.ds(s);

                        // If this reservation line is already invoiced, n is 0 and nothing is
                        // added. Otherwise n is minus the paid amount. Example: paid 300 gives n =
                        // -300, which becomes a negative line.
                        if (dsPaid.Tables.Count > 0 && dsPaid.Tables[0].Rows.Count > 0)
                            n = 0;
                        else
                            n = decimal.MinusOne * SI.cPaid;
                        #endregion
                    }

                    // Any amount within 1 of zero, positive or negative, produces no line at all.
                    if (Math.Abs(n) > decimal.One)
                    {
                        #region if some line in regard creation
                        // find lines details

                        if (_eBillType == eBill_Type_t.invoice || _eBillType == eBill_Type_t.receipt)
                        {
                            #region if invoice ot receipt

                            string t = "";
                            bool bIsLineVatLess = false;
                            // vat_is_vat always makes the line VAT-less. vat_is_category follows
                            // the client's no-VAT flag. Every other value starts as VAT-bearing.
                            switch (SI.eNoVat)
                            {
                                case eNoVat_t.vat_is_vat:
                                    bIsLineVatLess = true;
                                    break;
                                case eNoVat_t.vat_is_category:
                                    bIsLineVatLess = _ResClient.bClientNoVat;
                                    break;
                                case eNoVat_t.vat_is_categoy_and_before_first_get_category:
                                default:
                                    bIsLineVatLess = false;
                                    break;
                            }
                            // A VAT-free area item makes the line VAT-less even when the eNoVat
                            // setting does not.
                            if (!bIsLineVatLess && _Token.GetItem(SI.iItemId).bVatFreeArea)
                                bIsLineVatLess = true;

                            // On receipts, the _bPayingNoVatAgent_NeedAddVat flag also makes the
                            // line VAT-less.
                            if (!bIsLineVatLess && _eBillType == eBill_Type_t.receipt && _bPayingNoVatAgent_NeedAddVat)
                                bIsLineVatLess = true;

                            // The monthly path is taken only when the reservation is monthly and
                            // payments exist. Otherwise the single-line or per-night path below
                            // runs.
                            if (_Params.m_Reservation.bMonthly && SI.lstMonthlyPayments.Count > 0)
                            {
                                #region  if  monthly //////////////////////////
                                for (int iMonthPaymentCount = 0; iMonthPaymentCount < SI.lstMonthlyPayments.Count; iMonthPaymentCount++)
                                {
                                    // The choice dialog appears at most once per form, because
                                    // _bPayThisMonthOnly_IsSet stays true after it. It is never
                                    // shown for down-payment-only loads.
                                    if (!_bPayThisMonthOnly_IsSet && _Params.m_Reservation.bMonthly && SI.lstMonthlyPayments.Count > 0 && !a_bDownPaymentOnly)
                                    {
                                        int iAnswer = CMsg.ShowOptions3(this, _Token,
                                            _Token.Dictionary.Translate("all", _Token.eLang), _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + " - " +
                                            _Token.Dictionary.Translate("thisMonth", _Token.eLang),
                                            _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + "-" + _Token.Dictionary.Translate("thisMonth", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + " " + _Token.Dictionary.Translate("Next", _Token.eLang) + " " + _Token.Dictionary.Translate("month", _Token.eLang));
                                        // Answer 2 means this month only and answer 3 means this
                                        // and next month. Any other answer leaves both flags
                                        // false, which includes every open payment.
                                        _bPayThisMonthOnly = iAnswer == 2;
                                        _bPayThisAndNextMonth = iAnswer == 3;
                                        _bPayThisMonthOnly_IsSet = true;
                                    }

                                    CResMonthlyPaymentLine rpL = SI.lstMonthlyPayments[iMonthPaymentCount];

                                    #region  validations iInvoiceInternalKey
                                    // A payment tied to an invoice is checked for whether that
                                    // invoice has been used by a later document. If it has, the
                                    // payment is treated as open again.
                                    if (rpL.iInvoiceInternalKey > 0)
                                    {
                                        //validation: check if invoice not free (like cancled or so)
                                        bool bIstFreeInvoice;

                                        // This key is taken as free without a database lookup. It
                                        // is also handled separately in the open test further
                                        // down.
                                        if (rpL.iInvoiceInternalKey == 999999999)
                                        {
                                            bIstFreeInvoice = true;
                                        }
                                        else
                                        {
                                            s = string.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",
                                                _GGlobals.Item.iInvoiceItemId, rpL.iInvoiceInternalKey);
                                            // For a type 1 header, the count looks for type 1
                                            // documents joined to it. For any other type it looks
                                            // for type 3 documents. A count of zero means free.
                                            if (Convert.ToInt16(_mdb.ExecuteIntScalar(s)) == 1)
                                            {
                                                s = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " +
                                                    _GGlobals.Item.iInvoiceItemId + " and IJ.iBaseInvInternalKey = " + rpL.iInvoiceInternalKey +
                                                    " and IH.iInvoiceType = 1";

                                                // invoice is not free if it used in receipt
                                                bIstFreeInvoice = Convert.ToInt32(_mdb.ExecuteScaler(s)) == 0;
                                            }
                                            else
                                            {
                                                s = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " +
                                                    _GGlobals.Item.iInvoiceItemId + " and IJ.iBaseInvInternalKey = " + rpL.iInvoiceInternalKey +
                                                    " and IH.iInvoiceType = 3";

                                                // invoice is not free if it used in creditnote
                                                bIstFreeInvoice = Convert.ToInt32(_mdb.ExecuteScaler(s)) == 0;
                                            }

                                            // Clearing the key and the client-paid amount changes
                                            // the payment entry in SI.lstMonthlyPayments. The
                                            // payment then counts as open and is billed at its
                                            // full amount.
                                            if (!bIstFreeInvoice)
                                            {
                                                // init invoice as free if it used in receipt (invoice) or in creditnote (receipt)
                                                rpL.iInvoiceInternalKey = 0;
                                                rpL.cPaid_ByClient = 0;
                                            }

                                        }
                                    }
                                    #endregion

                                    // time to know if we need to add this monthly payment to the invoice
                                    decimal nPaymentPrice = (rpL.cAmount - (rpL.cAmount * _Params.m_Reservation.cDiscount / 100));

                                    // A payment is open when it has no invoice key. It is also
                                    // open when it has the special key and the client paid a
                                    // different amount from the net price.
                                    bool bPaymentOpen = rpL.iInvoiceInternalKey == 0 || (rpL.iInvoiceInternalKey == 999999999 && nPaymentPrice != rpL.cPaid_ByClient);

                                    // With neither flag set, every open payment dated less than
                                    // two years ahead is kept. This-month keeps only open payments
                                    // in the current month and year. This-and-next also keeps the
                                    // following month, including across a year end. All others are
                                    // skipped.
                                    if (!(!_bPayThisMonthOnly && !_bPayThisAndNextMonth && bPaymentOpen &&
                                            rpL.dtDate < DateTime.Now.AddYears(2)) &&
                                        !(_bPayThisMonthOnly && bPaymentOpen &&
                                            (rpL.dtDate.Month == DateTime.Now.Month && rpL.dtDate.Year == DateTime.Now.Year)) &&
                                        !(_bPayThisAndNextMonth && bPaymentOpen &&
                                            ((rpL.dtDate.Month == DateTime.Now.Month && rpL.dtDate.Year == DateTime.Now.Year) ||
                                            (rpL.dtDate.Month == DateTime.Now.AddMonths(1).Month && rpL.dtDate.Year == DateTime.Now.AddMonths(1).Year))))
                                        continue;

                                    bool bIsCPIs = false;
                                    // When a reservation CPI is set, a payment where the client
                                    // paid more than the net price is flagged and skipped.
                                    if (_Params.m_Reservation.cCPI > decimal.Zero)
                                        bIsCPIs = nPaymentPrice < rpL.cPaid_ByClient;

                                    if (!bIsCPIs)
                                    {
                                        // The description is the sub-item's alternative name
                                        // followed by the payment date.
                                        t = SI.sAltName;

                                        t += " " + rpL.dtDate.ToShortDateString();

                                        CInvoiceLine ILN = new CInvoiceLine();
                                        ILN.iResItemId = SI.iItemId;
                                        ILN.sDesc = t;

                                        // The remainder is scaled by CPI only when the current CPI
                                        // is above the reservation CPI. Example: remaining 1000,
                                        // current 110, reservation 100 gives 1100.
                                        if (_Params.m_Reservation.cCPI != decimal.Zero && _Params.cCurrCPI != decimal.Zero && _Params.cCurrCPI > _Params.m_Reservation.cCPI)
                                        {
                                            ILN.cPrice = ((nPaymentPrice - rpL.cPaid_ByClient) * _Params.cCurrCPI) / _Params.m_Reservation.cCPI;
                                        }
                                        else
                                        {
                                            ILN.cPrice = ((nPaymentPrice - rpL.cPaid_ByClient));
                                        }
                                        ILN.cDiscount = 0;

                                        ILN.cResDiscount = _Params.m_Reservation.cDiscount;
                                        // The unit price is taken from cCalaculatedUnitPrice after
                                        // the price and reservation discount are set, so this
                                        // order must be kept.
                                        ILN.cUnitPrice = ILN.cCalaculatedUnitPrice;
                                        ILN.iCurrency = _Params.m_Reservation.iCurrency;
                                        ILN.bIsReservationLine = true;
                                        ILN.iLineId = SI.iLineId;
                                        ILN.bInclude = true;
                                        ILN.eTaxBaseDocType = eTaxBaseDocType_t.order;
                                        ILN.iBaseDocId = OrderKey.iOrderId;
                                        ILN.eTaxDealType = eTaxDealType_t.rev_res_daily;
                                        ILN.eRefType = eRefType_t.reservation_monthly_payment;
                                        ILN.iRefId = SI.iLineId;
                                        // iRefId2 ties the line to one payment index, so each
                                        // monthly payment can be matched to its own invoice line.
                                        ILN.iRefId2 = rpL.iPaymentIndex;
                                        ILN.iRefRoomId = SI.iRoomId;
                                        ILN.iItemInternalKey = SI.iSubItemId;
                                        if (!bIsLineVatLess)
                                            ILN.cVat = _cVat;
                                        ILN.bMonthlyPayment = true;
                                        ILN.iPaymentIndex = Convert.ToInt16(rpL.iPaymentIndex);

                                        _Invoice.lstInvoiceLines.Add(ILN);

                                        // The counter is advanced first. A row for the next line
                                        // number is prepared, then this line is drawn at the new
                                        // counter. bLineNoVat is set before drawing so the grid
                                        // shows it.
                                        iLineCounter += 1;
                                        LoadNewLine(iLineCounter + 1);

                                        ILN.bLineNoVat = bIsLineVatLess;

                                        LoadLineGui(iLineCounter, ILN);
                                    }
                                }
                                #endregion  if  monthly 
                            }
                            else
                            {
                                #region not monthly
                                // Name fallback order: the client-language name when the client
                                // language differs from the user's, then SI.sAltName, then the
                                // client-language name, then the user-language name. Each null
                                // becomes "" so the Length checks cannot throw.
                                if (_eClientLang != _Token.eLang)
                                    t = _mdb.SubItemName(SI.iSubItemId, _eClientLang);

                                if (t == null)
                                    t = "";

                                if (t.Length == 0)
                                    t = SI.sAltName;

                                if (t == null)
                                    t = "";

                                if (t.Length == 0)
                                    t = _mdb.SubItemName(SI.iSubItemId, _eClientLang);

                                if (t == null)
                                    t = "";

                                if (t.Length == 0)
                                    t = _mdb.SubItemName(SI.iSubItemId, _Token.eLang);

                                if (t == null)
                                    t = "";

                                // Room names are appended only when the bILsDesc_RoomName
                                // parameter is on and the sub-item has a room.
                                if (SI.iRoomId > 0 & bILsDesc_RoomName)
                                    t += "-" + _mdb.RoomName(SI.iItemId, SI.iRoomId, _eClientLang);

                                try
                                {
                                    string ss = "";

                                    // The sub-item's client name is appended in two cases: a
                                    // paying client exists and differs from the sub-item's client,
                                    // or the sub-item's client differs from the form's client.
                                    // "&amp;" is turned back into "&". A failure here keeps the
                                    // name already built.
                                    if (_Params.m_Reservation.iPayClientId > 0 && _Params.m_Reservation.iPayClientId != SI.iClientId)
                                    {

                                        ss = _mdb.sClientName(SI.iItemId, SI.iClientId);
                                        t += " - " + ss.Replace("&amp;", "&");
                                    }
                                    else if (SI.iClientId > 0 && SI.iClientId != _Client.iClientId)
                                    {
                                        ss = _mdb.sClientName(SI.iItemId, SI.iClientId);
                                        t += " - " + ss.Replace("&amp;", "&");
                                    }
                                }
                                catch { }

                                bool a_Invoice_bIsLineDetailedByNights = false;
                                // Per-night lines are used only when the parameter is on and the
                                // night list has entries. Either the matched unit price or the
                                // sub-item price must also equal the night list total, so the
                                // nightly amounts add up to the billed amount.
                                if (_Params.bInvLine_DetailedByNight && SI.ResNightPriceList != null && SI.ResNightPriceList.lst != null &&
                                    SI.ResNightPriceList.lst.Count > 0)
                                {
                                    if (nUnitPrice > 0 && nUnitPrice == SI.ResNightPriceList.cPrice)
                                        a_Invoice_bIsLineDetailedByNights = true;
                                    else if (SI.cPrice == SI.ResNightPriceList.cPrice)
                                        a_Invoice_bIsLineDetailedByNights = true;
                                }

                                // In the single-line path, the detailed text adds guests, a date
                                // range and a night count.
                                if (!a_Invoice_bIsLineDetailedByNights)
                                {
                                    if (bILsDesc_Detailed)
                                    {
                                        t += ", " + SI.iAdults.ToString() + " " + _Token.Dictionary.Translate("Adult", _eClientLang);
                                        if (SI.iChilds > 0)
                                            t += "+" + SI.iChilds.ToString() + " " + _Token.Dictionary.Translate("Child", _eClientLang);

                                        // The range end is dtEnd plus one day, and nights are days
                                        // + 1. Example: start on the 1st, end on the 3rd shows
                                        // 1st-4th and 3 nights.
                                        t = t + ", " + SI.dtStart.ToShortDateString() + "-" + SI.dtEnd.AddDays(1).ToShortDateString();
                                        TimeSpan dtTime;
                                        dtTime = SI.dtEnd - SI.dtStart;
                                        t = t + ", " + (dtTime.Days + 1).ToString() + " " + _Token.Dictionary.Translate("Nights", _eClientLang);
                                    }

                                    // When grouping by invoice, the description gets a
                                    // "Reservation <id>" prefix. Head-office users also see the
                                    // item id, as in "5-1234".
                                    if (bClientGroupByInvoice)
                                    {
                                        // If another client pays, the agent order id and the order
                                        // row's client name from Orders are added. Any failure
                                        // leaves the description without the prefix.
                                        if (_Params.m_Reservation.iPayClientId > 0 && _Params.m_Reservation.iPayClientId != _Params.m_Reservation.iClientId)
                                        {
                                            s = _Token.Dictionary.Translate("Reservation", _eClientLang) + " " +
                                                (_Token.bHeadOffice ? OrderKey.iItemId + "-" : "") + OrderKey.iOrderId.ToString();
                                            int iAgentOrderClientId = 0;
                                            string sAgentOrderId = "";
                                            try
                                            {
                                                DataSet dsAgentOrderClient = _mdb.ds(string.Format("select iClientId, case when sAgentOrderId is null then '' else sAgentOrderId end as sAgentOrderId from Orders WHERE iItemId = {0} and iOrderId = {1} and iLineType = 0",
                                                    OrderKey.iItemId, OrderKey.iOrderId, (int)OrderKey.eOrderLineType));
                                                if (dsAgentOrderClient.Tables.Count > 0 && dsAgentOrderClient.Tables[0].Rows.Count > 0)
                                                {
                                                    iAgentOrderClientId = Convert.ToInt32(dsAgentOrderClient.Tables[0].Rows[0]["iClientId"]);
                                                    sAgentOrderId = dsAgentOrderClient.Tables[0].Rows[0]["sAgentOrderId"].ToString();
                                                }

                                                if (sAgentOrderId != null && sAgentOrderId.Length > 0)
                                                    s += " (" + sAgentOrderId + ")";
                                                if (iAgentOrderClientId > 0)
                                                    s += ", " + _mdb.sClientName(OrderKey.iItemId, iAgentOrderClientId);

                                                t = s + " - " + t;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                        {
                                            t = _Token.Dictionary.Translate("Reservation", _eClientLang) + " " +
                                                (_Token.bHeadOffice ? OrderKey.iItemId + "-" : "") + OrderKey.iOrderId.ToString() + " - " + t;
                                        }
                                    }

                                    CInvoiceLine ILN = new CInvoiceLine();
                                    ILN.iResItemId = SI.iItemId;
                                    ILN.sDesc = t;

                                    // if line price 
                                    if (nUnitPrice > decimal.Zero)
                                    {
                                        ILN.cUnitPrice = nUnitPrice;
                                        ILN.cResDiscount = _Params.m_Reservation.cDiscount;
                                        ILN.cDiscount = cResLineDiscount;
                                    }
                                    else
                                    {
                                        ILN.cUnitPrice = n;
                                        ILN.cResDiscount = _Params.m_Reservation.cDiscount;
                                        ILN.cDiscount = 0;
                                    }
                                    ILN.iQty = 1;
                                    // The price is computed from quantity, unit price and
                                    // discounts, so it must follow those assignments.
                                    ILN.cPrice = ILN.cCalaculatedPrice;

                                    ILN.iCurrency = _Params.m_Reservation.iCurrency;
                                    ILN.iLineId = SI.iLineId;
                                    ILN.bInclude = true;
                                    ILN.eTaxBaseDocType = eTaxBaseDocType_t.order;
                                    ILN.iBaseDocId = OrderKey.iOrderId;
                                    ILN.eTaxDealType = eTaxDealType_t.rev_res_daily;
                                    ILN.eRefType = eRefType_t.reservation_line;
                                    ILN.iRefId = SI.iLineId;
                                    ILN.iRefRoomId = SI.iRoomId;
                                    ILN.iItemInternalKey = SI.iSubItemId;
                                    if (!bIsLineVatLess)
                                        ILN.cVat = _cVat;

                                    _Invoice.lstInvoiceLines.Add(ILN);

                                    iLineCounter += 1;
                                    LoadNewLine(iLineCounter + 1);

                                    ILN.bLineNoVat = bIsLineVatLess;

                                    LoadLineGui(iLineCounter, ILN);
                                }
                                else
                                {
                                    // add lines for nights
                                    string sTMP = t;
                                    // iPrices counts active nights only. Inactive nights are
                                    // skipped and do not move the dates forward, so each line's
                                    // date range is the start date plus the active-night index.
                                    int iPrices = -1;

                                    foreach (CResNightPrice RNP in SI.ResNightPriceList.lst)
                                    {
                                        if (RNP.bActive)
                                        {
                                            iPrices += 1;
                                            t = sTMP;
                                            if (bILsDesc_Detailed)
                                            {
                                                t += ", " + SI.iAdults.ToString() + " " + _Token.Dictionary.Translate("Adult", _eClientLang);
                                                if (SI.iChilds > 0)
                                                    t += "+" + SI.iChilds.ToString() + " " + _Token.Dictionary.Translate("Child", _eClientLang);
                                            }
                                            // Each night shows a one-day range. Example: the
                                            // second active night from the 1st shows 2nd-3rd.
                                            t = t + ", " + (SI.dtStart.AddDays(iPrices).ToShortDateString()) + "-" + (SI.dtStart.AddDays(1 + iPrices).ToShortDateString());

                                            CInvoiceLine ILN = new CInvoiceLine();
                                            ILN.iResItemId = SI.iItemId;
                                            ILN.sDesc = t;

                                            ILN.iQty = 1;
                                            ILN.cUnitPrice = RNP.cPrice;
                                            // The line discount is spread in proportion to the
                                            // night's share of the total. Example: discount 90,
                                            // night price 200, list total 600 gives 30.
                                            ILN.cDiscount = cResLineDiscount * (RNP.cPrice / SI.ResNightPriceList.cPrice);
                                            ILN.cResDiscount = _Params.m_Reservation.cDiscount;

                                            ILN.cPrice = ILN.cCalaculatedPrice;
                                            ILN.iCurrency = _Params.m_Reservation.iCurrency;
                                            ILN.iLineId = SI.iLineId;
                                            ILN.bInclude = true;
                                            ILN.eTaxBaseDocType = eTaxBaseDocType_t.order;
                                            ILN.iBaseDocId = OrderKey.iOrderId;
                                            ILN.eTaxDealType = eTaxDealType_t.rev_res_daily;
                                            ILN.eRefType = eRefType_t.reservation_line;
                                            ILN.iRefId = SI.iLineId;
                                            ILN.iRefRoomId = SI.iRoomId;
                                            ILN.iItemInternalKey = SI.iSubItemId;
                                            if (!bIsLineVatLess)
                                                ILN.cVat = _cVat;

                                            _Invoice.lstInvoiceLines.Add(ILN);

                                            iLineCounter += 1;
                                            LoadNewLine(iLineCounter + 1);

                                            ILN.bLineNoVat = bIsLineVatLess;

                                            LoadLineGui(iLineCounter, ILN);
                                        }
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion if some line in regard creation
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name instead of being thrown, so the caller
                // sees only the false return.
                CLogger.LogErr("frmInvoice.LoadInvoiceLine_SI", ex);
                b = false;
            }
            return b;
        }


        #endregion
    }
}
