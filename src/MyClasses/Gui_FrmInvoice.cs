/*
 * Presents an invoice's line rows, which live as HTML elements in the form's WebBrowser document,
 * as typed objects. CGui_FrmInvoice passes its form to CGui_InvLines, which creates and caches one
 * CGui_InvLine per row index on first access, provided the row's checkbox exists. Each
 * CGui_InvLine property reads or writes an attribute of an element whose id is a field prefix plus
 * ";" and the row index, converting text to numbers and falling back to a default when conversion
 * fails. Price, unit price and discount keep an unrounded copy of the last value written, and
 * several setters end in LineChanged, which recomputes which of the row's inputs are disabled.
 */
namespace GarveZo.MyClasses
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EZCommon;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Entry point for the form: it takes the browser from the form once and exposes the line
    /// collection through Lines.
    /// </summary>
    public class CGui_FrmInvoice
    {
        frmInvoice _frmInvoice;
        WebBrowser _webBrowser;
        public CGui_InvLines Lines;

        public CGui_FrmInvoice(frmInvoice a_frmInvoice)
        {
            _frmInvoice = a_frmInvoice;
            _webBrowser = a_frmInvoice._webBrowser;
            Lines = new CGui_InvLines(_frmInvoice);
        }


    }

    /// <summary>
    /// Lazily built cache of line wrappers keyed by row index; rows are found only through the
    /// indexer, so entries exist only for indexes that have been read or assigned.
    /// </summary>
    public class CGui_InvLines
    {
        frmInvoice _frmInvoice;
        WebBrowser _webBrowser;
        /// <summary>
        /// Holds only wrappers created or assigned through the indexer.
        /// </summary>
        public Dictionary<int, CGui_InvLine> lst = new Dictionary<int, CGui_InvLine>();
        public CGui_InvLines(frmInvoice a_frmInvoice)
        {
            _frmInvoice = a_frmInvoice;
            _webBrowser = _frmInvoice._webBrowser;
        }
        /// <summary>
        /// A row counts as present when its checkbox exists, e.g. id "chkYesno;3" for index 3. A
        /// missing row yields null and nothing is cached, so a later read retries the lookup. Once
        /// cached, the wrapper is returned without checking the document again.
        /// </summary>
        public CGui_InvLine this[int iIndex]
        {
            get
            {
                String elementId = "chkYesno;";
                if (!lst.ContainsKey(iIndex))
                {
                    HtmlElement element = _webBrowser.Document.GetElementById(elementId + iIndex.ToString());
                    if (element != null)
                    {
                        CGui_InvLine o = new CGui_InvLine(_frmInvoice, iIndex);
                        lst.Add(iIndex, o);
                    }
                    else
                    {
                        return null;
                    }
                }
                return lst[iIndex];
            }
            // Assignment adds or replaces without consulting the document, so any wrapper, or
            // null, can be stored under any key.
            set
            {
                if (lst.ContainsKey(iIndex))
                {
                    lst[iIndex] = value;
                }
                else
                {
                    lst.Add(iIndex, value);
                }
            }
        }

        /// <summary>
        /// Counts cached wrappers, not the rows in the document; rows never read through the
        /// indexer are not included.
        /// </summary>
        public int Count
        {
            get
            {
                return lst.Count;
            }
        }



    }

    /// <summary>
    /// Wraps one row. Apart from the fields below, its state lives in the document, so every read
    /// goes back to the element and reflects user edits.
    /// </summary>
    public class CGui_InvLine
    {
        private frmInvoice _frmInvoice;
        protected WebBrowser _webBrowser;
        protected int _iIndex = -1; 
        /// <summary>
        /// The originals are filled by the first setter call made while they are 0, and overwritten
        /// when bActive deactivates a priced line; they feed the restore on reactivation.
        /// </summary>
        private decimal _cPrice_Original;
        private decimal _cUnitPrice_Original;
        /// <summary>
        /// Unrounded copies of the last values written. The getters return them while the
        /// two-decimal display still matches, so precision beyond two decimals survives a round
        /// trip through the text box.
        /// </summary>
        private decimal _ccPrice;
        private decimal _ccUnitPrice;
        private decimal _ccDiscount;
        private decimal _cDiscount_Original;
        /// <summary>
        /// True only between a deactivation that zeroed the prices and the next activation.
        /// </summary>
        private bool _bZeroed;
        private int _iRefId;
        private int _iRefId2;
        /// <summary>
        /// Fallbacks for iItemInternalKey, iRefRoomId and iResItemId when the item dropdown value
        /// lacks the matching '~' part or cannot convert it.
        /// </summary>
        private int _iItemInternalKey;
        private Int16 _iRefRoomId;
        private Int16 _iResItemId;
        /// <summary>
        /// When not None, this overrides the type parsed from the dropdown value.
        /// </summary>
        private eRefType_t _eRefType;
        private eInvLineType_t _eInvLineType;
        public eTaxDealType_t eTaxDealType = eTaxDealType_t.eTaxDealType_Customer;
        /// <summary>
        /// Together with iRefId, these decide bIsFromReservation, which locks several inputs in
        /// LineChanged.
        /// </summary>
        public eTaxBaseDocType_t eTaxBaseDocType;
        public int iBaseDocId;

        public CGui_InvLine(frmInvoice a_frmInvoice, int a_iIndex)
        {
            _frmInvoice = a_frmInvoice;
            _webBrowser = _frmInvoice._webBrowser;
            _iIndex = a_iIndex;
        }

        /// <summary>
        /// Suffix shared by all element ids of this row: index 5 gives ";5", so the quantity box is
        /// "tbiQty;5".
        /// </summary>
        public string sElementIdExt
        {
            get
            {
                return ";" + _iIndex.ToString();
            }
        }

        /// <summary>
        /// The getter compares the checked attribute with true.ToString(), which is "True". A
        /// missing element or a failure reads as inactive.
        /// </summary>
        public bool bActive
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt); 
                try
                {
                    return element == null ? false : element.GetAttribute("checked") == true.ToString(); 
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                HtmlElement element = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt);
                if (element != null)
                {
                    // The checkbox is updated before the prices so that LineChanged, run by the
                    // price setters, sees the new state. A toggle that neither zeroes nor restores
                    // prices changes only the checkbox and does not run LineChanged.
                    element.SetAttribute("checked", value ? "checked" : "");
                    // Deactivating a priced line stores its price, unit price and discount, then
                    // zeroes price and unit price. The discount is left as is. Reactivating a line
                    // that deactivation zeroed restores all three; an active line keeps its own.
                    if (!value && cPrice != 0)
                    {
                        // Captured before zeroing. The price setters record an original only while
                        // it is 0, so the following writes of 0 leave these values in place.
                        _cPrice_Original = cPrice;
                        _cUnitPrice_Original = cUnitPrice;
                        _cDiscount_Original = cDiscount;
                        // The chained assignment writes cUnitPrice first, then cPrice, and each
                        // setter runs LineChanged.
                        cPrice = cUnitPrice = 0;
                        _bZeroed = true;
                    }
                    else
                    {
                        if (value && _bZeroed)
                        {
                            _bZeroed = false;
                            cUnitPrice = _cUnitPrice_Original;
                            cPrice = cPrice_Original;
                            cDiscount = _cDiscount_Original;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored as the checkbox's name attribute. Any text that is not an integer, including a
        /// name carrying the bExtra marker such as "bExtra;42", reads as 0. The setter replaces the
        /// whole attribute, so it also drops that marker.
        /// </summary>
        public int iInvoiceInternalKey
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt);
                try
                {
                    return Convert.ToInt32(element.GetAttribute("name"));
                }
                catch
                {
                    return 0;
                }
             }
            set
            {
                _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt).SetAttribute("name", value.ToString() );
            }
        }

        /// <summary>
        /// Shares the checkbox's name attribute with iInvoiceInternalKey. The getter only checks
        /// whether the text contains "bExtra", and a null attribute reads as false.
        /// </summary>
        public bool bExtra
        {
            get
            {
                string sjson = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt).GetAttribute("name");
                try
                {
                    bool b = sjson.Contains("bExtra");
                    return b;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                HtmlElement element = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt);
                string sJson = element.GetAttribute("name");
                // Null becomes empty so the marker can be prepended. Setting true on "42" gives
                // "bExtra;42", and a second true leaves it unchanged.
                if(String.IsNullOrEmpty(sJson))
                {
                    sJson = "";
                }
                if (value)
                {
                    if (sJson.IndexOf("bExtra") == -1)
                    {
                        sJson = @"bExtra;" + sJson;
                    }
                }
                else
                {
                    // Removes every "bExtra;" occurrence, so "bExtra;42" returns to "42".
                    sJson = Regex.Replace(sJson, @"bExtra;", "");
                }
                element.SetAttribute("name", sJson);
             }
        }

        public bool bIsFromReservation
        {
            get
            {
                // All three must hold: a reservation-based document, a positive base document id
                // and a positive iRefId.
                return eTaxBaseDocType == eTaxBaseDocType_t.eTaxBase_BuildFromReservation && iBaseDocId > 0 && iRefId > 0;
            }
        }

        public String sDesc
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbsDesc" + sElementIdExt);
                try
                {
                    return element.GetAttribute("value");
                }
                catch
                {
                    return "";
                }

            }
            set
            {
                _webBrowser.Document.GetElementById("tbsDesc" + sElementIdExt).SetAttribute("value", value);
                LineChanged();
            }
        }

        public decimal cPrice_Original
        {
            get
            {
                return _cPrice_Original;
            }
        }

        /// <summary>
        /// Line total from the inputs. In amount mode the discount is subtracted from quantity
        /// times unit price; in percent mode it is a percentage of that product. The reservation
        /// discount is then taken as a percentage of the net. Example: qty 2, unit 50, discount 10,
        /// reservation discount 10 gives 100-10=90, then 90-9=81, and percent mode also reaches 90
        /// and then 81.
        /// </summary>
        public decimal cCalaculatedPrice
        {
            get
            {
                decimal b = 0;

                if (_frmInvoice._Params.eLineDiscountType == eLineDiscountType_t.eLineDiscount_Amount)
                {
                    b = iQty * cUnitPrice - cDiscount - (iQty * cUnitPrice - cDiscount) * cResDiscount / 100;
                }
                else
                {
                    b = iQty * cUnitPrice - iQty * cUnitPrice * cDiscount / 100;
                    b = b - b * cResDiscount / 100;
                }
                return b;
            }
        }

        /// <summary>
        /// Inverts cCalaculatedPrice from the current cPrice. It undoes the reservation discount,
        /// then the line discount, then divides by quantity, treating 0 as 1. Example: price 81,
        /// reservation 10, qty 2: amount mode with discount 10 gives 81/0.9=90, +10=100, /2=50;
        /// percent mode with 10 gives 90/0.9=100, /2=50.
        /// </summary>
        public decimal cCalaculatedUnitPrice
        {
            get
            {
                decimal b = 0;

                if (_frmInvoice._Params.eLineDiscountType == eLineDiscountType_t.eLineDiscount_Amount)
                {
                    b = cPrice / (1 - cResDiscount / 100) + cDiscount;
                    b = b / (iQty == 0 ? 1 : iQty);
                }
                else
                {
                    b = cPrice / (1 - cResDiscount / 100);
                    b = b / (1 - cDiscount / 100);
                    b = b / (iQty == 0 ? 1 : iQty);
                }
                return b;
            }
        }

        public decimal cPrice
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbcPrice" + sElementIdExt);
                decimal c = 0;
                try
                {
                    // A missing element or unparsable text gives 0.
                    c = element == null ? 0 : Convert.ToDecimal(element.GetAttribute("value"));
                }
                catch
                {
                    c = 0;
                }
                // The setter displays two decimals, so a stored 33.3333 shows as "33.33". While
                // the box still equals the rounded cached value, the full-precision value is
                // returned; a user edit to another number returns the edited number.
                if (Math.Round(_ccPrice, 2) == c)
                {
                    c = _ccPrice;
                }
                return c;
            }
            set
            {

                // Cached before the element lookup, so the cache changes even when the row has no
                // price box.
                _ccPrice = value;

                HtmlElement element = _webBrowser.Document.GetElementById("tbcPrice" + sElementIdExt);
                if (element != null)
                {
                    element.SetAttribute("value", value.ToString("N2"));
                    // Records the first value written while the original is still 0. Later writes
                    // leave it in place until bActive recaptures it.
                    if (cPrice_Original == 0)
                    {
                        _cPrice_Original = value;
                    }
                    LineChanged();
                }
            }
        }

        /// <summary>
        /// Uses the same display and cache scheme as cPrice, with its own original that is used on
        /// reactivation.
        /// </summary>
        public decimal cUnitPrice
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbcUnitPrice" + sElementIdExt);
                decimal c = 0;
                try
                {
                    c = element == null ? 0 : Convert.ToDecimal(element.GetAttribute("value"));
                }
                catch
                {
                    c = 0;
                }
                if (Math.Round(_ccUnitPrice, 2) == c)
                {
                    c = _ccUnitPrice;
                }
                return c;
            }
            set
            {
                _ccUnitPrice = value;
                HtmlElement element = _webBrowser.Document.GetElementById("tbcUnitPrice" + sElementIdExt);
                if (element != null)
                {
                    element.SetAttribute("value", value.ToString("N2" ));
                    if (_cUnitPrice_Original == 0)
                    {
                        _cUnitPrice_Original = value;
                    }
                    LineChanged();
                }
            }
        }

        public decimal cDiscount
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbcDiscount" + sElementIdExt);
                try
                {
                    decimal c = 0;
                    try
                    {
                        if (element != null)
                        {
                            // Empty text reads as 0 rather than failing, matching the setter,
                            // which shows 0 as an empty box. Precision is restored from
                            // _ccDiscount as in cPrice.
                            c = !String.IsNullOrEmpty(element.GetAttribute("value")) ? Convert.ToDecimal(element.GetAttribute("value")) : 0;
                            if (Math.Round(_ccDiscount, 2) == c)
                            {
                                c = _ccDiscount;
                            }

                        }
                    }
                    catch
                    {
                        c = 0;
                    }
                    return c;
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbcDiscount" + sElementIdExt);
                if (element != null)
                {
                    // Unlike the price setters, the cache is updated only when the discount box
                    // exists.
                    _ccDiscount = value;
                    element.SetAttribute("value", value == 0 ? "" : value.ToString("N2"));
                    if (_cDiscount_Original == 0)
                    {
                        _cDiscount_Original = value;
                    }
                    LineChanged();
                }
            }
        }

        /// <summary>
        /// In percent mode the entered discount already is a percentage. In amount mode it is
        /// divided by quantity times unit price: 10 off 2 x 50 gives 10. A gross of zero gives 0
        /// instead of dividing by zero.
        /// </summary>
        public decimal cDiscountPercent
        {
            get
            {
                return _frmInvoice._Params.eLineDiscountType == eLineDiscountType_t.eLineDiscount_Percent ?
                    cDiscount : (iQty * cUnitPrice == 0 ? 0 : 100 * cDiscount / (iQty * cUnitPrice));
            }
        }

        /// <summary>
        /// Has no unrounded cache, so reads return at most what the box shows, and failures leave
        /// 0.
        /// </summary>
        public decimal cResDiscount
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbcResDiscount" + sElementIdExt);
                decimal c = 0;
                try
                {
                    c = element == null ? 0 : Convert.ToDecimal(element.GetAttribute("value"));
                }
                catch
                {
                }
                return c;
            }
            set
            {
                // Zero is shown as an empty box. A positive value also makes the form show the
                // reservation discount column, while 0 calls nothing on the form.
                _webBrowser.Document.GetElementById("tbcResDiscount" + sElementIdExt).SetAttribute("value", value == 0 ? "" : value.ToString("N2"));
                if (value > 0)
                {
                    _frmInvoice.ShowResDiscountColumn();
                }
                LineChanged();
            }
        }

        /// <summary>
        /// Value of the line's currency dropdown as a 16-bit number; a failure gives 0.
        /// </summary>
        public Int16 iCurrency
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("ddliLinesCurrency" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(element.GetAttribute("value"));
                }
                catch
                {
                   return 0;
                }
            }
            set
            {
                _webBrowser.Document.GetElementById("ddliLinesCurrency" + sElementIdExt).SetAttribute("value", value.ToString());
                LineChanged();
            }
        }

        /// <summary>
        /// Uses the same "True" comparison as bActive; the setter does not run LineChanged.
        /// </summary>
        public bool bNoVat
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("chkNoVat" + sElementIdExt);
                try
                {
                    return element.GetAttribute("checked") == true.ToString();
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                _webBrowser.Document.GetElementById("chkNoVat" + sElementIdExt).SetAttribute("checked", value ? "checked" : "");
            }
        }

        /// <summary>
        /// Quantity is a 16-bit value, so text outside that range or not an integer reads as 0. The
        /// setter does not run LineChanged, so the field locks are not recomputed.
        /// </summary>
        public Int16 iQty
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("tbiQty" + sElementIdExt);
                try
                {
                    return element == null ? Convert.ToInt16(0) : Convert.ToInt16(element.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
             }
            set
            {
                _webBrowser.Document.GetElementById("tbiQty" + sElementIdExt).SetAttribute("value", value.ToString());
            }
        }

        public int iRefId
        {
            get
            {
                return _iRefId;
            }
            set
            {
                _iRefId = value;
            }
        }

        public int iRefId2
        {
            get
            {
                return _iRefId2;
            }
            set
            {
                _iRefId2 = value;
            }
        }

        /// <summary>
        /// Item dropdown value, a '~'-separated composite that the next four getters split. With
        /// "5~1~300~4", iResItemId is 5, eRefType is cast from 1, iItemInternalKey is 300 and
        /// iRefRoomId is 4.
        /// </summary>
        public String sItemInternalKey
        {
            get
            {
                HtmlElement element = _webBrowser.Document.GetElementById("ddliItemInternalKey" + sElementIdExt);
                try
                {
                    return element.GetAttribute("value");
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                _webBrowser.Document.GetElementById("ddliItemInternalKey" + sElementIdExt).SetAttribute("value", value.ToString());
            }
        }

        /// <summary>
        /// Falls back to the stored value when there is no third part or it is not an integer. The
        /// setter changes only that fallback, not the dropdown.
        /// </summary>
        public int iItemInternalKey
        {
            get
            {
                string[] val = sItemInternalKey.Split(Convert.ToChar("~"));
                int retVal;
                try
                {
                    retVal = Convert.ToInt32(val[2]);
                }
                catch
                {
                    retVal = _iItemInternalKey;
                }
                return retVal;
            }
            set { _iItemInternalKey = value; }
        }

        public Int16 iRefRoomId
        {
            get
            {
                // Starts from the stored value and replaces it only when a fourth part exists and
                // converts.
                Int16 retOval = _iRefRoomId;
                string[] val = sItemInternalKey.Split(Convert.ToChar("~"));
                try
                {
                    if (val.Length > 3)
                    {
                        retOval = Convert.ToInt16(val[3]);
                    }
                }
                catch
                {
                }
                return retOval;
            }
            set { _iRefRoomId = value; }
        }

        public Int16 iResItemId
        {
            get
            {
                // Part 0: a value with no '~' still yields it when it converts.
                string[] val = sItemInternalKey.Split(Convert.ToChar("~"));
                Int16 retVal = 0;
                try
                {
                    retVal = Convert.ToInt16(val[0]);
                }
                catch
                {
                    retVal = _iResItemId;
                }
                return retVal;
            }
            set { _iResItemId = value; }
        }
        public eRefType_t eRefType
        {
            get
            {
                // A stored type other than None wins. Otherwise part 1 is cast, and on failure the
                // stored None is returned.
                if (_eRefType != eRefType_t.eRefType_None)
                {
                    return _eRefType;
                }
                string[] val = sItemInternalKey.Split(Convert.ToChar("~"));
                try
                {
                    return (eRefType_t)Convert.ToInt16(val[1]);
                }
                catch
                {
                }
                return _eRefType;
            }
            set
            {
                _eRefType = value;
            }
        }

        public eInvLineType_t eInvLineType
        {
            get { return _eInvLineType; }
            // Changing the type reruns LineChanged, since most locks depend on it.
            set
            {
                _eInvLineType = value;
                LineChanged();
            }
        }

        /// <summary>
        /// Enables or disables each input of the row from the line type, the reference type, the
        /// active state and bIsFromReservation. Every element except the reservation discount box
        /// is used without a null check, so the row must contain all of them.
        /// </summary>
        public void LineChanged()
        {
            bool b = false;
            bool bPre = _eInvLineType == eInvLineType_t.PrePaid || _eInvLineType == eInvLineType_t.PreCoupon;
            bool bDep = _eInvLineType == eInvLineType_t.Deposit;
            bool bCreditDoc_Line = _eInvLineType == eInvLineType_t.InvoiceCredit_BasedOnInvoice;
            bool bRefToPayment;
            // Reads eRefType, so a type parsed from the item dropdown counts too.
            bRefToPayment = eRefType == eRefType_t.eRefType_ToPayment || eRefType == eRefType_t.eRefType_FromPayment;


            HtmlElement element = _webBrowser.Document.GetElementById("chkYesno" + sElementIdExt);
            // Only credit lines based on an invoice lock the active checkbox.
            element.SetAttribute("disabled", bCreditDoc_Line ? "disabled" : "");

            //Active
            element = _webBrowser.Document.GetElementById("tbsDesc" + sElementIdExt);
            element.SetAttribute("disabled", !bActive || bRefToPayment || bCreditDoc_Line ? "disabled" : "");
            //Desc 
            element = _webBrowser.Document.GetElementById("ddliItemInternalKey" + sElementIdExt);
            // The item dropdown ignores the active state, so an inactive line's item stays
            // selectable unless one of these conditions holds.
            element.SetAttribute("disabled", bRefToPayment || bCreditDoc_Line || bPre || bIsFromReservation ? "disabled" : "");
            //Item
            element = _webBrowser.Document.GetElementById("tbcDiscount" + sElementIdExt);
            element.SetAttribute("disabled", bRefToPayment || !bActive || bCreditDoc_Line || bDep || bPre || bIsFromReservation ? "disabled" : "");
            //Discount
            element = _webBrowser.Document.GetElementById("tbcResDiscount" + sElementIdExt);
            if (element != null)
            {
                // The reservation discount box is always disabled.
                element.SetAttribute("disabled", "disabled");
            }
            //Res Discount
            element = _webBrowser.Document.GetElementById("chkNoVat" + sElementIdExt);
            b = false;
            if (_eInvLineType == eInvLineType_t.PrePaid
                || _eInvLineType == eInvLineType_t.PreCoupon)
            {
                b = true;
            }

            element.SetAttribute("disabled", bRefToPayment || !bActive || bCreditDoc_Line || b ? "disabled" : "");
            //NoTax
            element = _webBrowser.Document.GetElementById("tbiQty" + sElementIdExt);
            // Quantity shares the discount rule, including the lock on deposit lines.
            element.SetAttribute("disabled", bRefToPayment || !bActive || bCreditDoc_Line || bDep || bPre || bIsFromReservation ? "disabled" : "");
            //Qty
            element = _webBrowser.Document.GetElementById("tbcUnitPrice" + sElementIdExt);
            // Unit price stays editable on deposit lines.
            element.SetAttribute("disabled", bRefToPayment || !bActive ||
                                             bCreditDoc_Line ||
                                             bPre ||
                                             bIsFromReservation ? "disabled" : "");
            //UnitPrice
            element = _webBrowser.Document.GetElementById("tbcPrice" + sElementIdExt);
            // Price has the fewest locks: deposit and reservation lines keep it editable while
            // active.
            element.SetAttribute("disabled", bRefToPayment || !bActive
                                                           || bCreditDoc_Line
                                                           || bPre ? "disabled" : "");
            //Price
            element = _webBrowser.Document.GetElementById("ddliLinesCurrency" + sElementIdExt);
            // Currency follows the unit price rule.
            element.SetAttribute("disabled", bRefToPayment || !bActive ||
                                             bCreditDoc_Line ||
                                             bPre ||
                                             bIsFromReservation
                ? "disabled" : "");
            //Currency
            b = bIsFromReservation && cDiscount > 0;
            if (b)
            {
                element.SetAttribute("disabled", "disabled");
            }
        }

    }

}
