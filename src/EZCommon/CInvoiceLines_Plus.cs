/*
 * Describes one line to load into an invoice as plain settable properties. These cover the
 * description, quantity, unit price, amount, discounts, VAT, currency and exchange rate, plus
 * references to a base document, reference ids and a room. No property is derived from another;
 * each is set on its own.
 */
namespace EZCommon
{
    public class CInvoiceLines_Plus
    {
        public bool bIsReservationLine { get; set; }
        public bool bLineNoVat { get; set; }
        public bool bMonthlyPayment { get; set; }
        public decimal cAmount { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; }
        public decimal cResDiscount { get; set; }
        public decimal cUnitPrice { get; set; }
        public decimal cVat { get; set; }
        public int iBaseDocId { get; set; }
        public int iBaseDocType { get; set; }
        public short iCurrency { get; set; }
        public int iItemInternalKey { get; set; }
        public int iLineId { get; set; }
        public int iPaymentIndex { get; set; }
        public int iPriceLevel { get; set; }
        public short iQty { get; set; }
        public int iRefId { get; set; }
        public int iRefId2 { get; set; }
        public short iRefRoomId { get; set; }
        public int iRefType { get; set; }
        public short iResItemId { get; set; }
        public int iTaxDealType { get; set; }
        public string sDesc { get; set; }
    }
}
