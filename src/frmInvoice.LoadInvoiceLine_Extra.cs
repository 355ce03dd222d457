/*
 * Turns one reservation extra or service line into invoice lines and shows them in the
 * browser-hosted invoice form. LoadInvoiceLine_Extra adjusts the line's price, checks whether
 * enough is still unpaid, and then builds one of three things: lines per monthly payment, separate
 * adult and child lines, or a single regular line. Each built line is appended to
 * _Invoice.lstInvoiceLines, given a GUI row through LoadNewLine, and copied into FrmGui.Lines by
 * LoadLineGui at the shared iLineCounter index. LoadCoupon adds a coupon row in the same way and
 * then switches the invoice type drop-down. Callers in this file always increment iLineCounter
 * before using it, so the counter, the GUI rows and the browser element ids stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Linq;

using EZdb;
using EZResMgr;
using EZMisc;
using EZCommon;
using EzModel.Data.Types;
using EZBrain;
using EZBrain.RoomsBoard;
using EZBrain.Invoice;

using GarveZo.MyClasses;
using EZMiscForms;


namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Builds and displays the invoice lines for extra A and returns true, or logs any
        /// exception and returns false. Lines already added before an exception stay in the invoice
        /// list and on screen. iRoomId ends up in iRefRoomId only for monthly and regular lines.
        /// The flags choose the description style and whether the monthly-payment prompt may
        /// appear.
        /// </summary>
        private bool LoadInvoiceLine_Extra(CAdd A, short iRoomId, COrderKey OrderKey,
                                            bool bILsDesc_Detailed, bool bClientGroupByInvoice,
                                            bool a_bDownPaymentOnly)
        {
            // Stays true unless the catch block runs, so the return value only reports whether an
            // exception escaped.
            bool v = true;

            // A zero or negative quantity becomes 1 so the later unit-price divisions by A.iQty
            // never divide by zero. This changes the caller's A object.
            if (A.iQty <= 0)
            {
                A.iQty = 1;
            }
            try
            {
                string s;

                // Some configurations handle property management to be handled by the operation agent.

                if (_bPropertyManagement)
                {
                    // The owner share is only removed when the item's parameter holds the text
                    // true.ToString(), the invoice is not an expenses invoice, and the line refers
                    // to a real extra. The extras list is loaded for the reservation's item, not
                    // for OrderKey.iItemId.
                    if (_mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvOnOperationAgentExtras") == true.ToString() && (_eInvoiceType != eInvoiceType_t.Expenses) && (A.iExtraId > 0))
                    {
                        CExtrasList BCLstExtras = new CExtrasList(_DBInterface);
                        BCLstExtras.LoadFromDB(_Params.m_Reservation.iItemId, A.iExtraId, _Token.eLang);
                        CExtra Extra = BCLstExtras.GetExtraBy_iExtraId(A.iExtraId);
                        if (Extra != null && Extra.cPropertyOwnerPercent > 0)
                        {
                            decimal cLinePrice = A.cPrice;
                            // Worked example: price 500 with an owner percent of 20 gives 500 -
                            // 100 = 400, and with quantity 4 the unit price becomes 100. The
                            // reduced price is written back into A, so every later calculation
                            // uses it.
                            cLinePrice -= (cLinePrice * Extra.cPropertyOwnerPercent / 100m);
                            A.cPrice = cLinePrice;
                            A.cUnitPrice = A.cPrice / (decimal)A.iQty;
                        }
                    }
                }


                // If the lookup throws, for example because the dictionary is empty and index 0
                // does not exist, the type stays Zero. The next test then drops the coupon line.
                eCouponType_t eCouponType = eCouponType_t.Zero;
                try
                {
                    if (A.bCoupon)
                    {
                        eCouponType = _mdb.dicCouponTypes(false, A.iCouponItemId, A.iCouponId).Values.ToList()[0].eCouponType;
                    }
                }
                catch
                { }

                // Non-coupon lines always go on. Coupon lines go on only when their type was
                // resolved to something other than Zero.
                if (!A.bCoupon || eCouponType != eCouponType_t.Zero)
                {
                    // Package lines produce no invoice line here.
                    if (!A.bIsPackageLine)
                    {
                        // The remaining amount is the price less the reservation discount percent,
                        // less the commission, less what was paid. It must exceed 1 in absolute
                        // value, and the line must also match the selection: no reservation line
                        // or list is selected, or the line's id equals the selected one, or it
                        // appears in the selected list. Example: price 1000, discount 10,
                        // commission 50, paid 845 gives 1000 - 100 - 50 - 845 = 5, so the line is
                        // invoiced. A remainder of 0.5 is skipped. A remainder below -1 also
                        // qualifies because of Math.Abs.
                        if ((Math.Abs(A.cPrice - A.cPrice * _Params.m_Reservation.cDiscount / 100 - A.cMidaliaCommission - A.cPaid) > 1 && _iReservationsLineId == 0 && _lstReservationLines.Count == 0) ||
                            (Math.Abs(A.cPrice - A.cPrice * _Params.m_Reservation.cDiscount / 100 - A.cMidaliaCommission - A.cPaid) > 1 && A.iReservationLineId == _iReservationsLineId) ||
                            (Math.Abs(A.cPrice - A.cPrice * _Params.m_Reservation.cDiscount / 100 - A.cMidaliaCommission - A.cPaid) > 1 && _lstReservationLines.IsInList(A.iReservationLineId)))
                        {
                            string sLineDesc = "";

                            // Grouping by invoice prefixes the translated word and the order id so
                            // lines from several orders can be told apart. The detailed style adds
                            // the line date only for non-monthly reservations.
                            if (bClientGroupByInvoice)
                            {
                                sLineDesc = _Token.Dictionary.Translate("Reservation", _eClientLang) + " " + OrderKey.iOrderId + " - " + A.sDesc;
                            }
                            else if (bILsDesc_Detailed && !_Params.m_Reservation.bMonthly)
                            {
                                // Extras and service line description add line data
                                sLineDesc = A.sDesc + ", " + A.dtValue.ToShortDateString();
                            }
                            else
                            {
                                // Room accommodation and Add line description
                                sLineDesc = A.sDesc;
                            }



                            #region Monthly extra payment
                            // The monthly path runs only for monthly reservations whose extra has
                            // at least one payment entry. Anything else falls to the else branch
                            // after the region, which builds split or regular lines.
                            if (_Params.m_Reservation.bMonthly && A.lstMonthlyPayments != null && A.lstMonthlyPayments.Count > 0)
                            {
                                // 21/12/2015: Show all or part for monthly payments
                                for (int j = 0; j < A.lstMonthlyPayments.Count; j++)
                                {
                                    // The prompt appears at most once per form, because
                                    // _bPayThisMonthOnly_IsSet stays set and later extras and
                                    // months reuse the answer. Option 2 means this month only and
                                    // option 3 means this and next month; any other index leaves
                                    // both flags false, which selects all months.
                                    // Down-payment-only loads never ask, so the flags keep
                                    // whatever values they already had.
                                    if (!_bPayThisMonthOnly_IsSet && _Params.m_Reservation.bMonthly && A.lstMonthlyPayments.Count > 0 && !a_bDownPaymentOnly)
                                    {
                                        int iIdx = CMsg.ShowOptions3(this, _Token, _Token.Dictionary.Translate("all", _Token.eLang), _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + " - " + _Token.Dictionary.Translate("thisMonth", _Token.eLang), _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + "-" + _Token.Dictionary.Translate("thisMonth", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + " " + _Token.Dictionary.Translate("Next", _Token.eLang) + " " + _Token.Dictionary.Translate("month", _Token.eLang));
                                        _bPayThisMonthOnly = iIdx == 2;
                                        _bPayThisAndNextMonth = iIdx == 3;
                                        _bPayThisMonthOnly_IsSet = true;
                                    }

                                    // Month is the list's own entry, so resetting its invoice key
                                    // below changes A.lstMonthlyPayments for later use.
                                    CResMonthlyPaymentLine Month = A.lstMonthlyPayments[j];
                                    // Only months already tied to an invoice key are checked for
                                    // whether that invoice still stands.
                                    if (Month.iInvoiceInternalKey > 0)
                                    {
                                        bool bIsItemStillOpen;

                                        // 17/11/2015 validation for invoices that been converted - got empty lines.
                                        if (Month.iInvoiceInternalKey == 999999999)
                                        {
                                            // This is Down Payment
                                            bIsItemStillOpen = true;
                                        }
                                        else
                                        {
                                            // In this case, the pay thwe previously inserted line conventing cancelled invoices ( not credit).
                                            s = string.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",
                                                            _GGlobals.Item.iInvoiceItemId,
                                                            Month.iInvoiceInternalKey);

                                            // For a proforma, the code counts joined documents of
                                            // invoice type 1 built from it; for any other type it
                                            // counts joined documents of type 3. A count of zero
                                            // means the month stays open.
                                            if (Convert.ToInt16(_mdb.ExecuteIntScalar(s)) == (short)eInvoiceType_t.Proforma)
                                            {
                                                s = @"select count(iInvInternalKey) 
                                        from InvoiceJoin as IJ 
                                        inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey 
                                        where IJ.iItemId = " + _GGlobals.Item.iInvoiceItemId +
                                                @" and IJ.iBaseInvInternalKey = " + Month.iInvoiceInternalKey.ToString() +
                                                @" and IH.iInvoiceType = 1";

                                                bIsItemStillOpen = (Convert.ToInt32(_mdb.ExecuteScaler(s)) == 0);
                                            }
                                            else
                                            {
                                                s = @"select count(iInvInternalKey) 
                                        from InvoiceJoin as IJ 
                                        inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey 
                                        where IJ.iItemId = " + _GGlobals.Item.iInvoiceItemId +
                                                @" and IJ.iBaseInvInternalKey = " + Month.iInvoiceInternalKey.ToString() +
                                                @" and IH.iInvoiceType = 3";

                                                bIsItemStillOpen = (Convert.ToInt32(_mdb.ExecuteScaler(s)) == 0);
                                            }
                                        }


                                        // Zero invoice internal key in the switch to pay.

                                        if (!bIsItemStillOpen)
                                        {
                                            // With the key back at 0, the filters below treat the
                                            // month as not yet converted, so it becomes payable
                                            // again.
                                            Month.iInvoiceInternalKey = 0;
                                        }
                                    }


                                    // Example: an amount of 1000 with a reservation discount of
                                    // 100 gives 0. Comparing this with cPaid_ByClient tells
                                    // whether a down-payment month still has a difference to
                                    // invoice.
                                    decimal cDiscountedMonthPrice = Month.cAmount - Month.cAmount * _Params.m_Reservation.cDiscount / 100;

                                    // 16/02/2016
                                    if (!_bPayThisMonthOnly && !_bPayThisAndNextMonth // all monthly payments
                                        && (Month.iInvoiceInternalKey == 0 // Not converted to an invoice yet
                                        || (Month.iInvoiceInternalKey == 999999999 && cDiscountedMonthPrice != Month.cPaid_ByClient)) // Invoice of down payment with amount difference (100% discount)
                                        && Month.dtDate < DateTime.Now.AddYears(2))	// Invoice down payment lines with dates within two years from now.
                                    {
                                        // Pay all monthly payments
                                        // Continue execution
                                    }
                                    else
                                    {
                                        // A month is only eligible if its key is 0, or it is a
                                        // down-payment key whose discounted amount differs from
                                        // what the client paid. In all-months mode an eligible
                                        // month must also fall within two years from now. In
                                        // this-month mode it must share the current month and
                                        // year. In this-and-next mode it must fall in the current
                                        // or next calendar month; AddMonths(1) moves December to
                                        // January of the following year. In all-months mode, a
                                        // month that fails the first test ends at a continue,
                                        // because neither flag is set.
                                        if (_bPayThisMonthOnly
                                            && (Month.iInvoiceInternalKey == 0 // Not converted to an invoice yet
                                            || (Month.iInvoiceInternalKey == 999999999 && cDiscountedMonthPrice != Month.cPaid_ByClient)) // Invoice of down payment with amount difference (100% discount)
                                            && (Month.dtDate.Month == DateTime.Now.Month
                                             && Month.dtDate.Year == DateTime.Now.Year))
                                        {
                                            // Pay only current month
                                            // Continue execution
                                        }
                                        else
                                        {
                                            if (_bPayThisAndNextMonth
                                                && (Month.iInvoiceInternalKey == 0 // Not converted to an invoice yet
                                                || (Month.iInvoiceInternalKey == 999999999 && cDiscountedMonthPrice != Month.cPaid_ByClient))) // Invoice of down payment with amount difference (100% discount)
                                            {
                                                if ((Month.dtDate.Month == DateTime.Now.Month
                                                     && Month.dtDate.Year == DateTime.Now.Year)
                                                    || Month.dtDate.Month == DateTime.Now.AddMonths(1).Month
                                                    && Month.dtDate.Year == DateTime.Now.AddMonths(1).Year)
                                                {
                                                    // Pay current and next month
                                                    // Continue execution
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }


                                    // 12/09/2016
                                    // CPI price
                                    bool bIsCpiExtra = false;
                                    // The CPI flag is read once per month from the extras price
                                    // list. Any failure, such as a missing row, leaves it false.
                                    s = String.Format("select bCPI from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", A.iItemId, A.iExtraId);
                                    try
                                    {
                                        bIsCpiExtra = Convert.ToBoolean(_mdb.ExecuteScaler(s));
                                    }
                                    catch
                                    { }

                                    bool bIsMonthlyPaid = false;
                                    // The test is strict: a month whose paid amount equals its
                                    // amount is not treated as paid. This check only applies when
                                    // the reservation's CPI is positive.
                                    if (bIsCpiExtra && _Params.m_Reservation.cCPI > 0)
                                    {
                                        // Round 2 negative diff - season end
                                        // If there is enough paid in the negative diff
                                        // It also covers season extension scenario
                                        bIsMonthlyPaid = ((Month.cAmount) < Month.cPaid_ByClient);
                                    }
                                    // 12/09/2016 end

                                    // Zero monthe payment
                                    if (!bIsMonthlyPaid)
                                    {
                                        CInvoiceLine FinalInvLine = new CInvoiceLine();
                                        FinalInvLine.iResItemId = A.iItemId;
                                        FinalInvLine.sDesc = sLineDesc + " " + Month.dtDate.ToShortDateString();
                                        // Example: amount 1000, paid 200, current CPI 110 and
                                        // reservation CPI 100 give 800 * 110 / 100 = 880. Both CPI
                                        // values must be nonzero to avoid division by zero;
                                        // otherwise the plain remaining 800 is used.
                                        if (bIsCpiExtra  // 12/09/2016
                                            && (_Params.m_Reservation.cCPI != 0) // (0 prevent devision by zero)
                                            && _Params.cCurrCPI != 0)
                                        {
                                            // 3/7/2018 for cpi price, if the price is fixed there is no devision post fix.
                                            FinalInvLine.cUnitPrice = (Month.cAmount - Month.cPaid_ByClient) * _Params.cCurrCPI / _Params.m_Reservation.cCPI;
                                        }
                                        else
                                        {
                                            FinalInvLine.cUnitPrice = (Month.cAmount - Month.cPaid_ByClient);
                                        }

                                        // The line discount stays 0 and the reservation discount
                                        // is stored separately. The price is then read back from
                                        // the line's own cCalaculatedPrice, so the unit price and
                                        // discounts must be set before that read.
                                        FinalInvLine.cDiscount = 0;
                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cPrice = FinalInvLine.cCalaculatedPrice;
                                        FinalInvLine.iCurrency = A.iCurrency;
                                        FinalInvLine.bIsReservationLine = false;
                                        FinalInvLine.iLineId = A.iLineId;
                                        FinalInvLine.bInclude = true;
                                        FinalInvLine.eTaxBaseDocType = eTaxBaseDocType_t._NONE;
                                        FinalInvLine.iBaseDocId = OrderKey.iOrderId;
                                        FinalInvLine.eTaxDealType = eTaxDealType_t._SERVICE;
                                        // iRefId points to the extra line and iRefId2 to the
                                        // payment index, which ties the invoice line to one
                                        // specific month of that extra.
                                        FinalInvLine.eRefType = eRefType_t.MonthlyPayment;
                                        FinalInvLine.iRefId = A.iLineId;
                                        FinalInvLine.iRefId2 = Month.iPaymentIndex;
                                        FinalInvLine.iRefRoomId = iRoomId;
                                        FinalInvLine.iItemInternalKey = A.iExtraId;
                                        FinalInvLine.cVat = _cVat;
                                        FinalInvLine.bMonthlyPayment = true;
                                        FinalInvLine.iPaymentIndex = Convert.ToInt16(Month.iPaymentIndex);

                                        // The line is added to the invoice list first. LoadNewLine
                                        // then gets the incremented counter plus one, and
                                        // bLineNoVat is set before LoadLineGui because LoadLineGui
                                        // reads it when deciding the no-VAT flag.
                                        _Invoice.lstInvoiceLines.Add(FinalInvLine);

                                        LoadNewLine(++iLineCounter + 1);

                                        FinalInvLine.bLineNoVat = _Client.bNoVat;
                                        LoadLineGui(iLineCounter, FinalInvLine);
                                    }
                                }
                            }
                            #endregion
                            else
                            {
                                // Need to split line to adult and child prices
                                bool bUnitPriceIsTheSame = true;

                                // The split happens only when adults and children have different
                                // unit prices, at least one child is present, and the child price
                                // is positive. Otherwise a single regular line is built.
                                if ((A.cUnitPrice_Adult != A.cUnitPrice_Child) && (A.iQty_Child > 0)
                                    && A.cUnitPrice_Child > 0)
                                {
                                    bUnitPriceIsTheSame = false;

                                    decimal cLineTotal, cLineTotalCh,
                                            cLinePaidAdlt = 0,
                                            cLinePaidCh = 0,
                                            cResInvLinePriceAdlt,
                                            cResInvLinePriceChild;
                                    short iQtyAdlt = A.iQty_Adult,
                                            iQtyChd = A.iQty_Child;

                                    cResInvLinePriceAdlt = A.cUnitPrice_Adult;
                                    cResInvLinePriceChild = A.cUnitPrice_Child;

                                    cLineTotal = A.iQty_Adult * cResInvLinePriceAdlt;
                                    cLineTotalCh = A.iQty_Child * cResInvLinePriceChild;

                                    // Example: 2 adults at 100 plus 1 child at 50 makes 250. If
                                    // A.cPrice is 260, the totals disagree, so a regular line is
                                    // built instead and the split values worked out below go
                                    // unused.
                                    if (Math.Abs(cLineTotal + cLineTotalCh - A.cPrice) > 1)
                                    {
                                        // Something wrong between line price and calaculated line price
                                        bUnitPriceIsTheSame = true;
                                    }

                                    bool bPricePaidFoundMatched = false;
                                    // When something is already paid, earlier invoice lines for
                                    // this extra (reference type 2, same line id) are read and
                                    // grouped by unit price, so they can be matched against the
                                    // adult and child prices.
                                    if (A.cPaid > 0)
                                    {
                                        decimal cRemainToPayMinusCommission = (A.cPrice - A.cPrice * _Params.m_Reservation.cDiscount / 100) - A.cMidaliaCommission - A.cPaid;
                                        s = string.Format(@"select cUnitPrice, sum(iQty) as iQty from InvoiceLines where iItemId = {0} and iRefType = 2 and iRefId = {1}
                                                group by cUnitPrice
                                                "
                                                , _GGlobals.Item.iInvoiceItemId
                                                , A.iLineId);

                                        DataSet dsUserPrice = _mdb.ds(s);

                                        decimal cLinePrice1 = 0, cLinePrice2 = 0;
                                        short iQty1 = 0, iQty2 = 0;

                                        // Matching is only tried for at most two price groups.
                                        // With more groups the code goes straight to the
                                        // children-first fallback below.
                                        if (dsUserPrice.Tables[0].Rows.Count <= 2)
                                        {
                                            if (dsUserPrice.Tables[0].Rows.Count > 0)
                                            {
                                                cLinePrice1 = Convert.ToDecimal(dsUserPrice.Tables[0].Rows[0]["cUnitPrice"]);
                                                iQty1 = Convert.ToInt16(dsUserPrice.Tables[0].Rows[0]["iQty"]);
                                            }
                                            if (dsUserPrice.Tables[0].Rows.Count == 2)
                                            {
                                                cLinePrice2 = Convert.ToDecimal(dsUserPrice.Tables[0].Rows[1]["cUnitPrice"]);
                                                iQty2 = Convert.ToInt16(dsUserPrice.Tables[0].Rows[1]["iQty"]);
                                            }

                                            // Adults first
                                            if (cLinePrice1 == cResInvLinePriceChild)
                                            {
                                                decimal cTempPrice = cLinePrice1;
                                                short iTempInt = iQty1;

                                                cLinePrice1 = cLinePrice2;
                                                iQty1 = iQty2;

                                                cLinePrice2 = cTempPrice;
                                                iQty2 = iTempInt;
                                            }

                                            decimal cTotalMatchedAdult, cTotalMatchedChd;

                                            // Example: 3 adults at 100 and 2 children at 50, no
                                            // discount, with 2 adults and 1 child already
                                            // invoiced. The remaining 1 adult and 1 child give 100
                                            // + 50 = 150. Matching needs
                                            // cRemainToPayMinusCommission to equal 150 exactly as
                                            // a decimal.
                                            cTotalMatchedAdult = (iQtyAdlt - iQty1) * (cResInvLinePriceAdlt - cResInvLinePriceAdlt * _Params.m_Reservation.cDiscount / 100);
                                            cTotalMatchedChd = (iQtyChd - iQty2) * (cResInvLinePriceChild - cResInvLinePriceChild * _Params.m_Reservation.cDiscount / 100);

                                            if (cRemainToPayMinusCommission == cTotalMatchedAdult + cTotalMatchedChd)
                                            {
                                                bPricePaidFoundMatched = true;

                                                // A quantity is only reduced when its group's price
                                                // equals the current unit price. A group at another
                                                // price leaves that age group's quantity and total
                                                // unchanged, even when the sums matched.
                                                if (cLinePrice1 == cResInvLinePriceAdlt)
                                                {
                                                    iQtyAdlt -= iQty1;
                                                    cLineTotal = iQtyAdlt * cResInvLinePriceAdlt;
                                                }

                                                if (cLinePrice2 == cResInvLinePriceChild)
                                                {
                                                    iQtyChd -= iQty2;
                                                    cLineTotalCh = iQtyChd * cResInvLinePriceChild;
                                                }
                                            }
                                        }

                                        // 11/02/2016 add logic for different between paid and expected paid price.
                                        if (!bPricePaidFoundMatched)
                                        {
                                            // The paid amount is given to children first. Example:
                                            // with a child total of 100, paying 250 gives the
                                            // children 100 and the adults 150. Paying 60 gives the
                                            // children 60 and the adults 0.
                                            if (A.cPaid > cLineTotalCh)
                                            {
                                                cLinePaidCh = cLineTotalCh;
                                                cLinePaidAdlt = A.cPaid - cLinePaidCh;
                                            }
                                            else
                                            {
                                                cLinePaidCh = A.cPaid;
                                            }
                                        }

                                    }



                                    if (!bUnitPriceIsTheSame)
                                    {

                                        /// Adults
                                        CInvoiceLine FinalInvLine = new CInvoiceLine();
                                        FinalInvLine.iResItemId = A.iItemId;
                                        FinalInvLine.sDesc = sLineDesc;
                                        // This price is replaced a few lines down by
                                        // cCalaculatedPrice, once the unit price and discounts are
                                        // set.
                                        FinalInvLine.cPrice = cLineTotal - cLinePaidAdlt;
                                        FinalInvLine.iQty = iQtyAdlt;
                                        FinalInvLine.cUnitPrice = cResInvLinePriceAdlt;

                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cDiscount = 0;
                                        FinalInvLine.cPrice = FinalInvLine.cCalaculatedPrice;

                                        FinalInvLine.iCurrency = A.iCurrency;
                                        FinalInvLine.bIsReservationLine = false;
                                        FinalInvLine.iLineId = A.iLineId;
                                        FinalInvLine.bInclude = true;
                                        FinalInvLine.eTaxBaseDocType = eTaxBaseDocType_t._NONE;
                                        FinalInvLine.iBaseDocId = OrderKey.iOrderId;
                                        FinalInvLine.eTaxDealType = eTaxDealType_t._SERVICE;
                                        FinalInvLine.eRefType = eRefType_t.ReservationExtra;
                                        FinalInvLine.iRefId = A.iLineId;
                                        // Split lines carry room 0. In LoadLineGui this keeps the
                                        // room suffix off the item key, unlike monthly and regular
                                        // lines.
                                        FinalInvLine.iRefRoomId = 0;
                                        FinalInvLine.iItemInternalKey = A.iExtraId;
                                        FinalInvLine.cVat = _cVat;
                                        // A zero-priced line is neither added nor shown, and the
                                        // counter does not advance for it.
                                        if (FinalInvLine.cPrice != 0)
                                        {
                                            _Invoice.lstInvoiceLines.Add(FinalInvLine);

                                            LoadNewLine(++iLineCounter + 1);

                                            FinalInvLine.bLineNoVat = _Client.bNoVat;
                                            LoadLineGui(iLineCounter, FinalInvLine);
                                        }


                                        /// Children
                                        FinalInvLine = new CInvoiceLine();
                                        FinalInvLine.iResItemId = A.iItemId;
                                        FinalInvLine.sDesc = sLineDesc;
                                        FinalInvLine.cPrice = cLineTotalCh - cLinePaidCh;
                                        FinalInvLine.iQty = iQtyChd;
                                        FinalInvLine.cUnitPrice = cResInvLinePriceChild;
                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cDiscount = 0;
                                        FinalInvLine.cPrice = FinalInvLine.cCalaculatedPrice;

                                        FinalInvLine.iCurrency = A.iCurrency;
                                        FinalInvLine.bIsReservationLine = false;
                                        FinalInvLine.iLineId = A.iLineId;
                                        FinalInvLine.bInclude = true;
                                        FinalInvLine.eTaxBaseDocType = eTaxBaseDocType_t._NONE;
                                        FinalInvLine.iBaseDocId = OrderKey.iOrderId;
                                        FinalInvLine.eTaxDealType = eTaxDealType_t._SERVICE;
                                        FinalInvLine.eRefType = eRefType_t.ReservationExtra;
                                        FinalInvLine.iRefId = A.iLineId;
                                        FinalInvLine.iRefRoomId = 0;
                                        FinalInvLine.iItemInternalKey = A.iExtraId;
                                        FinalInvLine.cVat = _cVat;
                                        // The same zero-price rule as for adults applies, so an
                                        // age group with nothing left to bill creates no row.
                                        if (FinalInvLine.cPrice != 0)
                                        {
                                            _Invoice.lstInvoiceLines.Add(FinalInvLine);

                                            LoadNewLine(++iLineCounter + 1);

                                            FinalInvLine.bLineNoVat = _Client.bNoVat;
                                            LoadLineGui(iLineCounter, FinalInvLine);
                                        }
                                    }
                                }


                                // Reached when no split was attempted or when the split totals did
                                // not match the line price. One line is built for the whole
                                // quantity.
                                if (bUnitPriceIsTheSame)
                                {
                                    // Regular
                                    CInvoiceLine FinalInvLine = new CInvoiceLine();
                                    FinalInvLine.iResItemId = A.iItemId;
                                    FinalInvLine.sDesc = sLineDesc;
                                    FinalInvLine.iQty = A.iQty;

                                    // provent disconnection between price = qty * (unit - dicount) and unit price and discount
                                    if (A.cPaid != 0 && _Params.m_Reservation.cDiscount > 0 && _Params.m_Reservation.cDiscount < 100)
                                    {
                                        // Example: price 1000, discount 20, commission 0, paid 300
                                        // leaves 1000 - 200 - 300 = 500. Dividing by 0.8 gives
                                        // 625, and with quantity 5 the unit price is 125. So 5 *
                                        // 125 less 20% gives back the 500 still owed. The discount
                                        // is kept strictly between 0 and 100, so the divisor is
                                        // never zero.
                                        decimal cPrice = (A.cPrice - A.cPrice * _Params.m_Reservation.cDiscount / 100) - A.cMidaliaCommission - A.cPaid;
                                        cPrice = cPrice / (1 - (_Params.m_Reservation.cDiscount / 100));
                                        FinalInvLine.cUnitPrice = cPrice / A.iQty;
                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cDiscount = 0;
                                    }
                                    else if (A.cMidaliaCommission == 0
                                        && A.cPaid == 0
                                        && Math.Abs((A.cUnitPrice * A.iQty) - A.cDiscount - A.cPrice) < 1)
                                    {
                                        // Bug number 220415 - fix5.
                                        FinalInvLine.cUnitPrice = A.cUnitPrice;
                                        // This branch runs only when there is no commission,
                                        // nothing has been paid, and unit price times quantity
                                        // less the line discount is within 1 of the price.
                                        // Example: 3 at 100 less 30 against a price of 270 differs
                                        // by 0, so the original unit price and line discount are
                                        // kept.
                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cDiscount = A.cDiscount;
                                    }
                                    else
                                    {
                                        // Example: price 600, commission 60, nothing paid,
                                        // quantity 3 gives a unit price of 180. This branch does
                                        // not remove the reservation discount before dividing; the
                                        // discount is recorded on the line instead.
                                        FinalInvLine.cUnitPrice = (A.cPrice - A.cMidaliaCommission - A.cPaid) / A.iQty;
                                        FinalInvLine.cResDiscount = _Params.m_Reservation.cDiscount;
                                        FinalInvLine.cDiscount = 0;
                                    }

                                    FinalInvLine.cPrice = FinalInvLine.cCalaculatedPrice;
                                    FinalInvLine.iCurrency = A.iCurrency;
                                    FinalInvLine.bIsReservationLine = false;
                                    FinalInvLine.iLineId = A.iLineId;
                                    FinalInvLine.bInclude = true;
                                    FinalInvLine.eTaxBaseDocType = eTaxBaseDocType_t._NONE;
                                    FinalInvLine.iBaseDocId = OrderKey.iOrderId;
                                    FinalInvLine.eTaxDealType = eTaxDealType_t._SERVICE;
                                    FinalInvLine.eRefType = eRefType_t.ReservationExtra;
                                    FinalInvLine.iRefId = A.iLineId;
                                    FinalInvLine.iRefRoomId = iRoomId;
                                    FinalInvLine.iItemInternalKey = A.iExtraId;
                                    // Only regular lines check the item's VAT-free area. When it
                                    // is set, the VAT rate becomes 0 and the line is marked
                                    // no-VAT; monthly and split lines always use _cVat.
                                    bool bVatFree = _Token.GetItem(A.iItemId).bVatFreeArea;
                                    FinalInvLine.cVat = bVatFree ? 0 : _cVat;
                                    _Invoice.lstInvoiceLines.Add(FinalInvLine);

                                    LoadNewLine(++iLineCounter + 1);

                                    // The non-short-circuit | evaluates both booleans, which gives
                                    // the same result as || here.
                                    FinalInvLine.bLineNoVat = _Client.bNoVat | bVatFree;
                                    LoadLineGui(iLineCounter, FinalInvLine);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged under the method name. GUI rows and invoice lines added
                // before the failure are not removed.
                CLogger.LogErr("frmInvoice.LoadInvoiceLine_Extra", exc);
                v = false;
            }

            return v;
        }

        /// <summary>
        /// Copies an invoice line into GUI row iLineCounter, which must already exist; callers here
        /// call LoadNewLine first. It also builds the line's item key, fills and locks that row's
        /// item drop-down in the page, sets the price and discount display, and decides the row's
        /// no-VAT flag.
        /// </summary>
        private void LoadLineGui(int iLineCounter, CInvoiceLine InvoiceLine)
        {
            CGui_InvLine GuiInvLine = FrmGui.Lines[iLineCounter];
            GuiInvLine.bActive = true;
            GuiInvLine.bExtra = InvoiceLine.bIsExtra;
            GuiInvLine.sDesc = InvoiceLine.sDesc;

            GuiInvLine.iQty = InvoiceLine.iQty;

            GuiInvLine.iRefId = InvoiceLine.iRefId;
            GuiInvLine.iRefId2 = InvoiceLine.iRefId2;
            GuiInvLine.iRefRoomId = InvoiceLine.iRefRoomId;

            GuiInvLine.eTaxBaseDocType = InvoiceLine.eTaxBaseDocType;
            GuiInvLine.iBaseDocId = InvoiceLine.iBaseDocId;
            GuiInvLine.eTaxDealType = InvoiceLine.eTaxDealType;
            // The GUI reference type is cast straight from the numeric iRefType, so both enums
            // must share values.
            GuiInvLine.eRefType = (eRefType_t)InvoiceLine.iRefType;

            int i;  // Internal item type
            // Room lines map to the Room item type and monthly payments map to Extra, so a month
            // shares its key with the extra it belongs to. Any other reference type number is used
            // unchanged.
            switch (InvoiceLine.iRefType)
            {
                case (short)eRefType_t.ReservationRoom:
                    i = (int)eInternalItemType_t.Room;
                    break;
                case (short)eRefType_t.MonthlyPayment:
                    i = (int)eInternalItemType_t.Extra;
                    break;
                default:
                    i = InvoiceLine.iRefType;
                    break;
            }

            // The key has the form item~type~internal key, for example "3~4~15". A non-extra line
            // with a positive room id gets the room appended, for example "3~4~15~7".
            string sInternalKey = InvoiceLine.iResItemId.ToString() + "~" + i.ToString() + "~" + InvoiceLine.iItemInternalKey.ToString();
            if (!InvoiceLine.bIsExtra && InvoiceLine.iRefRoomId > 0)
            {
                sInternalKey += "~" + InvoiceLine.iRefRoomId.ToString();
            }

            GuiInvLine.iItemInternalKey = InvoiceLine.iItemInternalKey;
            GuiInvLine.sItemInternalKey = sInternalKey;

            // Check the combox and load find the value
            HtmlElement lineItemInternalKey = this.webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLineCounter.ToString());
            // The drop-down with id "ddliItemInternalKey;" plus the row index is only filled while
            // its NeedFill attribute reads true.ToString(). Afterwards it is disabled and marked
            // false, so later calls leave it alone.
            if (lineItemInternalKey != null)
            {
                if (lineItemInternalKey.GetAttribute("NeedFill") == true.ToString())
                {
                    // Only an empty drop-down is filled. The loop walks the item list and stops at
                    // the first entry whose barcode equals the key, because sDesc is then
                    // non-empty.
                    if (lineItemInternalKey.GetAttribute("value") == "")
                    {
                        string sDesc = "";
                        for (int i2 = 0; sDesc == "" && i2 < _aItemsList.Count; i2++)
                        {
                            CSimpleItem Item = _lstItemsList[i2];
                            if (Item.sBarcode == sInternalKey)
                            {
                                sDesc = Item.sDesc;
                            }
                        }
                        if (sDesc.Length > 0)
                        {
                            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { lineItemInternalKey.Id.ToString(), sDesc, sInternalKey });
                            lineItemInternalKey.SetAttribute("value", sInternalKey);
                        }

                        // Extras no longer in the item list are loaded directly by id. If the
                        // extra is not found, reading its description throws, the error is
                        // swallowed, and an option is added with empty text but the correct key.
                        if (lineItemInternalKey.GetAttribute("value") == ""
                            && InvoiceLine.eRefType == eRefType_t.ReservationExtra)  // 21/04/2015 Load discontinued extra
                        {
                            sDesc = "";
                            CExtrasList Extras = new CExtrasList(_DBInterface);
                            Extras.LoadFromDB(InvoiceLine.iResItemId, Convert.ToInt16(InvoiceLine.iItemInternalKey), _Token.eLang);
                            CExtra Extra = Extras.GetExtraBy_iExtraId(InvoiceLine.iItemInternalKey);
                            try
                            {
                                sDesc = Extra.sDesc;
                            }
                            catch
                            { }

                            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { lineItemInternalKey.Id.ToString(), sDesc, sInternalKey });
                            lineItemInternalKey.SetAttribute("value", sInternalKey);
                        }
                    }

                    // The drop-down is locked whether or not a matching option was found.
                    lineItemInternalKey.SetAttribute("disabled", "disabled");
                    lineItemInternalKey.SetAttribute("NeedFill", false.ToString());
                }
            }


            GuiInvLine.cPrice = InvoiceLine.cPrice;
            GuiInvLine.cUnitPrice = InvoiceLine.cUnitPrice;
            // With the TotalPrice setting the discount is shown as an amount. Otherwise
            // CMisc.DiscountPercent converts it from the unit price, quantity and discount amount.
            if (_Params.eLineDiscountType == eLineDiscountType_t.TotalPrice)
            {
                GuiInvLine.cDiscount = InvoiceLine.cDiscount;
            }
            else
            {
                GuiInvLine.cDiscount = EZMisc.CMisc.DiscountPercent(InvoiceLine.cUnitPrice, InvoiceLine.iQty, InvoiceLine.cDiscount);
            }
            GuiInvLine.cResDiscount = InvoiceLine.cResDiscount;

            GuiInvLine.iCurrency = InvoiceLine.iCurrency;

            // A line flagged no-VAT with a zero VAT rate is always shown as no-VAT. Otherwise only
            // extras are checked: a VAT-free extra, or a no-VAT line whose extra carries the
            // tourist no-VAT flag. Every other line shows VAT.
            if (InvoiceLine.bLineNoVat && InvoiceLine.cVat == 0)
            {
                GuiInvLine.bNoVat = true;
            }
            else
            {
                bool bIsNoVatItem = false;
                if (InvoiceLine.bIsExtra)
                {
                    CExtrasList lstExtrasForInv = new CExtrasList(_DBInterface);
                    lstExtrasForInv.LoadFromDB(InvoiceLine.iResItemId, Convert.ToInt16(InvoiceLine.iItemInternalKey), _Token.eLang);
                    CExtra Extra = lstExtrasForInv.GetExtraBy_iExtraId(InvoiceLine.iItemInternalKey);

                    if (Extra != null)
                    {
                        bIsNoVatItem = Extra.bVatFree || (InvoiceLine.bLineNoVat && Extra.bTuristNoVat);
                    }
                }
                GuiInvLine.bNoVat = bIsNoVatItem;
            }
        }

        /// <summary>
        /// Adds a pre-coupon row worth cLineValue with quantity 1. Its unit price is read back from
        /// the row's own cCalaculatedUnitPrice after the price and quantity are set, and its key is
        /// coupon item~Coupon type~coupon id.
        /// </summary>
        private void LoadCoupon(Int16 iCouponItemId, Int16 iCouponId, string sLineDesc, decimal cLineValue)
        {
            LoadNewLine(++iLineCounter + 1);
            CGui_InvLine GuiInvLine = FrmGui.Lines[iLineCounter];
            GuiInvLine.eInvLineType = eInvLineType_t.PreCoupon;
            GuiInvLine.sDesc = sLineDesc;
            GuiInvLine.bActive = true;
            GuiInvLine.cPrice = cLineValue;
            GuiInvLine.iQty = 1;
            GuiInvLine.cUnitPrice = GuiInvLine.cCalaculatedUnitPrice;

            string sInternalKey = iCouponItemId.ToString() + "~" + Convert.ToInt32(eInternalItemType_t.Coupon).ToString() + "~" + iCouponId.ToString();
            GuiInvLine.sItemInternalKey = sInternalKey;

            HtmlElement lineItemInternalKey = this.webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLineCounter.ToString());
            if (lineItemInternalKey != null)
            {
                // Unlike LoadLineGui, this adds an option for every matching item, not just the
                // first. It also sets the value and locks the drop-down whenever the element
                // exists, even when NeedFill is already false.
                if (lineItemInternalKey.GetAttribute("NeedFill") == true.ToString())
                {
                    for (int i = 0; i < _aItemsList.Count; i++)
                    {
                        if (((CSimpleItem)_aItemsList[i]).sBarcode == sInternalKey)
                        {
                            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { lineItemInternalKey.Id.ToString(), ((CSimpleItem)_aItemsList[i]).sDesc , ((CSimpleItem)_aItemsList[i]).sBarcode});
                        }
                    }
                }
                lineItemInternalKey.SetAttribute("value", sInternalKey);
                lineItemInternalKey.SetAttribute("disabled", "disabled");
                lineItemInternalKey.SetAttribute("NeedFill", false.ToString());
            }

            GuiInvLine.sItemInternalKey = sInternalKey;

            // Coupons use the country currency rather than a line currency. The no-VAT flag
            // tolerates a null client here.
            GuiInvLine.iCurrency = _Token.iCountryCurrency;
            GuiInvLine.bNoVat = _Client != null && _Client.bNoVat;

            GuiInvLine.iResItemId = _GGlobals.iResItemId;
            GuiInvLine.eTaxBaseDocType = eTaxBaseDocType_t._NONE;
            GuiInvLine.iBaseDocId = 0;
            GuiInvLine.eTaxDealType = eTaxDealType_t._COUPON;
            GuiInvLine.iRefId = 0;
            GuiInvLine.iItemInternalKey = 0;

            // After a coupon is loaded, the invoice type drop-down is set to value "2" and
            // ddl_Change is called, so the form reacts as if the user had changed it.
            lineItemInternalKey = this.webBrowser1.Document.GetElementById("ddlInvoiceType");
            lineItemInternalKey.SetAttribute("value", "2");
            this.ddl_Change("ddlInvoiceType");
        }


    }
}
