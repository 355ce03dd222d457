using EZCommon;

namespace EZBrain.Invoice
{
    /// <summary>
    /// A credit card chosen for a payment line of the invoice screen; TenderId is the line's row.
    /// </summary>
    public class TenderCard : CCard
    {
        public TenderCard(short a_iTenderId)
        {
            TenderId = a_iTenderId;
        }
        public int TenderId { get; private set; }
    }
}
