/*
 * Builds the invoice's lines for the reservation held in _Params.m_Reservation. Each sub-item is
 * handed to LoadInvoiceLine_SI and, for some bill types, each of its extras to
 * LoadInvoiceLine_Extra. Reservation-level extras are then turned into CInvoiceLine objects here:
 * either one line per open monthly payment, two lines splitting adult and child quantities, or one
 * line, with prices reduced by what was already paid and by commission. Each kept line is appended
 * to _Invoice.lstInvoiceLines and then shown through LoadNewLine and LoadLineGui, which share the
 * iLineCounter field as the row index. Queries on earlier invoices decide which payments and
 * quantities are still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Security.Permissions;
using System.Windows.Forms;

using EZBrain;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using GarveZo;
using EZMisc;
using EZMiscForms;
using EZResMgr;
using EzModel.Data.Types;

namespace GarveZo
{
  public partial class frmInvoice : Form, InvoiceUser
  {
    #region Methods

    /// <summary>
    /// Load invoice lines by reservation
    /// </summary>
    private bool LoadInvoiceLines_ByRes(CEditReservation a_Reservation, COrderKey OrderKey, bool bILsDesc_Detailed, bool bClientGroupByInvoice, bool a_bDownPaymentOnly)
    {
      // Holds the result of the most recent loader call and is what the method returns; the extras
      // loops stop as soon as it turns false.
      bool bRes = true;

      // Any exception during the whole build is caught at the end, logged and turned into a false
      // result; lines already added to _Invoice.lstInvoiceLines before the failure stay there.
      try
      {
        // Loop through subitems:
        // Add a line for each subitem
        // Search for subitem extras
        for (int i = 0; i < _Params.m_Reservation.lstSubItems.Count; i++)
        {
          CSubItem SubItem = _Params.m_Reservation.lstSubItems[i];

          // The outer sub-item loop does not test bRes, so each call overwrites it; the value
          // reaching the later loops comes from the last sub-item or its last extra.
          bRes = LoadInvoiceLine_SI(SubItem, OrderKey, bILsDesc_Detailed, bClientGroupByInvoice, a_bDownPaymentOnly);

          // Sub-item extras are loaded here only for RoomExtraInclude and ExtraOnly; for the other
          // bill types they are not loaded by this method.
          if (_eBillType == eBill_Type_t.RoomExtraInclude || _eBillType == eBill_Type_t.ExtraOnly)
          {

            // Stops at the first extra whose load reports failure.
            for (int j = 0; (bRes == true) && j < _Params.m_Reservation.lstSubItems[i].lstAdds.Count; j++)
            {
              CAdd Add = _Params.m_Reservation.lstSubItems[i].lstAdds[j];

              bRes = LoadInvoiceLine_Extra(Add, _Params.m_Reservation.lstSubItems[i].iRoomId, OrderKey, bILsDesc_Detailed, bClientGroupByInvoice, a_bDownPaymentOnly);
            }
          }
        }

        // Set anew for each extra from that extra's item, so all lines built for one extra use its
        // own VAT-free flag.
        bool bVatFreeArea = false;
        // Reservation-level extras are billed only for the two Room bill types; ExtraOnly bills
        // sub-item extras alone.
        if (_eBillType == eBill_Type_t.RoomExtraInclude || _eBillType == eBill_Type_t.RoomExtraSeparated)
        {
          for (int j = 0; (bRes == true) && j < _Params.m_Reservation.lstAdds.Count; j++)
          {
            CAdd Add = _Params.m_Reservation.lstAdds[j];

            bVatFreeArea = _Token.GetItem(Add.iItemId).bVatFreeArea;
            // Money is the default, so a coupon whose type cannot be read is treated as a money
            // coupon and skipped by the check below.
            eCouponType_t eCouponType = eCouponType_t.Money;
            try
            {
              // Takes the first entry of the coupon type lookup; an empty result throws on the
              // index and the empty catch keeps the Money default.
              if (Add.bCoupon) eCouponType = _mdb.dicCouponTypes(false, Add.iCouponItemId, Add.iCouponId).Values.ToList()[0].eCouponType;
            }
            catch { }
            // Money coupons never become lines here; plain extras and coupons of any other type go
            // on.
            if ((Add.bCoupon == false) || (eCouponType != eCouponType_t.Money))
            {
              if (Add.bIsPackageLine == false)
              {
                // Open balance is price less the reservation discount percent, less commission,
                // less paid. Example: price 200, discount 10, commission 20, paid 50 gives 200 -
                // 20 - 20 - 50 = 110. Math.Abs lets an overpaid balance larger than 1 through as
                // well.
                decimal dAmountToPayExtra = Math.Abs(Add.cPrice - (Add.cPrice * _Params.m_Reservation.cDiscount / 100) - Add.cMidaliaCommission - Add.cPaid);

                // A balance of 1 or less counts as settled. Otherwise the extra is billed when no
                // line filter is active (no single line id and an empty list), when it belongs to
                // the selected reservation line, or when its line is in _lstReservationLines.
                if (((dAmountToPayExtra > 1) && (_iReservationsLineId == 0) && (_lstReservationLines.Count == 0)) ||
                    ((dAmountToPayExtra > 1) && (Add.iReservationLineId == _iReservationsLineId)) ||
                    ((dAmountToPayExtra > 1) && (_lstReservationLines.IsInList(Add.iReservationLineId))))
                {
                  string sDesc = "";
                  // When grouping by invoice, the description gets a reservation prefix so lines
                  // from several reservations on one invoice can be told apart.
                  if (bClientGroupByInvoice)
                  {
                    // A payer other than the reservation client gets the longer prefix with agent
                    // details.
                    if (_Params.m_Reservation.iPayClientId > 0 && _Params.m_Reservation.iPayClientId != _Params.m_Reservation.iClientId)
                    {
                      // Example: at head office, item 3 and order 1200 give the translated word
                      // followed by "3-1200"; elsewhere only "1200".
                      string sTemp1 = _Token.Dictionary.Translate("Reservation", _eClientLang) + " " + (!_Token.bHeadOffice ? "" : (OrderKey.iItemId).ToString() + "-") + (OrderKey.iOrderId).ToString();

                      string sSQL;
                      DataSet dsTemp;
                      int iAgentClientId = 0;
                      string sAgentOrder = "";
                      try
                      {
                        // Reads the client and agent order id from the order's Orders row with
                        // iLineType 0; a null agent order id comes back as an empty string.
                        sSQL =
                          string.Format(@"select iClientId, case when sAgentOrderId is null then '' else sAgentOrderId end as sAgentOrderId from Orders WHERE iItemId = {0} and iOrderId = {1} and iLineType = 0",
                            OrderKey.iItemId, OrderKey.iOrderId, ((short)OrderKey.eOrderLineType));
                        dsTemp = _mdb.ds(sSQL);
                        // With no row, both defaults stay and the prefix is used unchanged.
                        if (dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                        {
                          iAgentClientId = Convert.ToInt32(dsTemp.Tables[0].Rows[0]["iClientId"]);
                          sAgentOrder = dsTemp.Tables[0].Rows[0]["sAgentOrderId"].ToString();
                        }
                        // Example: agent order "AB12" and agent client 55 turn the prefix into
                        // "... 3-1200 (AB12), " followed by that client's name.
                        if ((sAgentOrder != null) && (sAgentOrder.Length > 0))
                          sTemp1 += " (" + sAgentOrder + ")";
                        if (iAgentClientId > 0)
                          sTemp1 += ", " + _mdb.sClientName((short)OrderKey.iItemId, iAgentClientId);

                      }
                      catch { }

                      // If the query throws, the prefix keeps whatever was appended before the
                      // failure.
                      sDesc = sTemp1 + " - " + Add.sDesc;
                    }
                    else
                    {
                      // Same prefix without item id or agent details, used when the reservation
                      // client pays itself.
                      string sTemp1 = _Token.Dictionary.Translate("Reservation", _eClientLang) + " " + (OrderKey.iOrderId).ToString();
                      sDesc = sTemp1 + " - " + Add.sDesc;
                    }
                  }
                  else
                    sDesc = Add.sDesc;

                  // Monthly reservations with a payment schedule get one line per qualifying
                  // payment instead of one line for the whole extra.
                  if (_Params.m_Reservation.bMonthly && Add.lstMonthlyPayments != null && Add.lstMonthlyPayments.Count > 0)
                  {
                    for (int i = 0; i < Add.lstMonthlyPayments.Count; i++)
                    {
                      //ask is partial or not
                      if (_bPayThisMonthOnly_IsSet == false)
                      {
                        // The question is asked at most once: _bPayThisMonthOnly_IsSet stays true,
                        // so later payments and extras reuse the answer. With a_bDownPaymentOnly
                        // no dialog is shown and both choice flags keep their current values.
                        if (_Params.m_Reservation.bMonthly && Add.lstMonthlyPayments.Count > 0 && !a_bDownPaymentOnly)
                        {
                          int iResultt = CMsg.ShowOptions3(this, _Token,
                            _Token.Dictionary.Translate("all", _Token.eLang),
                            _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + " - " + _Token.Dictionary.Translate("thisMonth", _Token.eLang),
                            _Token.Dictionary.Translate("MonthlyPayment", _Token.eLang) + "-" + _Token.Dictionary.Translate("thisMonth", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + " " + _Token.Dictionary.Translate("Next", _Token.eLang) + " " + _Token.Dictionary.Translate("month", _Token.eLang));

                          // Result 2 selects the current month, 3 the current and next month; any
                          // other result leaves both false, which the filter below treats as all
                          // open payments.
                          _bPayThisMonthOnly = (iResultt == 2);
                          _bPayThisAndNextMonth = (iResultt == 3);
                          _bPayThisMonthOnly_IsSet = true;
                        }
                      }

                      CResMonthlyPaymentLine MP = Add.lstMonthlyPayments[i];
                      // A nonzero key marks a payment already placed on an invoice.
                      if (MP.iInvoiceInternalKey > 0)
                      {
                        // The value 999999999 skips the lookup and stays nonzero; the filter below
                        // lets it through only while cAmount differs from cPaid_ByClient.
                        if (MP.iInvoiceInternalKey == 999999999)
                        {
                          // allways insert to have all month payments in invoice:
                        }
                        else
                        {
                          string sSQL_Temp;
                          int iCountRes;
                          // Reads the type of the invoice holding this payment; the count that
                          // follows looks for joined invoices based on it, of type 1 when that
                          // invoice is type 1 and of type 3 otherwise.
                          sSQL_Temp = string.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", _GGlobals.Item.iItemId, MP.iInvoiceInternalKey);
                          if (Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL_Temp)) == 1)
                            sSQL_Temp = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _GGlobals.Item.iInvoiceItemId + " and IJ.iBaseInvInternalKey = " + MP.iInvoiceInternalKey + " and IH.iInvoiceType = 1";
                          else
                            sSQL_Temp = "select count(iInvInternalKey) from InvoiceJoin as IJ inner join InvoiceHeader as IH on IJ.iItemId = IH.iItemId and IJ.iInvInternalKey = IH.iInvoiceInternalKey where IJ.iItemId = " + _GGlobals.Item.iInvoiceItemId + " and IJ.iBaseInvInternalKey = " + MP.iInvoiceInternalKey + " and IH.iInvoiceType = 3";
                          iCountRes = Convert.ToInt32(_mdb.ExecuteScaler(sSQL_Temp));
                          // When such a joined invoice exists, the key is reset to 0 on MP so the
                          // filter below counts the payment as open.
                          if (iCountRes != 0)
                          {
                            MP.iInvoiceInternalKey = 0;
                          }

                        }
                      }

                      // Open means key 0, or the special key with amount not fully paid. With no
                      // partial choice, open payments dated less than two years ahead qualify;
                      // this-month mode keeps only the current calendar month; this-and-next mode
                      // also takes the following month, and AddMonths rolls December over into
                      // January of the next year. Payments failing their mode are skipped.
                      if (!_bPayThisMonthOnly && !_bPayThisAndNextMonth && (MP.iInvoiceInternalKey == 0 || (MP.iInvoiceInternalKey == 999999999 && (MP.cAmount != MP.cPaid_ByClient))) && MP.dtDate < DateTime.Now.AddYears(2))
                      {
                        // New not partial invoice:
                      }
                      else if (_bPayThisMonthOnly && (MP.iInvoiceInternalKey == 0 || (MP.iInvoiceInternalKey == 999999999 && (MP.cAmount != MP.cPaid_ByClient))) && MP.dtDate.Month == DateTime.Now.Month && MP.dtDate.Year == DateTime.Now.Year)
                      {
                        // New partial invoice with current month:
                      }
                      else if (_bPayThisAndNextMonth && (MP.iInvoiceInternalKey == 0 || (MP.iInvoiceInternalKey == 999999999 && (MP.cAmount != MP.cPaid_ByClient))) && ((MP.dtDate.Month == DateTime.Now.Month && MP.dtDate.Year == DateTime.Now.Year) || (MP.dtDate.Month == DateTime.Now.AddMonths(1).Month && MP.dtDate.Year == DateTime.Now.AddMonths(1).Year)))
                      {
                        // New partial invoice with next and current month:
                      }
                      else
                        continue;


                      //check  bCPI
                      bool bCPI = false;
                      string sSQL;
                      // Reads whether this extra's price is CPI-linked; a missing row or a failed
                      // conversion leaves bCPI false.
                      sSQL = string.Format("select bCPI from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", Add.iItemId, Add.iExtraId);
                      try
                      {
                        bCPI = Convert.ToBoolean(_mdb.ExecuteScaler(sSQL));
                      }
                      catch { }
                      bool bCPI_ZeroprocentToPay = false;
                      // For a CPI-linked extra on a reservation with a positive CPI, a payment
                      // where the client paid more than cAmount gets no line.
                      if (bCPI && _Params.m_Reservation.cCPI > 0)
                      {
                        bCPI_ZeroprocentToPay = MP.cAmount < MP.cPaid_ByClient;
                      }
                      if (bCPI_ZeroprocentToPay == false)
                      {
                        CInvoiceLine IL = new CInvoiceLine();
                        IL.iResItemId = Add.iItemId;
                        IL.sDesc = sDesc + " " + MP.dtDate.ToShortDateString();
                        if (bCPI && _Params.m_Reservation.cCPI != 0 && _Params.cCurrCPI != 0)
                        {
                          // Indexes the remaining amount by the ratio of current to reservation
                          // CPI. Example: remaining 1000, reservation CPI 100, current CPI 105
                          // gives 1050. Both zero checks above keep this from dividing by zero.
                          IL.cPrice = (MP.cAmount - MP.cPaid_ByClient) * _Params.cCurrCPI / _Params.m_Reservation.cCPI;
                        }
                        else
                        {
                          IL.cPrice = MP.cAmount - MP.cPaid_ByClient;
                        }
                        IL.cUnitPrice = IL.cPrice;
                        // The reservation discount percent is carried on the line while the line's
                        // own discount stays 0.
                        IL.cResDiscount = _Params.m_Reservation.cDiscount;
                        IL.cDiscount = 0;
                        IL.iCurrency = Add.iCurrency;
                        IL.bIsReservationLine = false;
                        IL.iLineId = Add.iLineId;
                        IL.bInclude = true;
                        IL.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceHeader;
                        IL.iBaseDocId = OrderKey.iOrderId;
                        IL.eTaxDealType = eTaxDealType_t.Zero;

                        // Marks the line as a monthly payment of this extra, with the payment
                        // index in iRefId2 unless the voucher check below replaces it.
                        IL.eRefType = eRefType_t.MonthlyPayment;
                        IL.iRefId = Add.iLineId;
                        IL.iRefId2 = MP.iPaymentIndex;
                        IL.iRefRoomId = 0;

                        IL.iItemInternalKey = Add.iExtraId;

                        IL.cVat = (bVatFreeArea) ? 0 : _cVat;
                        IL.bMonthlyPayment = true;
                        IL.iPaymentIndex = Convert.ToInt16(MP.iPaymentIndex);

                        if (Add.bBonPrinted)
                        {
                          // For extras whose bon was printed, counts Invoice_Details_Manual
                          // invoices created within the last year that have a line with iRefType
                          // 11 pointing at this extra.
                          string sTempSql = "select count(IL.iInvoiceInternalKey) from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iInvoiceType = {1} and IL.iRefType = 11 and IL.iRefId = {2} and IH.dtCreated > '{3}'";
                          sSQL = string.Format(sTempSql, _GGlobals.Item.iInvoiceItemId,
                            (short)eInvoiceType_t.Invoice_Details_Manual,
                            Add.iLineId,
                            (DateTime.Now.AddYears(-1)).ToString("yyyy-MM-dd"));
                          if (_mdb.ExecuteIntScalar(sSQL) > 0)
                          {
                            IL.iRefId2 = -999; // If exists non visa invoice for this line then do not show option print voucher
                          }
                        }

                        // The line enters the model before its row is created; iLineCounter is
                        // incremented first, LoadNewLine gets counter + 1 and LoadLineGui the
                        // counter itself.
                        _Invoice.lstInvoiceLines.Add(IL);
                        LoadNewLine(++iLineCounter + 1);
                        // Set before LoadLineGui so the row shows it; only this monthly path also
                        // counts bVatFreeArea in the no-VAT flag.
                        IL.bLineNoVat = _Client.bNoVat || (_ResClient != null && _ResClient.bClientNoVat) || bVatFreeArea;
                        LoadLineGui(iLineCounter, IL);
                      }

                    }
                  }

                  else
                  {
                    // One line by default; two lines only when child units have their own positive
                    // price differing from the adult price.
                    bool bCreateOneLine = true;

                    // Example: 2 adults at 100 and 1 child at 60 qualify for two lines.
                    if ((Add.cUnitPrice_Adult != Add.cUnitPrice_Child) && (Add.iQty_Child > 0) && (Add.cUnitPrice_Child > 0))
                    {
                      // Create two lines 
                      bCreateOneLine = false;
                      decimal cPaidAdult = 0;
                      decimal cPaidChild = 0;

                      // Local copies let already-invoiced quantities be subtracted below without
                      // changing Add. With the example, cCalcPriceAdult 200, cCalcPriceChild 60
                      // and sumPrice 260.
                      short iQty_Adult = Add.iQty_Adult;
                      short iQty_Child = Add.iQty_Child;
                      decimal iUnitPrice_Adult = Add.cUnitPrice_Adult;
                      decimal iUnitPrice_Child = Add.cUnitPrice_Child;
                      decimal cCalcPriceAdult = Add.iQty_Adult * Add.cUnitPrice_Adult;
                      decimal cCalcPriceChild = Add.iQty_Child * Add.cUnitPrice_Child;
                      decimal sumPrice = cCalcPriceAdult + cCalcPriceChild;

                      decimal cMidaliaCommissionAdult = 0;
                      decimal cMidaliaCommissionChild = 0;
                      if (Add.cMidaliaCommission != 0)
                      {
                        // Commission is split by each part's share of sumPrice, rounding the adult
                        // share and giving the child the remainder so both add up exactly.
                        // Example: 26 * 200 / 260 = 20 for adults, 6 for children.
                        cMidaliaCommissionAdult = Math.Round(Add.cMidaliaCommission * (cCalcPriceAdult / sumPrice), 2);
                        cMidaliaCommissionChild = (Add.cMidaliaCommission - cMidaliaCommissionAdult);
                      }
                      decimal cDiscountAdult = 0;
                      decimal cDiscountChild = 0;
                      if (Add.cDiscount != 0)
                      {
                        // Discount is split the same way as the commission.
                        cDiscountAdult = Math.Round(Add.cDiscount * (cCalcPriceAdult / sumPrice), 2);
                        cDiscountChild = (Add.cDiscount - cDiscountAdult);

                      }

                      // When quantities times unit prices miss cPrice by more than 1, the split is
                      // abandoned for one line; the paid split below still runs but its results
                      // are unused. Example: 260 against a cPrice of 250.
                      if (Math.Abs(sumPrice - Add.cPrice) > 1)
                      {
                        bCreateOneLine = true;
                      }

                      bool bPaidAdult_ZERO = false;
                      // When something was paid, tries to find how many adult and child units
                      // earlier invoices already covered. cToPayExtra here does not subtract
                      // commission.
                      if (Add.cPaid > 0)
                      {
                        decimal cToPayExtra = Add.cPrice - ((Add.cPrice * _Params.m_Reservation.cDiscount) / 100) - Add.cPaid;

                        string sSQL;
                        // Sums earlier invoiced quantities for this extra per distinct unit price.
                        sSQL = string.Format("select cUnitPrice, sum(iQty) as iQty from InvoiceLines where iItemId = {0} and iRefType = 2 and iRefId = {1} group by cUnitPrice", _GGlobals.Item.iInvoiceItemId, Add.iLineId);
                        DataSet dsRoomExtra = _mdb.ds(sSQL);
                        short iQtyAdult = 0;
                        short iQtyChild = 0;
                        decimal cUnitPriceAdult = 0;
                        decimal cUnitPriceChild = 0;
                        bool bSameQty = false;
                        // Only one or two price groups are matched; the first row is taken as
                        // adult and swapped below if its price equals the child price, since the
                        // query sets no row order.
                        if (dsRoomExtra.Tables[0].Rows.Count <= 2)
                        {
                          if (dsRoomExtra.Tables[0].Rows.Count > 0)
                          {
                            cUnitPriceAdult = Convert.ToDecimal(dsRoomExtra.Tables[0].Rows[0]["cUnitPrice"]);
                            iQtyAdult = Convert.ToInt16(dsRoomExtra.Tables[0].Rows[0]["iQty"]);
                          }
                          if (dsRoomExtra.Tables[0].Rows.Count == 2)
                          {
                            cUnitPriceChild = Convert.ToDecimal(dsRoomExtra.Tables[0].Rows[1]["cUnitPrice"]);
                            iQtyChild = Convert.ToInt16(dsRoomExtra.Tables[0].Rows[1]["iQty"]);
                          }

                          //Opposite :(
                          if (cUnitPriceAdult == iUnitPrice_Child)
                          {
                            // Swap so that the adult variables hold the group priced at the adult
                            // price.
                            var temp1 = cUnitPriceAdult;
                            var temp2 = iQtyAdult;
                            cUnitPriceAdult = cUnitPriceChild;
                            iQtyAdult = iQtyChild;
                            cUnitPriceChild = temp1;
                            iQtyChild = temp2;
                          }
                          decimal cCalcPriceAdult_Temp = 0, cCalcPriceChild_Temp = 0;
                          // Remaining value per part is (ordered - invoiced) units at the unit
                          // price less reservation discount. Example: no discount, 1 of 2 adults
                          // already invoiced at 100, the child not invoiced: 100 + 60 = 160.
                          cCalcPriceAdult_Temp = (iQty_Adult - iQtyAdult) * (iUnitPrice_Adult - (iUnitPrice_Adult * _Params.m_Reservation.cDiscount) / 100);
                          cCalcPriceChild_Temp = (iQty_Child - iQtyChild) * (iUnitPrice_Child - (iUnitPrice_Child * _Params.m_Reservation.cDiscount) / 100);

                          // Only an exact decimal match with cToPayExtra counts; then the
                          // quantities shrink to the remaining units and the part prices are
                          // recomputed without discount.
                          if (cToPayExtra == cCalcPriceAdult_Temp + cCalcPriceChild_Temp)
                          {
                            //The result matches the invoices
                            bSameQty = true;
                            if (cUnitPriceAdult == iUnitPrice_Adult)
                            {
                              iQty_Adult = (short)(iQty_Adult - iQtyAdult);
                              cCalcPriceAdult = iQty_Adult * iUnitPrice_Adult;
                            }
                            if (cUnitPriceChild == iUnitPrice_Child)
                            {
                              iQty_Child = (short)(iQty_Child - iQtyChild);
                              cCalcPriceChild = iQty_Child * iUnitPrice_Child;
                            }
                          }
                        }
                        if (!bSameQty)
                        {
                          // Without a match, payment covers the child part first up to its full
                          // price and the rest goes to adults. Example: paid 100 with child 60
                          // gives child 60, adult 40; paid 50 gives child 50, adult 0.
                          if (Add.cPaid > cCalcPriceChild)
                          {
                            cPaidChild = cCalcPriceChild;
                            cPaidAdult = Add.cPaid - cPaidChild;
                          }
                          else
                          {
                            cPaidChild = Add.cPaid;
                          }
                        }

                      }
                      // Builds the adult line first, then the child line from the matching child
                      // values.
                      if (bCreateOneLine == false)
                      {
                        CInvoiceLine IL = new CInvoiceLine();
                        IL.iResItemId = Add.iItemId;
                        IL.sDesc = sDesc;
                        // Keeps the list unit price and the split discount when there is no
                        // commission or payment and the figures reconcile; otherwise the unit
                        // price is the net remainder per unit. Example: 200 - 20 commission - 40
                        // paid over 2 units gives 70.
                        if (cMidaliaCommissionAdult == 0 && cPaidAdult == 0 && (iUnitPrice_Adult * iQty_Adult - cDiscountAdult == cCalcPriceAdult))
                        {
                          // There wasn't an expenses and payment and calculated price is equal to discount then entend the discount:
                          IL.cUnitPrice = iUnitPrice_Adult;
                          IL.cResDiscount = _Params.m_Reservation.cDiscount;
                          IL.cDiscount = cDiscountAdult;
                        }
                        else
                        {
                          IL.cUnitPrice = iQty_Adult != 0 ? (cCalcPriceAdult - cMidaliaCommissionAdult - cPaidAdult) / iQty_Adult : 0;
                          IL.cResDiscount = 0;
                          IL.cDiscount = 0;
                        }
                        IL.iQty = iQty_Adult;
                        // Overrides the value set in either branch, so the adult line carries the
                        // reservation discount percent.
                        IL.cResDiscount = _Params.m_Reservation.cDiscount;
                        // cCalaculatedPrice is read only after unit price, quantity and discounts
                        // are set.
                        IL.cPrice = IL.cCalaculatedPrice;
                        // A paid part is taken off the line price and the unit price becomes price
                        // per unit with no line discount.
                        if (cPaidAdult != 0)
                        {
                          IL.cPrice -= cPaidAdult;
                          IL.cDiscount = 0;
                          IL.cUnitPrice = IL.cPrice / IL.iQty;
                        }

                        IL.iCurrency = Add.iCurrency;
                        IL.bIsReservationLine = false;
                        IL.iLineId = Add.iLineId;
                        IL.bInclude = true;
                        IL.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceHeader;
                        IL.iBaseDocId = OrderKey.iOrderId;
                        IL.eTaxDealType = eTaxDealType_t.Zero;

                        IL.eRefType = eRefType_t.Add;
                        IL.iRefId = Add.iLineId;
                        IL.iRefRoomId = 0;

                        IL.iItemInternalKey = Add.iExtraId;

                        IL.cVat = (bVatFreeArea) ? 0 : _cVat;

                        if (Add.bBonPrinted)
                        {
                          string sTempSql = "select count(IL.iInvoiceInternalKey) from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iInvoiceType = {1} and IL.iRefType = 11 and IL.iRefId = {2} and IH.dtCreated > '{3}'";
                          string sSQL = string.Format(sTempSql, _GGlobals.Item.iInvoiceItemId,
                            (short)eInvoiceType_t.Invoice_Details_Manual,
                            Add.iLineId,
                            (DateTime.Now.AddYears(-1)).ToString("yyyy-MM-dd"));
                          if (_mdb.ExecuteIntScalar(sSQL) > 0)
                          {
                            IL.iRefId2 = -999; // If exists non visa invoice for this line then do not show option print voucher
                          }
                        }

                        // A part with zero price, such as one fully paid, gets no line or row.
                        if (IL.cPrice != 0)
                        {
                          _Invoice.lstInvoiceLines.Add(IL);

                          LoadNewLine(++iLineCounter + 1);
                          // The VAT rate above is already 0 for VAT-free areas, so bVatFreeArea is
                          // not repeated in this flag.
                          IL.bLineNoVat = _Client.bNoVat || (_ResClient != null && _ResClient.bClientNoVat);
                          LoadLineGui(iLineCounter, IL);
                        }

                        // Child line, built the same way as the adult line from the child values.
                        IL = new CInvoiceLine();
                        IL.iResItemId = Add.iItemId;
                        IL.sDesc = sDesc;
                        if (cMidaliaCommissionChild == 0 && cPaidChild == 0 && (iUnitPrice_Child * iQty_Child - cDiscountChild == cCalcPriceChild))
                        {
                          // There wasn't an expenses and payment and calculated price is equal to discount then entend the discount:
                          IL.cUnitPrice = iUnitPrice_Child;
                          IL.cResDiscount = _Params.m_Reservation.cDiscount;
                          IL.cDiscount = cDiscountChild;
                        }
                        else
                        {
                          IL.cUnitPrice = iQty_Child != 0 ? (cCalcPriceChild - cMidaliaCommissionChild - cPaidChild) / iQty_Child : 0;
                          IL.cResDiscount = 0;
                          IL.cDiscount = 0;
                        }
                        IL.iQty = iQty_Child;
                        IL.cResDiscount = _Params.m_Reservation.cDiscount;
                        IL.cPrice = IL.cCalaculatedPrice;
                        if (cPaidChild != 0)
                        {
                          IL.cPrice -= cPaidChild;
                          IL.cDiscount = 0;
                          IL.cUnitPrice = IL.cPrice / IL.iQty;
                        }
                        IL.iCurrency = Add.iCurrency;
                        IL.bIsReservationLine = false;
                        IL.iLineId = Add.iLineId;
                        IL.bInclude = true;
                        IL.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceHeader;
                        IL.iBaseDocId = OrderKey.iOrderId;
                        IL.eTaxDealType = eTaxDealType_t.Zero;

                        IL.eRefType = eRefType_t.Add;
                        IL.iRefId = Add.iLineId;
                        IL.iRefRoomId = 0;

                        IL.iItemInternalKey = Add.iExtraId;

                        IL.cVat = (bVatFreeArea) ? 0 : _cVat;
                        if (Add.bBonPrinted)
                        {
                          string sTempSql = "select count(IL.iInvoiceInternalKey) from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iInvoiceType = {1} and IL.iRefType = 11 and IL.iRefId = {2} and IH.dtCreated > '{3}'";
                          string sSQL = string.Format(sTempSql, _GGlobals.Item.iInvoiceItemId,
                            (short)eInvoiceType_t.Invoice_Details_Manual,
                            Add.iLineId,
                            (DateTime.Now.AddYears(-1)).ToString("yyyy-MM-dd"));
                          if (_mdb.ExecuteIntScalar(sSQL) > 0)
                          {
                            IL.iRefId2 = -999; // If exists non visa invoice for this line then do not show option print voucher
                          }
                        }

                        if (IL.cPrice != 0)
                        {
                          _Invoice.lstInvoiceLines.Add(IL);

                          LoadNewLine(++iLineCounter + 1);
                          IL.bLineNoVat = _Client.bNoVat || (_ResClient != null && _ResClient.bClientNoVat);
                          LoadLineGui(iLineCounter, IL);
                        }
                      }
                    }
                    // Also reached when the adult/child figures did not reconcile with cPrice.
                    if (bCreateOneLine)
                    {
                      // Create one line
                      CInvoiceLine IL = new CInvoiceLine();
                      IL.iResItemId = Add.iItemId;
                      IL.sDesc = sDesc;
                      IL.iQty = Add.iQty;
                      // With a reservation discount and some payment or commission, the open
                      // balance is grossed up so that applying the discount again yields it.
                      // Example: 200 - 20 - 20 - 50 = 110, / 0.9 = 122.22, over 2 units a unit
                      // price of 61.11.
                      if (_Params.m_Reservation.cDiscount > 0 && (Add.cPaid != 0 || Add.cMidaliaCommission != 0))
                      {
                        decimal cTemp = Add.cPrice - ((Add.cPrice * _Params.m_Reservation.cDiscount) / 100) - Add.cMidaliaCommission - Add.cPaid;
                        cTemp /= 1 - _Params.m_Reservation.cDiscount / 100;
                        IL.cUnitPrice = Add.iQty == 0 ? 0 : cTemp / Add.iQty;
                        IL.cResDiscount = _Params.m_Reservation.cDiscount;
                        IL.cDiscount = 0;
                      }
                      else if (Add.cMidaliaCommission == 0 && Add.cPaid == 0 && (Add.cUnitPrice * Add.iQty - Add.cDiscount == Add.cPrice))
                      {
                        // There wasn't an expenses and payment and calculated price is equal to discount then entend the discount:
                        IL.cUnitPrice = Add.cUnitPrice;
                        IL.cResDiscount = _Params.m_Reservation.cDiscount;
                        IL.cDiscount = Add.cDiscount;
                      }
                      else
                      {
                        // Net remainder per unit with no discounts. Example: (200 - 20 - 50) / 2 =
                        // 65; a zero quantity yields a zero unit price.
                        IL.cUnitPrice = Add.iQty == 0 ? 0 : (Add.cPrice - Add.cMidaliaCommission - Add.cPaid) / Add.iQty;
                        IL.cResDiscount = 0;
                        IL.cDiscount = 0;
                      }
                      IL.cPrice = IL.cCalaculatedPrice;
                      IL.iCurrency = Add.iCurrency;
                      IL.bIsReservationLine = false;
                      IL.iLineId = Add.iLineId;
                      IL.bInclude = true;
                      IL.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceHeader;
                      IL.iBaseDocId = OrderKey.iOrderId;
                      IL.eTaxDealType = eTaxDealType_t.Zero;

                      IL.eRefType = eRefType_t.Add;
                      IL.iRefId = Add.iLineId;
                      IL.iRefRoomId = 0;

                      IL.iItemInternalKey = Add.iExtraId;

                      IL.cVat = (bVatFreeArea) ? 0 : _cVat;
                      // Only this single-line path clears VAT for RoomExtraSeparated when
                      // _bPayingNoVatAgent_NeedAddVat is set.
                      if (IL.cVat != 0 && _eBillType == eBill_Type_t.RoomExtraSeparated && _bPayingNoVatAgent_NeedAddVat)
                      {
                        IL.cVat = 0;
                      }
                      if (Add.bBonPrinted)
                      {
                        string sTempSql = "select count(IL.iInvoiceInternalKey) from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iInvoiceType = {1} and IL.iRefType = 11 and IL.iRefId = {2} and IH.dtCreated > '{3}'";
                        string sSQL = string.Format(sTempSql, _GGlobals.Item.iInvoiceItemId,
                          (short)eInvoiceType_t.Invoice_Details_Manual,
                          Add.iLineId,
                          (DateTime.Now.AddYears(-1)).ToString("yyyy-MM-dd"));
                        if (_mdb.ExecuteIntScalar(sSQL) > 0)
                        {
                          IL.iRefId2 = -999; // If exists non visa invoice for this line then do not show option print voucher
                        }
                      }

                      // Unlike the two-line path, the single line is added even when its price is
                      // zero.
                      _Invoice.lstInvoiceLines.Add(IL);
                      LoadNewLine(++iLineCounter + 1);
                      IL.bLineNoVat = _Client.bNoVat || (_ResClient != null && _ResClient.bClientNoVat);
                      LoadLineGui(iLineCounter, IL);
                    }
                  }

                }
              }
            }
          }
        }
      }
      catch (Exception Ex)
      {
        // Logged under the method's name; the caller sees only the false result.
        bRes = false;
        CLogger.LogErr("frmInvoice.LoadInvoiceLinesByRes", Ex);
      }

      return bRes;
    }
    #endregion
  }
}
