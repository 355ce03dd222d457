/*
 * Works out how much of a reservation is still unpaid and writes the figures into the HTML page
 * hosted in a WebBrowser control. frmInvoiceParams carries the shared settings and state: the
 * reservation, VAT rates, opening credits, exchange rates and the browser. frmInvoiceExt reads
 * that state along with the database and the token. CalcResBalance builds the reservation total,
 * adding VAT when needed, and sums the commissions. It then finds what has been paid, from
 * invoices or from receipts. Paid rows that settle coupon lines are removed first by
 * MarkTheCouponLines. Finally it fills the page's labels and returns the balance, or -999 when no
 * balance is produced.
 */
using EZCommon;
using EZdb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace GarveZo
{
    /// <summary>
    /// Settings and working state that the invoice form hands to frmInvoiceExt, which reads these
    /// fields on each call and writes cCurrCPI back.
    /// </summary>
    public class frmInvoiceParams
    {
        public short iHPIndex;

        public eAttribution_t eAttribution;

        /// <summary>
        /// Hosts the HTML page whose elements CalcResBalance finds by id; it also calls the page's
        /// "Show" script function, passing an element id.
        /// </summary>
        public WebBrowser webBrowser1;

        /// <summary>
        /// Overwritten by CalcResBalance from the "cLastCPI" database parameter when the
        /// reservation has a positive CPI. A failed read keeps the previous value.
        /// </summary>
        public decimal cCurrCPI;
        /// <summary>
        /// Added to the amount paid by invoices, and subtracted from the balance, in the invoice
        /// branch of CalcResBalance.
        /// </summary>
        public decimal cOpeninCredits_Invoices;
        /// <summary>
        /// Added to the amount paid by receipts in the receipts branch of CalcResBalance.
        /// </summary>
        public decimal cOpeninCredits_Receipts;

        public bool bMnthlyPay_CoordinatePayments = true;

        /// <summary>
        /// CalcResBalance casts this to EZBrain.BCReservation for every read, so it must hold that
        /// type there. It supplies price, currency, exchange rate, discount, sub-items and adds.
        /// </summary>
        public EZResMgr.CEditReservation m_Reservation;

        /// <summary>
        /// CalcResBalance asks this for a currency's rate. It multiplies by the rate to turn a
        /// reservation-currency amount into country currency, and divides by it to go the other
        /// way.
        /// </summary>
        public EZMisc.CLstCurrencyInfo lstExchangeRates = new EZMisc.CLstCurrencyInfo();

        // true - סוג קבלה עכשיו
        public bool bRecieptsOnly;
        // true - סוג קבלה עכשיו, false - روع חשבנית עכשיו
        public bool bRecieptsMixMode;

        /// <summary>
        /// Defaults to -1.
        /// </summary>
        public short iCountryAdditionalCurrency = -1;

        public int iWalkInCustomer;

        public short iCashRegistrNo000;

        public bool bManualInvoice;

        public bool bInvPayRes_NotAllowNewLines;

        public bool bPrintRecieptDetails;

        // 0 - לא חובה, מלא, 1 - חובה, מלא, 2 - אמצעי תשלום אחד
        public decimal cInvMustHaveID;
        /// <summary>
        /// True for any positive setting, so both 1 and 2 give true and only 0 gives false.
        /// </summary>
        public bool bInvMustHaveID
        {
            get
            {
                return cInvMustHaveID > 0;
            }
        }
        public bool bShowClientNameOnCouponList;
        public bool bShowClientIDOnCouponList;

        // מחירונים ללא מע"מ???
        public eExtraPriceListIncVat_e eRoomsPriceListIncVat;
        public eExtraPriceListIncVat_e eExtrasPriceListIncVat;

        /// <summary>
        /// VAT as a percent: 17 means 17%, and CalcResBalance divides it by 100 before use.
        /// </summary>
        public decimal cVat;

        public decimal cVatRooms;

        public bool bNoItemsMix;

        /// <summary>
        /// Defaults to discounting a line by amount.
        /// </summary>
        public eLineDiscountType_t eLineDiscountType = eLineDiscountType_t.byAmount;

        public bool bInvLine_DetailedByNight;
    }

    /// <summary>
    /// Computes and displays reservation balances for the invoice form. It works on the state
    /// passed in at construction, with no state of its own beyond those references.
    /// </summary>
    class frmInvoiceExt
    {
        private frmInvoice _FrmInvoice;

        EZMisc.CInfoToken _Token;
        EZdb.CMdb _mdb;
        private frmInvoiceParams _Params;

        /// <summary>
        /// Only stores the references; nothing is loaded or checked here. The browser document must
        /// already be loaded before CalcResBalance is called.
        /// </summary>
        public frmInvoiceExt(frmInvoice a_FrmInvoice, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, frmInvoiceParams a_Params)
        {
            _FrmInvoice = a_FrmInvoice;

            _Token = a_Token;

            _mdb = a_mdb;

            _Params = a_Params;
        }

        /// <summary>
        /// Same as the three-argument overload with no line list. Only iReservationsLineId can then
        /// pick a line for the per-line figures.
        /// </summary>
        public decimal CalcResBalance(COrderKey OrderKey, int iReservationsLineId)
        {
            return this.CalcResBalance(OrderKey, iReservationsLineId, null);
        }

        /// <summary>
        /// Fills the page's total, paid and balance cells for the reservation, and for a selected
        /// line or lines in the ";2" cells. The method follows one of two paths. When neither
        /// receipt flag is set, the amount paid comes from invoices and the balance is returned.
        /// Otherwise it comes from receipts and -999 is returned after the cells are filled. It
        /// needs the page elements it addresses to exist, because a missing id gives a null
        /// element.
        /// </summary>
        public decimal CalcResBalance(COrderKey OrderKey, int iReservationsLineId, EZBrain.RoomsBoard.CLstReservationLines lstReservationLines)
        {
            // -999 is the value returned when no balance is assigned, and it is restored at the
            // end of the receipts branch.
            decimal cRetVal = new decimal(-999);
            decimal cResBalance;
            decimal cBalance;
            decimal cResTotalAfterCommision = 0;

            // A null list becomes an empty one, so the later uses of lstReservationLines.Count can
            // run without a null check.
            if (lstReservationLines == null)
            {
                lstReservationLines = new EZBrain.RoomsBoard.CLstReservationLines();
            }

            HtmlElement element = _Params.webBrowser1.Document.GetElementById("divResBalance");
            _Params.webBrowser1.Document.InvokeScript("Show", new[] { element.Id });

            // The CPI area is shown only for a reservation with a positive CPI. The current CPI is
            // filled into it only when one is known.
            if (((EZBrain.BCReservation)_Params.m_Reservation).cCPI > 0)
            {
                element = _Params.webBrowser1.Document.GetElementById("CPI_Area");
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { element.Id });

                try
                {
                    // Any failure to read or convert the parameter is ignored, and cCurrCPI keeps
                    // whatever value it had.
                    _Params.cCurrCPI = Convert.ToDecimal(_mdb.GetParam("cLastCPI"));
                }
                catch
                {
                }
                if (_Params.cCurrCPI > 0)
                {
                    element = _Params.webBrowser1.Document.GetElementById("tbcCPI");
                    element.SetAttribute("value", _Params.cCurrCPI.ToString());
                }
            }

            cResBalance = ((EZBrain.BCReservation)_Params.m_Reservation).cPrice;

            // For an agent who pays without VAT, VAT is added on top of the reservation price.
            // Each non-coupon item adds (price − commission) × VAT / 100. For example, price 1000,
            // commission 100 and VAT 17 add 153.
            if (_FrmInvoice._bPayingNoVatAgent_NeedAddVat)
            {
                decimal cVatSum = 0;
                foreach (EZCommon.CSubItem sub in ((EZBrain.BCReservation)_Params.m_Reservation).lstSubItems)
                {
                    EZBrain.CClientLight objClientReserved = null;
                    // The sub-item's client decides whether VAT applies, and that choice also
                    // covers the adds nested under it. A client marked no-VAT contributes 0.
                    if (sub.iClientId > 0)
                    {
                        objClientReserved = new EZBrain.CClientLight(_Token.GetItem(sub.iItemId).iParentItemId, new EZdb.CDBInterface(_mdb));
                        objClientReserved.iClientId = sub.iClientId;
                    }

                    if (!sub.bCoupon)
                    {
                        cVatSum += ((sub.cPrice - sub.cMidaliaCommission) * (objClientReserved != null && objClientReserved.bClientNoVat ? 0 : _Params.cVat)) / 100;
                    }

                    foreach (EZCommon.CAdd add in sub.lstAdds)
                    {
                        if (!add.bCoupon)
                        {
                            cVatSum += ((add.cPrice - add.cMidaliaCommission) * (objClientReserved != null && objClientReserved.bClientNoVat ? 0 : _Params.cVat)) / 100;
                        }
                    }
                }
                // Reservation-level adds have no client, so they always use cVat.
                foreach (EZCommon.CAdd add in ((EZBrain.BCReservation)_Params.m_Reservation).lstAdds)
                {
                    if (!add.bCoupon)
                    {
                        cVatSum += ((add.cPrice - add.cMidaliaCommission) * _Params.cVat) / 100;
                    }
                }
                cResBalance += cVatSum;
            }

            // Commission is summed over every sub-item, each of its adds, and the
            // reservation-level adds. Coupons are counted too.
            decimal cCommissionTotal = 0;
            try
            {
                for (int iSubItemIndex1 = 0; iSubItemIndex1 < ((EZBrain.BCReservation)_Params.m_Reservation).lstSubItems.Count; iSubItemIndex1++)
                {
                    EZCommon.CSubItem sub = ((EZBrain.BCReservation)_Params.m_Reservation).lstSubItems[iSubItemIndex1];
                    cCommissionTotal += sub.cMidaliaCommission;

                    for (int iAddIndex1 = 0; iAddIndex1 < sub.lstAdds.Count; iAddIndex1++)
                    {
                        EZCommon.CAdd add = sub.lstAdds[iAddIndex1];
                        cCommissionTotal += add.cMidaliaCommission;
                    }
                }
                for (int iAddIndex1 = 0; iAddIndex1 < ((EZBrain.BCReservation)_Params.m_Reservation).lstAdds.Count; iAddIndex1++)
                {
                    EZCommon.CAdd add = ((EZBrain.BCReservation)_Params.m_Reservation).lstAdds[iAddIndex1];
                    cCommissionTotal += add.cMidaliaCommission;
                }
            }
            catch
            {
            }

            // The per-line total is built only when a single line id or a list of lines is given.
            if (iReservationsLineId > 0 || (lstReservationLines != null && lstReservationLines.Count > 0))
            {
                for (int iSubItemIndex = 0; iSubItemIndex < ((EZBrain.BCReservation)_Params.m_Reservation).lstSubItems.Count; iSubItemIndex++)
                {
                    EZCommon.CSubItem sub = ((EZBrain.BCReservation)_Params.m_Reservation).lstSubItems[iSubItemIndex];
                    // A positive line id matches that line only. A zero id falls back to the list.
                    // A negative id with no list matches nothing.
                    if ((iReservationsLineId > 0 && sub.iLineId == iReservationsLineId) || (iReservationsLineId == 0 && lstReservationLines.IsInList(sub.iLineId)))
                    {
                        // Commission is removed first, then the reservation discount percent is
                        // applied. For example, price 1000, commission 100 and discount 10 give
                        // 900 − 90 = 810.
                        decimal cSumByDiscount = sub.cPrice - sub.cMidaliaCommission - (((sub.cPrice - sub.cMidaliaCommission) * ((EZBrain.BCReservation)_Params.m_Reservation).cDiscount) / 100);
                        if (_FrmInvoice._bPayingNoVatAgent_NeedAddVat)
                        {
                            EZBrain.CClientLight objClientReserved = null;
                            if (sub.iClientId > 0)
                            {
                                objClientReserved = new EZBrain.CClientLight(_Token.GetItem(sub.iItemId).iParentItemId, new EZdb.CDBInterface(_mdb));
                                objClientReserved.iClientId = sub.iClientId;
                            }
                            // Grosses the line up by VAT unless the client is no-VAT. For example,
                            // 810 at 17% becomes 947.70.
                            cSumByDiscount *= ((1 + ((decimal)(objClientReserved != null && objClientReserved.bClientNoVat ? 0 : _Params.cVat) / 100)));
                        }

                        // Coupon lines and lines belonging to a package add nothing of their own,
                        // but their adds are still counted below.
                        cResTotalAfterCommision += (sub.bCoupon || sub.iPackageId > 0 ? 0 : cSumByDiscount);


                        for (int iAddIndex = 0; iAddIndex < sub.lstAdds.Count; iAddIndex++)
                        {
                            EZCommon.CAdd add = sub.lstAdds[iAddIndex];
                            // Adds that belong to a package parent line are left out.
                            if (add.iPackageParentLineId == 0)
                            {
                                // Same commission and discount rule as the sub-item, with no VAT.
                                // When the add's currency differs from the reservation's, it is
                                // divided by the reservation's exchange rate. For example, 370 at
                                // rate 3.7 gives 100.
                                cResTotalAfterCommision += (add.cPrice - add.cMidaliaCommission - (((add.cPrice - add.cMidaliaCommission) * ((EZBrain.BCReservation)_Params.m_Reservation).cDiscount) / 100)) / (add.iCurrency != ((EZBrain.BCReservation)_Params.m_Reservation).iCurrency ? ((EZBrain.BCReservation)_Params.m_Reservation).cExchangeRate : 1);
                            }
                        }
                    }
                }
            }

            element = _Params.webBrowser1.Document.GetElementById("lblReservationTotal");

            // Shows the reservation total, including any added VAT, in the reservation's currency.
            element.InnerHtml = cResBalance.ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);

            // With commission present, two more lines show the commission and the total net of it.
            // For example, 1000 with 100 commission shows 900.
            if ((cCommissionTotal) > 0)
            {
                element.InnerHtml += "<br/>" + _Token.Dictionary.Translate("commission") + ":" + (cCommissionTotal.ToString("N2"));
                element.InnerHtml += "<br/>" + _Token.Dictionary.Translate("total") + ":" + ((cResBalance - (cCommissionTotal)).ToString("N2"));
            }

            if (iReservationsLineId > 0 || (lstReservationLines != null && lstReservationLines.Count > 0))
            {
                // The ";2" elements form the second row, which holds the selected line or lines.
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "TR_lbllblReservationTotal;2" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdlbllblReservationTotal;2" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdlblReservationTotal;2" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdtbResBalance;2" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdbtOrderInvoices;2" });

                element = _Params.webBrowser1.Document.GetElementById("lblReservationTotal;2");
                element.InnerHtml = cResTotalAfterCommision.ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
            }

            decimal cRoomsPaid = 0, cRoomsPaidRes = 0;
            // Either receipt flag sends the calculation to the receipts branch below.
            if (!_Params.bRecieptsOnly && !_Params.bRecieptsMixMode)
            {
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "btShowReservationForm_WithShowPaid" }); // הצג דוח הזמנה

                // The named query text holds several statements separated by '~'. Part 5 is the
                // one used here, and the ids are written into it by plain text replacement.
                string sSQL = _mdb.SQLQuery("RptOrderInvoices");
                string[] aryParts = sSQL.Split('~');
                sSQL = aryParts[5];
                sSQL = sSQL.Replace("@iInvoiceItemId", _Token.GetItem(OrderKey.iItemId).iInvoiceItemId.ToString());
                sSQL = sSQL.Replace("@iResItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());
                DataView dvRoomsPaid = _mdb.ds(sSQL).Tables[0].DefaultView;

                // Flags invoice rows that pay coupon lines. That call leaves a single-line
                // RowFilter on the view, so the filter on the next line must come after it and
                // also removes the flagged rows.
                MarkTheCouponLines(OrderKey, ref dvRoomsPaid);
                dvRoomsPaid.RowFilter = "bCoupon = 0";

                for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                {
                    decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                    try
                    {
                        // When the invoice's VAT basis differs from the reservation's, the amount
                        // is moved onto the reservation's basis. For example, a no-VAT invoice of
                        // 100 at 17% counts as 117, and a VAT-inclusive 117 would count as 100.
                        if (((EZBrain.BCReservation)_Params.m_Reservation).bPriceWithNoVat != Convert.ToBoolean(dvRoomsPaid[iDvRP]["bPriceWithNoVat"]))
                        {
                            decimal cVatInv = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cVat"]);
                            // Rates of 0 and 100 are left unconverted.
                            if (cVatInv != 0 && cVatInv != 100)
                            {
                                if (Convert.ToBoolean(dvRoomsPaid[iDvRP]["bPriceWithNoVat"]))
                                    cInvAmount *= (1 + cVatInv / Convert.ToDecimal(100));
                                else
                                    cInvAmount /= (1 + cVatInv / Convert.ToDecimal(100));
                            }
                        }
                    }
                    catch
                    {
                    }

                    cRoomsPaid += cInvAmount;
                }

                // The per-line paid sum uses raw invoice amounts without the VAT-basis adjustment
                // applied above.
                if (iReservationsLineId > 0)
                {
                    dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId = " + iReservationsLineId.ToString();
                    for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                    {
                        decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                        cRoomsPaidRes += cInvAmount;
                    }
                }
                else if (lstReservationLines.Count > 0)
                {
                    // The '~' characters in the list's string form are turned into commas to build
                    // the IN clause of the filter.
                    dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId in (" + lstReservationLines.ToString().Replace("~", ",") + ")";
                    for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                    {
                        decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                        cRoomsPaidRes += cInvAmount;
                    }
                }
                element = _Params.webBrowser1.Document.GetElementById("lblPaidBy");
                element.InnerHtml = " (" + _mdb.Translate("By", _Token.eLang) + " " + _mdb.Translate("Invoices", _Token.eLang) + ")";

                // Paid amount plus opening invoice credits, shown with the country currency
                // symbol.
                decimal cTemp = cRoomsPaid + _Params.cOpeninCredits_Invoices;

                element = _Params.webBrowser1.Document.GetElementById("tbResBalance");
                element.InnerHtml = cTemp.ToString("N2") + _Token.sCurrencySymbol;

                // Part 2 of the same query text returns the order's invoice statuses.
                sSQL = aryParts[2];
                sSQL = sSQL.Replace("@iItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());

                DataSet OrderStatus = _mdb.ds(sSQL);

                bool isbUnPaid = false;
                // The loop stops at the first row whose status is iNONE, leaving isbUnPaid true.
                // With no such row, or no data set, it stays false.
                for (int iRow = 0; OrderStatus != null && iRow < OrderStatus.Tables[0].Rows.Count &&
                    !(isbUnPaid = Convert.ToInt32(OrderStatus.Tables[0].Rows[iRow]["iStatus"]) == (int)EZCommon.eInvoiceStatus.iNONE); iRow++)
                {
                }

                // Marks the paid cell in orange when any invoice of the order has status iNONE.
                if (isbUnPaid)
                {
                    element.SetAttribute("value", cRoomsPaid.ToString("N2") + " - לא נפרע");
                    element.Style += ";color:#FF7900";
                }

                if (iReservationsLineId > 0 || (lstReservationLines != null && lstReservationLines.Count > 0))
                {
                    element = _Params.webBrowser1.Document.GetElementById("tbResBalance;2");
                    element.InnerHtml = cRoomsPaidRes.ToString("N2");
                }

                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "thBalance" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdBalance" });

                if (iReservationsLineId > 0 || lstReservationLines.Count > 0)
                {
                    _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdBalance;2" });
                }

                // A reservation in a foreign currency gets a balance recomputed from invoices
                // converted into that currency.
                if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                {
                    // This first balance is returned unless the converted recalculation below
                    // replaces it.
                    cBalance = cRetVal = cResBalance - cCommissionTotal - cRoomsPaid - _Params.cOpeninCredits_Invoices;
                    bool bDiffCurrency = false;

                    // The filter is reset because the per-line filter may still be set on the
                    // view.
                    dvRoomsPaid.RowFilter = "bCoupon = 0";
                    decimal cDiffAmount = 0;
                    for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                    {
                        decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                        short iCurrency = Convert.ToInt16(dvRoomsPaid[iDvRP]["iCurrency"]);
                        decimal cExchangeRate = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cExchangeRate"]);
                        // A country-currency row stored at rate 1 borrows the reservation's rate,
                        // so that it can be converted.
                        if (iCurrency == _Token.iCountryCurrency && cExchangeRate == 1)
                        {
                            cExchangeRate = ((EZBrain.BCReservation)_Params.m_Reservation).cExchangeRate;
                        }

                        // A row in a third currency, neither the reservation's nor the country's,
                        // stops the converted display below.
                        if (iCurrency != ((EZBrain.BCReservation)_Params.m_Reservation).iCurrency && iCurrency != _Token.iCountryCurrency)
                            bDiffCurrency = true;

                        if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                        {
                            // Converts the invoice into reservation currency. For example, 370 at
                            // rate 3.7 adds 100.
                            cDiffAmount += cInvAmount / cExchangeRate;
                        }
                        else
                        {
                            cDiffAmount += cInvAmount;
                        }
                    }
                    // Only when every row is in the reservation or country currency and something
                    // was paid are the paid and balance cells rewritten in both currencies.
                    if (!bDiffCurrency && cDiffAmount != 0)
                    {
                        string strInnerHTML = "";
                        //ניצול יתרת זיכוי
                        cBalance = cRoomsPaid - _Params.cOpeninCredits_Invoices;
                        strInnerHTML += cDiffAmount.ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                        strInnerHTML += "<br />";
                        strInnerHTML += cBalance.ToString("N2") + _Token.sCurrencySymbol;
                        element = _Params.webBrowser1.Document.GetElementById("tbResBalance");
                        element.InnerHtml = strInnerHTML;

                        strInnerHTML = "";
                        // The balance in reservation currency, which also becomes the return
                        // value. For example, 500 − 100 = 400, shown as 1480 in country currency
                        // at rate 3.7.
                        cBalance = cRetVal = cResBalance - cDiffAmount;
                        strInnerHTML += (cBalance).ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                        strInnerHTML += "<br />";
                        try
                        {
                            // A failed rate lookup leaves just the reservation-currency line.
                            strInnerHTML += (((cBalance) * _Params.lstExchangeRates.GetExchangeRate(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency))).ToString("N2") + _Token.sCurrencySymbol;
                        }
                        catch
                        {
                        }
                        element = _Params.webBrowser1.Document.GetElementById("tdBalance");
                        element.InnerHtml = strInnerHTML;
                    }

                    // The same conversion is repeated for the selected line or lines. It filters
                    // to those rows and compares them with the per-line total.
                    if (iReservationsLineId > 0 || lstReservationLines.Count > 0)
                    {
                        bDiffCurrency = false;
                        decimal cDiffAmountRes = 0;
                        if (iReservationsLineId > 0)
                        {
                            dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId = " + iReservationsLineId.ToString();
                        }
                        else if (lstReservationLines.Count > 0)
                        {
                            dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId in (" + lstReservationLines.ToString().Replace("~", ",") + ")";
                        }
                        for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                        {
                            decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                            short iCurrency = Convert.ToInt16(dvRoomsPaid[iDvRP]["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cExchangeRate"]);
                            if (iCurrency == _Token.iCountryCurrency && cExchangeRate == 1)
                            {
                                cExchangeRate = ((EZBrain.BCReservation)_Params.m_Reservation).cExchangeRate;
                            }
                            if (iCurrency != ((EZBrain.BCReservation)_Params.m_Reservation).iCurrency && iCurrency != _Token.iCountryCurrency)
                                bDiffCurrency = true;
                            if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                            {
                                cDiffAmountRes += cInvAmount / cExchangeRate;
                            }
                            else
                            {
                                cDiffAmountRes += cInvAmount;
                            }
                        }
                        if (!bDiffCurrency && cDiffAmountRes != 0)
                        {
                            string strInnerHTML = "";
                            strInnerHTML += cDiffAmountRes.ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                            strInnerHTML += "<br />";
                            strInnerHTML += cRoomsPaidRes.ToString("N2") + _Token.sCurrencySymbol;
                            element = _Params.webBrowser1.Document.GetElementById("tbResBalance;2");
                            element.InnerHtml = strInnerHTML;

                            strInnerHTML = "";
                            // The per-line balance only affects the display; the value returned is
                            // unchanged by it.
                            cBalance = cResTotalAfterCommision - cDiffAmountRes;
                            strInnerHTML += (cResTotalAfterCommision - cDiffAmountRes).ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                            strInnerHTML += "<br />";
                            try
                            {
                                strInnerHTML += (((cResTotalAfterCommision - cDiffAmountRes) * _Params.lstExchangeRates.GetExchangeRate(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency))).ToString("N2") + _Token.sCurrencySymbol;
                            }
                            catch
                            {
                            }
                            element = _Params.webBrowser1.Document.GetElementById("tdBalance;2");
                            element.InnerHtml = strInnerHTML;
                        }
                    }
                }
                else
                {
                    // Same-currency balance: total − commission − paid − opening credits. For
                    // example, 1000 − 100 − 600 − 50 = 250.
                    cBalance = cRetVal = cResBalance - cCommissionTotal - cRoomsPaid - _Params.cOpeninCredits_Invoices;

                    element = _Params.webBrowser1.Document.GetElementById("tdBalance");
                    element.InnerHtml = cRetVal.ToString("N2") + _Token.sCurrencySymbol;

                    if (iReservationsLineId > 0 || lstReservationLines.Count > 0)
                    {
                        string strInnerHTML = "";
                        element = _Params.webBrowser1.Document.GetElementById("tbResBalance;2");
                        strInnerHTML = cRoomsPaidRes.ToString("N2") + _Token.sCurrencySymbol;
                        element.InnerHtml = strInnerHTML;

                        element = _Params.webBrowser1.Document.GetElementById("tdBalance;2");
                        // The per-line balance is the per-line total minus the raw paid amount for
                        // those lines.
                        strInnerHTML = (cResTotalAfterCommision - cRoomsPaidRes).ToString("N2") + _Token.sCurrencySymbol;
                        element.InnerHtml = strInnerHTML;
                    }
                }
            }
            else
            {

                element = _Params.webBrowser1.Document.GetElementById("lblPaidBy");
                element.InnerHtml = " (" + _mdb.Translate("By", _Token.eLang) + " " + _mdb.Translate("Reciepts", _Token.eLang) + ")";

                // Part 11 of the named query gives the amount paid by receipts as a single value.
                // If it fails, cRoomsPaid stays 0.
                string sSQL = _mdb.SQLQuery("ResLines_Paid");
                string[] aryParts = sSQL.Split('~');
                sSQL = aryParts[11];
                sSQL = sSQL.Replace("@iItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());

                try
                {
                    cRoomsPaid = EZMisc.CMisc.ToDecimal(_mdb.ExecuteScaler(sSQL));
                }
                catch
                {
                }

                // Part 6 of the invoice query adds its rows on top of the receipts amount.
                // Coupon-paying rows are excluded the same way as in the invoice branch.
                sSQL = _mdb.SQLQuery("RptOrderInvoices");
                aryParts = sSQL.Split('~');
                sSQL = aryParts[6];
                sSQL = sSQL.Replace("@iInvoiceItemId", _Token.GetItem(OrderKey.iItemId).iInvoiceItemId.ToString());
                sSQL = sSQL.Replace("@iResItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());

                DataView dvRoomsPaid = _mdb.ds(sSQL).Tables[0].DefaultView;

                MarkTheCouponLines(OrderKey, ref dvRoomsPaid);
                dvRoomsPaid.RowFilter = "bCoupon = 0";

                for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                {
                    decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                    try
                    {

                        // The VAT-basis adjustment here has no exception for rates of 0 or 100.
                        if (((EZBrain.BCReservation)_Params.m_Reservation).bPriceWithNoVat != Convert.ToBoolean(dvRoomsPaid[iDvRP]["bPriceWithNoVat"]))
                        {
                            if (Convert.ToBoolean(dvRoomsPaid[iDvRP]["bPriceWithNoVat"]))
                            {
                                decimal cVatInv = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cVat"]);
                                cInvAmount *= (1 + cVatInv / Convert.ToDecimal(100));
                            }
                            else
                            {
                                decimal cVatInv = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cVat"]);
                                cInvAmount /= (1 + cVatInv / Convert.ToDecimal(100));
                            }
                        }
                    }
                    catch
                    {
                    }

                    cRoomsPaid += cInvAmount;
                }

                // Sums the raw amounts for the selected line or lines.
                if (iReservationsLineId > 0)
                {
                    dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId = " + iReservationsLineId.ToString();
                    for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                    {
                        decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                        cRoomsPaidRes += cInvAmount;
                    }
                }
                else if (lstReservationLines.Count > 0)
                {
                    dvRoomsPaid.RowFilter = "bCoupon = 0 and iReservationsLineId in (" + lstReservationLines.ToString().Replace("~", ",") + ")";
                    for (int iDvRP = 0; iDvRP < dvRoomsPaid.Count; iDvRP++)
                    {
                        decimal cInvAmount = Convert.ToDecimal(dvRoomsPaid[iDvRP]["cInvoices"]);
                        cRoomsPaidRes += cInvAmount;
                    }
                }

                element = _Params.webBrowser1.Document.GetElementById("tbResBalance");
                // Paid amount plus opening receipt credits, in country currency.
                decimal cTemp = cRoomsPaid + _Params.cOpeninCredits_Receipts;
                decimal defExchangeRate = 1;
                // The divisor used for the balance is the reservation's rate. A rate of 0 is
                // treated as 1, and a rate still at 1 is looked up in lstExchangeRates.
                if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                {
                    defExchangeRate = ((EZBrain.BCReservation)_Params.m_Reservation).cExchangeRate;
                    if (defExchangeRate == 0)
                        defExchangeRate = 1;
                    if (defExchangeRate == 1)
                    {
                        defExchangeRate = _Params.lstExchangeRates.GetExchangeRate(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                    }
                }
                // The paid amount in reservation currency. For example, 740 at rate 3.7 gives 200.
                decimal cTempHistU = cTemp / defExchangeRate;
                string strInnerHTML1 = "";
                strInnerHTML1 = (cRoomsPaid + _Params.cOpeninCredits_Receipts).ToString("N2") + _Token.sCurrencySymbol;
                if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                {
                    strInnerHTML1 += "<br />";
                    try
                    {
                        // The second line divides by the looked-up rate, not by defExchangeRate.
                        strInnerHTML1 += ((cRoomsPaid + _Params.cOpeninCredits_Receipts) / _Params.lstExchangeRates.GetExchangeRate(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency)).ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                    }
                    catch
                    {
                    }
                }
                element.InnerHtml = strInnerHTML1;

                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "thBalance" });
                _Params.webBrowser1.Document.InvokeScript("Show", new[] { "tdBalance" });

                strInnerHTML1 = "";
                // The balance shown is the reservation total minus the paid amount converted. For
                // example, 500 − 200 = 300.
                cBalance = cRetVal = cResBalance - cTempHistU;
                strInnerHTML1 += (cBalance).ToString("N2") + _Token.GetCurrencySymbol(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency);
                if (((EZBrain.BCReservation)_Params.m_Reservation).iCurrency != _Token.iCountryCurrency)
                {
                    strInnerHTML1 += "<br />";
                    try
                    {
                        strInnerHTML1 += (((cBalance) * _Params.lstExchangeRates.GetExchangeRate(((EZBrain.BCReservation)_Params.m_Reservation).iCurrency))).ToString("N2") + _Token.sCurrencySymbol;
                    }
                    catch
                    {
                    }
                }
                element = _Params.webBrowser1.Document.GetElementById("tdBalance");
                element.InnerHtml = strInnerHTML1;
                // The receipts branch returns -999 after displaying its balance.
                cBalance = cRetVal = new decimal(-999);
            }

            return cRetVal;
        }

        /// <summary>
        /// Flags rows of the paid-invoice view whose invoice line settles a coupon, setting their
        /// bCoupon to 1 so that the caller's "bCoupon = 0" filter drops them. The view must have
        /// iLineId and bCoupon columns. Only the first row matching each invoice line id is
        /// flagged. It leaves a single-line RowFilter behind, which the caller replaces.
        /// </summary>
        private void MarkTheCouponLines(COrderKey OrderKey, ref DataView dvRoomsPaid)
        {
            String sSQL;

            //Mark the coupon lines
            DataSet dsCouponLines = null;
            // Active coupon reservation lines of this order: line type 0, status 1, coupon flag
            // set.
            sSQL = String.Format("select R.iLineId from Reservations as R where R.iItemId = {0} and R.iOrderId = {1} and R.iLineType = 0 and R.iLineStatus = 1 and R.bCoupon = 1",
                OrderKey.iItemId, OrderKey.iOrderId
                );
            dsCouponLines = _mdb.ds(sSQL);
            for (int iCouponLine = 0; dsCouponLines != null && iCouponLine < dsCouponLines.Tables[0].Rows.Count; iCouponLine++)
            {
                int iLineId = Convert.ToInt32(dsCouponLines.Tables[0].Rows[iCouponLine]["iLineId"]);
                // get invoice lines that pay this coupon
                sSQL = @"SELECT distinct IL.iLineId " +
    @"FROM " +
    @"InvoiceHeader as IH" +
    @"	inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey";
                // Invoice lines with attribution 3 and reference type 1 that point at this
                // reservation line. The header may belong to the order, or have order 0 with a
                // line based on document type 100 for this order.
                sSQL +=
    @" WHERE ((IH.iResItemId = @iResItemId AND IH.iOrderId = @iOrderId" +
    @")" +
    @"	OR" + // רשימת חיובים מחשבון חשמל שיש להם הזמנה באיוונט
    @"(" +
    @"		IL.iResItemId = @iResItemId and IH.iOrderId = 0 AND IL.iBaseDocType = 100 AND IL.iBaseDocId = @iOrderId" +
    @")" +
    @" ) AND IH.iAttribution = 3 AND IL.iRefType = 1 and iRefId = @iRLineId";

                // The ids are numbers written straight into the SQL text.
                sSQL = sSQL.Replace("@iResItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());
                sSQL = sSQL.Replace("@iRLineId", iLineId.ToString());

                DataSet dsPaidByInvLine = _mdb.ds(sSQL);

                for (int iInvLine = 0; dsPaidByInvLine != null && dsPaidByInvLine.Tables.Count > 0 && iInvLine < dsPaidByInvLine.Tables[0].Rows.Count; iInvLine++)
                {
                    int iInvLineId = 0;
                    try
                    {
                        // An unreadable id leaves 0, so the filter below looks for iLineId 0.
                        iInvLineId = Convert.ToInt32(dsPaidByInvLine.Tables[0].Rows[iInvLine]["iLineId"]);
                    }
                    catch
                    {
                    }

                    dvRoomsPaid.RowFilter = "iLineId = " + iInvLineId.ToString();
                    if (dvRoomsPaid.Count > 0)
                    {
                        // The edit goes through the DataRowView to the underlying row, so the
                        // caller's later filters see it.
                        dvRoomsPaid[0]["bCoupon"] = 1;
                    }
                }
            }

            // The same pass is made for coupon adds of the order.
            sSQL = String.Format("select iLineId from Adds as A where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1 and bCoupon = 1",
                OrderKey.iItemId, OrderKey.iOrderId
                );
            dsCouponLines = _mdb.ds(sSQL);
            for (int iCouponLine = 0; dsCouponLines != null && iCouponLine < dsCouponLines.Tables[0].Rows.Count; iCouponLine++)
            {
                int iLineId = Convert.ToInt32(dsCouponLines.Tables[0].Rows[iCouponLine]["iLineId"]);
                // get invoice lines that pay this coupon
                sSQL =
    @"SELECT distinct IL.iItemId,	IL.iLineId " +
    @"FROM " +
    @"InvoiceHeader as IH" +
    @"	inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey";
                // Adds use reference type 2 in place of 1; the rest of the match is the same.
                sSQL += @" WHERE ((IH.iResItemId = @iResItemId AND IH.iOrderId = @iOrderId" +
                @")" +
                @"	OR" + // רשימת חיובים מחשבון חשמל שיש להם הזמנה באיוונט
                @"(" +
                @"		IL.iResItemId = @iResItemId and IH.iOrderId = 0 AND IL.iBaseDocType = 100 AND IL.iBaseDocId = @iOrderId" +
                @")" +
                ") AND IH.iAttribution = 3 AND IL.iRefType = 2 and iRefId = @iRLineId";
                sSQL = sSQL.Replace("@iResItemId", OrderKey.iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", OrderKey.iOrderId.ToString());
                sSQL = sSQL.Replace("@iRLineId", iLineId.ToString());

                DataSet dsPaidByInvLine = _mdb.ds(sSQL);

                for (int iInvLine = 0; dsPaidByInvLine != null && iInvLine < dsPaidByInvLine.Tables[0].Rows.Count; iInvLine++)
                {
                    int iInvLineId = Convert.ToInt32(dsPaidByInvLine.Tables[0].Rows[iInvLine]["iLineId"]);
                    dvRoomsPaid.RowFilter = "iLineId = " + iInvLineId.ToString();
                    if (dvRoomsPaid.Count > 0)
                    {
                        dvRoomsPaid[0]["bCoupon"] = 1;
                    }
                }
            }
        }
    }
}
