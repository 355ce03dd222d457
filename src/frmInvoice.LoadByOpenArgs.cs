/*
 * Fills an invoice form when it opens. It picks what to load from the form's open arguments:
 * coupon lines, delivery invoices, monthly property-owner lines, a blank invoice, a client's
 * unpaid orders, one order, an invoice to credit or to base a service receipt on, or a pre-sale
 * coupon. For resource item 102 it puts those arguments into a CFrmInvoiceRequest and calls
 * CFrmInvoice.GetLikeAngular in a loop. Each round answers the returned handshake questions with
 * message boxes, until a response has no questions or reports an error. For any other item it
 * loads the form itself: it reads client ids, commissions and VAT with SQL through _mdb, and
 * drives the HTML page in webBrowser1 through element attributes and script calls. Both paths test
 * the arguments in a fixed priority order, and each logs and shows exceptions through CLogger and
 * CMsg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using EZMiscForms;
using EzModel.Data.Entity;
using EZResMgr;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Reads its inputs from form fields set before the call and writes its results into the
        /// page, _GGlobals.iClientId and the load helpers. It returns nothing, and failures show up
        /// only as message boxes. The page in webBrowser1 must already hold a document, because the
        /// local path gets its elements by id.
        /// </summary>
        private void LoadByOpenArgs()
        {
            // Reused for each page element the branches touch, so it holds whichever element was
            // fetched last.
            HtmlElement oEl = null;
            // Each query is built into this one string and run at once, so its text only matters
            // until the next assignment.
            var sSql = string.Empty;
            // Starts as Default and is set by whichever branch runs. It is passed to the
            // LoadByOrder helpers and can change partway through a branch, for example to
            // DownPayment_FromOrder_dtArrival when the user accepts a down payment.
            eFrmInvoice_OpenParamType_t eLoadType = eFrmInvoice_OpenParamType_t.Default;
            // Only resource item 102 takes the request path. Any other id, including 0, loads
            // through the local branches further down.
            bool bRunCodeBeforeInvoice = _GGlobals.iResItemId == 102;
            _Params.eAttribution = _Params.eAttribution;
            if (bRunCodeBeforeInvoice)
            {

                #region EzModelDataEntityCallBB

                try
                {
                    // Every request carries the item and this machine's name. The branch that
                    // matches then adds the loading type and its data.
                    CFrmInvoiceRequest oReq = new CFrmInvoiceRequest();
                    oReq.iResItemId = _GGlobals.iResItemId;
                    oReq.sMachineName = System.Environment.MachineName;

                    CFrmInvoiceResponse oRes = null;

                    // The tests run in priority order and only the first match fills the request.
                    // For example, a coupon list set together with a client id loads the coupons.
                    // If no test matches, iLoadingType keeps the value the new request was created
                    // with.
                    if (_lstCouponsForInvoice != null)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.istCoupons;
                        List<FrmInvoice_LineToLoad_Coupon> li = new List<FrmInvoice_LineToLoad_Coupon>();
                        for (int i = 0; i < _lstCouponsForInvoice.Count; i++)
                        {
                            // Each element is cast to its concrete line type, so a list holding
                            // any other type throws here. The catch below logs and reports that
                            // throw, and the form opens with nothing loaded.
                            EZBrain.Coupon.CCouponInvoiceLine lin = (EZBrain.Coupon.CCouponInvoiceLine)_lstCouponsForInvoice[i];
                            FrmInvoice_LineToLoad_Coupon l = new FrmInvoice_LineToLoad_Coupon();
                            l.cValue = lin.cValue;
                            l.iBaseDocId = lin.iBaseDocId;
                            l.iBaseDocType = (short)lin.eBaseDocType;
                            l.iCouponId = lin.iCouponId;
                            l.iCouponItemId = lin.iCouponItemId;
                            l.iCouponType = lin.iCouponType;
                            l.iInvoiceInternalKey = lin.iInvoiceInternalKey;
                            l.iItemId = lin.iItemId;
                            l.iQty = lin.iQty;
                            l.iRoomId = lin.iRoomId;
                            l.iSubItemId = lin.iSubItemId;
                            l.iTblIndex = lin.iTblIndex;
                            l.iTblLineId = lin.iTblLineId;
                            l.sCouponNumber = lin.sCouponNumber;
                            li.Add(l);
                        }
                        // The converted list is attached once, after the loop. An empty coupon
                        // list still selects istCoupons, just with no lines.
                        oReq.LinesToLoad_Coupons = li;

                    }
                    else if (_lstDelivery != null)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.istDelivery;
                        oReq.lst = new List<int>();

                        for (int i = 0; i < _lstDelivery.Count; i++)
                        {
                            // Only each delivery invoice's internal key is sent. An element that
                            // is not a CInvoice throws, and the catch below reports it.
                            int iK = ((CInvoice)_lstDelivery[i]).iInvoiceInternalKey;
                            oReq.lst.Add(iK);
                        }
                    }
                    else if (_lstMonthlyPropertyOwner_LinesForInvoice != null)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.istPropertyOwnerMonthly;
                        // The property-owner lines go together with the current client id, which
                        // this branch reads without checking that it is positive.
                        oReq.iClientId = _GGlobals.iClientId;

                        List<FrmInvoice_LineToLoad_PropertyOwner> li = new List<FrmInvoice_LineToLoad_PropertyOwner>();
                        for (int i = 0; i < _lstMonthlyPropertyOwner_LinesForInvoice.Count; i++)
                        {
                            CPropertyOwner_ForInvoice_Line lin = (CPropertyOwner_ForInvoice_Line)_lstMonthlyPropertyOwner_LinesForInvoice[i];
                            FrmInvoice_LineToLoad_PropertyOwner l = new FrmInvoice_LineToLoad_PropertyOwner();
                            l.cValue = lin.cValue;
                            l.iItemId = lin.iItemId;
                            l.iItemInternalKey = lin.iItemInternalKey;
                            l.iOrderId = lin.iOrderId;
                            l.iRefId = lin.iRefId;
                            l.iRefId2 = lin.iRefId2;
                            l.iRefType = (short)lin.eRefType;
                            l.iRoomId = lin.iRoomId;
                            l.sDesc = lin.sDesc;
                            li.Add(l);
                        }
                        oReq.LinesToLoad_PropMngMonthly = li;
                    }
                    else if (_eFrmInvoice_LoadingType == eFrmInvoice_OpenParamType_t.NewFromZero)
                    {

                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.NewFromZero;

                    }
                    else if (_GGlobals.iClientId > 0 && _lstOrderIds != null && _lstOrderIds.Count > 0)
                    {
                        // This case needs a client id, an order-id list and at least one id in it.
                        // A client whose list is null or empty falls through to the plain ClientId
                        // case next.
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.ClientId_OrderIdList;
                        oReq.iClientId = _GGlobals.iClientId;
                        // This replaces the iResItemId set at the top with the current item's own
                        // iItemId. The plain ClientId case below does the same.
                        oReq.iResItemId = _GGlobals.Item.iItemId;
                        oReq.lstOrderd = _lstOrderIds;
                    }
                    else if (_GGlobals.iClientId > 0)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.ClientId;
                        oReq.iClientId = _GGlobals.iClientId;
                        oReq.iResItemId = _GGlobals.Item.iItemId;
                    }

                    else if (_GGlobals.iOrderId > 0)
                    {
                        // This case reads _lstReservationLines.lst, so that object must exist
                        // whenever an order id is set with no client id.
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.OrderId;
                        oReq.iResItemId = _GGlobals.iResItemId;
                        oReq.iOrderId = _GGlobals.iOrderId;
                        oReq.iReservationsLineId = _iReservationsLineId;
                        oReq.lst = _lstReservationLines.lst;
                    }
                    else if (_iInvoiceCreditBasedOn > 0)
                    {
                        // Only the loading type is set here. No invoice key is added to the
                        // request.
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.iInvoiceCreditBasedOn;

                    }
                    else if (_iPreSaleCouponId > 0)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.iPreSaleCouponId;
                        // A single pre-sale coupon line is built from the coupon item, coupon id,
                        // line description and value fields.
                        oReq.LineToLoad_PreSaleCoupon = new FrmInvoice_LineToLoad_PreSaleCoupon();
                        oReq.LineToLoad_PreSaleCoupon.iCouponItemId = _iPreSaleCouponItemId;
                        oReq.LineToLoad_PreSaleCoupon.iCouponId = _iPreSaleCouponId;
                        oReq.LineToLoad_PreSaleCoupon.sDesc = _sLineDesc;
                        oReq.LineToLoad_PreSaleCoupon.cValue = _cLineValue;

                    }
                    else if (_iServiceInvoiceBasedOn > 0)
                    {
                        oReq.iLoadingType = (int)FrmInvoice_LoadingType_t.istInvoiceService;
                        // iValue carries the internal key of the service invoice to base on.
                        oReq.iValue = _iServiceInvoiceBasedOn;
                    }

                    // One request object is reused for every round, so Session_ish and all earlier
                    // answers go out with each new call.
                    CFrmInvoice oFrm = new CFrmInvoice(_DBInterface, _eClientLang);
                    // Each round calls GetLikeAngular again with the same request, and only a zero
                    // iErr keeps the loop going. For example, round one returns two questions and
                    // both are answered; round two returns none, and the break ends the loop.
                    while ((oRes = oFrm.GetLikeAngular(oReq)).iErr == 0)
                    {
                        // The session value from each response is sent back with the next call.
                        oReq.Session_ish = oRes.Session_ish;
                        if (oRes.HandShakeResponse != null && oRes.HandShakeResponse.Count > 0)
                        {
                            // The answer list is created once and never cleared. Answers from
                            // earlier rounds are therefore sent again with every later call.
                            if (oReq.HandShakeAnswers == null)
                                oReq.HandShakeAnswers = new List<CHandShakeAnswerLine>();

                            // Questions are handled in the order received. A type other than Info,
                            // YesNo or Option is skipped and gets no answer.
                            foreach (var i in oRes.HandShakeResponse)
                            {
                                // An Info question shows its text and ends the whole method. Any
                                // questions after it go unanswered and nothing further is loaded.
                                if (i.iType == (int)eQuestionType_t.Info)
                                {
                                    CMsg.Show(_Token, i.sQuestion, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                                else if (i.iType == (int)eQuestionType_t.YesNo)
                                {
                                    bool bAnsw = false;
                                    // The answer sent is "True" only when CMsg.Show returns
                                    // DialogResult.OK. Any other result is sent as "False", the
                                    // text bool.ToString gives.
                                    if (CMsg.Show(_Token, i.sQuestion, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                        bAnsw = true;

                                    CHandShakeAnswerLine oLine = new CHandShakeAnswerLine();
                                    oLine.sKey = i.sKey;
                                    oLine.sAnswer = bAnsw.ToString();
                                    oReq.HandShakeAnswers.Add(oLine);
                                }
                                else if (i.iType == (int)eQuestionType_t.Option)
                                {
                                    // iOption stays 0 unless there are exactly two or three
                                    // options, or when the question is cancelled; loading then
                                    // stops without a message.
                                    int iOption = 0;
                                    if (i.Options.Count == 2)
                                        iOption = CMsg.ShowOptions(this, _Token, i.Options[0].Value, i.Options[1].Value);
                                    else if (i.Options.Count == 3)
                                        iOption = CMsg.ShowOptions3(this, _Token, i.Options[0].Value, i.Options[1].Value, i.Options[2].Value);
                                    if (iOption == 0)
                                        return;

                                    CHandShakeAnswerLine oLine = new CHandShakeAnswerLine();
                                    oLine.sKey = i.sKey;
                                    // iOption counts from 1, so choosing the second button sends
                                    // the Key of Options[1].
                                    oLine.sAnswer = i.Options[iOption - 1].Key.ToString();
                                    oReq.HandShakeAnswers.Add(oLine);
                                }
                            }

                        }
                        else
                        {
                            // A response with no questions ends the loop with iErr still 0. No
                            // further call is made and nothing more happens in this path.
                            break;
                        }
                    }

                    // The loop leaves with iErr 0 after a response with no questions, or with a
                    // non-zero iErr, which is reported here. An exception anywhere in this block
                    // is logged and shown to the user by the catch below.
                    if (oRes.iErr != 0)
                    {
                        // The error appears as its code, a colon and its text, for example "5:
                        // message".
                        CMsg.Show(_Token, oRes.iErr.ToString() + ": " + oRes.sErr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                catch (Exception exc)
                {
                    // Logged under the method's name, and the message is then shown. Neither path
                    // continues after this.
                    CLogger.LogErr("frmInvoice.LoadByOpenArgs", exc);
                    CMsg.Show(_Token, exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }


                #endregion EzModelDataEntityCallBB
            }
            else
            {


                try
                {
                    // Set for the whole local load and cleared in the finally block. That block
                    // also runs after the early returns inside this try.
                    _mdb.bKeepConnOpen = true;

                    // Same priority as the request path, except that there is no case for a client
                    // with an order-id list.
                    if (_lstCouponsForInvoice != null)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.istCoupons;
                        // The type-change handler runs first. The client is loaded only when the
                        // client id is positive, and the coupon lines come after it.
                        ddl_Change("ddlInvoiceType");
                        if (_GGlobals.iClientId > 0)
                            LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);

                        LoadInvoice_ByCouponList();

                    }
                    else if (_lstDelivery != null)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.istDelivery;
                        oEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                        // Two options are added to the type drop-down, with values 0 and 2. Their
                        // labels are translated into the user's language.
                        webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("Invoice", _Token.eLang), "0" });
                        webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("Invoice", _Token.eLang) + " " + _Token.Dictionary.Translate("Receipt"), "2" });
                        oEl.SetAttribute("value", "0");
                        // This overrides the 0 set on the line before, so the shown value is
                        // _Invoice.InvoiceType cast to an int.
                        oEl.SetAttribute("value", ((int)_Invoice.InvoiceType).ToString());
                        ddl_Change("ddlInvoiceType");

                        if (_GGlobals.iClientId > 0)
                            LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                        LoadInvoice_By_DeliveryList();

                    }
                    else if (_lstMonthlyPropertyOwner_LinesForInvoice != null)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.istPropertyOwnerMonthly;
                        ddl_Change("ddlInvoiceType");

                        if (_GGlobals.iClientId > 0)
                            LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                        LoadInvoice_ByMonthlyPropertyOwnerList();

                    }
                    else if (_eFrmInvoice_LoadingType == eFrmInvoice_OpenParamType_t.NewFromZero)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.NewFromZero;
                        oEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                        // Value 11 is selected and the drop-down is disabled, so a blank invoice
                        // cannot be switched to another type.
                        oEl.SetAttribute("value", "11");
                        oEl.SetAttribute("disabled", "disabled");
                        ddl_Change("ddlInvoiceType");
                        if (_GGlobals.iClientId > 0)
                            LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                    }
                    else if (_GGlobals.iClientId > 0)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.ClientId;
                        bool bSuccess, bSuccess2;
                        // Returns the client's unpaid orders plus two flags that report whether
                        // the lookup succeeded.
                        List<COrderKey> l = GetUnpaidOrders(_GGlobals.iClientId, out bSuccess, out bSuccess2);
                        // An empty unpaid-order list shows just the client, with no message. Both
                        // failure flags are checked only when at least one order came back.
                        if (l.Count > 0)
                        {
                            if (!bSuccess)
                            {
                                // The first flag failing shows message 117, and the second shows
                                // 2011. In both cases no order is loaded.
                                CMsg.Show(_Token, _mdb.Msg(117, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            else if (!bSuccess2)
                            {
                                CMsg.Show(_Token, _mdb.Msg(2011, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            else if (l.Count > 1)
                            {
                                // With more than one unpaid order, all of them go onto one
                                // invoice. Each LoadByOrder call is told whether it is the first
                                // and the last; with three orders the pairs are (true, false),
                                // (false, false) and (false, true).
                                _bInvoiceMerakezet = true;
                                for (int i = 0; i < l.Count; i++)
                                {
                                    LoadByOrder(eLoadType, l[i], true, i == 0, i == l.Count - 1);
                                }
                                // Once every order is in, previous receipts are shown, the price
                                // field's blur handler runs with an empty value, and the page's
                                // Invoice_DelRow script runs.
                                this.Load_Gui_PrevReciepts();
                                OnBlur("tbcPrice", "");
                                webBrowser1.Document.InvokeScript("Invoice_DelRow");

                            }
                            else
                            {
                                // A single unpaid order is loaded on its own, through the
                                // two-argument overload.
                                LoadByOrder(eLoadType, l[0]);
                            }
                        }
                        else
                            LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                    }
                    else if (_GGlobals.iOrderId > 0)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.OrderId;
                        CLogger.LogErr("if (_GGlobals.iOrderId > 0)");

                        if (_eBillType == eBill_Type_t.BankInit)
                        {
                            // For a BankInit bill, the order id and message 254 are appended to
                            // the lblExtraBill label.
                            oEl = webBrowser1.Document.GetElementById("lblExtraBill");
                            string s = oEl.InnerHtml;
                            if (s == null)
                                s = "";
                            // Existing label text is kept, and a line break goes before the new
                            // entry. An empty label becomes "77 - msg"; a second order then gives
                            // "77 - msg <br />88 - msg".
                            if (s.Length > 0)
                                s += " <br />";
                            s += _GGlobals.iOrderId.ToString() + " - " + _mdb.Msg(254, _Token.eLang);
                            oEl.InnerHtml = s;

                            try
                            {
                                // Only a given reservation line sets the client here. Otherwise
                                // _GGlobals.iClientId keeps its value, because BankInit bills skip
                                // the order-level fallback below.
                                if (_iReservationsLineId > 0)
                                {
                                    sSql = "select R.iClientId from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iLineType = R.iLineType and O.iOrderId = R.iOrderId  WHERE O.iItemId = " + _GGlobals.iResItemId + " and O.iLineType = 0 and O.iOrderId = " + _GGlobals.iOrderId + " AND R.iLineId = " + _iReservationsLineId + " and R.iLineStatus = 1";
                                    _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                }

                            }
                            catch (Exception)
                            {
                                // A failed lookup sets the client to 0 instead of stopping the
                                // load.
                                _GGlobals.iClientId = 0;
                            }
                        }
                        else
                        {
                            if (_iReservationsLineId > 0)
                            {
                                // The pay client wins when it is positive, and a null pay client
                                // counts as 0. For example, a null iPayClientId with R.iClientId
                                // 55 gives 55, while an iPayClientId of 12 gives 12.
                                sSql = "select case when case when O.iPayClientId is null then 0 else O.iPayClientId end > 0 then O.iPayClientId else R.iClientId end from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iLineType = R.iLineType and O.iOrderId = R.iOrderId  WHERE O.iItemId = " + _GGlobals.iResItemId + " and O.iLineType = 0 and O.iOrderId = " + _GGlobals.iOrderId + " AND R.iLineId = " + _iReservationsLineId + " and R.iLineStatus = 1";
                                try
                                {
                                    _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));

                                }
                                catch (Exception)
                                {
                                    _GGlobals.iClientId = 0;
                                }
                            }
                            else if (_lstReservationLines.Count > 0)
                            {
                                for (int i = 0; _GGlobals.iClientId == 0 && i < _lstReservationLines.Count; i++)
                                {
                                    int iRes = Convert.ToInt32(_lstReservationLines.lst[i]);
                                    sSql = "select case when case when O.iPayClientId is null then 0 else O.iPayClientId end > 0 then O.iPayClientId else R.iClientId end from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iLineType = R.iLineType and O.iOrderId = R.iOrderId  WHERE O.iItemId = " + _GGlobals.iResItemId + " and O.iLineType = 0 and O.iOrderId = " + _GGlobals.iOrderId + " AND R.iLineId = " + iRes + " and R.iLineStatus = 1";
                                    try
                                    {
                                        _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                    }
                                    catch (Exception)
                                    {
                                        _GGlobals.iClientId = 0;
                                    }
                                }
                            }
                            // Falls back when neither a reservation line id nor a reservation-line
                            // list was given, or when none of them produced a client.
                            if ((_iReservationsLineId <= 0 && _lstReservationLines.Count == 0) || _GGlobals.iClientId == 0)
                            {
                                if (_eBillType == eBill_Type_t.FromAgentOrder)
                                {
                                    // For agent orders, the client is the agent's own client
                                    // record, looked up under the item's parent item. These two
                                    // queries have no local try, so a failure goes to the outer
                                    // catch.
                                    sSql = string.Format("select iAgentId from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", _GGlobals.iResItemId, _GGlobals.iOrderId);
                                    int iAgentId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                    sSql = string.Format("select iClientId from Agents where iItemId = {0} and iAgentId = {1}", _Token.GetItem(_GGlobals.iResItemId).iParentItemId, iAgentId);
                                    _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                }

                                // Last resort: the order row's pay client, otherwise its client,
                                // with no reservation join and no line-type filter.
                                if (_GGlobals.iClientId == 0)
                                {
                                    sSql = "select case when case when iPayClientId is null then 0 else iPayClientId end > 0 then iPayClientId else iClientId end from Orders WHERE iItemId = " + _GGlobals.iResItemId + " and iOrderId = " + _GGlobals.iOrderId;
                                    try
                                    {
                                        _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                                    }
                                    catch (Exception)
                                    {
                                        _GGlobals.iClientId = 0;
                                    }
                                }
                            }
                        }

                        // bDo_ByBB chooses the down-payment-only load, and bDownPayment1 records
                        // that a down payment may be offered.
                        bool bDo_ByBB = false;
                        bool bDownPayment1 = false;
                        // A down payment is offered only when no invoice header exists yet for
                        // this order. One of two rules must also hold: the item parameter turns it
                        // on for every non-BankInit bill, or otherwise the order has a positive
                        // commission, no Midalia commission, and a first stay that starts after
                        // today.
                        if (_eBillType != eBill_Type_t.BankInit && _mdb.GetParam(_GGlobals.iResItemId, "bDownPaymentOnOrder") == true.ToString())
                        {
                            // A count of zero means no invoice header has been written for this
                            // order yet.
                            sSql = "select count(iItemId) from InvoiceHeader as IH where IH.iResItemId = " + _GGlobals.iResItemId + " AND iOrderId = " + _GGlobals.iOrderId;
                            if (_mdb.ExecuteIntScalar(sSql) == 0)
                                bDownPayment1 = true;
                        }
                        else
                        {
                            try
                            {
                                // Aggregates the order's active reservation lines: the highest
                                // commission, the earliest start date and the summed Midalia
                                // commission.
                                sSql = string.Format("select max(O.cCommission) as cCommission, min(R.dtStart) as dtStart, sum(R.cMidaliaCommission) as cMidaliaCommission from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType where O.iItemId = {0} and O.iOrderId = {1} and O.iLineType = 0 and R.iLineStatus = 1", _GGlobals.iResItemId, _GGlobals.iOrderId);
                                // If the query or either required conversion fails, for example on
                                // a null commission or start date, the empty catch leaves
                                // bDownPayment1 false.
                                DataSet ds = _mdb.ds(sSql);
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    decimal cCommission = Convert.ToDecimal(ds.Tables[0].Rows[0]["cCommission"]);
                                    DateTime dtStart = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
                                    decimal cComMidalia = 0m;
                                    try
                                    {
                                        // A null sum cannot be converted, and the empty catch then
                                        // leaves the value at 0. Orders with no Midalia values can
                                        // still qualify.
                                        cComMidalia = Convert.ToDecimal(ds.Tables[0].Rows[0]["cMidaliaCommission"]);
                                    }
                                    catch
                                    {
                                    }
                                    // For example, a commission of 10, a Midalia sum of 0, a start
                                    // date of tomorrow and no existing header together lead to the
                                    // offer.
                                    if (cComMidalia == 0m && cCommission > 0m && dtStart > DateTime.Today)
                                    {
                                        sSql = "select count(iItemId) from InvoiceHeader as IH where IH.iResItemId = " + _GGlobals.iResItemId + " AND iOrderId = " + _GGlobals.iOrderId;
                                        if (_mdb.ExecuteIntScalar(sSql) == 0)
                                            bDownPayment1 = true;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Message 283 asks the user. Only an OK result switches the load to the
                        // down payment.
                        if (bDownPayment1 && CMsg.Show(_Token, _mdb.Msg(283, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            bDo_ByBB = true;
                            eLoadType = eFrmInvoice_OpenParamType_t.DownPayment_FromOrder_dtArrival;
                        }

                        // The VAT check runs only when no down payment was chosen, and only while
                        // _bPayingNoVatAgent_NeedAddVat is set.
                        bool bDo_Vat_ForIncordingPayment = false;
                        bool bDoNonVatToVat = false;
                        if (!bDo_ByBB)
                        {
                            try
                            {
                                if (_bPayingNoVatAgent_NeedAddVat)
                                {
                                    decimal cTotVat = 0;
                                    sSql = _mdb.SQLQuery("RptOrderInvoices");
                                    // Uses the sixth '~'-separated part of the stored
                                    // RptOrderInvoices query. Fewer parts throw, and the empty
                                    // catch then skips the offer.
                                    sSql = sSql.Split('~')[5];
                                    sSql = sSql.Replace("@iInvoiceItemId", _Token.GetItem(_GGlobals.iResItemId).iInvoiceItemId.ToString());
                                    sSql = sSql.Replace("@iResItemId", _GGlobals.iResItemId.ToString());
                                    sSql = sSql.Replace("@iOrderId", _GGlobals.iOrderId.ToString());
                                    // Everything from the first "WHERE" on is dropped and replaced
                                    // by a filter on this order. If the word is missing, IndexOf
                                    // gives -1, Substring throws, and no offer is made.
                                    int i = sSql.IndexOf("WHERE");
                                    sSql = sSql.Substring(0, i);
                                    sSql += string.Format(" WHERE IH.iResItemId = {0} and IH.iOrderId = {1}", _GGlobals.iResItemId, _GGlobals.iOrderId);
                                    DataView oDv = _mdb.ds(sSql).Tables[0].DefaultView;
                                    // Sums cInvoices over the rows that pass this filter. A total
                                    // of 0, which includes having no matching rows, leads to the
                                    // offer.
                                    oDv.RowFilter = "iInvoiceType < 4 and cVat = 100";
                                    foreach (DataRowView drv in oDv)
                                    {
                                        cTotVat += Convert.ToDecimal(drv["cInvoices"]);
                                    }
                                    if (cTotVat == 0)
                                        bDo_Vat_ForIncordingPayment = true;
                                }
                            }
                            catch
                            {
                            }
                            // Message 1983 asks the user. Only an OK result selects the conversion
                            // load.
                            if (bDo_Vat_ForIncordingPayment && CMsg.Show(_Token, _mdb.Msg(1983, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                bDoNonVatToVat = true;
                            }
                        }
                        // There are three outcomes: a down-payment-only load, a conversion loaded
                        // as DownPayment_FromOrder after eBillType is set to BankInit, or the
                        // normal order load below.
                        if (bDo_ByBB)
                        {
                            eLoadType = eFrmInvoice_OpenParamType_t.DownPayment_FromOrder_dtArrival;
                            COrderKey oOrder = new COrderKey();
                            oOrder.iItemId = _GGlobals.iResItemId;
                            oOrder.iOrderId = _GGlobals.iOrderId;
                            LoadByOrder_DownPaymentOnly(eLoadType, oOrder);
                        }
                        else if (bDoNonVatToVat)
                        {
                            eLoadType = eFrmInvoice_OpenParamType_t.DownPayment_FromOrder;
                            eBillType = eBill_Type_t.BankInit;
                            COrderKey oOrder = new COrderKey();
                            oOrder.iItemId = _GGlobals.iResItemId;
                            oOrder.iOrderId = _GGlobals.iOrderId;
                            LoadByOrder(eLoadType, oOrder);
                        }
                        else
                        {
                            bool bSuccess, bSuccess2;
                            // Looks up the unpaid orders of the client just resolved. It still
                            // runs when that client id is 0.
                            List<COrderKey> l = GetUnpaidOrders(_GGlobals.iClientId, out bSuccess, out bSuccess2);
                            // Offering to combine needs all of these: a bill type other than
                            // BankInit, both success flags, at least one unpaid order, no
                            // reservation-line list and no reservation line id. Any other case
                            // goes to the single-order load after this block.
                            if (_eBillType != eBill_Type_t.BankInit && bSuccess && bSuccess2 && l.Count > 0)
                            {
                                if (_lstReservationLines == null || _lstReservationLines.Count <= 0)
                                {
                                    if (_iReservationsLineId == 0)
                                    {
                                        // Message 106 is asked only when there is more than one
                                        // unpaid order. One order, or an answer other than OK,
                                        // goes to the single-order load in the else.
                                        if (l.Count > 1 && CMsg.Show(_Token, _mdb.Msg(106, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                        {
                                            _eBillType = eBill_Type_t.Other;
                                            if (_bForceBarcode)
                                            {
                                                bool bDiffRes = false;
                                                short iLastId = 0;
                                                // Checks whether the orders span more than one item.
                                                // The first order's item id is kept, and the loop
                                                // stops at the first id that differs; ids 4, 4, 7
                                                // stop at the third.
                                                for (int i = 0; !bDiffRes && i < l.Count; i++)
                                                {
                                                    if (i == 0)
                                                        iLastId = l[i].iItemId;
                                                    else
                                                        bDiffRes = iLastId != l[i].iItemId;
                                                }
                                                if (bDiffRes)
                                                    LoadBarcodeList(0);
                                            }

                                            if (l.Count == 0)
                                            {
                                                CMsg.Show(_Token, _mdb.Msg(117, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                                eLoadType = eFrmInvoice_OpenParamType_t.OrderId;
                                                LoadByOrder(eLoadType, _GGlobals.iOrderId);

                                            }
                                            else
                                            {
                                                // The orders are combined the same way as in the
                                                // client case above, with first and last flags, but
                                                // under the OrderId load type.
                                                _bInvoiceMerakezet = true;
                                                eLoadType = eFrmInvoice_OpenParamType_t.OrderId;
                                                for (int i = 0; i < l.Count; i++)
                                                {
                                                    LoadByOrder(eLoadType, l[i], true, i == 0, i == l.Count - 1);
                                                }
                                                // Cleared after the orders are loaded, so no single
                                                // order stays current for the combined invoice.
                                                _GGlobals.iOrderId = 0;
                                                this.Load_Gui_PrevReciepts();
                                                OnBlur("tbcPrice", "");
                                                webBrowser1.Document.InvokeScript("Invoice_DelRow");
                                            }
                                            // Leaves the method here. The finally block still
                                            // clears the connection flag.
                                            return;
                                        }
                                        else
                                        {
                                            eLoadType = eFrmInvoice_OpenParamType_t.OrderId;
                                            // Loads only the current order, by its id.
                                            LoadByOrder(eLoadType, _GGlobals.iOrderId);
                                            // Invoice_DelRow runs when reservation lines were
                                            // given, or when _Params.bInvPayRes_NotAllowNewLines
                                            // is set and an order is current.
                                            if (_lstReservationLines != null && _lstReservationLines.lst.Count > 0)
                                            {
                                                webBrowser1.Document.InvokeScript("Invoice_DelRow");
                                            }
                                            else if (_Params.bInvPayRes_NotAllowNewLines && _GGlobals.iOrderId > 0)
                                                webBrowser1.Document.InvokeScript("Invoice_DelRow");
                                            return;
                                        }
                                    }
                                }
                            }
                            // Reached by every case that did not return above: BankInit bills,
                            // failed or empty unpaid-order lookups, and cases where a reservation
                            // line or list was given.
                            eLoadType = eFrmInvoice_OpenParamType_t.OrderId;
                            LoadByOrder(eLoadType, _GGlobals.iOrderId);
                            // In this case the script runs only when the last line in FrmGui has a
                            // quantity of 0.
                            if (_Params.bInvPayRes_NotAllowNewLines && _GGlobals.iOrderId > 0 && FrmGui.Lines[FrmGui.Lines.Count - 1].iQty == 0)
                                webBrowser1.Document.InvokeScript("Invoice_DelRow");
                        }

                    }

                    else if (_iInvoiceCreditBasedOn > 0)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.Credit_FromInvoice;
                        oEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                        webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("select", _Token.eLang), "0" });
                        webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("Credit Invoice", _Token.eLang), "3" });
                        // A 0 "select" option and the credit option 3 are added, then 3 is
                        // selected and the drop-down is disabled.
                        oEl.SetAttribute("value", "3");
                        oEl.SetAttribute("disabled", "disabled");
                        ddl_Change("ddlInvoiceType");

                        // The credit gets the client recorded on the source invoice's header. A
                        // missing header throws to the outer catch before anything else loads.
                        sSql = "select iClientId from InvoiceHeader where iItemId = " + _GGlobals.iResItemId + " and iInvoiceInternalKey = " + _iInvoiceCreditBasedOn;
                        _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                        LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);

                        sSql = "select max(cVat) from InvoiceLines where iItemId = " + _GGlobals.iResItemId + " and iInvoiceInternalKey = " + _iInvoiceCreditBasedOn;
                        try
                        {
                            // Takes the highest VAT rate on the source invoice's lines. If the
                            // query or conversion fails, _cVat keeps its earlier value.
                            _cVat = Convert.ToDecimal(_mdb.ExecuteScaler(sSql));
                        }
                        catch
                        {
                        }

                        LoadInvoiceCredit_BasedOnInvoice(_GGlobals.iResItemId, _iInvoiceCreditBasedOn);
                        oEl = webBrowser1.Document.GetElementById("ddlVatIncluded");
                        // The VAT-included choice is disabled once the credited lines are in.
                        oEl.SetAttribute("disabled", "disabled");
                    }
                    else if (_iPreSaleCouponId > 0)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.OpenCoupon;
                        // The pre-sale coupon is loaded from its item, id, line description and
                        // value. No client lookup happens in this branch.
                        LoadCoupon(_iPreSaleCouponItemId, _iPreSaleCouponId, _sLineDesc, _cLineValue);
                    }
                    else if (_iServiceInvoiceBasedOn > 0)
                    {
                        eLoadType = eFrmInvoice_OpenParamType_t.OpenServiceInvoice;
                        oEl = webBrowser1.Document.GetElementById("ddlInvoiceType");
                        if (_bCancelServiceInvoice)
                        {
                            // Cancelling a service invoice offers only a 0 "select" option and
                            // option 7, then selects 7 and disables the drop-down.
                            webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("select", _Token.eLang), "0" });
                            webBrowser1.Document.InvokeScript("AddOption", new String[] { oEl.Id.ToString(), _Token.Dictionary.Translate("ServiceInvoice", _Token.eLang) + " " + _Token.Dictionary.Translate("Credit", _Token.eLang), "7" });
                            oEl.SetAttribute("value", "7");

                            oEl.SetAttribute("disabled", "disabled");
                            ddl_Change("ddlInvoiceType");
                        }
                        else
                        {
                            // A service invoice that is not being cancelled selects type 2 and
                            // leaves the drop-down enabled.
                            oEl.SetAttribute("value", "2");
                            ddl_Change("ddlInvoiceType");
                        }

                        // The header is looked up under the item's iInvoiceItemId, while the VAT
                        // query below uses the resource item id.
                        sSql = "select iClientId from InvoiceHeader where iItemId = " + _Token.GetItem(_GGlobals.iResItemId).iInvoiceItemId + " and iInvoiceInternalKey = " + _iServiceInvoiceBasedOn;
                        _GGlobals.iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
                        LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);

                        sSql = "select max(cVat) from InvoiceLines where iItemId = " + _GGlobals.iResItemId + " and iInvoiceInternalKey = " + _iServiceInvoiceBasedOn;
                        try
                        {
                            _cVat = Convert.ToDecimal(_mdb.ExecuteScaler(sSql));
                        }
                        catch
                        {
                        }

                        // The receipt is loaded from the service invoice after the client and VAT
                        // are set. The VAT-included choice is then disabled.
                        LoadInvoiceReciept_BasedOnServiceInvoice(_GGlobals.iResItemId, _iServiceInvoiceBasedOn);
                        oEl = webBrowser1.Document.GetElementById("ddlVatIncluded");
                        oEl.SetAttribute("disabled", "disabled");

                    }
                }
                catch (Exception exc)
                {
                    // Any failure while loading is logged and shown. The form stays open with
                    // whatever loaded before the failure.
                    CLogger.LogErr("frmInvoice.DocCompleted", exc);
                    CMsg.Show(_Token, exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs on success, on failure and after the early returns.
                    _mdb.bKeepConnOpen = false;
                }

                return;
            }





        }
    }
}
