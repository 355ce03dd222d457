/*
 * Fills the invoice form's GUI lines from reservation data. The fills come in three kinds:
 * converting reservation line records to CInvoiceLine, rescaling the active lines so they sum to a
 * balance, and appending one VAT or deposit line built from the reservation in _Params. Each
 * appended row follows the same order: advance iLineCounter, call LoadNewLine, read the row back
 * from FrmGui.Lines by the counter, then fill it. The item dropdown for that row in webBrowser1 is
 * also locked to the row's key. The three bool loaders catch every exception and report it as
 * false, leaving any rows or page changes already made in place.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EZBrain;
using EZBrain.Invoice;
using EZCommon;
using EZdb;
using GarveZo.MyClasses;
using EZMisc;
using EzModel.Data.Types;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        // Methods
        private List<CInvoiceLine> LConvert(List<CInvoiceLines_Plus> ToCopy)
        {
            // The result keeps the input order, one converted line per element; an empty input
            // gives an empty list.
            List<CInvoiceLine> list = new List<CInvoiceLine>();
            foreach (CInvoiceLines_Plus nnnPlus in ToCopy)
            {
                list.Add(this.LConvert(nnnPlus));
            }
            return list;
        }

        /// <summary>
        /// Copies field by field, with two changes: bInclude is always set to true, and the source
        /// cAmount becomes cPrice. The integer codes are cast straight to the enum types, so a code
        /// with no named member passes through as its number.
        /// </summary>
        private CInvoiceLine LConvert(CInvoiceLines_Plus ToCopy)
        {
            CInvoiceLine line1 = new CInvoiceLine
            {
                bInclude = true,
                bIsReservationLine = ToCopy.bIsReservationLine,
                bLineNoVat = ToCopy.bLineNoVat,
                bMonthlyPayment = ToCopy.bMonthlyPayment,
                cDiscount = ToCopy.cDiscount,
                cExchangeRate = ToCopy.cExchangeRate,
                cPrice = ToCopy.cAmount,
                cResDiscount = ToCopy.cResDiscount,
                cUnitPrice = ToCopy.cUnitPrice,
                cVat = ToCopy.cVat,
                eRefType = (eRefType_t)ToCopy.iRefType,
                eTaxBaseDocType = (eTaxBaseDocType_t)ToCopy.iBaseDocType,
                eTaxDealType = (eTaxDealType_t)ToCopy.iTaxDealType,
                iBaseDocId = ToCopy.iBaseDocId,
                iCurrency = ToCopy.iCurrency,
                iItemInternalKey = ToCopy.iItemInternalKey,
                iLineId = ToCopy.iLineId,
                iPaymentIndex = ToCopy.iPaymentIndex,
                iPriceLevel = ToCopy.iPriceLevel,
                iQty = ToCopy.iQty,
                iRefId = ToCopy.iRefId,
                iRefId2 = ToCopy.iRefId2,
                iRefRoomId = ToCopy.iRefRoomId,
                iResItemId = ToCopy.iResItemId,
                sDesc = ToCopy.sDesc           
            };
            return line1;
        }

        /// <summary>
        /// Rescales every active positive line so the lines together equal cBalance in iCurrency.
        /// Only two cases are told apart: a line already in iCurrency, and any other line. Every
        /// other line uses the same cExchangeRate, whatever its own currency is.
        /// </summary>
        private void LoadByBalance(decimal cBalance, short iCurrency,
            decimal cExchangeRate)
        {
            // Kept in iCurrency units, because foreign prices are divided by cExchangeRate before
            // they are added.
            decimal cActiveTotal = decimal.Zero;
            foreach (CGui_InvLine line in this.FrmGui.Lines.lst.Values)
            {
                // Lines that are zero, negative or inactive are switched off here, so the second
                // pass only touches lines that made up cActiveTotal. Any active line therefore
                // means cActiveTotal > 0.
                if ((line.cPrice > decimal.Zero) && line.bActive)
                {
                    cActiveTotal = cActiveTotal + (line.cPrice /
                                 ((line.iCurrency == iCurrency)
                                     ? decimal.One
                                     : cExchangeRate));
                }
                else
                {
                    line.bActive = false;
                }
            }
            foreach (CGui_InvLine line2 in this.FrmGui.Lines.lst.Values)
            {
                if (line2.bActive)
                {
                    if (line2.iCurrency == iCurrency)
                    {
                        // For example, with lines of 100 and 300 and a cBalance of 200,
                        // cActiveTotal is 400, so the lines become 50 and 150.
                        line2.cPrice = (line2.cPrice/cActiveTotal)*cBalance;
                    }
                    else
                    {
                        // A foreign line is converted into iCurrency, scaled, then converted back.
                        // For example, 360 at a rate of 3.6 counts as 100 toward cActiveTotal.
                        line2.cPrice = (((line2.cPrice/cExchangeRate)/cActiveTotal)*
                                         cBalance)*cExchangeRate;
                    }
                    // Runs only after cPrice has its new value, so cUnitPrice takes whatever
                    // cCalaculatedUnitPrice gives for the rescaled line.
                    line2.cUnitPrice = line2.cCalaculatedUnitPrice;
                }
            }
            // Runs the form's blur handling for the element id tbcPrice;0 once, after every line
            // has been changed rather than once per line.
            this.OnBlur("tbcPrice;0", "");
        }

        /// <summary>
        /// Checks and disables the bVat100 box, runs its click handler, then appends one VAT line
        /// priced at the VAT on the reservation's sub items and adds. If bVat100 is missing from
        /// the page, the SetAttribute call throws and the method returns false before any line is
        /// added.
        /// </summary>
        private bool Load_Inv100Vat(COrderKey OrderKey)
        {
            bool bRes = true;
            try
            {
                HtmlElement element = this.webBrowser1.Document.GetElementById("bVat100");
                element.SetAttribute("checked", "checked");
                element.SetAttribute("disabled", "disabled");
                // The same handler a user click would reach runs here, before the VAT line exists.
                this.bt_Click(element.Id);
                short iCurrency = 0;
                int iExtraId = 0;
                eRefType_t AddType = 0;
                decimal cPrice = decimal.Zero;
                // The line takes the reservation currency as is; no rate is applied to any price.
                iCurrency = this._Params.m_Reservation.iCurrency;
                // Every non-coupon sub item's VAT is added; the first one supplies iExtraId.
                for (int i = 0;
                    (i < this._Params.m_Reservation.lstSubItems.Count); i++)
                {
                    CSubItem item = this._Params.m_Reservation.lstSubItems[i];
                    if (!item.bCoupon)
                    {
                        if (iExtraId == 0)
                        {
                            iExtraId = item.iSubItemId;
                            AddType = eRefType_t.DayExtra;
                        }
                        // The VAT is charged on the price less cMidaliaCommission. For example,
                        // (200 − 50) × 17/100 gives 25.5.
                        cPrice = cPrice +
                                 ((item.cPrice - item.cMidaliaCommission)*
                                  (this._Params.cVat/100m));
                    }
                }
                // Unlike sub items, adds have no coupon filter, so the VAT of every add is
                // counted. The first add supplies iExtraId only when no non-coupon sub item set
                // it, and a sub item whose id is 0 leaves it open.
                for (int j = 0; j < this._Params.m_Reservation.lstAdds.Count; j++)
                {
                    CAdd add = this._Params.m_Reservation.lstAdds[j];
                    if (iExtraId == 0)
                    {
                        iExtraId = add.iExtraId;
                        AddType = eRefType_t.Add;
                    }
                    cPrice = cPrice +
                             ((add.cPrice - add.cMidaliaCommission)*
                              (this._Params.cVat/100m));
                }
                // The counter is advanced first. LoadNewLine receives one more than the new
                // counter, while the row filled is the one keyed by the counter itself. For
                // example, a counter of 3 becomes 4, LoadNewLine(5) is called and Lines[4] is
                // filled.
                int iNewLine =++this.iLineCounter;
                this.LoadNewLine(iNewLine + 1);
                CGui_InvLine line = this.FrmGui.Lines[this.iLineCounter];
                line.bActive = true;
                line.sDesc = this._Token.Dictionary.Translate("VAT",
                    this._eClientLang);
                line.cPrice = cPrice;
                line.iQty = 1;
                // The key is item id, AddType as a number, then extra id, joined by "~". For item
                // 12 and extra 7 it gives "12~N~7", where N is the number of AddType. With no sub
                // items or adds, AddType and iExtraId stay 0, so the key is "12~0~0".
                string sItemInternalKey = string.Concat(OrderKey.iItemId.ToString(),
                    "~", ((int) AddType).ToString(), "~", iExtraId.ToString());
                line.sItemInternalKey = sItemInternalKey;
                element =
                    this.webBrowser1.Document.GetElementById("ddliItemInternalKey;" +
                                                             this.iLineCounter.ToString());
                if (element != null)
                {
                    // true.ToString() is "True", so only a dropdown still flagged for filling gets
                    // options. Each item in _aItemsList whose sBarcode equals the key is added
                    // through the page's AddOption script.
                    if (element.GetAttribute("NeedFill") ==
                        true.ToString())
                    {
                        for (int k = 0; k < this._aItemsList.Count; k++)
                        {
                            if (((CSimpleItem)this._aItemsList[k]).sBarcode == sItemInternalKey)
                            {
                                this.webBrowser1.Document.InvokeScript("AddOption", new[]
                                {
                                    element.Id.ToString(),
                                    ((CSimpleItem) this._aItemsList[k]).sDesc,
                                    ((CSimpleItem) this._aItemsList[k]).sBarcode
                                });
                            }
                        }
                    }
                    element.SetAttribute("value", sItemInternalKey);
                    element.SetAttribute("disabled", "disabled");
                    // Clearing the flag keeps a later fill of this same element from adding the
                    // option again.
                    element.SetAttribute("NeedFill", false.ToString());
                }
                line.sItemInternalKey = sItemInternalKey;
                line.iCurrency = iCurrency;
                line.bNoVat = this._Client.bNoVat;
                line.iResItemId = OrderKey.iItemId;
                line.eTaxBaseDocType = eTaxBaseDocType_t.Order;
                line.iBaseDocId = OrderKey.iOrderId;
                line.eTaxDealType = eTaxDealType_t.Commission;
                line.iRefId = 0;
                // This holds only the numeric extra id, while sItemInternalKey carries the full
                // composite key.
                line.iItemInternalKey = iExtraId;
                line.eInvLineType = eInvLineType_t.None;
                return bRes;
            }
            catch
            {
                // Nothing is undone: the counter increase, the new row and any page changes made
                // before the failure remain.
                bRes = false;
                return bRes;
            }
        }

        /// <summary>
        /// Appends one deposit line. Its price is the reservation's cCommission or, when that is
        /// zero, a percentage of the reservation price taken from the cDownPaymentOnOrder
        /// parameter.
        /// </summary>
        private bool Load_DownPaymentOnly(COrderKey OrderKey)
        {
            bool bRes = true;
            try
            {
                HtmlElement element;
                short iCurrency = 0;
                int iExtraId = 0;
                eRefType_t AddType = 0;
                decimal cPrice = this._Params.m_Reservation.cCommission;
                if (cPrice == decimal.Zero)
                {
                    try
                    {
                        // Any failure to read or convert the parameter is swallowed, so cPrice
                        // stays zero and a zero deposit line is still added. For example, a price
                        // of 1000 with a parameter of 10 gives 100.
                        decimal d =
                            Convert.ToDecimal(
                                this._mdb.GetParam(this._Params.m_Reservation.iItemId,
                                    "cDownPaymentOnOrder"));
                        cPrice =
                            (this._Params.m_Reservation.cPrice*d)/100m;
                    }
                    catch
                    {
                    }
                }
                iCurrency = this._Params.m_Reservation.iCurrency;
                // The loop stops at the first id found. Sub items are only chosen when
                // _iReservationsLineId is 0; otherwise this loop sets nothing and the adds decide.
                for (int i = 0;
                    (iExtraId == 0) &&
                    (i < this._Params.m_Reservation.lstSubItems.Count); i++)
                {
                    CSubItem item = this._Params.m_Reservation.lstSubItems[i];
                    if (!item.bCoupon)
                    {
                        if ((this._iReservationsLineId == 0) &&
                            (iExtraId == 0))
                        {
                            iExtraId = item.iSubItemId;
                            AddType = eRefType_t.DayExtra;
                        }
                    }
                }
                // Runs only when no sub item supplied an id, and then takes the first add.
                for (int j = 0; (iExtraId == 0) && (j < this._Params.m_Reservation.lstAdds.Count); j++)
                {
                    CAdd add = this._Params.m_Reservation.lstAdds[j];
                    if (iExtraId == 0)
                    {
                        iExtraId = add.iExtraId;
                        AddType = eRefType_t.Add;
                    }
                }
                int iNewLine =++this.iLineCounter;
                this.LoadNewLine(iNewLine + 1);
                CGui_InvLine line = this.FrmGui.Lines[this.iLineCounter];
                line.bActive = true;
                line.sDesc = this._Token.Dictionary.Translate("deposit",
                    this._eClientLang);
                line.cPrice = cPrice;
                line.iQty = 1;
                string sItemInternalKey = OrderKey.iItemId.ToString() + "~" +
                                           ((int) AddType).ToString() + "~" +
                                           iExtraId.ToString();
                line.sItemInternalKey = sItemInternalKey;
                element =
                    this.webBrowser1.Document.GetElementById("ddliItemInternalKey;" +
                                                             this.iLineCounter.ToString());
                if (element != null)
                {
                    if (element.GetAttribute("NeedFill") ==
                        true.ToString())
                    {
                        for (int k = 0; k < this._aItemsList.Count; k++)
                        {
                            if (((CSimpleItem)this._aItemsList[k]).sBarcode == sItemInternalKey)
                            {
                                this.webBrowser1.Document.InvokeScript("AddOption", new[]
                                {
                                    element.Id.ToString(),
                                    ((CSimpleItem) this._aItemsList[k]).sDesc,
                                    ((CSimpleItem) this._aItemsList[k]).sBarcode
                                });
                            }
                        }
                    }
                    element.SetAttribute("value", sItemInternalKey);
                    element.SetAttribute("disabled", "disabled");
                    element.SetAttribute("NeedFill", false.ToString());
                }
                line.sItemInternalKey = sItemInternalKey;
                line.iCurrency = iCurrency;
                line.bNoVat = this._Client.bNoVat;
                line.iResItemId = OrderKey.iItemId;
                line.eTaxBaseDocType = eTaxBaseDocType_t.Order;
                line.iBaseDocId = OrderKey.iOrderId;
                line.eTaxDealType = eTaxDealType_t.Commission;
                line.iRefId = 0;
                line.iItemInternalKey = iExtraId;
                // Marks the row as a deposit; the VAT line uses None here.
                line.eInvLineType = eInvLineType_t.Deposit;
            }
            catch (Exception)
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Adds one GUI row per CInvoiceLine, in list order, each filled by LoadLineGui. The first
        /// failure stops the loop and gives false, while rows added before it stay on the form.
        /// </summary>
        private bool LoadInvoiceLines_ByRes_2(List<CInvoiceLine> Lines)
        {
            bool bRes = true;
            try
            {
                foreach (CInvoiceLine line in Lines)
                {
                    int iNewLine = ++this.iLineCounter;
                    this.LoadNewLine(iNewLine + 1);
                    this.LoadLineGui(this.iLineCounter, line);
                }
            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
