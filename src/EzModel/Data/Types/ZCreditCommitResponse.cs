namespace EzModel.Data.Types
{
    /// <summary>
    /// The ZCredit service's answer: an error (ReturnCode other than "000", ReturnMessage) or the
    /// approval number, the card's name and issuer, its number and expiry, a token, and the split
    /// of the sum into first and other payments.
    /// </summary>
    public class ZCreditCommitResponse
    {
        public bool HasError { get; set; }
        public string ReturnCode { get; set; }
        public string ReturnMessage { get; set; }
        public string ApprovalNumber { get; set; }
        public string CardName { get; set; }
        public int CardIssuerCode { get; set; }
        public string CardNumber { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string Token { get; set; }
        public decimal FirstPaymentSum { get; set; }
        public decimal OtherPaymentsSum { get; set; }
    }
}
