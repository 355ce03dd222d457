namespace EzModel.Data.Entity
{
    /// <summary>
    /// A credit-card transaction of a payment line: card, expiry, owner, payments, terminal, token.
    /// </summary>
    public class CreditTrans
    {
        public byte Action { get; set; }
        public byte CardCompany { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public bool ClearByEmv { get; set; }
        public string Cvv { get; set; }
        public string Expiry { get; set; }
        public bool EzToken { get; set; }
        public decimal FirstPayment { get; set; }
        public decimal OtherPayment { get; set; }
        public string Owner { get; set; }
        public short Payments { get; set; }
        public byte PaymentType { get; set; }
        public string Terminal { get; set; }
        public string Token { get; set; }
        public string TokenCardNumber { get; set; }
        public string Validation { get; set; }
    }
}
