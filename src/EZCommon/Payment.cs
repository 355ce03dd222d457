using EzModel.Data.Entity;

namespace EZCommon
{
    /// <summary>
    /// A payment line of the document: type (tender), amount, currency, and the card transaction of a card payment.
    /// </summary>
    public class Payment
    {
        public decimal Amount { get; set; }
        public CreditTrans Credit { get; set; }
        public short Currency { get; set; }
        public int Type { get; set; }
    }
}
