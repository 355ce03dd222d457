using EZCommon;

namespace EZBrain.Invoice
{
    /// <summary>
    /// An item line of a document (InvoiceLines): iQty x cUnitPrice, less the reservation's discount
    /// percent (cResDiscount) and the line discount (cDiscount), gives cPrice.
    /// </summary>
    public class CInvoiceLine
    {
        public bool bInclude { get; set; } = true;
        public bool bIsReservationLine { get; set; }
        public bool bLineNoVat { get; set; }
        public bool bMonthlyPayment { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; } = 1;
        public decimal cPrice { get; set; }
        public decimal cResDiscount { get; set; }
        public decimal cUnitPrice { get; set; }
        public decimal cVat { get; set; }
        public eRefType_t eRefType { get; set; }
        public eTaxBaseDocType_t eTaxBaseDocType { get; set; }
        public eTaxDealType_t eTaxDealType { get; set; }
        public int iBaseDocId { get; set; }
        public short iCurrency { get; set; }
        public int iItemInternalKey { get; set; }
        public int iLineId { get; set; }
        public int iPaymentIndex { get; set; }
        public int iPriceLevel { get; set; }
        public short iQty { get; set; } = 1;
        public int iRefId { get; set; }
        public int iRefId2 { get; set; }
        public short iRefRoomId { get; set; }
        public short iResItemId { get; set; }
        public string sDesc { get; set; } = "";

        public short iRefType
        {
            get { return (short)eRefType; }
        }

        /// <summary>
        /// An extra of a reservation (an add or a day extra), not a room.
        /// </summary>
        public bool bIsExtra
        {
            get { return eRefType == eRefType_t.Add || eRefType == eRefType_t.DayExtra; }
        }

        /// <summary>
        /// The line's price from quantity, unit price and both discounts.
        /// </summary>
        public decimal cCalaculatedPrice
        {
            get { return iQty * cUnitPrice * (100 - cResDiscount) / 100 - cDiscount; }
        }

        /// <summary>
        /// The unit price that, with the line discount, makes up cPrice.
        /// </summary>
        public decimal cCalaculatedUnitPrice
        {
            get { return (cPrice + cDiscount) / (iQty != 0 ? iQty : 1); }
        }

        /// <summary>
        /// The line discount as a percent of the line before it.
        /// </summary>
        public decimal cDiscountPercent
        {
            get
            {
                decimal cGross = cPrice + cDiscount;
                return cGross != 0 ? cDiscount * 100 / cGross : 0;
            }
        }

        /// <summary>
        /// Lines with the same key are printed as one line.
        /// </summary>
        public string sReductiuonKey
        {
            get
            {
                return string.Join("~", iResItemId, iRefType, iItemInternalKey, iRefRoomId, sDesc, cUnitPrice, cVat,
                    iCurrency, bLineNoVat, cDiscountPercent);
            }
        }
    }
}
