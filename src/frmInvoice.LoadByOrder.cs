/*
 * Loads one reservation order into the invoice form. It reports any opening credit for the client
 * already selected, loads or reuses the reservation in _Params.m_Reservation, and aligns its
 * exchange rate. It then recomputes commission and property-management fee extras and decides
 * which client the document is billed to. Finally it fills the embedded web page: VAT mode,
 * client, lines, previous receipts, tender row, remark and closing checkbox. The bFirstOrder and
 * bLastOrder flags let several orders be loaded one after another into one document: the client,
 * VAT selector and client lock are set only on the first call, the invoice-type selector and
 * checkbox only on the last, and the balance is computed only when one call is both. State passes
 * between steps through _GGlobals.iClientId, _Params and form fields, so the order of the steps
 * matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EZBrain;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using EZMiscForms;
using EZResMgr;
using EzModel.Data.Entity;
using EzModel.Data.Types;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// a_bDownPaymentOnly forces the down-payment path. eCPaidBy equal to Invoice skips loading
        /// previous receipts. bClientGroupByInvoice makes the remark accumulate order numbers in
        /// _sRemark across successive calls. Any exception in the body is logged and the method
        /// returns, leaving whatever parts of the page were already filled.
        /// </summary>
        private void LoadByOrder(eFrmInvoice_OpenParamType_t eOpenParamType, COrderKey OrderKey,
            bool bClientGroupByInvoice, bool bFirstOrder,
            bool bLastOrder, bool a_bDownPaymentOnly, eInvoiceType_t eCPaidBy)
        {
            var sSQL = "";
            // -999 marks that no balance was calculated. It is replaced only when bFirstOrder and
            // bLastOrder are both true. Left at -999, it makes bInvoice2Paied false (it is not
            // zero) and passes the Math.Abs(cBalance) > 1 test near the end.
            decimal cBalance = -999;
            var cCurrencyExchangeRate = decimal.One;
            // Switching to Inv_20 sends the later dispatch to Load_DownPaymentOnly, whatever open
            // type the caller passed.
            if (a_bDownPaymentOnly)
                eOpenParamType = eFrmInvoice_OpenParamType_t.Inv_20;
            // The finally block restores the default cursor on every exit, including the early
            // return after a logged exception.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Runs only when a client is already chosen before this order is loaded; the query
                // sums that client's opening invoice and receipt credits for this item and order.
                if (_GGlobals.iClientId > 0)
                {
                    sSQL = string.Concat("select sum(cInvoice) as cInvoice, sum(cReciept) as cReciept from ClientOpeningCredits where iItemId = ",
                            OrderKey.iItemId.ToString(), " and iClientId = ",
                            _GGlobals.iClientId.ToString(), " and iOrderId = ",
                            OrderKey.iOrderId.ToString());
                    var cOpeningCredit = decimal.Zero;
                    try
                    {
                        var dsOpeningCredit = _mdb.ds(sSQL);
                        // When no rows match, the sums come back as NULL. The conversion then
                        // throws, the empty catch swallows it, and the two _Params fields keep
                        // whatever values they held before.
                        _Params.cOpeninCredits_Invoices = Convert.ToDecimal(dsOpeningCredit.Tables[0].Rows[0][0]);
                        _Params.cOpeninCredits_Receipts = Convert.ToDecimal(dsOpeningCredit.Tables[0].Rows[0][1].ToString());
                    }
                    catch (Exception) { }


                    // Receipts-only mode reports the opening receipts sum, otherwise the invoices
                    // sum; any nonzero amount is inserted into message text 130 in place of
                    // @cAmount and shown.
                    if (_Params.bRecieptsOnly == false)
                        cOpeningCredit = _Params.cOpeninCredits_Invoices;
                    else
                        cOpeningCredit = _Params.cOpeninCredits_Receipts;
                    if (cOpeningCredit != decimal.Zero)
                        CMsg.Show(_Token,
                            _mdb.Msg(130, _Token.eLang)
                                .Replace("@cAmount", cOpeningCredit.ToString()), MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                }
                // ds is passed by reference to Fill below and is not used afterwards in this
                // method.
                DataSet ds = null;
                var eLang = _Token.eLang;
                try
                {
                    // Finds the client on the order's main line (iLineType 0) so that eLang
                    // becomes that client's language; if any step throws, eLang stays the token's
                    // language.
                    sSQL = string.Format("SELECT iClientId from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", (object)OrderKey.iItemId, (object)OrderKey.iOrderId);
                    _ResClient = new CClientLight(_Token.GetItem(OrderKey.iItemId).iParentItemId, (BCDBInterface)new CDBInterface(_mdb));
                    _ResClient.iClientId = _mdb.ExecuteIntScalar(sSQL);
                    eLang = _ResClient.eLang;
                }
                catch { }
                // The cached reservation is reused only while its iOrderId equals the requested
                // order. Otherwise a new COffLineEditReservation is created for the item and
                // filled in full for the main line, using the language chosen above.
                if (_Params.m_Reservation == null || ((BCReservation)_Params.m_Reservation).iOrderId != OrderKey.iOrderId)
                {
                    _Params.m_Reservation = new COffLineEditReservation(OrderKey.iItemId, _Token, _mdb);
                    ((BCReservation)_Params.m_Reservation).iOrderId = OrderKey.iOrderId;
                    ((BCReservation)_Params.m_Reservation).Fill(_Token.GetItem(OrderKey.iItemId).iParentItemId, OrderKey.iItemId, eOrderLineType_t.MainLine, ((BCReservation)_Params.m_Reservation).iOrderId, Convert.ToInt16(eLang), ref ds, true, eInvoiceType_t.unknown, true, _Params.bMnthlyPay_CoordinatePayments, eResFill_t.Full);
                }
                // Exchange-rate handling applies only when the reservation's currency differs from
                // the country currency.
                if (((BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                {
                    cCurrencyExchangeRate = _Params.lstExchangeRates.GetExchangeRate(((BCReservation)_Params.m_Reservation).iCurrency);
                    // A rate of exactly 1 is taken to mean the list has no entry for that
                    // currency, so the list is reloaded and the lookup repeated once.
                    if (cCurrencyExchangeRate == (decimal)1)
                    {
                        Fill_Params_LstExchangeRate();
                        cCurrencyExchangeRate = _Params.lstExchangeRates.GetExchangeRate(((BCReservation)_Params.m_Reservation).iCurrency);
                    }
                    // Rates are compared after rounding to two places, so 3.751 and 3.749 (both
                    // 3.75) count as equal and nothing changes. On a real difference the new rate
                    // is stored and cPrice is reset from cTotal; setter failures are ignored.
                    if (Math.Round(((BCReservation)_Params.m_Reservation).cExchangeRate, 2) != Math.Round(cCurrencyExchangeRate, 2))
                    {
                        try
                        {
                            ((BCReservation)_Params.m_Reservation).cExchangeRate = cCurrencyExchangeRate;
                            ((BCReservation)_Params.m_Reservation).cPrice = ((BCReservation)_Params.m_Reservation).cTotal;
                        }
                        catch { }
                    }
                }

                // The agent defaults to the item's agent; a reservation-level iAgentId overrides
                // it.
                var oAgent = new CAgentLignt((BCDBInterface)_DBInterface, OrderKey.iItemId);
                if (((BCReservation)_Params.m_Reservation).iAgentId > 0)
                    oAgent.iAgentId = ((BCReservation)_Params.m_Reservation).iAgentId;
                try
                {
                    // For an OwnerCommission agent with a positive percent, each sub-item, grouped
                    // sub-item and extra gets cMidaliaCommission = (price less the reservation
                    // discount) times percent / 100. Example: price 1000, discount 10, percent 15
                    // gives (1000 - 100) * 15 / 100 = 135. Null lists are skipped.
                    if (oAgent.iAgentId > 0 && oAgent.eAgentType == eAgentType_t.OwnerCommission &&
                        oAgent.cAgentPercent > decimal.Zero)
                    {
                        if (((BCReservation)_Params.m_Reservation).lstSubItems != null)
                            foreach (var oSubItem in ((BCReservation)_Params.m_Reservation).lstSubItems)
                                oSubItem.cMidaliaCommission = (oSubItem.cPrice -
                                        oSubItem.cPrice * ((BCReservation)_Params.m_Reservation).cDiscount /
                                        new decimal(100)) *
                                    oAgent.cAgentPercent / new decimal(100);
                        if (((BCReservation)_Params.m_Reservation).lstSubItems_GroupBy != null)
                            foreach (var cSubItemEx in ((BCReservation)_Params.m_Reservation).lstSubItems_GroupBy)
                                cSubItemEx.cMidaliaCommission = (cSubItemEx.cPrice -
                                        cSubItemEx.cPrice * ((BCReservation)_Params.m_Reservation).cDiscount /
                                        new decimal(100)) *
                                    oAgent.cAgentPercent / new decimal(100);
                        if (((BCReservation)_Params.m_Reservation).lstAdds != null)
                            foreach (var cAdd in ((BCReservation)_Params.m_Reservation).lstAdds)
                                cAdd.cMidaliaCommission = (cAdd.cPrice -
                                        cAdd.cPrice * ((BCReservation)_Params.m_Reservation).cDiscount /
                                        new decimal(100)) *
                                    oAgent.cAgentPercent / new decimal(100);
                    }
                }
                catch
                {
                }

                // Property-management fee extras run only when
                // bPrprtyMng_InvOnOperationAgentExtras equals "True", the text of true.ToString().
                // Any exception in this block is swallowed, so fee lines may be left partly added.
                if (_bPropertyManagement)
                    try
                    {
                        if (_mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvOnOperationAgentExtras") == true.ToString())
                        {
                            decimal fOwnerFeeAmount = 0, fAgentFeeAmount = 0, fOwnerFeeAmount_Pure = 0;
                            // The two fee switches are on unless their parameter equals exactly
                            // "False", so a missing or different value counts as enabled.
                            var bManagerFee =
                                _mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvOnOperation") != false.ToString();
                            var bAgentFee =
                                _mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvAgent") != false.ToString();
                            // For an OwnerFix agent the fixed owner amount is read from
                            // cAgentFixed on the order's main line; on failure it stays 0 and the
                            // percentage rule below is used instead.
                            if (((BCReservation)_Params.m_Reservation).iAgentId > 0 && oAgent.eAgentType == eAgentType_t.OwnerFix)
                            {
                                try
                                {
                                    fOwnerFeeAmount_Pure = Convert.ToDecimal(_mdb.ExecuteScaler(string.Format("select cAgentFixed from Orders where iItemId = {0} and iOrderId = {1} and iLineType = {2}", (object)((BCReservation)_Params.m_Reservation).iItemId, (object)((BCReservation)_Params.m_Reservation).iOrderId, (object)((int)eOrderLineType_t.MainLine))));
                                }
                                catch { }
                            }
                            // lstSubItems is not null-checked here; a null list throws into the
                            // surrounding catch and no fees are added.
                            for (var i = 0; i < ((BCReservation)_Params.m_Reservation).lstSubItems.Count; i++)
                            {
                                // Both fees are reset for every sub-item so that amounts from the
                                // previous line never carry over.
                                fAgentFeeAmount = 0;
                                fOwnerFeeAmount = fAgentFeeAmount;
                                var cSubItem = ((BCReservation)_Params.m_Reservation).lstSubItems[i];
                                // Only OwnerFix agents produce an owner fee: the fixed amount if
                                // positive, else cAgentPercent / 100 of the sub-item price. Other
                                // agent types leave it 0.
                                if (oAgent.eAgentType == eAgentType_t.OwnerFix)
                                {
                                    if (fOwnerFeeAmount_Pure > decimal.Zero)
                                        fOwnerFeeAmount = fOwnerFeeAmount_Pure;
                                    else
                                        fOwnerFeeAmount = oAgent.cAgentPercent / new decimal(100) * cSubItem.cPrice;
                                }
                                // The owner's share of the room comes from tblSIRoomsNames;
                                // sub-items without a room use 0, so the whole remainder becomes
                                // the management fee.
                                decimal cPropertyMngClientPercent = default(decimal);
                                if (cSubItem.iRoomId > 0)
                                {
                                    sSQL = "select cPropertyOwnerPercent from tblSIRoomsNames where iItemId = " +
                                           OrderKey.iItemId +
                                           " and iRoomId = " + cSubItem.iRoomId;
                                    cPropertyMngClientPercent = Convert.ToDecimal(_mdb.ExecuteScaler(sSQL));
                                }
                                // Management fee = (100 - owner percent) / 100 of the price left
                                // after the owner fee. Example: price 1000, owner fee 100, owner
                                // percent 70 gives 0.30 * 900 = 270, and cPrice is set to 100 +
                                // 270 = 370.
                                fAgentFeeAmount = (new decimal(100) - cPropertyMngClientPercent) / new decimal(100) * (cSubItem.cPrice - fOwnerFeeAmount);
                                ((BCReservation)_Params.m_Reservation).lstSubItems[i].cPrice = fOwnerFeeAmount + fAgentFeeAmount;
                                // Adds the owner fee as an extra line on the sub-item, in the
                                // reservation currency and tied to the sub-item's line id.
                                if (bAgentFee && fOwnerFeeAmount > decimal.Zero)
                                {
                                    var cAdd = new CAdd();
                                    cAdd.iItemId = cSubItem.iItemId;
                                    cAdd.cUnitPrice = fOwnerFeeAmount;
                                    cAdd.cPrice = fOwnerFeeAmount;
                                    cAdd.iCurrency = ((BCReservation)_Params.m_Reservation).iCurrency;
                                    cAdd.iReservationLineId = cSubItem.iLineId;
                                    try
                                    {
                                        // The extra id comes from the item parameter
                                        // iExtraId_CommissionFee; a value that fails conversion
                                        // gives 0.
                                        cAdd.iExtraId = Convert.ToInt16(_mdb.GetParam(cSubItem.iItemId, "iExtraId_CommissionFee"));
                                    }
                                    catch
                                    {
                                        cAdd.iExtraId = 0;
                                    }

                                    // The description is taken from the item's extras price list;
                                    // when no row is found, a fixed English text is used instead.
                                    cAdd.sDesc = _mdb.ExecuteScaler(string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}"
                                        , (object)cSubItem.iItemId, (object)cAdd.iExtraId));
                                    if (cAdd.sDesc == null)
                                        cAdd.sDesc = "Agent Commission Fee";
                                    // The appended percent is cAgentPercent, even when the fee
                                    // came from the fixed cAgentFixed amount.
                                    cAdd.sDesc = string.Concat(cAdd.sDesc, ", ", oAgent.cAgentPercent, "%");
                                    // When the agent has a client record, its full name is
                                    // appended; lookup failures leave the description without it.
                                    if (oAgent.iAgentClientId > 0)
                                        try
                                        {
                                            var oClient = new CClientLight(_Token.GetItem(cSubItem.iItemId)
                                                .iParentItemId, (BCDBInterface)_DBInterface);
                                            oClient.iClientId = oAgent.iAgentClientId;
                                            cAdd.sDesc = string.Concat(cAdd.sDesc, " - ", oClient.sFullName);
                                        }
                                        catch { }
                                    cSubItem.lstAdds.Add(cAdd);
                                }
                                // Adds the management fee as a second extra. Its description
                                // carries the manager's percent (100 - owner percent), the
                                // sub-item name and, when found, the room name.
                                if (bManagerFee && fAgentFeeAmount > decimal.Zero)
                                {
                                    var cAdd = new CAdd();
                                    cAdd.iItemId = cSubItem.iItemId;
                                    cAdd.cUnitPrice = fAgentFeeAmount;
                                    cAdd.cPrice = fAgentFeeAmount;
                                    cAdd.iCurrency = ((BCReservation)_Params.m_Reservation).iCurrency;
                                    cAdd.iReservationLineId = cSubItem.iLineId;
                                    try
                                    {
                                        // Same lookup pattern as the commission fee, using the
                                        // parameter iExtraId_MngFee and falling back to 0.
                                        cAdd.iExtraId = Convert.ToInt16(_mdb.GetParam(cSubItem.iItemId, "iExtraId_MngFee"));
                                    }
                                    catch
                                    {
                                        cAdd.iExtraId = 0;
                                    }

                                    cAdd.sDesc = _mdb.ExecuteScaler(string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", (object)cSubItem.iItemId, (object)cAdd.iExtraId));
                                    if (cAdd.sDesc == null)
                                        cAdd.sDesc = "Management Fee";
                                    cAdd.sDesc = string.Concat(cAdd.sDesc, ", ", new decimal(100) - cPropertyMngClientPercent, "%");
                                    cAdd.sDesc = string.Concat(cAdd.sDesc, " - ", cSubItem.sName);
                                    if (cSubItem.iRoomId > 0)
                                    {
                                        var sRoomName = "";
                                        try
                                        {
                                            sRoomName = _mdb.ExecuteScaler(string.Format("select sRoomName from TblSIRoomsNames where iItemId = {0} and iRoomId = {1}", (object)cSubItem.iItemId, (object)cSubItem.iRoomId));
                                        }
                                        catch { }
                                        // A missing room name is turned into an empty string so
                                        // that nothing is appended.
                                        if (sRoomName == null)
                                            sRoomName = "";
                                        if (sRoomName.Length > 0)
                                            cAdd.sDesc = string.Concat(cAdd.sDesc, ", ", sRoomName);
                                    }
                                    cSubItem.lstAdds.Add(cAdd);
                                }

                                // When either fee is positive, the sub-item's own price is zeroed,
                                // so the amounts appear only as extras. A fee whose switch is off
                                // is then not billed on any line. In the example above the line
                                // drops to 0 with extras of 100 and 270.
                                if (fAgentFeeAmount > decimal.Zero || fOwnerFeeAmount > decimal.Zero)
                                    cSubItem.cPrice = default(decimal);
                            }
                        }
                    }
                    catch (Exception) { }

                // Chooses the billed client when specific reservation lines were selected (a
                // single line id or a line list); this expects _lstReservationLines to be
                // non-null.
                if (_iReservationsLineId > 0 || _lstReservationLines.Count > 0)
                {
                    // ExtraByClient scans every matching line, so the last match decides; a line
                    // without its own client falls back to the reservation client.
                    if (_eBillType == eBill_Type_t.ExtraByClient)
                    {
                        for (var i = 0; i < ((BCReservation)_Params.m_Reservation).lstSubItems.Count; i++)
                            if (((BCReservation)_Params.m_Reservation).lstSubItems[i].iLineId ==
                                    _iReservationsLineId ||
                                _lstReservationLines.IsInList(((BCReservation)_Params.m_Reservation)
                                    .lstSubItems[i].iLineId))
                            {
                                _GGlobals.iClientId =
                                    ((BCReservation)_Params.m_Reservation).lstSubItems[i].iClientId;
                                if (_GGlobals.iClientId == 0)
                                    _GGlobals.iClientId = ((BCReservation)_Params.m_Reservation).iClientId;
                            }
                    }
                    else
                    {
                        // A separate paying client on the reservation takes precedence over any
                        // line client.
                        if (((BCReservation)_Params.m_Reservation).iPayClientId > 0)
                        {
                            _GGlobals.iClientId =
                                ((BCReservation)_Params.m_Reservation).iPayClientId;
                        }
                        else
                        {
                            // The loop runs only while _GGlobals.iClientId is 0. A client already
                            // set is kept, otherwise the first matching line decides.
                            for (var i = 0; _GGlobals.iClientId == 0 && i < ((BCReservation)_Params.m_Reservation).lstSubItems.Count; i++)
                                if (((BCReservation)_Params.m_Reservation).lstSubItems[i].iLineId ==
                                        _iReservationsLineId ||
                                    _lstReservationLines.IsInList(((BCReservation)_Params.m_Reservation)
                                        .lstSubItems[i].iLineId))
                                {
                                    _GGlobals.iClientId =
                                        ((BCReservation)_Params.m_Reservation).lstSubItems[i].iClientId;
                                    if (_GGlobals.iClientId == 0)
                                        _GGlobals.iClientId =
                                            ((BCReservation)_Params.m_Reservation).iClientId;
                                }
                        }
                    }
                }
                else if (bFirstOrder && _bInvoiceMerakezet == false)
                {
                    // An ordinary bill with no paying client and an OwnerCommission agent makes
                    // the agent's client the paying client; this is written back into the
                    // reservation.
                    if (_eBillType == eBill_Type_t.bill && ((BCReservation)_Params.m_Reservation).iPayClientId == 0
                                                        && ((BCReservation)_Params.m_Reservation).iAgentId > 0 &&
                                                        oAgent.eAgentType == eAgentType_t.OwnerCommission)
                        ((BCReservation)_Params.m_Reservation).iPayClientId = oAgent.iAgentClientId;
                    if (((BCReservation)_Params.m_Reservation).iPayClientId > 0)
                    {
                        if (((BCReservation)_Params.m_Reservation).iAgentId > 0)
                        {
                            // When the paying client is the agent's own client, bills go to the
                            // agent's client and other bill types to the reservation client; a
                            // different paying client is billed directly.
                            if (oAgent.iAgentClientId ==
                                ((BCReservation)_Params.m_Reservation).iPayClientId)
                            {
                                if (_eBillType == eBill_Type_t.bill)
                                    _GGlobals.iClientId = oAgent.iAgentClientId;
                                else
                                    _GGlobals.iClientId = ((BCReservation)_Params.m_Reservation).iClientId;
                            }
                            else
                            {
                                _GGlobals.iClientId =
                                    ((BCReservation)_Params.m_Reservation).iPayClientId;
                            }
                        }
                        else
                        {
                            _GGlobals.iClientId = ((BCReservation)_Params.m_Reservation).iPayClientId;
                        }
                    }
                    else
                    {
                        _GGlobals.iClientId = ((BCReservation)_Params.m_Reservation).iClientId;
                    }
                }

                if (bFirstOrder)
                {
                    // The VAT selector is locked and set from the reservation: "1" when prices
                    // exclude VAT, "0" otherwise.
                    var oHE_VatIncluded = webBrowser1.Document.GetElementById("ddlVatIncluded");
                    oHE_VatIncluded.SetAttribute("disabled", "disabled");
                    oHE_VatIncluded.SetAttribute("value",
                        !((BCReservation)_Params.m_Reservation).bPriceWithNoVat ? "0" : "1");

                    // For Inv_100Vat, a billed client other than the reservation client who is
                    // flagged bClientNoVat is replaced by the reservation client before the client
                    // is loaded.
                    if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_100Vat &&
                        _GGlobals.iClientId != ((BCReservation)_Params.m_Reservation).iClientId)
                    {
                        var oResClient = new CClientLight(_Token.GetItem(((BCReservation)_Params.m_Reservation).iItemId)
                            .iParentItemId, (BCDBInterface)_DBInterface);
                        oResClient.iClientId = _GGlobals.iClientId;
                        if (oResClient.bClientNoVat)
                            _GGlobals.iClientId = ((BCReservation)_Params.m_Reservation).iClientId;
                    }

                    LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                }

                try
                {
                    // When the billed client's language differs from eLang, sub-item names are
                    // re-read in the billed client's language; failures leave the names unchanged.
                    var oResItemClient = new CClientLight(((BCReservation)_Params.m_Reservation).iItemId,
                        (BCDBInterface)new CDBInterface(_mdb)) {
                        iClientId = _GGlobals.iClientId
                    };

                    if (eLang != oResItemClient.eLang)
                        foreach (var oItem in ((BCReservation)_Params.m_Reservation).lstSubItems)
                            oItem.sName = _mdb.SubItemName(oItem.iSubItemId, oResItemClient.eLang);
                }
                catch { }

                CLogger.LogErr("if (bFirstOrder && bLastOrder)");
                // Balance is calculated only when this call is both first and last order, after
                // refreshing the exchange-rate list it depends on.
                if (bFirstOrder & bLastOrder)
                {
                    Fill_Params_LstExchangeRate();
                    cBalance = _Ext.CalcResBalance(OrderKey, _iReservationsLineId, _lstReservationLines);
                }


                // bInvoice2Paied is true only in normal invoice mode (neither receipts-only nor
                // mix mode) when the balance is exactly zero; it suppresses loading lines and
                // previous invoices below.
                var bInvoice2Paied = false;
                if (_Params.bRecieptsOnly == false && _Params.bRecieptsMixMode == false)
                    bInvoice2Paied = cBalance == decimal.Zero;
                CFrmInvoiceResponse oNewInvoiceData = null;
                // New invoice data is built only for non-property-management, non-monthly
                // reservations opened as Inv_1. For Inv_1 the loader is asked by the selected line
                // list first, then by the single line id, else by the whole order. Every other
                // open type leaves oNewInvoiceData null.
                if (_bPropertyManagement == false && ((BCReservation)_Params.m_Reservation).bMonthly == false)
                    switch (eOpenParamType)
                    {
                        case eFrmInvoice_OpenParamType_t.Inv_1:
                            var lst = new EZBrain.Invoice.CFrmInvoice((BCDBInterface)_DBInterface,
                                _Token.eLang);
                            if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_20)
                                oNewInvoiceData =
                                    lst.Get_DownPaymentOnly(
                                        EZBrain.Invoice.eFrmInvoice_SecondaryLoadingType_t.ByOrder, _eInvoiceType,
                                        _eBillType, OrderKey.iItemId, OrderKey.iOrderId);
                            else if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_100Vat)
                                oNewInvoiceData =
                                    lst.Get_Inv100Vat(EZBrain.Invoice.eFrmInvoice_SecondaryLoadingType_t.ByOrder, _eInvoiceType,
                                        _eBillType, OrderKey.iItemId, OrderKey.iOrderId);
                            else if (_lstReservationLines != null && _lstReservationLines.Count > 0)
                                oNewInvoiceData =
                                    lst.Get(EZBrain.Invoice.eFrmInvoice_SecondaryLoadingType_t.ByInvoiceLines, _eInvoiceType,
                                        _eBillType, OrderKey.iItemId, OrderKey.iOrderId, _lstReservationLines.lst);
                            else if (_iReservationsLineId > 0)
                                oNewInvoiceData =
                                    lst.Get(EZBrain.Invoice.eFrmInvoice_SecondaryLoadingType_t.ByLineId, _eInvoiceType,
                                        _eBillType, OrderKey.iItemId, OrderKey.iOrderId, _iReservationsLineId);
                            else
                                oNewInvoiceData =
                                    lst.Get(EZBrain.Invoice.eFrmInvoice_SecondaryLoadingType_t.ByOrder, _eInvoiceType, _eBillType,
                                        OrderKey.iItemId, OrderKey.iOrderId);
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv_wasPaied:
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv_2:
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv_8:
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv_20:
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv_100Vat:
                            break;
                    }

                if (oNewInvoiceData != null)
                {
                    // Previous receipts are loaded unless in receipts-only mode or paid by
                    // Invoice; they are shown in the page only outside Merakezet mode.
                    if (_Params.bRecieptsOnly == false && eCPaidBy != eInvoiceType_t.Invoice)
                    {
                        Load_Prev_Reciepts(OrderKey.iOrderId);
                        if (_bHasPrevReciepts && _bInvoiceMerakezet == false)
                        {
                            CLogger.LogErr("Load_Gui_PrevReciepts");
                            Load_Gui_PrevReciepts();
                        }
                    }

                    // In Merakezet mode each line is changed in place to start with the translated
                    // "Reservation" word and the order number. Example: order 512, line "Room"
                    // becomes "Reservation 512 -Room".
                    if (_bInvoiceMerakezet)
                        foreach (var oLine in oNewInvoiceData.Lines)
                        {
                            var cInvoiceLines_Plus = oLine;
                            cInvoiceLines_Plus.sDesc = string.Concat(_Token.Dictionary.Translate("Reservation"), " ",
                                OrderKey.iOrderId, " -", oLine.sDesc);
                        }
                }

                // Without new invoice data, previous receipts load as above and previous invoices
                // are added unless the order is fully paid. In mix mode with an unknown payer,
                // only previous invoices are loaded.
                if (oNewInvoiceData == null)
                    if (_Params.bRecieptsOnly == false && eCPaidBy != eInvoiceType_t.Invoice)
                    {
                        Load_Prev_Reciepts(OrderKey.iOrderId);
                        if (_bHasPrevReciepts && _bInvoiceMerakezet == false)
                        {
                            CLogger.LogErr("Load_Gui_PrevReciepts");
                            Load_Gui_PrevReciepts();
                        }

                        if (!bInvoice2Paied)
                            Load_Prev_Invoices(ref _Invoice, OrderKey, bClientGroupByInvoice);
                    }
                    else if (_Params.bRecieptsMixMode && eCPaidBy == eInvoiceType_t.unknown)
                    {
                        Load_Prev_Invoices(ref _Invoice, OrderKey, bClientGroupByInvoice);
                    }

                var bDetailedDesc = false;
                try
                {
                    // The parameter is read from the invoice item, not the order's item; any
                    // failure leaves short descriptions.
                    bDetailedDesc = Convert.ToBoolean(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bILsDesc_Detailed"));
                }
                catch { }

                // One of four fills runs: the 100%-VAT loader, the down-payment loader, a
                // receipts-only tender prefill when the default invoice type is 1, or normal line
                // loading unless the order is fully paid.
                if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_100Vat)
                    Load_Inv100Vat(OrderKey);
                else if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_20)
                    Load_DownPaymentOnly(OrderKey);
                else if (_Params.bRecieptsOnly && _iDefaultInvoiceType == 1)
                {
                    var oHE_TBLInvoiceType = webBrowser1.Document.GetElementById("ddlInvoiceType");
                    oHE_TBLInvoiceType.SetAttribute("value", _iDefaultInvoiceType.ToString());
                    // _bFalseAlarm is raised only for the duration of this ddl_Change call and
                    // lowered right after.
                    _bFalseAlarm = true;
                    ddl_Change("ddlInvoiceType");
                    _bFalseAlarm = false;
                    // cResPrice starts as the reservation price; for a foreign-currency
                    // reservation it is recomputed from the lines below.
                    var cResPrice = ((BCReservation)_Params.m_Reservation).cPrice;
                    if (((BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                    {
                        // Five buckets indexed by currency code, with codes above 3 sharing bucket
                        // 4. arrayList holds the summed amounts (starting as int 0, hence
                        // Convert.ToDecimal) and list holds the code of each bucket.
                        var arrayList = new ArrayList();
                        var list = new List<short>();
                        for (var i = 0; i < 5; i++)
                        {
                            arrayList.Add(0);
                            list.Add(0);
                        }

                        // Sub-item prices go into the reservation currency's bucket and each of
                        // their extras into its own currency's bucket; both record the bucket's
                        // code.
                        for (var i = 0; i < ((BCReservation)_Params.m_Reservation).lstSubItems.Count; i++)
                        {
                            var cSubItem = ((BCReservation)_Params.m_Reservation).lstSubItems[i];
                            var index = ((BCReservation)_Params.m_Reservation).iCurrency > 3
                                ? 4
                                : ((BCReservation)_Params.m_Reservation).iCurrency;
                            arrayList[index] = Convert.ToDecimal(arrayList[index]) + cSubItem.cPrice;
                            list[index] = ((BCReservation)_Params.m_Reservation).iCurrency;
                            for (var j = 0; j < cSubItem.lstAdds.Count; j++)
                            {
                                var cAdd = cSubItem.lstAdds[j];
                                var index2 = cAdd.iCurrency > 3 ? 4 : cAdd.iCurrency;
                                arrayList[index2] = Convert.ToDecimal(arrayList[index2]) + cAdd.cPrice;
                                list[index2] = cAdd.iCurrency;
                            }
                        }

                        // Reservation-level extras add to the sums but do not set the bucket's
                        // code in list.
                        for (var i = 0; i < ((BCReservation)_Params.m_Reservation).lstAdds.Count; i++)
                        {
                            var cAdd = ((BCReservation)_Params.m_Reservation).lstAdds[i];
                            var index3 = cAdd.iCurrency > 3 ? 4 : cAdd.iCurrency;
                            arrayList[index3] = Convert.ToDecimal(arrayList[index3]) + cAdd.cPrice;
                        }

                        Fill_Params_LstExchangeRate();
                        cResPrice = decimal.Zero;
                        // Each bucket is converted to local money with the rate of its code, the
                        // discount is removed, and the result is divided back into reservation
                        // currency. Example: 100 in currency 2 at rate 4 plus 40 in currency 1 at
                        // rate 1 gives 440; 10% discount gives 396; 396 / 4 = 99.
                        for (var i = 0; i < arrayList.Count; i++)
                        {
                            var index = i;
                            cResPrice += Convert.ToDecimal(arrayList[index]) * _Params.lstExchangeRates.GetExchangeRate(list[index]);
                        }

                        var iCurrencyIndex = ((BCReservation)_Params.m_Reservation).iCurrency > 3
                            ? 4
                            : ((BCReservation)_Params.m_Reservation).iCurrency;
                        cResPrice -= cResPrice * (((BCReservation)_Params.m_Reservation).cDiscount / new decimal(100));
                        cResPrice /= _Params.lstExchangeRates.GetExchangeRate(list[iCurrencyIndex]);
                    }

                    var oHE_TBLResBalance = webBrowser1.Document.GetElementById("tbResBalance");
                    var cResBalance = default(decimal);
                    var iCurrency = ((BCReservation)_Params.m_Reservation).iCurrency;
                    try
                    {
                        // The balance is parsed from the page text after stripping the currency
                        // symbol; a parse failure leaves 0.
                        cResBalance = Convert.ToDecimal(oHE_TBLResBalance.InnerHtml.Replace(
                            _Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol, ""));
                    }
                    catch { }

                    // The page balance is in local money, so it is divided by the rate to match
                    // cResPrice in reservation currency.
                    if (iCurrency != _Token.iCountryCurrency)
                    {
                        Fill_Params_LstExchangeRate();
                        cResBalance /= _Params.lstExchangeRates.GetExchangeRate(iCurrency);
                    }

                    // When tender row 0 exists, it is prefilled with the reservation currency and
                    // the unpaid amount, price minus balance, formatted with two decimals.
                    if (webBrowser1.Document.GetElementById("TendercPrice;0") != null)
                    {
                        var oHE_TBLTender = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                        oHE_TBLTender.SetAttribute("value", iCurrency.ToString());
                        var HE_TBLTenderAmont = webBrowser1.Document.GetElementById("TendercPrice;0");
                        HE_TBLTenderAmont.SetAttribute("value", ((cResPrice - cResBalance) / decimal.One).ToString("N2"));
                        HE_TBLTenderAmont.SetAttribute("name", iCurrency.ToString());
                    }
                }
                else if (!bInvoice2Paied)
                {
                    // Lines come from the new invoice data when present, else from the reservation
                    // itself; a false result shows message 45.
                    var bLoaded = true;
                    if (oNewInvoiceData != null)
                        bLoaded = LoadInvoiceLines_ByRes_2(LConvert(oNewInvoiceData.Lines));
                    else
                        bLoaded = LoadInvoiceLines_ByRes(_Params.m_Reservation, OrderKey, bDetailedDesc,
                            bClientGroupByInvoice, a_bDownPaymentOnly);
                    if (!bLoaded)
                        CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                // On the last order, outside receipts-only mode, the invoice type is chosen. With
                // previous receipts, an "Invoice + Receipt" option is added and invoice_Reciept is
                // selected; otherwise Reciept is selected. ddl_Change then applies the choice.
                if (_Params.bRecieptsOnly == false && bLastOrder)
                {
                    var oHE_TBLInvoiceType = webBrowser1.Document.GetElementById("ddlInvoiceType");
                    object[] args;
                    if (_bHasPrevReciepts)
                    {
                        args = new[]
                        {
                            oHE_TBLInvoiceType.Id.ToString(),
                            _Token.Dictionary.Translate("Invoice") + " + " + _Token.Dictionary.Translate("Receipt"),
                            4.ToString()
                        };
                        webBrowser1.Document.InvokeScript("AddOption", args);
                        oHE_TBLInvoiceType.SetAttribute("value", ((int)eInvoiceType_t.invoice_Reciept).ToString());
                    }
                    else
                    {
                        oHE_TBLInvoiceType.SetAttribute("value", ((int)eInvoiceType_t.Reciept).ToString());
                    }

                    ddl_Change("ddlInvoiceType");
                    // The discount area of the page is hidden when the reservation has no positive
                    // discount.
                    if (!(((BCReservation)_Params.m_Reservation).cDiscount > decimal.Zero))
                    {
                        args = new object[] { "DiscountArea" };
                        webBrowser1.Document.InvokeScript("Hide", args);
                    }
                }

                OnBlur("tbcPrice", "");
                // Applies only to a single, unpaid, non-monthly Inv_1 order with no line
                // selection, not receipts-only or Merakezet, and a balance beyond 1 in either
                // direction, which includes the uncalculated -999.
                if (bFirstOrder && bLastOrder && eOpenParamType == eFrmInvoice_OpenParamType_t.Inv_1 &&
                    bInvoice2Paied == false && ((BCReservation)_Params.m_Reservation).bMonthly == false
                    && _Params.bRecieptsOnly == false && _bInvoiceMerakezet == false &&
                    _iReservationsLineId == 0 && Math.Abs(cBalance) > 1)
                {
                    var cInvoiceAmount = default(decimal);
                    var oHE_cTotalSum = webBrowser1.Document.GetElementById("tbcPrice");
                    try
                    {
                        cInvoiceAmount = Convert.ToDecimal(oHE_cTotalSum.GetAttribute("value"));
                    }
                    catch { }

                    // The amount read from tbcPrice is replaced by the running totals kept by the
                    // form: before or after VAT according to bPriceWithNoVat, local or foreign
                    // according to the currency.
                    if (((BCReservation)_Params.m_Reservation).bPriceWithNoVat)
                        cInvoiceAmount = ((BCReservation)_Params.m_Reservation).iCurrency == _Token.iCountryCurrency
                            ? _cTotal_PriceBeforeVat
                            : _cTotal_PriceBeforeVat_Forign;
                    else
                        cInvoiceAmount = ((BCReservation)_Params.m_Reservation).iCurrency == _Token.iCountryCurrency
                            ? _cTotal_PriceAfterVat
                            : _cTotal_PriceAfterVat_Forign;
                    if (cInvoiceAmount > decimal.Zero)
                    {
                        // The rate is the reservation's stored rate, the list rate when the stored
                        // one is exactly 1, or 1 on any error.
                        cCurrencyExchangeRate = decimal.One;
                        try
                        {
                            if (((BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                                try
                                {
                                    cCurrencyExchangeRate = ((BCReservation)_Params.m_Reservation).cExchangeRate;
                                    if (cCurrencyExchangeRate == (decimal)1)
                                        cCurrencyExchangeRate =
                                            _Params.lstExchangeRates.GetExchangeRate(((BCReservation)_Params
                                                .m_Reservation).iCurrency);
                                }
                                catch
                                {
                                    cCurrencyExchangeRate = decimal.One;
                                }
                        }
                        catch { }
                    }
                }

                // New invoice data outside Merakezet mode supplies its own remark; otherwise the
                // remark is built from the reservation.
                if (oNewInvoiceData != null && _bInvoiceMerakezet == false)
                    webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", oNewInvoiceData.sRemark);
                else
                {
                    var cDateTime = new CDateTime();
                    cDateTime.SetDate(((BCReservation)_Params.m_Reservation).sDate);
                    var sRemarkText = "";
                    // Grouped invoices build _sRemark across calls. The first order starts it with
                    // the translated "ReservationNo", and later orders append a comma. Example:
                    // orders 101 and 102 with no agent order id or group give "ReservationNo 101,
                    // 102".
                    if (bClientGroupByInvoice)
                    {
                        if (bFirstOrder)
                            _sRemark = _Token.Dictionary.Translate("ReservationNo", _eClientLang);
                        else
                            _sRemark += ",";
                        _sRemark = string.Concat(_sRemark, " ", OrderKey.iOrderId);
                        // sAgentOrderId and sGroupName must be non-null here, since their Length
                        // is read directly.
                        if (((BCReservation)_Params.m_Reservation).sAgentOrderId.Length > 0)
                            _sRemark = string.Concat(_sRemark, " - ",
                                ((BCReservation)_Params.m_Reservation).sAgentOrderId);
                        if (((BCReservation)_Params.m_Reservation).sGroupName.Length > 0)
                            _sRemark = string.Concat(_sRemark, ", ",
                                ((BCReservation)_Params.m_Reservation).sGroupName);
                        webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", _sRemark);
                    }
                    else
                    {
                        var sOrderClientName = "";
                        sRemarkText = _Token.Dictionary.Translate("ReservationNo", _eClientLang);
                        // The ordering client's name is added in parentheses only when a different
                        // client pays.
                        if (((BCReservation)_Params.m_Reservation).iPayClientId > 0 &&
                            ((BCReservation)_Params.m_Reservation).iPayClientId !=
                            ((BCReservation)_Params.m_Reservation).iClientId)
                            sOrderClientName = _mdb.sClientName(((BCReservation)_Params.m_Reservation).iItemId,
                                ((BCReservation)_Params.m_Reservation).iClientId);
                        // Example result: "ReservationNo: 512 - A77, Group(Name) - date", where
                        // agent id, group and name are each omitted when empty.
                        sRemarkText = string.Concat(sRemarkText, ": ", ((BCReservation)_Params.m_Reservation).iOrderId);
                        sRemarkText += ((BCReservation)_Params.m_Reservation).sAgentOrderId.Length > 0
                            ? string.Concat(" - ", ((BCReservation)_Params.m_Reservation).sAgentOrderId)
                            : "";
                        if (((BCReservation)_Params.m_Reservation).sGroupName.Length > 0)
                            sRemarkText = string.Concat(sRemarkText, ", ", ((BCReservation)_Params.m_Reservation).sGroupName);
                        sRemarkText += sOrderClientName.Length > 0 ? string.Concat("(", sOrderClientName, ")") : "";
                        sRemarkText = string.Concat(sRemarkText, " - ", cDateTime.dtDate.ToShortDateString());
                        // Nights are appended unless the reservation mode is _6_Avail, the token
                        // item is 3084, or iActiveDays is nonzero.
                        if (((BCReservation)_Params.m_Reservation).eResMode != FormResMode_t._6_Avail)
                        {
                            if (_iReservationsLineId > 0)
                            {
                                var iNights = 0;
                                // For a selected line, nights = (end - start).Days + 1 from the
                                // last matching line. Example: start on the 1st, end on the 3rd
                                // gives 3. A count of 0 is not shown.
                                for (var i = 0; i < ((BCReservation)_Params.m_Reservation).lstSubItems.Count; i++)
                                    if (((BCReservation)_Params.m_Reservation).lstSubItems[i].iLineId ==
                                        _iReservationsLineId)
                                        iNights = (((BCReservation)_Params.m_Reservation).lstSubItems[i].dtEnd -
                                                ((BCReservation)_Params.m_Reservation).lstSubItems[i].dtStart).Days +
                                                1;
                                if (_Token.iItemId != 3084 && ((BCReservation)_Params.m_Reservation).iActiveDays == 0 && iNights > 0)
                                    sRemarkText = string.Concat(sRemarkText, " - ", iNights.ToString()," ",_Token.Dictionary.Translate("Nights",_eClientLang));
                            }
                            else if (_Token.iItemId != 3084 && ((BCReservation)_Params.m_Reservation).iActiveDays == 0)
                            {
                                sRemarkText = string.Concat(sRemarkText, " - ", ((BCReservation)_Params.m_Reservation).iNights.ToString()," ",
                                    _Token.Dictionary.Translate("Nights", _eClientLang));
                            }
                        }

                        webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", sRemarkText);
                    }
                }

                // The client is locked after the first order, so later orders in the same document
                // keep it.
                if (bFirstOrder) DisableClient();
                if (bLastOrder)
                {
                    // The line count comes from the new invoice data when present, else from the
                    // lines already in _Invoice.
                    var iLines = 0;
                    if (oNewInvoiceData != null)
                        iLines = oNewInvoiceData.Lines.Count;
                    else
                        iLines = _Invoice.lstInvoiceLines.Count;
                    if (iLines > 0)
                    {
                        // The checkbox whose id ends with the line count is checked and locked if
                        // the page contains it.
                        var oHE_TBLchkYesno = webBrowser1.Document.GetElementById("chkYesno;" + iLines);
                        if (oHE_TBLchkYesno != null)
                        {
                            oHE_TBLchkYesno.SetAttribute("checked", "checked");
                            oHE_TBLchkYesno.SetAttribute("disabled", "disabled");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; the finally block still resets the cursor.
                CLogger.LogErr("frmInvoice.LOadByOrder", ex);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
