namespace EzModel.Data.Types
{
    /// <summary>
    /// A request to the ZCredit card-clearing service: the action (Regular, Goodwill,
    /// CancelLastTransaction, GetToken), the card (number, track 2 or token, expiry MMYY, holder
    /// id, CVV), the sum in its currency, the payments and, for Goodwill, the authorisation given.
    /// </summary>
    public class ZCreditCommitRequest
    {
        public string TerminalNumber { get; set; }
        public string Password { get; set; }
        public string Action { get; set; }
        public string CardNumber { get; set; }
        public string Track2 { get; set; }
        public string Token { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string HolderID { get; set; }
        public string CVV { get; set; }
        public decimal TransactionSum { get; set; }
        public short Currency { get; set; }
        public int NumberOfPayments { get; set; }
        public string AuthNum { get; set; }
    }
}
